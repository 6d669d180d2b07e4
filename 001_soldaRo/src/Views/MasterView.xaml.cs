/*
 * Menu page bound to a MenuViewModel that shows the app's version name and exposes its list view
 * publicly.
 */
using soldaRo.Services;
using soldaRo.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace soldaRo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MasterView : ContentPage
	{
		public MasterView ()
		{
			BindingContext = new MenuViewModel();
			InitializeComponent ();
			// VersionName is created by InitializeComponent, so setting it earlier would hit a
			// null field.
			VersionName.Text = DependencyService.Resolve<IVersionInfoService>().GetVersionName();
        }

		public ListView ListView { get { return _listView; } }

	}
}

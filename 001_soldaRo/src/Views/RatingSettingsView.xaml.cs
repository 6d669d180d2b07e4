/*
 * Shows a rating settings page bound to a view model built from the given settings and new-item
 * flag.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using soldaRo.ViewModels;
using soldaRo.Models;

namespace soldaRo.Views
{
	[XamlCompilation (XamlCompilationOptions.Compile)]
	public partial class RatingSettingsView : HasBackNotificationPage
	{
        RatingSettingsViewModel vm;

        public RatingSettingsViewModel ViewModel
        {
            get => vm;
            set
            {
                // Equal values return early, so no redundant change notification is raised.
                if (object.Equals(vm, value))
                    return;

                vm = value;
                OnPropertyChanged();
            }
        }

        public RatingSettingsView (RatingSettingsModel settings, bool isNew)
		{
			InitializeComponent ();

			// One instance serves both bindings and code.
			BindingContext = ViewModel = new RatingSettingsViewModel(settings, isNew);
		}
	}
}

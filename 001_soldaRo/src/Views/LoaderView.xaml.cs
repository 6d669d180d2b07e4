/*
 * Builds a page whose background image and opacity come from the shared settings instance, then
 * binds a loader view model created with the toTB flag.
 */
using FFImageLoading.Forms;
using soldaRo.Services;
using soldaRo.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace soldaRo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoaderView : ContentPage
    {
        public LoaderView(bool toTB = false)
        {
            // This must run first, because BgImage is only assigned once the XAML is loaded.
            InitializeComponent();

            BgImage.Opacity = SettingsService.Instance.GetBgOpacity();
            BgImage.Source = SettingsService.Instance.GetBgImage();

            BindingContext = new LoaderViewModel(toTB);
        }
    }
}

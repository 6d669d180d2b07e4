/*
 * Builds the settings page by creating a view model as its binding context, then adding a small,
 * localized apply button to the Menu action bar that runs the view model's apply-settings command.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using soldaRo.Services;
using soldaRo.ViewModels;

namespace soldaRo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingsView : ContentPage
    {
        public SettingsView()
        {
            InitializeComponent();

            var vm = new SettingsViewModel();
            BindingContext = vm;

            // The button's command comes from the same vm instance set as BindingContext, so the
            // button and the page's bindings share one view model.
            Menu.ActionButtons.Children.Add(new Button
            {
                Padding = new Thickness(1),
                FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Button)),
                Text = LocalizationService.Instance.GetLocalization("navBarBtnApply"),
                Command = vm.ApplySettingsCommand
            });
        }
    }
}

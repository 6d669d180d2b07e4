/*
 * Builds a chart settings view model from the passed flag, binds the page to it, and saves it when
 * the back button is pressed, before normal back handling runs.
 */
using soldaRo.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace soldaRo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChartSettingsView : HasBackNotificationPage
    {
        private ChartSettingsViewModel _viewModel;

        public ChartSettingsView(bool isDisableArrange)
        {
            InitializeComponent();
            BindingContext = _viewModel = new ChartSettingsViewModel(isDisableArrange);
        }

        protected override bool OnBackButtonPressed()
        {
            // Saving first keeps changes even though the base call then decides whether navigation
            // proceeds.
            _viewModel.Save();
            return base.OnBackButtonPressed();
        }
    }
}

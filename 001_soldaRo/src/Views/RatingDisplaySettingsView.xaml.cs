/*
 * Settings page whose view model is built from the chosen rating display type and saved when the
 * back button is pressed.
 */
using soldaRo.Models;
using soldaRo.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace soldaRo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RatingDisplaySettingsView : HasBackNotificationPage
    {
        private RatingDisplaySettingsViewModel _viewModel;

        public RatingDisplaySettingsViewModel ViewModel
        {
            get => _viewModel;
            set
            {
                // Assigning the same or an equal view model raises no property-change
                // notification.
                if (Equals(_viewModel, value))
                {
                    return;
                }

                _viewModel = value;
                OnPropertyChanged();
            }
        }

        public RatingDisplaySettingsView(DisplayRatingType type)
        {
            InitializeComponent();

            // The pie, 3D and all flags are true only for Chart and false for any other display
            // type.
            var viewModel = new RatingDisplaySettingsViewModel
            {
                IsEnablePie = type == DisplayRatingType.Chart, IsEnable3D = type == DisplayRatingType.Chart, IsEnableAll = type == DisplayRatingType.Chart
            };
            ViewModel = viewModel;
            // The same instance serves as ViewModel and as the binding context.
            BindingContext = viewModel;
        }

        protected override bool OnBackButtonPressed()
        {
            // Save runs before the base back-button handler is called.
            ViewModel.Save();
            return base.OnBackButtonPressed();
        }
    }
}

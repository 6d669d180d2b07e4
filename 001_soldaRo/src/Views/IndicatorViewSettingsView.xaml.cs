/*
 * Settings page that creates its own view model, binds to it, and saves it when the back button is
 * pressed.
 */
using System;
using soldaRo.Converters;
using soldaRo.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace soldaRo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class IndicatorViewSettingsView : HasBackNotificationPage
    {
        private IndicatorViewSettingsViewModel _vm;
        public IndicatorViewSettingsViewModel ViewModel
        {
            get => _vm;
            set
            {
                // An equal view model raises no change notification.
                if (object.Equals(_vm, value))
                    return;

                _vm = value;
                OnPropertyChanged(nameof(ViewModel));
            }
        }
        public IndicatorViewSettingsView()
		{
            InitializeComponent();
            // Setting this through the property raises a change notification and binds the same
            // instance the back handler saves.
            BindingContext = ViewModel = new IndicatorViewSettingsViewModel();
        }

        protected override bool OnBackButtonPressed()
        {
            // Saving comes before the base handling, which may close the page.
            ViewModel.Save();
            
            return base.OnBackButtonPressed();
        }
    }
}

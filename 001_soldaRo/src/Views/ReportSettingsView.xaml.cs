/*
 * Shows a page for editing report settings and decides whether the user may leave it. The
 * constructor builds the view model and hands it this page's CheckCanBackNavigation check. The
 * hardware back button runs that same check. When any groups, summary entries or title are
 * missing, the check opens a confirmation dialog and blocks leaving. Otherwise BackNotification
 * fires and navigation goes ahead.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using soldaRo.ViewModels;
using soldaRo.Services;
using soldaRo.ViewModels.Reports;
using soldaRo.Models.Report;
using soldaRo.Models;
using soldaRo.Converters;

namespace soldaRo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ReportSettingsView : HasBackNotificationPage
    {
        ReportSettingsViewModel viewModel;
        public ReportSettingsViewModel ViewModel
        {
            get { return viewModel; }
            set
            {
                // Skips PropertyChanged when the same view model instance is assigned again.
                if (object.Equals(viewModel, value))
                    return;
                viewModel = value;
                OnPropertyChanged();
            }
        }
        public ReportSettingsView(ReportSettingsModel settings, bool isNew, DateRange dateRange)
        {

            InitializeComponent();
            // The view model gets this page's check as a delegate, so its own back handling uses
            // the same rule.
            var vm = new ReportSettingsViewModel(settings, isNew, dateRange)
            {
                CheckCanBackNavigation = CheckCanBackNavigation,
            };
            ViewModel = vm;
            this.BindingContext = vm;
            Menu.InitMenu();
        }

        protected override bool OnBackButtonPressed()
        {
            var canGoBack = CheckCanBackNavigation();
            // Returning true tells Xamarin.Forms the press was handled, which cancels the default
            // back navigation.
            if (!canGoBack)
                return true;

            BackNotification?.Invoke();

            return false;
        }
        public async void DisplayEmptyParamMsg()
        {
            // DisplayAlert returns true only for the accept button, which is the third argument.
            if (await DisplayAlert(LocalizationService.Instance.GetLocalization("olapQuitQuestionTitle"), LocalizationService.Instance.GetLocalization("olapQuitQuestionText"),
                LocalizationService.Instance.GetLocalization("olapQuitQuestionAnswerNo"), LocalizationService.Instance.GetLocalization("olapQuitQuestionAnswerYes")))
            {
                NavigationService.Instance.Back();
                BackNotification?.Invoke();
            }
        }
        bool CheckCanBackNavigation()
        {
            if ((ViewModel.Settings.Groups?.Count ?? 0) == 0 || (ViewModel.Settings.Summary?.Count ?? 0) == 0 || string.IsNullOrEmpty(ViewModel.Settings.Title))
            {
                // The dialog is not awaited, so false is returned at once and any navigation
                // happens later, inside DisplayEmptyParamMsg.
                DisplayEmptyParamMsg();
                return false;
            }

            return true;

        }
    }
}

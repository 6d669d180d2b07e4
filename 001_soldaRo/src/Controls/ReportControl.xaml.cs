/*
 * Shows an action sheet of localized report actions and routes the chosen one to the bound
 * ReportItemViewModel. Edit, copy and delete call the view model's matching optional callbacks
 * with the report's settings id, while move only sets a flag. Choices are matched by comparing the
 * returned text with fresh lookups of the same localization keys.
 */
using System;
using Xamarin.Forms.Xaml;

namespace soldaRo.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ReportControl : Xamarin.Forms.ContentView
    {
        public ReportControl()
        {
            InitializeComponent();

        }
        private async void ShowHideMenu(object sender, EventArgs e)
        {
            // Cancelling returns the cancel label, which matches none of the checks below, so
            // nothing happens.
            string action = await Xamarin.Forms.Application.Current.MainPage.DisplayActionSheet("",
            Services.LocalizationService.Instance.GetLocalization("navBarBtnCancel"),"",
            Services.LocalizationService.Instance.GetLocalization("wordEdit"),
            Services.LocalizationService.Instance.GetLocalization("olapReportCopy"),
            Services.LocalizationService.Instance.GetLocalization("move"),
            Services.LocalizationService.Instance.GetLocalization("wordDelete")
           );

            if (action == Services.LocalizationService.Instance.GetLocalization("wordEdit"))
            {
                var vm = (ViewModels.Reports.ReportItemViewModel)this.BindingContext;
                // The cast throws if BindingContext isn't a ReportItemViewModel; an unset callback
                // makes the choice a no-op.
                vm.Edit?.Invoke(vm.Settings.Id);
            }

            if (action == Services.LocalizationService.Instance.GetLocalization("wordDelete"))
            {
                var vm = (ViewModels.Reports.ReportItemViewModel)this.BindingContext;
                vm.Delete?.Invoke(vm.Settings.Id);
            }

            if (action == Services.LocalizationService.Instance.GetLocalization("olapReportCopy"))
            {
                var vm = (ViewModels.Reports.ReportItemViewModel)this.BindingContext;
                vm.Copy?.Invoke(vm.Settings.Id);
            }

            if (action == Services.LocalizationService.Instance.GetLocalization("move"))
            {
                var vm = (ViewModels.Reports.ReportItemViewModel)this.BindingContext;
                // Unlike the other actions, move passes no id and only raises a flag for bindings
                // to react to.
                vm.DisplayMove = true;
            }

        }
    }
}

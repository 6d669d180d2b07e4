/*
 * Offers delete or move actions for a report parameter through an action sheet and passes the
 * choice to its bound ReportParamViewModel, which must be the BindingContext.
 */
using soldaRo.Services;
using soldaRo.ViewModels.Reports;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace soldaRo.Controls
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ReportParamControl : ContentView
	{
		public ReportParamControl()
		{
			InitializeComponent();
		}

		private async void ShowHideMenu(object sender, EventArgs e)
		{
			var answer = await Application.Current.MainPage.DisplayActionSheet("", LocalizationService.Instance.GetLocalization("navBarBtnCancel"), "",
				LocalizationService.Instance.GetLocalization("move"),
				LocalizationService.Instance.GetLocalization("wordDelete"));
			// The answer is compared with the same localized strings used as buttons.
			if (answer == LocalizationService.Instance.GetLocalization("wordDelete"))
			{
				var vm = (ReportParamViewModel)BindingContext;
				// Delete may be unset, in which case nothing happens.
				vm.Delete?.Invoke(vm.Field.Id);
			}
			if(answer == LocalizationService.Instance.GetLocalization("move"))
			{
				((ReportParamViewModel)BindingContext).DisplayMove = true;
			}

		}
    }
}

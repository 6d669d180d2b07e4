/*
 * Code-behind for a view whose menu handler shows a localized action sheet with edit, copy, move
 * and delete choices and acts on the bound IndicatorViewModel: edit, copy and delete pass the
 * model's Settings.Id to the matching delegate, if one is set, and move only turns on DisplayMove.
 */
using System;
using soldaRo.Services;
using soldaRo.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace soldaRo.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class IndicatorControl : ContentView
    {
        public IndicatorControl()
        {
            InitializeComponent();
        }

        private async void ShowHideMenu(object sender, EventArgs e)
        {
            // The sheet returns the tapped button's text, so the branches below compare it with
            // the same localized strings; the cancel text matches none of the four and nothing
            // happens.
            var action = await Application.Current.MainPage.DisplayActionSheet("", LocalizationService.Instance.GetLocalization("navBarBtnCancel"), "",
                LocalizationService.Instance.GetLocalization("wordEdit"),
                LocalizationService.Instance.GetLocalization("olapReportCopy"),
                LocalizationService.Instance.GetLocalization("move"),
                LocalizationService.Instance.GetLocalization("wordDelete"));

            // BindingContext must be an IndicatorViewModel; any other type makes this cast throw.
            var model = (IndicatorViewModel)BindingContext;

            if (action == LocalizationService.Instance.GetLocalization("wordEdit"))
            {
                model.Edit?.Invoke(model.Settings.Id);
            }

            if (action == LocalizationService.Instance.GetLocalization("wordDelete"))
            {
                model.Delete?.Invoke(model.Settings.Id);
            }

            if (action == LocalizationService.Instance.GetLocalization("olapReportCopy"))
            {
                model.Copy?.Invoke(model.Settings.Id);
            }

            if (action == LocalizationService.Instance.GetLocalization("move"))
            {
                model.DisplayMove = true;
            }
        }
    }
}

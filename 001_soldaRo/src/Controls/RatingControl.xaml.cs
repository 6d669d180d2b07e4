/*
 * Code-behind for a view bound to a RatingViewModel. A tap shows a localized action sheet and
 * passes the chosen option to the view model's edit, copy or delete callback with the settings Id,
 * or sets its move flag. A second handler turns an icon between two angles.
 */
using soldaRo.ViewModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace soldaRo.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RatingControl : ContentView
    {
        /// <summary>
        /// Toggled before each rotation, so every tap reverses the previous one.
        /// </summary>
        private bool _isOpen;

        public RatingControl()
        {
            InitializeComponent();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            if (BindingContext != null)
            {
                ((RatingViewModel)BindingContext).AnimateOpenSum = () =>
                   {
                   };
            }
        }

        #region Навигация
        private async void ShowHideMenu(object sender, EventArgs e)
        {
            // The sheet returns the chosen button's text, so the branches below match it against
            // the same localized strings. Cancel matches none of them.
            var action = await Application.Current.MainPage.DisplayActionSheet("", Services.LocalizationService.Instance.GetLocalization("navBarBtnCancel"),"", 
                Services.LocalizationService.Instance.GetLocalization("wordEdit"), 
                Services.LocalizationService.Instance.GetLocalization("olapReportCopy"),
                Services.LocalizationService.Instance.GetLocalization("move"),
                Services.LocalizationService.Instance.GetLocalization("wordDelete"));

            if (action == Services.LocalizationService.Instance.GetLocalization("wordEdit"))
            {
                RatingViewModel model = (RatingViewModel)BindingContext;
                // If the view model has no Edit handler set, this option does nothing.
                model.Edit?.Invoke(model.Settings.Id);
            }

            if (action == Services.LocalizationService.Instance.GetLocalization("wordDelete"))
            {
                RatingViewModel model = (RatingViewModel)BindingContext;
                model.Delete?.Invoke(model.Settings.Id);
            }

            if (action == Services.LocalizationService.Instance.GetLocalization("olapReportCopy"))
            {
                RatingViewModel model = (RatingViewModel)BindingContext;
                model.Copy?.Invoke(model.Settings.Id);
            }

            // Move has no callback. It only sets a flag on the view model.
            if (action == Services.LocalizationService.Instance.GetLocalization("move"))
            {
                ((RatingViewModel)BindingContext).DisplayMove = true;
            }
        }
        #endregion

        private async void IconTapped(object sender, EventArgs e)
        {
            _isOpen = !_isOpen;
            // The angles are absolute, 180 or 0 degrees, over 250 ms.
            await downIco.RotateTo(_isOpen ? 180 : 0, 250);
        }

        private void SetSumInformationHeight(double h) => SumInformation.HeightRequest = h;
    }
}

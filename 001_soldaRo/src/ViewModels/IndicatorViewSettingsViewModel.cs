/*
 * Edits the global indicator settings: the constructor loads the stored model or a default one,
 * and ApplySettingsCommand saves it before closing the modal.
 */
using soldaRo.Models;
using soldaRo.Services;
using Xamarin.Forms;

namespace soldaRo.ViewModels
{
    public class IndicatorViewSettingsViewModel : BaseViewModel
    {
        public IndicatorsGlobalSettingsModel Settings { get; set; }

        public bool EnableYesterdayHour { get; set; }

        public Command ApplySettingsCommand => new Command(() =>
                                                           {
                                                               Save();
                                                               BackModalCommand?.Execute(null);
                                                           });

        public IndicatorViewSettingsViewModel()
        {
            var period = IndicatorService.GetIndicatorGlobalSettings()?.Period;
            // The yesterday-hour option is allowed when no period is stored or the stored period
            // is Today or Yesterday. It is computed from a separate read made before Settings is
            // assigned.
            EnableYesterdayHour = period == null || (period == PeriodType.Today || period == PeriodType.Yesterday);
            Settings = IndicatorService.GetIndicatorGlobalSettings() ?? new IndicatorsGlobalSettingsModel();
        }

        public void Save()
        {
            IndicatorService.SaveIndicatorGlobalSettings(Settings);
        }
    }
}

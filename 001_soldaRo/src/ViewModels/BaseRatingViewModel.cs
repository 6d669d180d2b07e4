/*
 * Adds rating display settings and a chart-visibility flag on top of the period handling of
 * HasPeriodViewModel. The settings are read from SettingsService.Instance when the view model is
 * built. DisplaySettings hides the chart, opens a modal RatingDisplaySettingsView for the
 * subclass's display type, and re-reads the stored settings when that page reports back. If any of
 * five compared fields changed, it replaces RatingDisplaySettings and calls OnChangePeriod so the
 * subclass reloads. A one-shot timer then shows the chart again.
 */
using System;
using Xamarin.Forms;
using soldaRo.Models;
using soldaRo.Services;
using soldaRo.Views;

namespace soldaRo.ViewModels
{
    public abstract class BaseRatingViewModel : HasPeriodViewModel
    {
        private RatingDisplaySettingsModel _ratingDisplaySettings;

        public RatingDisplaySettingsModel RatingDisplaySettings
        {
            get { return _ratingDisplaySettings; }
            set
            {
                if (Equals(_ratingDisplaySettings, value))
                {
                    return;
                }
                _ratingDisplaySettings = value;
                SendPropertyChanged(nameof(RatingDisplaySettings));
            }
        }
        /// <summary>
        /// A new Command is built each time this property is read.
        /// </summary>
        public Command ViewSettingsCommand => new Command(DisplaySettings);

        public bool IsVisibleChart
        {
            get => _isVisibleChart;
            set
            {
                if (_isVisibleChart == value)
                {
                    return;
                }

                _isVisibleChart = value;
                SendPropertyChanged(nameof(IsVisibleChart));
                FirePropertyChanged(nameof(IsVisibleChart));
            }
        }

        private bool _isVisibleChart = true;
        /// <summary>
        /// Each subclass supplies this; DisplaySettings passes it to the RatingDisplaySettingsView
        /// constructor.
        /// </summary>
        protected abstract DisplayRatingType GetDisplayType();

        public BaseRatingViewModel() : base()
        {
            RatingDisplaySettings = SettingsService.Instance.GetRatingDisplaySettings();
        }



        /// <summary>
        /// The chart is hidden before the modal opens, and the BackNotification callback makes it
        /// visible again.
        /// </summary>
        public async void DisplaySettings()
        {
            IsVisibleChart = false;

            var rds = SettingsService.Instance.GetRatingDisplaySettings();

            var page = new RatingDisplaySettingsView(GetDisplayType())
            {
                BackNotification = () =>
                {
                    var newSettings = SettingsService.Instance.GetRatingDisplaySettings();
                    // Only these five fields are compared, so a change to any other field of the
                    // stored settings neither replaces RatingDisplaySettings nor triggers a
                    // reload.
                    if (newSettings.SortByDesc != RatingDisplaySettings.SortByDesc
                        || newSettings.YesterdayHour != RatingDisplaySettings.YesterdayHour
                        || newSettings.ShowAll != RatingDisplaySettings.ShowAll
                        || newSettings.IsPie != RatingDisplaySettings.IsPie
                        || newSettings.Use3D != RatingDisplaySettings.Use3D
                        )
                    {
                        // OnChangePeriod runs after the new settings are in place, so the subclass
                        // reloads with them.
                        RatingDisplaySettings = newSettings;
                        FirePropertyChanged(nameof(RatingDisplaySettings));
                        OnChangePeriod();
                    }

                    // The timer callback returns false, so it runs once: the chart reappears 250
                    // ms after the settings page reports back, whether or not the settings
                    // changed.
                    Device.StartTimer(TimeSpan.FromMilliseconds(250), () =>
                    {
                        IsVisibleChart = true;
                        return false;
                    });
                }
            };

            await NavigationService.Instance.NavigateModalAsync(page);
        }
    }
}

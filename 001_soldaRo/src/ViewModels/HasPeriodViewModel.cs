/*
 * Manages the reporting period shared by indicator screens: the period type kept in
 * GlobalSettings, the current DateRange, and the texts for the current and comparison periods. The
 * constructor restores the period type from IndicatorService, or creates and saves a Today
 * default, and then computes the starting range. The previous and next commands step the range by
 * the period type. The change-period flow opens SelectPeriodView and, for Custom, a second
 * SelectCustomPeriodView. Each path that changes the range then calls the subclass's
 * OnChangePeriod so it can reload its data.
 */
using soldaRo.Models;
using soldaRo.Services;
using soldaRo.Views;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace soldaRo.ViewModels
{
    public abstract class HasPeriodViewModel : BaseViewModel
    {
        /// <summary>
        /// When false, period choices are not written back through SaveIndicatorGlobalSettings, and
        /// the constructor works on a JSON copy of the loaded settings.
        /// </summary>
        private readonly bool _savePeriodType;
        private IndicatorsGlobalSettingsModel _globalSettings;
        private DateRange _currentPeriod;
        private string _currentPeriodText;
        private string _previewPeriodText;

        public IndicatorsGlobalSettingsModel GlobalSettings
        {
            get => _globalSettings;
            set
            {
                if (object.Equals(_globalSettings, value))
                {
                    return;
                }
                _globalSettings = value;
                SendPropertyChanged(nameof(PreviewPeriodCommand));
                SendPropertyChanged(nameof(NextPeriodCommand));
                SendPropertyChanged(nameof(GlobalSettings));
            }
        }

        /// <summary>
        /// The setter recomputes both display texts from the new range. It reads
        /// GlobalSettings.Period, so GlobalSettings must be assigned first, as the constructor
        /// does.
        /// </summary>
        public DateRange CurrentPeriod
        {
            set
            {
                if (EqualityComparer<DateRange>.Default.Equals(_currentPeriod, value))
                {
                    return;
                }
                _currentPeriod = value;


                SendPropertyChanged(nameof(PreviewPeriodCommand));
                SendPropertyChanged(nameof(NextPeriodCommand));
                SendPropertyChanged(nameof(CurrentPeriod));


                CurrentPeriodText = _currentPeriod.ToString();
                // The comparison range is the preceding period of the same type, or the same range
                // one year earlier when the CompareWithLastYear application setting is on.
                var previewPeriod = _currentPeriod.GetPreviewPeriod(GlobalSettings.Period);
                if (SettingsService.Instance.ApplicationSettings.CompareWithLastYear)
                {
                    previewPeriod = _currentPeriod.GetPreviewYear();
                }
                PreviewPeriodText = previewPeriod.ToString();

                FirePropertyChanged(nameof(CurrentPeriod));
                FirePropertyChanged(nameof(PreviewPeriodText));
                FirePropertyChanged(nameof(CurrentPeriodText));
            }
            get
            {
                return _currentPeriod;
            }
        }
        public string CurrentPeriodText
        {
            get => _currentPeriodText;
            set
            {
                if (string.Equals(_currentPeriodText, value, StringComparison.Ordinal))
                {
                    return;
                }
                _currentPeriodText = value;
                SendPropertyChanged(nameof(CurrentPeriodText));
            }
        }
        public string PreviewPeriodText
        {
            get => _previewPeriodText;
            set
            {
                if (string.Equals(_previewPeriodText, value, StringComparison.Ordinal))
                {
                    return;
                }
                _previewPeriodText = value;
                SendPropertyChanged(nameof(PreviewPeriodText));
            }
        }

        public HasPeriodViewModel(bool savePeriodType = true)
        {
            _savePeriodType = savePeriodType;
            // When stored settings are missing this gives null, which the else branch handles by
            // saving a Today default.
            GlobalSettings = IndicatorService.GetIndicatorGlobalSettings();
            if (GlobalSettings != null)
            {
                if (GlobalSettings.Period != PeriodType.Custom)
                {
                    CurrentPeriod = DateRange.GetDefaultDateRangeFromPeriod(GlobalSettings.Period);
                }
                else
                {
                    // If the type is Custom and no range is stored, the fallback runs from
                    // yesterday's date to today's date.
                    CurrentPeriod = GlobalSettings.CustomPeriod ?? new DateRange(DateTime.Now.Date.AddDays(-1), DateTime.Now.Date);
                }
                // Period is nullable, so the title is looked up only when it has a value.
                if (GlobalSettings.Period != null)
                {
                    SetTitle(SelectPeriodViewModel.GetPeriodDescriptions()[GlobalSettings.Period.Value]);
                }
            }
            else
            {
                GlobalSettings = new IndicatorsGlobalSettingsModel()
                {
                    Period = PeriodType.Today
                };
                IndicatorService.SaveIndicatorGlobalSettings(GlobalSettings);
                SetTitle(LocalizationService.Instance.GetLocalization("TODAY"));
                CurrentPeriod = DateRange.GetDefaultDateRangeFromPeriod(PeriodType.Today);
            }

            // Round-tripping through JSON gives this view model its own settings object. Later
            // changes to Period and CustomPeriod are then kept apart from the object
            // IndicatorService returned.
            if (!_savePeriodType)
            {
                //иначе управление последним периодом не будет работать
                GlobalSettings = JsonConvert.DeserializeObject<IndicatorsGlobalSettingsModel>(JsonConvert.SerializeObject(GlobalSettings));
            }
            // Fills in Today when the loaded settings carry no period type. This runs after the
            // range and title above were already set.
            if (GlobalSettings.Period == null)
            {
                GlobalSettings.Period = PeriodType.Today;
            }
        }

        protected abstract void OnChangePeriod();

        public Command ChangePeriodCommand => new Command(NavigateChangePeriod);
        /// <summary>
        /// Steps the range back by one unit of the current period type, then lets the subclass
        /// reload.
        /// </summary>
        public Command PreviewPeriodCommand => new Command(() =>
        {
            CurrentPeriod = CurrentPeriod.GetPreviewPeriod(GlobalSettings.Period);
            OnChangePeriod();
        });
        /// <summary>
        /// Steps the range forward by one unit of the current period type, then lets the subclass
        /// reload.
        /// </summary>
        public Command NextPeriodCommand => new Command(() =>
        {
            CurrentPeriod = CurrentPeriod.GetNextPeriod(GlobalSettings.Period);
            OnChangePeriod();
        });

        /// <summary>
        /// Called just before SelectPeriodView is shown; it does nothing by default.
        /// </summary>
        protected virtual void OnOpenChangePeriod()
        {

        }
        /// <summary>
        /// Called 300 ms after the period page closes without a change; it does nothing by default.
        /// </summary>
        protected virtual void OnFinishChangePeriod()
        {

        }

        /// <summary>
        /// Notifies Title explicitly after assigning it.
        /// </summary>
        protected virtual void SetTitle(string title)
        {
            Title = title;
            FirePropertyChanged(nameof(Title));
        }

        /// <summary>
        /// OnOpenChangePeriod is called before navigation. The callback is attached before the page
        /// is pushed, so it is in place when the page reports back.
        /// </summary>
        private async void NavigateChangePeriod()
        {
            var page = new SelectPeriodView();
            OnOpenChangePeriod();
            // Because && binds tighter than ||, the callback continues when a type different from
            // the current one was picked, or whenever Custom was picked, so a custom range can be
            // chosen again. If no type was picked, it falls to the else branch.
            page.BackNotification = async () =>
            {
                //так как асинхронная навигация
                if (page.ViewModel.SelectedPeriodType != null && page.ViewModel.SelectedPeriodType?.Item1 != GlobalSettings?.Period || page.ViewModel.SelectedPeriodType?.Item1 == PeriodType.Custom)
                {
                    if (GlobalSettings == null)
                    {
                        // Creates an empty settings object if none exists, so the Period
                        // assignment below has a target.
                        GlobalSettings = new IndicatorsGlobalSettingsModel();
                    }

                    // Kept so the custom-range page knows whether to start from the stored custom
                    // range.
                    var oldPeriodType = GlobalSettings.Period;
                    GlobalSettings.Period = page.ViewModel.SelectedPeriodType.Item1;
                    SetTitle(SelectPeriodViewModel.GetPeriodDescriptions()[GlobalSettings.Period.Value]);

                    if (GlobalSettings.Period != PeriodType.Custom)
                    {
                        CurrentPeriod = DateRange.GetDefaultDateRangeFromPeriod(GlobalSettings.Period);
                        OnChangePeriod();

                        // The new range and reload happen even when the type is not saved.
                        if (_savePeriodType)
                        {
                            IndicatorService.SaveIndicatorGlobalSettings(GlobalSettings);
                        }
                        FirePropertyChanged(nameof(GlobalSettings));
                    }
                    else
                    {
                        // Only a switch from Custom to Custom pre-fills the page, using the stored
                        // range or yesterday to today. Coming from any other type passes null.
                        var initialPeriod = oldPeriodType == PeriodType.Custom ? (GlobalSettings.CustomPeriod ?? new DateRange(DateTime.Now.Date.AddDays(-1), DateTime.Now.Date)) : (DateRange?)null;
                        var view = new SelectCustomPeriodView(initialPeriod);
                        view.BackNotification = () =>
                        {
                            // The chosen range is copied into a new DateRange before the settings
                            // are saved.
                            GlobalSettings.CustomPeriod = new DateRange(view.ViewModel.DateRange.Start, view.ViewModel.DateRange.End);
                            if (_savePeriodType)
                            {
                                IndicatorService.SaveIndicatorGlobalSettings(GlobalSettings);
                            }
                            FirePropertyChanged(nameof(Title));
                            CurrentPeriod = view.ViewModel.DateRange;
                            OnChangePeriod();

                            FirePropertyChanged(nameof(GlobalSettings));
                        };
                        await NavigationService.Instance.NavigateModalAsync(view);
                    }
                }
                else
                {
                    // The timer callback returns false, so OnFinishChangePeriod runs once; it is
                    // reached only when nothing was changed.
                    Device.StartTimer(TimeSpan.FromMilliseconds(300), () =>
                    {
                        OnFinishChangePeriod();
                        return false;
                    });
                }
            };
            await NavigationService.Instance.NavigateModalAsync(page);



        }
    }
}

/*
 * Keeps a paged, ordered list of indicator view models in step with a list of
 * IndicatorSettingsModel records, where each record's Order is its 1-based position. The
 * constructor loads and renumbers the settings. LoadIndicators and AddIndicatorsForShow then fill
 * Indicators, six at a time at first and two per later request. CreateIndicator hands each
 * indicator callbacks for delete, edit, copy and move, which change the settings list, the visible
 * collection and the Order values together before saving through IndicatorService. The filter,
 * display-settings and add flows open modal views and do their work in BackNotification, then
 * reload or update the indicators that are loaded.
 */
using soldaRo.Models;
using soldaRo.Services;
using soldaRo.Views;
using Newtonsoft.Json;
using Syncfusion.DataSource;
using Syncfusion.DataSource.Extensions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace soldaRo.ViewModels
{
    public class IndicatorsViewModel : HasPeriodViewModel
    {
        /// <summary>
        /// Callback set from outside and invoked after a copy or an add. The setter also raises a
        /// change for ShowLastCollectionItemCommand, so bindings read that command's getter again.
        /// </summary>
        public Action ToTopCollection
        {
            get => toTopCollection;
            set
            {
                if (object.Equals(toTopCollection, value))
                {
                    return;
                }

                this.toTopCollection = value;

                this.FirePropertyChanged(nameof(ShowLastCollectionItemCommand));
                FirePropertyChanged(nameof(ToTopCollection));
            }
        }

        /// <summary>
        /// Only the loaded part of the settings: position i holds the settings whose Order is i +
        /// 1. Adding, copying, moving and deleting keep that match.
        /// </summary>
        public ObservableCollection<IndicatorViewModel> Indicators
        {
            get => indicators;
            set
            {
                if (object.Equals(Indicators, value))
                {
                    return;
                }

                this.indicators = value;

                this.FirePropertyChanged(nameof(ShowLastCollectionItemCommand));
                this.FirePropertyChanged(nameof(RefreshIndicatorsCommand));
                FirePropertyChanged(nameof(Indicators));
            }
        }

        public bool IsRefreshing
        {
            get => this.isRefreshing;
            set
            {
                if (isRefreshing == value)
                {
                    return;
                }
                this.isRefreshing = value;

                FirePropertyChanged(nameof(IsRefreshing));
            }
        }

        /// <summary>
        /// Each get builds a new Command. The comparison in BackNotification decides whether the
        /// filters chosen in the modal view need saving at all.
        /// </summary>
        public Command FiltersCommand
        {
            get
            {
                return new Command(async () =>
                {
                    var filterView = new SelectFiltersView(FilterService.GetIndicatorGlobalFilters(), true);
                    filterView.BackNotification = () =>
                    {
                        var globalFilters = filterView.ViewModel.Selected.ToList();
                        FilterService.FillIsEmptyDepartment(globalFilters);

                        var currentGlobalFilters = SettingsService.Instance.ApplicationSettings.Server.GlobalFilters;
                        // The counts must match before anything else is compared. If no filters
                        // are saved, the count is null, never equals an int, and the new selection
                        // is always saved.
                        if (globalFilters.Count == currentGlobalFilters?.Count)
                        {
                            bool sameCodes = true;
                            var globalFilterCodes = globalFilters.Select(x => x.Code).ToArray();
                            var currentGlobalFilterCode = currentGlobalFilters.Select(x => x.Code).ToArray();
                            // Every new code must appear among the saved codes.
                            foreach (var code in globalFilterCodes)
                            {
                                if (!currentGlobalFilterCode.Contains(code))
                                {
                                    sameCodes = false;
                                    break;
                                }
                            }

                            if (sameCodes)
                            {
                                var isSame = true;
                                // For each filter the Values lengths must match, with two nulls
                                // counting as equal, and every new value must be among the saved
                                // values. For example, saved A:[1,2] and new A:[2,1] match, so
                                // nothing is saved. New A:[1] differs in length, so it is saved
                                // and everything reloads.
                                foreach (var filter in globalFilters)
                                {
                                    var current = currentGlobalFilters.First(x => x.Code == filter.Code);
                                    if (current.Values?.Length == filter.Values?.Length)
                                    {
                                        foreach (var value in filter.Values)
                                        {
                                            if (current.Values != null && !current.Values.Contains(value))
                                            {
                                                isSame = false;
                                                break;
                                            }
                                        }

                                        if (isSame)
                                        {
                                            continue;
                                        }

                                        break;
                                    }

                                    isSame = false;
                                    break;
                                }

                                if (isSame)
                                {
                                    return;
                                }
                            }
                        }

                        // Reached only when the selection differs. Every loaded indicator reloads
                        // its data with the new filters.
                        FilterService.SaveGlobalFilters(globalFilters);

                        foreach (var indicator in Indicators)
                        {
                            indicator.LoadData();
                        }
                    };
                    await NavigationService.Instance.NavigateModalAsync(filterView);
                });
            }
        }

        public Command AddIndicatorCommand
        {
            get
            {
                return new Command(this.AddIndicator);
            }
        }

        public Command IndicatorViewSettingsCommand
        {
            get
            {
                return new Command(this.IndicatorDisplaySettings);
            }
        }

        /// <summary>
        /// Loads the next two settings into Indicators, after the ones already shown.
        /// </summary>
        public Command ShowLastCollectionItemCommand
        {
            get
            {
                return new Command(() =>
                {
                    this.AddIndicatorsForShow();
                });
            }
        }

        /// <summary>
        /// Clears the refreshing flag, then reloads only the loaded indicators.
        /// </summary>
        public Command RefreshIndicatorsCommand
        {
            get
            {
                return new Command(() =>
                {
                    IsRefreshing = false;
                    FirePropertyChanged(nameof(IsRefreshing));
                    foreach (var item in Indicators)
                    {
                        item.LoadData();
                    }
                });
            }
        }

        private ObservableCollection<IndicatorViewModel> indicators = new ObservableCollection<IndicatorViewModel>();

        /// <summary>
        /// The full ordered settings list. Indicators holds view models for a prefix of it.
        /// </summary>
        private IList<IndicatorSettingsModel> _indicatorSettings;
        private Action toTopCollection;
        private bool isRefreshing;

        public IndicatorsViewModel() : base(true)
        {
            // A null result from the service becomes an empty list, so later calls can use Count,
            // Insert and Remove without checks.
            _indicatorSettings = IndicatorService.GetIndicatorSettings()?.ToList() ?? new List<IndicatorSettingsModel>();

            if (_indicatorSettings != null)
            {
                // Renumbers Order to 1..n from list position, whatever was stored. For example,
                // three settings get 1, 2, 3.
                for (int i = 0; i < _indicatorSettings.Count; i++)
                {
                    _indicatorSettings[i].Order = i + 1;
                }
            }
        }

        public void OnAppearing()
        {
            LoadIndicators();
        }

        public void LoadIndicators()
        {
            // AddIndicatorsForShow skips the ones already shown. A second OnAppearing with 6 of 10
            // shown adds settings 7 to 10 rather than duplicating the first six.
            if (_indicatorSettings?.Count > 0)
            {
                this.AddIndicatorsForShow(true);
            }
            else if (!SettingsService.Instance.ApplicationSettings.Server.DeleteIndicatorManual)
            {
                if (SettingsService.Instance.ApplicationSettings?.Server?.OlapColumns != null)
                {
                    IndicatorService.CreateDemoIndicators();
                    _indicatorSettings = IndicatorService.GetIndicatorSettings()?.ToList();
                    this.AddIndicatorsForShow(true);
                }
            }

            FirePropertyChanged(nameof(Indicators));
        }

        public void DeleteIndicator(Guid id)
        {
            var indicatorSettings = _indicatorSettings.FirstOrDefault(x => x.Id == id);
            if (indicatorSettings == null)
            {
                return;
            }

            _indicatorSettings.Remove(indicatorSettings);
            Indicators.Remove(Indicators.FirstOrDefault(x => x.Settings.Id == id));

            // Orders after the removed one shift down by one. For example, deleting Order 3 of
            // 1..5 leaves four items, and Skip(2) turns the old 4 and 5 into 3 and 4.
            foreach (var item in _indicatorSettings.Skip(indicatorSettings.Order - 1))
            {
                item.Order--;
            }

            // Saves the whole list, because every later Order changed.
            IndicatorService.SaveIndicators(this._indicatorSettings);
        }

        public async void EditIndicator(Guid id)
        {
            var view = new IndicatorSettingsView(_indicatorSettings.FirstOrDefault(x => x.Id == id));
            // The new settings are applied to the matching view model only if it is loaded. They
            // are saved in either case.
            view.BackNotification = () =>
            {
                var indicatorViewModel = Indicators.FirstOrDefault(x => x.Settings.Id == id);
                if (indicatorViewModel != null)
                {
                    indicatorViewModel.SetSettings(view.ViewModel.Settings);
                }

                IndicatorService.SaveIndicator(view.ViewModel.Settings);
            };
            await NavigationService.Instance.NavigateModalAsync(view);
        }

        public void CopyIndicator(Guid id)
        {
            // Copy() gives a separate record. It gets the next Order and a new Id, so it sits
            // right after the original.
            var indicatorSettings = _indicatorSettings.FirstOrDefault(x => x.Id == id)?.Copy();
            if (indicatorSettings == null)
            {
                return;
            }

            indicatorSettings.Order += 1;
            indicatorSettings.Id = Guid.NewGuid();
            // For example, copying Order 2 gives Order 3 at index 2. Skip(3) then moves the old 3,
            // 4 and so on up by one.
            _indicatorSettings.Insert(indicatorSettings.Order - 1, indicatorSettings);

            foreach (var item in _indicatorSettings.Skip(indicatorSettings.Order))
            {
                item.Order++;
            }

            // Inserted at the same index in the visible collection, so position i still matches
            // Order i + 1.
            Indicators.Insert(indicatorSettings.Order - 1, CreateIndicator(indicatorSettings));

            IndicatorService.SaveIndicator(indicatorSettings);

            ToTopCollection?.Invoke();
        }

        public void MoveIndicator(Guid id, DirectionType type)
        {
            if (Indicators.Count == 1)
            {
                return;
            }

            // Moves work by swapping Order with the settings at the target position.
            var current = Indicators.First(x => x.Settings.Id == id);
            var currentSettings = _indicatorSettings.First(x => x.Id == id);
            var newIndex = currentSettings.Order;
            switch (type)
            {
                case DirectionType.Up:
                    // Up and Down jump 2 positions in portrait and 4 in landscape. Left and Right
                    // move 1. For example, Order 5 in portrait moving Up targets 3, while Order 2
                    // would target 0 and the method returns.
                    var offset = DeviceDisplay.MainDisplayInfo.Orientation == DisplayOrientation.Landscape ? 4 : 2;
                    newIndex -= offset;
                    if (newIndex < 1)
                    {
                        return;
                    }

                    break;
                case DirectionType.Dowm:
                    offset = DeviceDisplay.MainDisplayInfo.Orientation == DisplayOrientation.Landscape ? 4 : 2;
                    newIndex += offset;
                    if (newIndex > _indicatorSettings.Count)
                    {
                        return;
                    }

                    break;
                case DirectionType.Left:
                    if (--newIndex <= 0)
                    {
                        return;
                    }

                    break;
                case DirectionType.Right:
                    if (++newIndex > _indicatorSettings.Count)
                    {
                        return;
                    }

                    break;
            }

            var otherMoveSettings = _indicatorSettings.First(x => x.Order == newIndex);
            otherMoveSettings.Order = currentSettings.Order;
            currentSettings.Order = newIndex;

            // Loads more pages until the target position is in Indicators, so its view model can
            // be found below.
            while (Indicators.Count < newIndex)
            {
                AddIndicatorsForShow();
            }

            var otherMove = Indicators.First(x => x.Settings.Id == otherMoveSettings.Id);

            // Re-sorting by Order brings list index and Order back into line after the swap.
            this._indicatorSettings = _indicatorSettings.OrderBy(x => x.Order).ToList();
            // Puts the two view models into each other's slots, matching their new Orders.
            Indicators[currentSettings.Order - 1] = current;
            Indicators[otherMoveSettings.Order - 1] = otherMove;

            IndicatorService.SaveIndicators(this._indicatorSettings);
        }

        public async void IndicatorDisplaySettings()
        {
            var view = new IndicatorViewSettingsView();
            await NavigationService.Instance.NavigateModalAsync(view);

            // A JSON round trip gives a separate snapshot of the current global settings to
            // compare against after the view closes.
            var oldSettings = JsonConvert.DeserializeObject<IndicatorsGlobalSettingsModel>(
                JsonConvert.SerializeObject(
                    IndicatorService.GetIndicatorGlobalSettings()));

            view.BackNotification = () =>
            {
                var newSettings = IndicatorService.GetIndicatorGlobalSettings();
                // Titles update only when LongName or YesterdayHour changed. Data reloads only
                // when YesterdayHour differs from the stored GlobalSettings.
                if (oldSettings?.LongName != newSettings?.LongName || oldSettings?.YesterdayHour != newSettings?.YesterdayHour)
                {
                    foreach (var indicator in Indicators)
                    {
                        indicator.SetTitleHeight(newSettings.LongName);
                        if (GlobalSettings?.YesterdayHour != oldSettings.YesterdayHour)
                        {
                            indicator.UseYesterdayHour = newSettings.YesterdayHour;
                            indicator.LoadData();
                        }
                    }
                }

                // Stored so that indicators created later by CreateIndicator use the new flags.
                GlobalSettings = newSettings;
            };
        }

        public async void AddIndicator()
        {
            var view = new IndicatorSettingsView(new IndicatorSettingsModel
            {
                Id = Guid.NewGuid(),
                Title = string.Empty,
                Order = 1
            });

            view.BackNotification = () =>
            {
                // If the view closes without settings or without a Param, nothing is added.
                if (view.ViewModel.Settings == null || view.ViewModel.Settings.Param == null)
                {
                    return;
                }

                // The new indicator takes position 1, so every existing Order moves up by one.
                foreach (var item in _indicatorSettings)
                {
                    item.Order++;
                }

                _indicatorSettings.Insert(0, view.ViewModel.Settings);

                Indicators.Insert(0, CreateIndicator(view.ViewModel.Settings));

                IndicatorService.SaveIndicator(view.ViewModel.Settings);

                ToTopCollection?.Invoke();
            };
            await NavigationService.Instance.NavigateModalAsync(view);
        }

        public void AddIndicatorsForShow(bool init = false)
        {
            // Continues from the number already shown, taking 6 on init and 2 otherwise. For
            // example, with 10 settings and 6 shown, settings 7 and 8 are added.
            var indicatorModels = this._indicatorSettings.Skip(Indicators?.Count ?? 0).Take(init ? 6 : 2);
            if (Indicators != null)
            {
                foreach (var item in indicatorModels)
                {
                    Indicators.Add(this.CreateIndicator(item));
                }

                return;
            }

            // When Indicators is null, the setter builds the collection and raises its change
            // notifications.
            Indicators = new ObservableCollection<IndicatorViewModel>(indicatorModels.Select(this.CreateIndicator));
        }

        private IndicatorViewModel CreateIndicator(IndicatorSettingsModel settings)
        {
            // Each indicator gets the current period, the display flags and this class's methods.
            // Its own delete, edit, copy and move actions come back here with its Id.
            return new IndicatorViewModel(new IndicatorViewModelContext
            {
                Settings = settings,
                Period = this.CurrentPeriod,
                UseLongName = GlobalSettings != null && GlobalSettings.LongName,
                UseYesterdayHour = GlobalSettings.YesterdayHour,
                Delete = this.DeleteIndicator,
                Edit = this.EditIndicator,
                Copy = this.CopyIndicator,
                Move = this.MoveIndicator
            });
        }

        protected override void OnChangePeriod()
        {
            // Pushes the new period to the loaded indicators. Ones created later take
            // CurrentPeriod in CreateIndicator.
            foreach (var item in Indicators)
            {
                item.DatePeriod = CurrentPeriod;
            }
        }
    }
}

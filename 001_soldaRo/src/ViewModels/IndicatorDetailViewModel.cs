/*
 * Loads and charts one indicator's values for the current period next to a comparison period:
 * either the previous period of the same kind or the same period a year earlier. LoadData runs
 * GetDataAsync for both ranges at the same time. FillEmptyPoints then adds zero points for missing
 * time slots. Leading zero filler points are trimmed before CurrentData and PreviewData are
 * published. Both GetDataAsync and FillEmptyPoints read ChartSettings.Arange, so the settings and
 * filter dialogs reload data whenever that flag or the filters change. IsVisibleChart hides the
 * chart while loading and while dialogs or the period picker are open.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using soldaRo.Models;
using soldaRo.Models.OlapReport;
using soldaRo.Services;
using soldaRo.Views;
using Xamarin.Forms;

namespace soldaRo.ViewModels
{
    public class IndicatorDetailViewModel : HasPeriodViewModel
    {
        /// <summary>
        /// The indicator being shown; the filter dialog changes its Filters, saves it and reloads.
        /// </summary>
        private readonly IndicatorSettingsModel _indicatorSettings;

        private ChartSettingsModel _chartSettings;
        private IList<ChartDataModel> _currentData;
        private IList<ChartDataModel> _previewData;
        private bool _isVisibleChart;

        public ChartSettingsModel ChartSettings
        {
            get { return _chartSettings; }
            set
            {
                if (Equals(_chartSettings, value))
                {
                    return;
                }

                _chartSettings = value;
                FirePropertyChanged(nameof(ChartSettings));
            }
        }

        /// <summary>
        /// Each get builds a new Command that hides the chart and opens the settings dialog
        /// modally.
        /// </summary>
        public Command SettingsCommand
        {
            get
            {
                return new Command(async () =>
                {
                    IsVisibleChart = false;
                    var view = new ChartSettingsView(_indicatorSettings.Param.IsPercent);
                    view.BackNotification = () =>
                    {
                        var settings = SettingsService.Instance.GetChartSettings();
                        if (settings.Arange != ChartSettings.Arange ||
                            settings.ColumnType != ChartSettings.ColumnType ||
                            settings.Use3D != ChartSettings.Use3D ||
                            settings.UseAntialias != ChartSettings.UseAntialias)
                        {
                            var reload = ChartSettings.Arange;
                            // Assigned before LoadData, because the reload reads
                            // ChartSettings.Arange.
                            ChartSettings = settings;
                            if (reload != ChartSettings.Arange)
                            {
                                LoadData();
                            }

                            FirePropertyChanged(nameof(ChartSettings));
                        }

                        // Shows the chart again 300 ms later; returning false makes the timer fire
                        // only once.
                        Device.StartTimer(TimeSpan.FromMilliseconds(300), () =>
                        {
                            IsVisibleChart = true;
                            return false;
                        });
                    };

                    await NavigationService.Instance.NavigateModalAsync(view);
                });
            }
        }

        public Command SelectFilterCommand
        {
            get
            {
                return new Command(async () =>
                {
                    IsVisibleChart = false;

                    var view = new SelectFiltersView(_indicatorSettings.Filters, false);
                    view.BackNotification = () =>
                    {
                        // Keeps the chosen filters on the indicator and saves it before reloading,
                        // so the next fetch uses them.
                        _indicatorSettings.Filters = view.ViewModel.Selected;
                        IndicatorService.SaveIndicator(_indicatorSettings);
                        LoadData();
                    };

                    await NavigationService.Instance.NavigateModalAsync(view);
                });
            }
        }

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
                FirePropertyChanged(nameof(IsVisibleChart));
                FirePropertyChanged(nameof(IsVisibleChart));
            }
        }

        public IList<ChartDataModel> CurrentData
        {
            get { return _currentData; }
            set
            {
                if (Equals(CurrentData, value))
                {
                    return;
                }

                _currentData = value;
                FirePropertyChanged(nameof(CurrentData));
            }
        }

        public IList<ChartDataModel> PreviewData
        {
            get { return _previewData; }
            set
            {
                if (Equals(PreviewData, value))
                {
                    return;
                }

                _previewData = value;
                FirePropertyChanged(nameof(PreviewData));
            }
        }

        /// <summary>
        /// ChartSettings is set before LoadData, since the data fetch reads it.
        /// </summary>
        public IndicatorDetailViewModel(IndicatorSettingsModel indicatorSettings, DateRange dateRange)
            : base(false)
        {
            _indicatorSettings = indicatorSettings;

            ChartSettings = SettingsService.Instance.GetChartSettings();

            Title = indicatorSettings.Title;
            CurrentPeriod = dateRange;
            LoadData();
        }

        /// <summary>
        /// Fetches both series, fills gaps and trims leading filler points. It hides the chart and
        /// sets IsLoading for the duration.
        /// </summary>
        public async void LoadData()
        {
            IsLoading = true;
            IsVisibleChart = false;

            IList<ChartDataModel> previewData = new ChartDataModel[0];
            IList<ChartDataModel> currentData = new ChartDataModel[0];

            // The comparison range is the previous period of the selected kind, or the same range
            // one year back when CompareWithLastYear is on.
            var preview = CurrentPeriod.GetPreviewPeriod(GlobalSettings.Period);
            if (SettingsService.Instance.ApplicationSettings.CompareWithLastYear)
                preview = CurrentPeriod.GetPreviewYear();

            // Both requests run concurrently, and each continuation stores its own result list.
            // ToList gives FillEmptyPoints a fresh list to add to.
            var t1 = GetDataAsync(preview).ContinueWith(x => previewData = x.Result.ToList());
            var t2 = GetDataAsync(CurrentPeriod).ContinueWith(x => currentData = x.Result.ToList());

            await Task.WhenAll(t1, t2);

            // With both series present, leading pairs are dropped while both points at the same
            // index are zero fillers, stopping at the first index where either is real. Example:
            // current [fake 0, fake 0, 5] and preview [fake 0, 3, 4] lose only index 0. Pairing is
            // by index, not by date.
            if (currentData.Count > 0 && previewData.Count > 0)
            {
                currentData = FillEmptyPoints(currentData, CurrentPeriod);
                previewData = FillEmptyPoints(previewData, preview);

                var min = Math.Min(currentData.Count, previewData.Count);
                // min and i are decremented after each removal, so the next pair, which has
                // shifted into index i, is checked.
                for (var i = 0; i < min; i++)
                {
                    if (previewData[i].Fake &&
                        currentData[i].Fake &&
                        currentData[i].Value == 0 &&
                        previewData[i].Value == 0)
                    {
                        currentData.RemoveAt(i);
                        previewData.RemoveAt(i);
                        min--;
                        i--;
                    }
                    else
                    {
                        break;
                    }
                }
            }
            else if (currentData.Count > 0)
            {
                currentData = FillEmptyPoints(currentData, CurrentPeriod);

                for (var i = 0; i < currentData.Count; i++)
                {
                    if (currentData[i].Value == 0 && currentData[i].Fake)
                    {
                        currentData.RemoveAt(i);
                        i--;
                    }
                    else
                    {
                        break;
                    }
                }
            }
            else if (previewData.Count > 0)
            {
                previewData = FillEmptyPoints(previewData, preview);

                for (var i = 0; i < previewData.Count; i++)
                {
                    if (previewData[i].Value == 0 && previewData[i].Fake)
                    {
                        previewData.RemoveAt(i);
                        i--;
                    }
                    else
                    {
                        break;
                    }
                }
            }

            PreviewData = previewData;
            CurrentData = currentData;

            FirePropertyChanged(nameof(PreviewData));
            FirePropertyChanged(nameof(CurrentData));

            IsVisibleChart = true;
            IsLoading = false;
        }

        /// <summary>
        /// Adds a zero point for each missing slot from range.Start up to the date of the last item
        /// in the list as given. Slots are months for year periods, hours for Today and Yesterday,
        /// and days otherwise. Example: Today with points at 09:00 and 12:00 and a start of 00:00
        /// adds 00:00–08:00, 10:00 and 11:00. Lists with zero or one item come back unchanged.
        /// </summary>
        private IList<ChartDataModel> FillEmptyPoints(IList<ChartDataModel> data, DateRange range)
        {
            if (data.Count > 1)
            {
                var delta = TimeSpan.FromDays(1);

                if (GlobalSettings.Period == PeriodType.Today ||
                    GlobalSettings.Period == PeriodType.Yesterday)
                {
                    delta = TimeSpan.FromHours(1);
                }

                if (GlobalSettings.Period == PeriodType.CurrentYear ||
                    GlobalSettings.Period == PeriodType.LastYear)
                {
                    // Month fillers are not marked Fake, so the trimming in LoadData never removes
                    // them.
                    var max = data[data.Count - 1].Date;
                    for (var current = range.Start; current <= max; current = current.AddMonths(1))
                    {
                        if (data.All(x => x.Date != current))
                            data.Add(new ChartDataModel
                            {
                                Date = current,
                                Value = 0,
                                Type = _indicatorSettings.Param.Type
                            });
                    }
                }
                else
                {
                    var max = data[data.Count - 1].Date;
                    for (var current = range.Start; current <= max; current = current.Add(delta))
                    {
                        if (data.All(x => x.Date != current))
                            data.Add(new ChartDataModel
                            {
                                Date = current,
                                Value = 0,
                                Fake = true,
                                Type = _indicatorSettings.Param.Type
                            });
                    }
                }

                // With Arange set, each zero-valued point takes the previous point's value after
                // sorting by date; real zeros are treated the same way. Example: 3, 0, 0, 7
                // becomes 3, 3, 3, 7.
                if (ChartSettings.Arange && data.Count > 1)
                {
                    data = data.OrderBy(x => x.Date).ToList();
                    for (var i = 1; i < data.Count; i++)
                    {
                        if (data[i].Value == 0) data[i].Value = data[i - 1].Value;
                    }
                }

                return data.OrderBy(x => x.Date).ToList();
            }

            return data;
        }

        /// <summary>
        /// Returns an empty array when no period is selected. Otherwise it picks one grouping:
        /// "HourClose" for single days, "OpenDate" for weeks, months and custom ranges longer than
        /// a day, and "Mounth" for years. It requests a sales OLAP report for the indicator's
        /// single parameter and turns each row into a point.
        /// </summary>
        private async Task<ChartDataModel[]> GetDataAsync(DateRange dateRange)
        {
            if (GlobalSettings.Period == null)
            {
                return new ChartDataModel[0];
            }

            var groupBy = "HourClose";
            var periodType = dateRange.GetPeriodType();
            if (GlobalSettings.Period == PeriodType.CurrentWeek ||
                GlobalSettings.Period == PeriodType.LastWeek ||
                GlobalSettings.Period == PeriodType.LastMonth ||
                GlobalSettings.Period == PeriodType.CurrentMonth ||
                (GlobalSettings.Period == PeriodType.Custom &&
                 periodType > DateRange.DateRangePeriodType.Day))
            {
                groupBy = "OpenDate";
            }
            else if (GlobalSettings.Period == PeriodType.LastYear ||
                     GlobalSettings.Period == PeriodType.CurrentYear)
            {
                groupBy = "Mounth";
            }

            var filters = FilterService.GetFilters(_indicatorSettings,
                SettingsService.Instance.ApplicationSettings.Server.GlobalFilters);

            var result = await OlapService.Instance.GetOlapReportAsync(
                dateRange, new[] {_indicatorSettings.Param.Id}, null, new[] {groupBy}, filters, OlapReportType.SALES, false);

            var data = new List<ChartDataModel>(12);
            if (result != null && result.Data != null)
            {
                foreach (var item in result.Data)
                {
                    // A value that fails to parse leaves amount at 0.
                    decimal.TryParse(item[_indicatorSettings.Param.Id], System.Globalization.NumberStyles.Float,
                        System.Globalization.CultureInfo.InvariantCulture, out var amount);

                    var date = DateTime.Now;

                    switch (groupBy)
                    {
                        case "Mounth":
                        {
                            // Only the first space-separated token is used, as the month number in
                            // the range's start year.
                            var mounth = item["Mounth"].Split(' ');
                            date = new DateTime(dateRange.Start.Year, int.Parse(mounth[0]), 1);
                            break;
                        }
                        case "HourClose":
                            date = new DateTime(dateRange.Start.Year, dateRange.Start.Month,
                                dateRange.Start.Day, int.Parse(item["HourClose"]), 0, 0);
                            break;
                        case "OpenDate":
                            // If the text doesn't match "yyyy.MM.dd", TryParseExact sets date to
                            // DateTime.MinValue.
                            DateTime.TryParseExact(item["OpenDate"], "yyyy.MM.dd",
                                System.Globalization.CultureInfo.InvariantCulture,
                                System.Globalization.DateTimeStyles.None, out date);
                            break;
                    }

                    // Percent values are scaled for display, so 0.25 becomes 25.
                    if (_indicatorSettings.Param.IsPercent)
                    {
                        amount *= 100;
                    }

                    data.Add(new ChartDataModel
                    {
                        Date = date,
                        Value = amount,
                        Label = amount.ToString("N"),
                        IsPercent = _indicatorSettings.Param.IsPercent,
                        Type = _indicatorSettings.Param.Type
                    });
                }
            }

            // With Arange set, non-percent values become running totals: 3, 5, 2 becomes 3, 8, 10.
            // The label keeps the row's own value.
            if (ChartSettings.Arange && !_indicatorSettings.Param.IsPercent)
            {
                for (var i = 1; i < data.Count; i++)
                {
                    data[i].Value += data[i - 1].Value;
                }
            }

            return data.ToArray();
        }

        protected override void OnChangePeriod()
        {
            LoadData();
        }

        /// <summary>
        /// Does nothing, so Title keeps the indicator title set in the constructor.
        /// </summary>
        protected override void SetTitle(string title)
        {
        }

        protected override void OnOpenChangePeriod()
        {
            IsVisibleChart = false;
        }

        protected override void OnFinishChangePeriod()
        {
            IsVisibleChart = true;
        }
    }
}

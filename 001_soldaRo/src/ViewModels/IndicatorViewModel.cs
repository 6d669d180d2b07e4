/*
 * Drives one indicator tile. It fetches one OLAP column value for the selected date range and one
 * for a comparison range, then exposes both as formatted strings plus a background color for
 * binding. The constructor, SetSettings, StopMoveCommand and the setters of Settings,
 * GlobalFilters and DatePeriod all lead into LoadData. LoadData runs the two report requests in
 * parallel and raises change notifications only after both finish. A call that arrives while a
 * load is running sets a flag, so one more load runs when the current one ends.
 */
using soldaRo.Models;
using soldaRo.Models.OlapReport;
using soldaRo.Services;
using soldaRo.Views;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace soldaRo.ViewModels
{
    public class IndicatorViewModel: BaseViewModel
    {
        private IndicatorSettingsModel _settings;
        private bool _displayMove;
        private DateRange _datePeriod;
        private bool _loadAgain;

        public bool UseYesterdayHour { get; set; }

        public double HeaderHeight { get; set; }

        public Command OpenDetailViewCommand => new Command(() =>
                                                            {
                                                                NavigationService.Instance.NavigationTo(new IndicatorDetailView(_settings, DatePeriod), false);
                                                            });

        /// <summary>
        /// The command parameter is parsed as an integer and cast to DirectionType, so "1" becomes
        /// (DirectionType)1; a non-numeric parameter throws FormatException. Move receives the
        /// current settings Id.
        /// </summary>
        public Command<string> MoveCommand => new Command<string>((p) => Move?.Invoke(Settings.Id, (DirectionType)int.Parse(p)));

        public Command StopMoveCommand => new Command(() =>
                                                        {
                                                            // Data is reloaded before the move controls are
                                                            // hidden, so the tile shows fresh values once moving
                                                            // stops.
                                                            LoadData();
                                                            DisplayMove = false;
                                                        });

        public Action<Guid> Delete { get; set; }

        public Action<Guid> Edit { get; set; }

        public Action<Guid> Copy { get; set; }

        public Action<Guid, DirectionType> Move { get; set; }

        public bool DisplayMove
        {
            get
            {
                return _displayMove;
            }
            set
            {
                // Assigning the same value raises no notification.
                if (_displayMove == value)
                    return;
                _displayMove = value;
                FirePropertyChanged("DisplayMove");
            }
        }

        public IndicatorSettingsModel Settings
        {
            get
            {
                return _settings;
            }
            set
            {
                if (Equals(_settings, value))
                    return;

                _settings = value;

                Title = value.Title;

                FirePropertyChanged("Title");

                LoadData();
            }
        }

        public IList<FilterModel> GlobalFilters
        {
            // The setter does not store the value. It only reloads when the given list differs
            // from the shared server list, and LoadData reads that shared list either way.
            get { return SettingsService.Instance.ApplicationSettings.Server.GlobalFilters; }
            set
            {
                if (Equals(GlobalFilters, value))
                    return;

                LoadData();
            }
        }

        public DateRange DatePeriod
        {
            set
            {
                // An unchanged period, by default equality, skips the reload.
                if (EqualityComparer<DateRange>.Default.Equals(_datePeriod, value))
                    return;

                _datePeriod = value;

                LoadData();
            }
            get
            {
                return _datePeriod;
            }
        }

        public string PercentStr => _settings?.Param?.IsPercent == true ? " %" : "";

        /// <summary>
        /// Fields are assigned directly rather than through the Settings and DatePeriod setters, so
        /// only the single LoadData call at the end triggers a load.
        /// </summary>
        public IndicatorViewModel(IndicatorViewModelContext modelContext)
        {
            _settings = modelContext.Settings;
            UseYesterdayHour = modelContext.UseYesterdayHour;
            Title = _settings.Title;
            _datePeriod = modelContext.Period;
            Delete = modelContext.Delete;
            Edit = modelContext.Edit;
            Copy = modelContext.Copy;
            Move = modelContext.Move;
            SetTitleHeight(modelContext.UseLongName);
            LoadData();
        }

        /// <summary>
        /// Async void, so callers cannot await it. Request failures are caught below, and the other
        /// outcomes are reported only through property-change notifications.
        /// </summary>
        public async void LoadData()
        {
            // Reentrancy guard: a call during a load is remembered once and replayed when the
            // running load finishes.
            if (IsLoading)
            {
                _loadAgain = true;
                return;
            }

            IsLoading = true;

            // Without a Param there is no column to query. IsLoading is cleared so that later
            // calls are not swallowed by the guard.
            if (_settings?.Param == null)
            {
                IsLoading = false;
                return;
            }

            if (_settings.Filters != null)
            {
                // True when any filter holds at least one non-null value. Filters whose Values is
                // null count as empty.
                HasFilter = _settings.Filters.SelectMany(x => x.Values?.Select(s => s) ?? Enumerable.Empty<FilterItemValueModel>()).Where(x => x != null)
                    .Count() > 0;

                FirePropertyChanged("BgColor");
            }

            OlapReportResultModel currentResult = null;
            // The continuation copies the result into a local. If the request faults, reading
            // x.Result faults the continuation, and Task.WhenAll below then throws.
            Task<OlapReportResultModel> loadCurrentTask = OlapService.Instance.GetOlapReportAsync(
                DatePeriod,
                new[] { _settings.Param.Id },
                filters: FilterService.GetFilters(Settings, GlobalFilters)).ContinueWith(x => currentResult = x.Result);

            OlapReportResultModel previewResult = null;
            // Obtained by a second GetFilters call. The HourClose entry is added to this
            // dictionary, which is used only for the comparison request.
            Dictionary<string, OlapRequestFilterModel> previewFilters = FilterService.GetFilters(Settings, GlobalFilters);
            // For hourly or daily periods, the comparison request is limited to the hours elapsed
            // so far, so a partial current day is matched against the same hours.
            if (UseYesterdayHour &&
                (DatePeriod.GetPeriodType() == DateRange.DateRangePeriodType.Hour ||
                 DatePeriod.GetPeriodType() == DateRange.DateRangePeriodType.Day))
            {
                string[] items;
                if (SettingsService.Instance.ApplicationSettings.Server.CloseHour is null)
                {
                    // No close hour set: hours "00" up to the current hour. At 14:xx this gives
                    // "00".."14", 15 items.
                    items = Enumerable.Range(0, DateTime.Now.Hour + 1).Select(x => x.ToString("D2")).ToArray();
                }
                else
                {
                    if (SettingsService.Instance.ApplicationSettings.Server.CloseHour <= DateTime.Now.Hour)
                    {
                        int closeHour = SettingsService.Instance.ApplicationSettings.Server.CloseHour.Value;
                        // Close hour already reached: from the close hour to now. With CloseHour 6
                        // at 14:xx, Range(6, 9) gives "06".."14".
                        items = Enumerable.Range(closeHour, DateTime.Now.Hour - closeHour + 1).Select(x => x.ToString("D2")).ToArray();
                    }
                    else
                    {
                        // Close hour still ahead: "00" to now, then the close hour to "23". With
                        // CloseHour 22 at 03:xx this gives "00".."03","22","23".
                        items = Enumerable.Range(0, DateTime.Now.Hour + 1).Select(x => x.ToString("D2")).ToArray();
                        items = items.Concat(Enumerable.Range(SettingsService.Instance.ApplicationSettings.Server.CloseHour.Value, 24 - SettingsService.Instance.ApplicationSettings.Server.CloseHour.Value).Select(x => x.ToString("D2"))).ToArray();
                    }
                }

                // Dictionary.Add throws ArgumentException if the filters already contain an
                // "HourClose" key.
                previewFilters.Add("HourClose", FilterService.CreateFilter(items, false));
            }

            // The comparison range is the preceding period by default, or the same period a year
            // earlier when CompareWithLastYear is set.
            DateRange previewRange = DatePeriod.GetPreviewPeriod();
            if (SettingsService.Instance.ApplicationSettings.CompareWithLastYear)
            {
                previewRange = DatePeriod.GetPreviewYear();
            }


            Task<OlapReportResultModel> loadPreviewTask = OlapService.Instance.GetOlapReportAsync(
                previewRange,
                new[] { _settings.Param.Id },
                filters: previewFilters).ContinueWith(x => previewResult = x.Result);

            // If either request fails, loading ends here. CurrentPeriod and PreviewPeriod keep
            // their old values and no notifications are raised.
            try
            {
                await Task.WhenAll(loadCurrentTask, loadPreviewTask);
            }
            catch (Exception)
            {
                IsLoading = false;
                return;
            }

            // The value is read from the first row under the column Id and parsed with invariant
            // culture. Percent columns are scaled, so "0.125" becomes 12.5. Empty or unparsable
            // results become 0.
            if (currentResult != null && currentResult.Data.Count > 0 && currentResult.Data[0].Count > 0)
            {
                if (decimal.TryParse(currentResult.Data[0][_settings.Param.Id], NumberStyles.Float, CultureInfo.InvariantCulture, out decimal res))
                {
                    CurrentPeriod = _settings.Param.IsPercent ? res * 100 : res;
                }
                else
                {
                    CurrentPeriod = 0;
                }
            }
            else
            {
                CurrentPeriod = 0;
            }

            if (previewResult != null && previewResult.Data.Count > 0 && previewResult.Data[0].Count > 0)
            {
                if (decimal.TryParse(previewResult.Data[0][_settings.Param.Id], NumberStyles.Float, CultureInfo.InvariantCulture, out decimal res))
                {
                    PreviewPeriod = _settings.Param.IsPercent ? res * 100 : res;
                }
                else
                {
                    PreviewPeriod = 0;
                }
            }
            else
            {
                PreviewPeriod = 0;
            }

            // A Param with no Type is replaced by the matching server OLAP column, so
            // GetStringValue can see its Type. If no column matches, Param becomes null and later
            // loads exit at the Param check.
            if (string.IsNullOrEmpty(Settings.Param.Type))
            {
                Settings.Param = SettingsService.Instance.ApplicationSettings.Server.OlapColumns
                    .FirstOrDefault(x => x.Id == Settings.Param.Id);
            }

            // PreviewPeriod and CurrentPeriod are plain auto-properties, so the bound values are
            // announced together here, after both are set.
            FirePropertyChanged("PreviewPeriod");
            FirePropertyChanged("CurrentPeriod");
            FirePropertyChanged("BgColor");
            FirePropertyChanged("PercentStr");
            FirePropertyChanged("DisplayCurrentValue");
            FirePropertyChanged("DisplayPreviewValue");
            IsLoading = false;
            // Replays at most one queued request. Any calls made during that load queue again.
            if (_loadAgain)
            {
                _loadAgain = false;
                LoadData();
            }
        }

        public bool HasFilter { get; set; }

        public Color BgColor
        {
            get
            {
                // Filtered tiles get a faint green tint and unfiltered tiles a faint black one,
                // both at alpha 0.09.
                return HasFilter ? Color.FromRgba(0.0, 1.0, 0.0, 0.09) : Color.FromRgba(0.0, 0.0, 0.0, 0.09);
            }
        }

        public decimal PreviewPeriod { get; set; }

        public decimal CurrentPeriod { get; set; }

        public string DisplayCurrentValue => GetStringValue(CurrentPeriod);

        public string DisplayPreviewValue => GetStringValue(PreviewPeriod);

        public void SetTitleHeight(bool isLong)
        {
            // 80 for long names, 60 otherwise. The auto-property raises nothing, so the
            // notification is fired by hand.
            HeaderHeight = isLong ? 80 : 60;
            FirePropertyChanged("HeaderHeight");
        }

        /// <summary>
        /// A new map is built on each read, replacing icon_color with white.
        /// </summary>
        public Dictionary<string, string> ReplaceImageMap => new Dictionary<string, string> { { "icon_color", "#fff" } };

        /// <summary>
        /// Unlike the Settings setter, there is no equality check, so this always reloads, even for
        /// the same instance.
        /// </summary>
        public void SetSettings(IndicatorSettingsModel settings)
        {
            _settings = settings;

            Title = settings.Title;

            FirePropertyChanged("Title");

            LoadData();
        }

        private string GetStringValue(decimal? value)
        {
            if (Settings?.Param?.Type == "DURATION_IN_SECONDS")
            {
                // The integer cast comes before the division, so hours are total hours and can
                // exceed 23. 3725 gives "01" plus "02:05", which is "01:02:05", and 90000 gives
                // "25:00:00". Fractional seconds are truncated.
                return value.HasValue ? $@"{(int)value.Value / 3600:D2}:{TimeSpan.FromSeconds((int)value.Value):mm\:ss}" : "00:00:00";
            }
            // Other types use N2 in the current culture; 1234.5 becomes "1,234.50" under en-US.
            return value?.ToString("N2");
        }
    }
}

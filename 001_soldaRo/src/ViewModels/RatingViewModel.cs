/*
 * Backs one rating card by holding its settings and date period, fetching current-period and
 * previous-period rows through RatingsService, and exposing the first row of each as name, value,
 * percent and progress for binding. Changes to Settings, DatePeriod or GlobalFilters, and period
 * changes reported by the base class, all go through LoadData. LoadData uses IsLoading and a
 * replay flag so that loads never overlap. Delete, Edit, Copy and Move are callbacks supplied by
 * the constructor context; within this class only Move is called, from MoveCommand, with the
 * settings Id. The fetched lists are kept so that OpenDetailViewCommand can open a detail view
 * without fetching again.
 */
using soldaRo.Models;
using soldaRo.Services;
using soldaRo.Views;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace soldaRo.ViewModels
{
    public class RatingViewModel : HasPeriodViewModel
    {
        /// <summary>
        /// Inverts Settings.Param.IsPercent and reads through Settings on every get, so the
        /// Settings setter re-raises this name whenever the settings object is replaced.
        /// </summary>
        public bool VisiblePercent
        {
            get => !Settings.Param.IsPercent;
        }

        private RatingSettingsModel _settings;
        private bool _useYesterdayHour;
        /// <summary>
        /// Previous-period and current-period rows from the last successful load, taken from
        /// list[1] and list[0] of the service result and handed to the detail view as they are.
        /// </summary>
        private IList<RatingDetailItemModel> _previewItems;
        private IList<RatingDetailItemModel> _currentItems;
        /// <summary>
        /// Set when LoadData is called while a load is running. The running load then reruns once
        /// at its end, so several calls during one load collapse into a single extra reload.
        /// </summary>
        private bool _loadAgain;

        public bool UseYesterdayHour
        {
            get => _useYesterdayHour; set
            {
                if (_useYesterdayHour == value)
                    return;

                _useYesterdayHour = value; FirePropertyChanged();
            }
        }

        private Action _animateOpenSum;

        /// <summary>
        /// Animation hook supplied by the view. ToggleSumInformationCommand calls it before
        /// flipping IsOpenSum, and a change re-raises that command because its getter builds a new
        /// Command on every read.
        /// </summary>
        public Action AnimateOpenSum
        {
            get => _animateOpenSum;
            set
            {
                if (Equals(_animateOpenSum, value)) return;
                _animateOpenSum = value;
                FirePropertyChanged(nameof(ToggleSumInformationCommand));
                FirePropertyChanged(nameof(AnimateOpenSum));
            }
        }

        private bool _sortByDesc;

        public bool SortByDesc
        {
            get => _sortByDesc;
            set
            {
                if (_sortByDesc == value) return;
                _sortByDesc = value;
                FirePropertyChanged();
            }
        }

        /// <summary>
        /// A new Command is built on each read. The fields are read inside the lambda, so the
        /// detail view gets whatever lists were loaded when it runs; before any load has finished
        /// they are null.
        /// </summary>
        public Command OpenDetailViewCommand => new Command(() =>
        {
             RatingDetailView view = new RatingDetailView(new RatingDetailContextModel
            {
                PreviewItems = _previewItems,
                CurrentItems = _currentItems,
                Settings = _settings,
                CurrentPeriod = DatePeriod
            });
            NavigationService.Instance.NavigationTo(view);
        });

        /// <summary>
        /// The view's animation runs first, then IsOpenSum flips. Closing is delayed by 250 ms so
        /// the open state stays bound while the close animation plays; opening takes effect at
        /// once.
        /// </summary>
        public Command ToggleSumInformationCommand => new Command(() =>
        {
            AnimateOpenSum?.Invoke();

            if (IsOpenSum)
            {
                // Returning false from the callback stops the timer after its single tick.
                Device.StartTimer(TimeSpan.FromMilliseconds(250), () =>
                {
                    IsOpenSum = false; 
                    FirePropertyChanged(nameof(IsOpenSum));
                    return false;
                });
            }
            else
            {
                IsOpenSum = true;
                FirePropertyChanged(nameof(IsOpenSum));
            }
        });

        private Action<Guid> _delete;

        /// <summary>
        /// The parameter is a numeric string cast to DirectionType, for example "1" becomes
        /// (DirectionType)1. A non-numeric string throws from int.Parse, and the call does nothing
        /// when no Move callback is set.
        /// </summary>
        public Command<string> MoveCommand => new Command<string>(p =>
        {
            Move?.Invoke(Settings.Id, (DirectionType)int.Parse(p));
        });

        public Command StopMoveCommand => new Command(() =>
        {
            // Only hides the move controls; the Move callback is not invoked here.
            DisplayMove = false;
        });

        public Action<Guid> Delete
        {
            get => _delete;
            set
            {
                if (Equals(Delete, value)) return;
                _delete = value;
                FirePropertyChanged();
            }
        }

        private Action<Guid> _edit;

        public Action<Guid> Edit
        {
            get => _edit;
            set
            {
                if (Equals(Edit, value)) return;
                _edit = value;
                FirePropertyChanged();
            }
        }

        private Action<Guid> _copy;

        public Action<Guid> Copy
        {
            get => _copy;
            set
            {
                if (Equals(Copy, value)) return;
                _copy = value;
                FirePropertyChanged();
            }
        }

        private Action<Guid, DirectionType> _move;

        public Action<Guid, DirectionType> Move
        {
            get => _move;
            set
            {
                if (Equals(Move, value)) return;
                _move = value;
                FirePropertyChanged(nameof(MoveCommand));
                FirePropertyChanged();
            }
        }

        private bool _displayMove;

        public bool DisplayMove
        {
            get => _displayMove;
            set
            {
                if (_displayMove == value) return;

                _displayMove = value;
                FirePropertyChanged();
                FirePropertyChanged(nameof(DisplayMove));
            }
        }

        /// <summary>
        /// Replacing the settings re-raises every binding that reads through Settings (percent
        /// visibility, formatted values, commands), copies the title, and reloads. SetSettings
        /// swaps the field without most of these notifications.
        /// </summary>
        public RatingSettingsModel Settings
        {
            get => _settings;
            set
            {
                if (Equals(_settings, value))
                    return;

                _settings = value;
                FirePropertyChanged(nameof(VisiblePercent));
                FirePropertyChanged(nameof(OpenDetailViewCommand));
                FirePropertyChanged(nameof(MoveCommand));
                FirePropertyChanged(nameof(DisplayCurrentValue));
                FirePropertyChanged(nameof(DisplayPreviewValue));
                FirePropertyChanged();
                Title = value.Title;
                FirePropertyChanged(nameof(Title));
                LoadData();
            }
        }

        /// <summary>
        /// There is no backing field: the getter asks RatingsService every time. The incoming list
        /// is not stored, so a differing value only triggers a reload, which reads the service
        /// again, and a change notification.
        /// </summary>
        public IList<FilterModel> GlobalFilters
        {
            get => RatingsService.GetGlobalFilters();
            set
            {
                if (Equals(GlobalFilters, value))
                    return;

                LoadData();
                FirePropertyChanged();
            }
        }

        private DateRange _datePeriod;

        public DateRange DatePeriod
        {
            set
            {
                // Periods are compared with the default equality comparer, so assigning an equal
                // range neither notifies nor reloads.
                if (EqualityComparer<DateRange>.Default.Equals(_datePeriod, value)) return;

                _datePeriod = value;
                FirePropertyChanged();
                FirePropertyChanged(nameof(DatePeriod));
                LoadData();
            }
            get => _datePeriod;
        }

        /// <summary>
        /// The settings and period are written to their fields directly, which bypasses the
        /// Settings and DatePeriod setters that would each call LoadData. The one load then runs at
        /// the end, once all callbacks and flags are in place.
        /// </summary>
        public RatingViewModel(RatingViewModelContext modelContext) : base(true)
        {
            _settings = modelContext.Settings;
            UseYesterdayHour = modelContext.UseYesterdayHour;
            Title = _settings.Title;
            _datePeriod = modelContext.Period;
            Delete = modelContext.Delete;
            Edit = modelContext.Edit;
            Copy = modelContext.Copy;
            Move = modelContext.Move;
            SortByDesc = modelContext.SortByDesc;
            LoadData();
        }

        /// <summary>
        /// Fetches data for Settings, DatePeriod and GlobalFilters, then fills the summary
        /// properties. Callers cannot await this method. If the fetch throws, IsLoading is cleared
        /// and the method returns, leaving the shown values and the replay flag as they were.
        /// </summary>
        public async void LoadData()
        {
            if (IsLoading)
            {
                _loadAgain = true;
                return;
            }

            IsLoading = true;

            if (Settings.Filters != null)
            {
                // A filter with null Values counts as empty, and null entries are skipped. For
                // example, one filter with Values null and one with a single value gives a count
                // of 1, so HasFilter is true.
                HasFilter = Settings.Filters.SelectMany(x => x.Values?.Select(s => s) ?? Enumerable.Empty<FilterItemValueModel>())
                    .Where(x => x != null).Count() > 0;

                FirePropertyChanged(nameof(BgColor));
            }

            IList<IList<RatingDetailItemModel>> list;
            try
            {
                list = await RatingsService.GetRatingDataAsync(Settings, DatePeriod, GlobalFilters);
            }
            catch (Exception)
            {
                IsLoading = false;
                return;
            }

            // The service result holds the current period at index 0 and the previous period at
            // index 1.
            _currentItems = list[0];
            _previewItems = list[1];
            // Only the first row of each list feeds the summary. An empty current list clears all
            // six values even if previous rows exist. A non-empty current list with no previous
            // row leaves the previous-period values from the last load in place.
            if (_currentItems.Count > 0)
            {
                RatingDetailItemModel previewValue = _previewItems.FirstOrDefault();
                if (previewValue != null)
                {
                    PreviewPeriodPercent = previewValue.Percent;
                    PreviewPeriodValue = previewValue.Value;
                    PreviewName = previewValue.Name;
                }

                RatingDetailItemModel currentValue = _currentItems.FirstOrDefault();
                if (currentValue != null)
                {
                    CurrentName = currentValue.Name;
                    CurrentPeriodPercent = currentValue.Percent;
                    CurrentPeriodValue = currentValue.Value;
                }
            }
            else
            {
                PreviewPeriodPercent = null;
                PreviewPeriodValue = null;
                PreviewName = null;
                CurrentName = null;
                CurrentPeriodPercent = null;
                CurrentPeriodValue = null;
            }

            // A parameter without a Type is replaced by the server OLAP column with the same Id,
            // so GetStringValue can see its type. If no column matches, Param becomes null.
            if (string.IsNullOrEmpty(Settings.Param.Type))
            {
                Settings.Param = SettingsService.Instance.ApplicationSettings.Server.OlapColumns
                    .FirstOrDefault(x => x.Id == Settings.Param.Id);
            }

            // These are raised again even though the setters raise most of them. The formatted
            // values depend on Param.Type, which may have just been resolved without any value
            // changing.
            FirePropertyChanged(nameof(PreviewName));
            FirePropertyChanged(nameof(PreviewPeriodPercent));
            FirePropertyChanged(nameof(PreviewPeriodValue));
            FirePropertyChanged(nameof(PreviewPeriodProgress));
            FirePropertyChanged(nameof(DisplayPreviewValue));

            FirePropertyChanged(nameof(CurrentName));
            FirePropertyChanged(nameof(CurrentPeriodPercent));
            FirePropertyChanged(nameof(CurrentPeriodValue));
            FirePropertyChanged(nameof(CurrentPeriodProgress));
            FirePropertyChanged(nameof(DisplayCurrentValue));

            // IsLoading is cleared before the replay check so that the recursive call runs instead
            // of being queued again.
            IsLoading = false;
            if (_loadAgain)
            {
                _loadAgain = false;
                LoadData();
            }
        }

        /// <summary>
        /// Period changes reported by the base class reload the data as well.
        /// </summary>
        protected override void OnChangePeriod()
        {
            LoadData();
        }

        private bool _hasFilter;

        public bool HasFilter
        {
            get => _hasFilter; set
            {
                if (_hasFilter == value)
                    return;

                _hasFilter = value;
                FirePropertyChanged(nameof(BgColor));
                FirePropertyChanged(nameof(HasFilter));
            }
        }

        public Color BgColor
        {
            // A green tint at 9% alpha when any filter value is set, and a black tint at the same
            // alpha otherwise.
            get => HasFilter ? Color.FromRgba(0, 1, 0, 0.09) : Color.FromRgba(0, 0, 0, 0.09);
        }

        private string _previewName;

        public string PreviewName
        {
            get => _previewName; set
            {
                if (string.Equals(_previewName, value, StringComparison.Ordinal))
                    return;

                _previewName = value;
                FirePropertyChanged();
            }
        }

        private double? _previewPeriodPercent;

        public double? PreviewPeriodPercent
        {
            get => _previewPeriodPercent; set
            {
                if (_previewPeriodPercent == value)
                    return;

                _previewPeriodPercent = value;
                FirePropertyChanged(nameof(PreviewPeriodProgress));
                FirePropertyChanged();
            }
        }

        private decimal? _previewPeriodValue;

        public decimal? PreviewPeriodValue
        {
            get => _previewPeriodValue; set
            {
                if (_previewPeriodValue == value)
                    return;

                _previewPeriodValue = value;
                FirePropertyChanged(nameof(DisplayPreviewValue));
                FirePropertyChanged();
            }
        }

        /// <summary>
        /// Percent is on a 0 to 100 scale and progress is the 0 to 1 fraction, so 45 gives 0.45; a
        /// null percent gives a null progress.
        /// </summary>
        public double? PreviewPeriodProgress => PreviewPeriodPercent / 100;

        private double? _currentPeriodPercent;

        public double? CurrentPeriodPercent
        {
            get => _currentPeriodPercent; set
            {
                if (_currentPeriodPercent == value)
                    return;

                _currentPeriodPercent = value;
                FirePropertyChanged(nameof(CurrentPeriodProgress));
                FirePropertyChanged();
            }
        }

        private decimal? _currentPeriodValue;

        public decimal? CurrentPeriodValue
        {
            get => _currentPeriodValue; set
            {
                if (_currentPeriodValue == value)
                    return;

                _currentPeriodValue = value;
                FirePropertyChanged(nameof(DisplayCurrentValue));
                FirePropertyChanged();
            }
        }

        /// <summary>
        /// Both are formatted by GetStringValue, which depends on Settings.Param.Type, so they must
        /// be re-raised whenever the settings or Param change.
        /// </summary>
        public string DisplayCurrentValue => GetStringValue(CurrentPeriodValue);
        public string DisplayPreviewValue => GetStringValue(PreviewPeriodValue);

        /// <summary>
        /// Same scaling as PreviewPeriodProgress: a CurrentPeriodPercent of 80 gives 0.8.
        /// </summary>
        public double? CurrentPeriodProgress => CurrentPeriodPercent / 100;

        private string _currentName;

        public string CurrentName
        {
            get => _currentName; set
            {
                if (string.Equals(_currentName, value, StringComparison.Ordinal))
                    return;

                _currentName = value;
                FirePropertyChanged();
            }
        }

        private bool _isOpenSum;

        public bool IsOpenSum
        {
            get => _isOpenSum; set
            {
                if (_isOpenSum == value)
                    return;

                _isOpenSum = value;
                FirePropertyChanged(nameof(ToggleSumInformationCommand));
                FirePropertyChanged(nameof(IsOpenSum));
            }
        }

        /// <summary>
        /// A new dictionary is built on each read, mapping the key icon_color to white (#fff).
        /// </summary>
        public Dictionary<string, string> ReplaceImageMap => new Dictionary<string, string>
        {
            { "icon_color", "#fff" }
        };

        /// <summary>
        /// Swaps in the new settings and reloads, announcing only Title. Bindings such as
        /// VisiblePercent and the formatted values are refreshed only if LoadData re-raises them.
        /// </summary>
        public void SetSettings(RatingSettingsModel settings)
        {
            _settings = settings;
            Title = settings.Title;

            FirePropertyChanged(nameof(Title));
            LoadData();
        }

        /// <summary>
        /// DURATION_IN_SECONDS values are shown as hours:minutes:seconds, with hours not wrapping
        /// at 24 and fractional seconds dropped by the int cast. For example, 90061 gives 25:01:01,
        /// since 90061 / 3600 is 25 and the remainder is 1 minute 1 second. A null duration shows
        /// 00:00:00.
        /// </summary>
        private string GetStringValue(decimal? value)
        {
            if (Settings?.Param?.Type == "DURATION_IN_SECONDS")
            {
                if (value != null)
                    return $@"{(int)value.Value / 3600:D2}:{TimeSpan.FromSeconds((int)value.Value):mm\:ss}";
                else return "00:00:00";
            }
            else
            {
                // Any other type keeps null as null and otherwise uses "N2", which gives two
                // decimals with group separators in the current culture.
                if (!value.HasValue)
                    return null;
                return value.Value.ToString("N2");
            }
        }
    }
}

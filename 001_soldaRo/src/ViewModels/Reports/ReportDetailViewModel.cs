/*
 * Drives a Syncfusion data grid that shows an OLAP report built from stored report settings. The
 * constructor builds grid columns from the settings' group and sum fields, then starts LoadData,
 * which asks OlapService for rows and turns sum values into doubles. Changing the period, the
 * filters or the settings reloads the data, and a settings change also rebuilds the columns and
 * their widths. Column widths follow the grid's size, but they are held back while the grid
 * scrolls and are applied once it stops, through the shared _isScrolling and _widthsPending flags.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using soldaRo.Models;
using soldaRo.Models.OlapReport;
using soldaRo.Models.Report;
using soldaRo.Services;
using soldaRo.Views;
using PropertyChanged;
using Syncfusion.SfDataGrid.XForms;
using Xamarin.Forms;

namespace soldaRo.ViewModels.Reports
{
    // Таблица OLAP-отчета: строки по полям группировки, колонки групп и сумм
    public class ReportDetailViewModel : HasPeriodViewModel
    {
        private readonly SfDataGrid _grid;
        private ReportSettingsModel _settings;
        private IList<Dictionary<string, object>> _data;
        /// <summary>
        /// Counts LoadData calls so that only the latest request publishes its rows; an older
        /// request that finishes later is dropped.
        /// </summary>
        private int _loadNumber;
        /// <summary>
        /// Holds the last positive width reported by OnSizeChanged; until one arrives it stays zero
        /// and the grid's own Width is used instead.
        /// </summary>
        private double _width;
        private bool _isScrolling;
        /// <summary>
        /// Set when a width update arrives during scrolling, so that Grid_ScrollStateChanged
        /// reapplies every width once the grid is idle.
        /// </summary>
        private bool _widthsPending;

        public ReportSettingsModel Settings
        {
            get => _settings;
            set
            {
                if (Equals(_settings, value)) return;
                _settings = value;
                FirePropertyChanged(nameof(Settings));
            }
        }

        // Строки таблицы: ключ - Id поля OLAP, суммы числами
        public IList<Dictionary<string, object>> Data
        {
            get => _data;
            set
            {
                if (Equals(_data, value)) return;
                _data = value;
                FirePropertyChanged(nameof(Data));
            }
        }

        /// <summary>
        /// A new dictionary is built on every read; it maps the icon_color placeholder to #e1e1e1,
        /// as the toolbar icons in the Telegram bot views do.
        /// </summary>
        public Dictionary<string, string> ReplaceMap => new Dictionary<string, string>
        {
            {"icon_color", "#e1e1e1"}
        };

        /// <summary>
        /// A new Command is created on every read. When the filter page returns, its chosen filters
        /// replace the settings' filters, the settings are saved and the report reloads; a null
        /// filter list is passed as an empty one.
        /// </summary>
        public Command OpenFiltersCommand => new Command(() =>
        {
            var view = new ReportSelectFiltersView(Settings.Filters ?? new List<FilterModel>(), Settings.ReportType, CurrentPeriod);
            view.BackNotification = () =>
            {
                Settings.Filters = view.ViewModel.Filters.Select(x => x.Filter).ToList();
                ReportService.Save(Settings);
                LoadData();
            };
            NavigationService.Instance.NavigationTo(view, false);
        });

        /// <summary>
        /// On return, Settings is announced again and saved, and the columns are rebuilt before
        /// they are resized, because UpdateColumnsWidths only touches columns that already exist.
        /// The data is then reloaded for the new fields.
        /// </summary>
        public Command OpenSettingsCommand => new Command(() =>
        {
            var view = new ReportSettingsView(Settings, false, CurrentPeriod);
            view.BackNotification = () =>
            {
                FirePropertyChanged(nameof(Settings));
                ReportService.Save(Settings);
                CreateTableColumns();
                UpdateColumnsWidths(true, true);
                LoadData();
            };
            NavigationService.Instance.NavigationTo(view, false);
        });

        /// <summary>
        /// Data starts as an empty list so the grid has a source before the first load finishes;
        /// the columns are built before LoadData because column auto-generation is switched off
        /// there.
        /// </summary>
        public ReportDetailViewModel(ReportSettingsModel settings, SfDataGrid grid, DateRange dateRange)
            : base(false)
        {
            _grid = grid;
            Settings = settings;
            CurrentPeriod = dateRange;
            Data = new List<Dictionary<string, object>>();
            CreateTableColumns();
            LoadData();
        }

        /// <summary>
        /// A new period needs only new rows; the columns depend on the settings, not on the period.
        /// </summary>
        protected override void OnChangePeriod()
        {
            LoadData();
        }

        // Колонки: сначала поля группировки, затем суммы; группировка по всем полям, кроме последнего
        public void CreateTableColumns()
        {
            // Auto-generation is off, so the grid shows only these columns, keyed by field Id just
            // like the rows from CreateRow.
            _grid.AutoGenerateColumns = false;
            _grid.Columns.Clear();
            _grid.GroupColumnDescriptions.Clear();

            var groups = GetFields(Settings.Groups);
            foreach (var field in groups)
            {
                _grid.Columns.Add(new GridTextColumn { MappingName = field.Id, HeaderText = GetFieldName(field) });
            }
            foreach (var field in GetFields(Settings.Summary))
            {
                // Percent fields use P2 (0.1234 shows as 12.34%), INTEGER fields use N0, and all
                // others use N2.
                _grid.Columns.Add(new GridNumericColumn
                {
                    MappingName = field.Id,
                    HeaderText = GetFieldName(field),
                    Format = field.IsPercent ? "P2" : field.Type == "INTEGER" ? "N0" : "N2"
                });
            }
            // With groups A, B and C the grid groups by A and then B, and C stays a plain column.
            // With one group nothing is grouped, and with none Take(-1) yields nothing, so the
            // grid stays flat.
            foreach (var field in groups.Take(groups.Count - 1))
            {
                _grid.GroupColumnDescriptions.Add(new GroupColumnDescription { ColumnName = field.Id });
            }
        }

        // Ширина колонок групп и/или сумм: четыре колонки на экран, как в ReportDetailView.OnSizeAllocated
        public void UpdateColumnsWidths(bool groups, bool sums)
        {
            // Prefers the width from OnSizeChanged, falls back to the grid's Width, and changes
            // nothing while neither is positive.
            var width = _width > 0 ? _width : _grid.Width;
            if (width <= 0)
            {
                return;
            }
            if (_isScrolling)
            {
                _widthsPending = true;
                return;
            }

            // 25 units are set aside before the width is split four ways; for example, a width of
            // 411 gives (411 - 25) / 4 = 96.5 per column.
            var columnWidth = (width - 25) / 4;
            foreach (var column in _grid.Columns)
            {
                // Numeric columns count as sums and all others as groups; only the requested kind
                // of column is resized.
                if (column is GridNumericColumn ? sums : groups)
                {
                    column.Width = columnWidth;
                }
            }
        }

        // Во время прокрутки ширины не меняем, применяем после остановки
        public void Grid_ScrollStateChanged(object sender, ScrollStateChangedEventArgs e)
        {
            // Any state other than Idle counts as scrolling. A deferred update resizes both kinds
            // of column, whatever was asked for when it was deferred.
            _isScrolling = e.ScrollState != ScrollState.Idle;
            if (!_isScrolling && _widthsPending)
            {
                _widthsPending = false;
                UpdateColumnsWidths(true, true);
            }
        }

        /// <summary>
        /// Only positive widths are kept, so a sender that is not yet laid out leaves the last
        /// known width in place.
        /// </summary>
        [SuppressPropertyChangedWarnings]
        public void OnSizeChanged(object sender, EventArgs e)
        {
            if (sender is VisualElement element && element.Width > 0)
            {
                _width = element.Width;
                UpdateColumnsWidths(true, true);
            }
        }

        /// <summary>
        /// This is async void, so callers cannot await it. Request errors are caught here and shown
        /// as an alert, and after a failure or a null result the grid receives an empty list.
        /// </summary>
        private async void LoadData()
        {
            var loadNumber = ++_loadNumber;
            IsLoading = true;
            IList<Dictionary<string, object>> data = new List<Dictionary<string, object>>();
            try
            {
                var sums = GetFields(Settings.Summary);
                // Sum Ids and group Ids are sent in the same Order-sorted sequence as the grid
                // columns; a null filter list is sent as empty.
                var result = await OlapService.Instance.GetOlapReportAsync(
                    CurrentPeriod,
                    sums.Select(x => x.Id).ToArray(),
                    null,
                    GetFields(Settings.Groups).Select(x => x.Id).ToArray(),
                    FilterService.CreateReportFilters(Settings.Filters ?? new List<FilterModel>()),
                    Settings.ReportType);
                if (result?.Data != null)
                {
                    data = result.Data.Select(x => CreateRow(x, sums)).ToList();
                }
            }
            catch (Exception ex)
            {
                // The alert is posted to the main thread, and the method carries on below, still
                // publishing the empty data.
                Device.BeginInvokeOnMainThread(async () => await NavigationService.Instance.DisplayAlertAsync("", ex.Message));
            }

            // A newer LoadData started while this one was awaiting. For example, if loads 1 and 2
            // run and 1 finishes last, 1 != 2, so its rows are dropped and IsLoading is left for
            // load 2 to clear.
            if (loadNumber != _loadNumber)
            {
                return;
            }
            Data = data;
            IsLoading = false;
        }

        /// <summary>
        /// Converts one server row. Values of sum fields become doubles parsed with the invariant
        /// culture, so "1234.5" gives 1234.5 on any device, and text that fails to parse becomes 0.
        /// Every other value goes through LocalizationService.
        /// </summary>
        private static Dictionary<string, object> CreateRow(Dictionary<string, string> row, IList<OlapFieldModel> sums)
        {
            var result = new Dictionary<string, object>();
            foreach (var pair in row)
            {
                if (sums.Any(x => x.Id == pair.Key))
                {
                    double.TryParse(pair.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out var value);
                    result[pair.Key] = value;
                }
                else
                {
                    result[pair.Key] = LocalizationService.Instance.GetLocalization(pair.Value);
                }
            }
            return result;
        }

        /// <summary>
        /// Sorts the wrappers by Order, drops entries without a field, and returns an empty list
        /// for null input, so callers can iterate without checks.
        /// </summary>
        private static IList<OlapFieldModel> GetFields(IList<ReportFieldWrapper> fields)
        {
            return fields?.OrderBy(x => x.Order).Select(x => x.Field).Where(x => x != null).ToList() ?? new List<OlapFieldModel>();
        }

        // Название поля из колонок OLAP сервера, иначе сохраненное в отчете
        private string GetFieldName(OlapFieldModel field)
        {
            // Any report type other than SALES or DELIVERIES reads the transactions column list.
            var columns = Settings.ReportType == OlapReportType.SALES ? ReportService.GetSaleColumns()
                : Settings.ReportType == OlapReportType.DELIVERIES ? ReportService.GetDeliveryColumns()
                : ReportService.GetTransactionsColumns();
            return columns?.FirstOrDefault(x => x.Id == field.Id)?.Name ?? field.Name ?? field.Id;
        }
    }
}

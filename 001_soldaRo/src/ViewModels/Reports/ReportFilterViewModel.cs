/*
 * Builds and edits the list of filters for an OLAP report through two modal pickers: one to choose
 * a field, one to choose that field's values. AddFilterCommand takes the filterable columns for
 * the current ReportType from server settings, drops those already filtered, and hands the chosen
 * field to OpenSelectValue as a new filter. Edit sends an existing filter down the same path.
 * OpenSelectValue fetches the field's values from the OLAP service over the stored date range and
 * shows them with an include/exclude toggle. When the picker closes, its callback either updates
 * the matching filter or appends a new one, and IsInclude carries the toggle state into that
 * callback.
 */
using soldaRo.Models;
using soldaRo.Models.OlapReport;
using soldaRo.Services;
using soldaRo.Views;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;

namespace soldaRo.ViewModels.Reports
{
    /// <summary>
    /// One row in the filter list, wrapping a single FilterModel. ShowSelectValues is overridden to
    /// do nothing, so changing values goes through ReportFilterViewModel.Edit instead.
    /// </summary>
    public class ReportFilterItemViewModel : FilterItemViewModel
    {
        /// <summary>
        /// Green marks an include filter and red an exclude filter. The edit path in
        /// OpenSelectValue raises a change for this property explicitly after it changes
        /// Filter.IsInclude.
        /// </summary>
        public Color IncludeColor => Filter.IsInclude ? Color.Green : Color.Red;
        /// <summary>
        /// Shows the localized Code, which for newly added filters is the chosen field's Name.
        /// </summary>
        public string ParamName => LocalizationService.Instance.GetLocalization(Filter.Code);
        public ReportFilterItemViewModel(FilterModel filter) : base(filter, null, true) { }
        public override void ShowSelectValues() { }
    }

    public class ReportFilterViewModel : BaseViewModel
    {
        /// <summary>
        /// Date range for every value lookup in OpenSelectValue. It is set only in the constructor.
        /// </summary>
        private readonly DateRange _dateRange;

        private ObservableCollection<ReportFilterItemViewModel> _filters;
        public ObservableCollection<ReportFilterItemViewModel> Filters
        {
            get => _filters;
            set
            {
                if (Equals(Filters, value)) return;
                _filters = value;
                FirePropertyChanged(nameof(Filters));
            }
        }

        private OlapReportType _reportType;
        public OlapReportType ReportType
        {
            get => _reportType;
            set
            {
                if (_reportType == value) return;
                _reportType = value;
                FirePropertyChanged(nameof(ReportType));
            }
        }

        /// <summary>
        /// Include/exclude mode of the value picker currently open. It is reset each time a picker
        /// opens, flipped by the tap toggle and read when the picker closes.
        /// </summary>
        private bool _isInclude = true;
        public bool IsInclude
        {
            get => _isInclude;
            set
            {
                if (_isInclude == value) return;
                _isInclude = value;
                FirePropertyChanged(nameof(IsInclude));
            }
        }

        /// <summary>
        /// The getter builds a new Command on every read.
        /// </summary>
        public Command AddFilterCommand => new Command(async () =>
        {
            var selectFilterParamView = new SelectView(false, true, LocalizationService.Instance.GetLocalization("olapReportSelectFieldTitle"), true);

            OlapFieldModel[] filters;
            // Each report type has its own column list. Any type other than SALES or DELIVERIES
            // uses the transactions columns. Columns already used as a filter and columns without
            // IsFiltering are left out.
            switch (ReportType)
            {
                case OlapReportType.SALES:
                    filters = SettingsService.Instance.ApplicationSettings!.Server!.OlapColumns
                        .Where(x => !Filters.Any(a => a.Filter.ParamName == x.Id) && x.IsFiltering).ToArray();
                    break;
                case OlapReportType.DELIVERIES:
                    filters = SettingsService.Instance.ApplicationSettings!.Server!.OlapDeliveryColumns
                        .Where(x => !Filters.Any(a => a.Filter.ParamName == x.Id) && x.IsFiltering).ToArray();
                    break;
                default:
                    filters = SettingsService.Instance.ApplicationSettings!.Server!.OlapTransactionsColumns
                        .Where(x => !Filters.Any(a => a.Filter.ParamName == x.Id) && x.IsFiltering).ToArray();
                    break;
            }

            // Removes columns whose Id matches an existing filter's ParamName, then sorts the rest
            // by display Name.
            var selectedFilters = Filters.Select(x => x.Filter.ParamName);
            filters = filters.Where(x => !selectedFilters.Contains(x.Id)).OrderBy(x => x.Name).ToArray();

            // The empty second array means nothing starts out selected.
            selectFilterParamView.SetData(filters, new OlapFieldModel[0]);

            // Runs when the field picker closes. If nothing was picked it does nothing. Otherwise
            // the first picked field opens the value picker as a new include filter.
            selectFilterParamView.BackNotification = () =>
            {
                var viewModel = selectFilterParamView.GetViewModel<OlapFieldModel>();
                if (viewModel!.SelectedItems.Count == 0) return;
                OpenSelectValue(viewModel.SelectedItems.First(), null, false, true);
            };

            await NavigationService.Instance.NavigateModalAsync(selectFilterParamView);
        });

        public Command<ReportFilterItemViewModel> EditFilterCommand => new Command<ReportFilterItemViewModel>(item =>
        {
            Edit(item);
        });


        /// <summary>
        /// Each incoming FilterModel is wrapped in its own row view model.
        /// </summary>
        public ReportFilterViewModel(IList<FilterModel> filters, OlapReportType reportType, DateRange dateRange)
        {
            ReportType = reportType;
            _dateRange = dateRange;
            Filters = new ObservableCollection<ReportFilterItemViewModel>(filters.Select(x => new ReportFilterItemViewModel(x)));
        }

        public void Edit(ReportFilterItemViewModel item)
        {
            // An existing filter keeps only the field Id, so a minimal OlapFieldModel carries it.
            // Name is left unset because the edit branch only matches by Id.
            OpenSelectValue(new OlapFieldModel{Id = item.Filter.ParamName}, item.Filter.Values, true, item.Filter.IsInclude);
        }

        public void Delete(ReportFilterItemViewModel item)
        {
            Filters.Remove(item);
        }

        /// <summary>
        /// Called from UI callbacks without awaiting. IsLoading covers only the server request, not
        /// the picker that opens afterwards.
        /// </summary>
        private async void OpenSelectValue(OlapFieldModel olapField, FilterItemValueModel[] selected, bool isEdit = false, bool isInclude = true)
        {
            IsLoading = true;

            // Restricts the lookup to the first MarketCount department values. For example, with
            // 10 departments and MarketCount 3, only the first 3 go into the request.
            var filter = FilterService.GetFilterValues()["wordDepartment"];
            var maxValuesCount = SettingsService.Instance.ApplicationSettings!.Server!.LicenseInfo!.MarketCount;
            IEnumerable<FilterItemValueModel> marketValues = filter.Take(maxValuesCount);

            // Only the chosen field is requested as a dimension, so each returned row is read for
            // that field's value.
            var report = await OlapService.Instance.GetOlapReportAsync(
                _dateRange,
                null,
                null,
                new[] {olapField.Id},
                new Dictionary<string, OlapRequestFilterModel>
                {
                    {"Department", FilterService.CreateFilter(marketValues.Select(x => x.Value).ToArray(), false, false, true)}
                }, ReportType, false);
            IsLoading = false;

            // A null report clears loading and shows no picker. Null Data is treated as empty, so
            // the picker still opens with no values.
            if (report == null) return;
            if (report.Data == null)
                report.Data = new Dictionary<string, string>[0];

            var values = new List<FilterItemValueModel>(report.Data.Count);
            foreach (var row in report.Data)
            {
                // The row's first value is stored as the filter value and, localized, used as its
                // label.
                var val = row.Values.First();
                values.Add(new FilterItemValueModel(LocalizationService.Instance.GetLocalization(val), val));
            }

            var view = new SelectView(true, true, LocalizationService.Instance.GetLocalization("olapReportSelectFieldTitle"), false);
            var grid = new Grid
            {
                VerticalOptions = LayoutOptions.Fill,
                HorizontalOptions = LayoutOptions.End,
                WidthRequest = 30
            };
            // A new filter starts as include. An edited filter starts from its saved mode.
            IsInclude = isEdit ? isInclude : true;
            // Include shows the check icon tinted green and exclude shows the times icon tinted
            // red, by replacing the SVG's icon_color placeholder.
            var svgImage = new FFImageLoading.Svg.Forms.SvgCachedImage
            {
                ReplaceStringMap = new Dictionary<string, string>
                {
                    {"icon_color", IsInclude ? "#00ff00" : "#ff0000"}
                },
                Source = FFImageLoading.Svg.Forms.SvgImageSource.FromResource($"soldaRo.Resources.Svg.{(IsInclude ? "check" : "times")}.svg"),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                HeightRequest = 20
            };
            grid.Children.Add(svgImage);
            // A tap flips IsInclude and rebuilds the icon source and colour map so the icon
            // matches the new mode.
            grid.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    IsInclude = !IsInclude;
                    svgImage.Source = FFImageLoading.Svg.Forms.SvgImageSource.FromResource($"soldaRo.Resources.Svg.{(IsInclude ? "check" : "times")}.svg");
                    svgImage.ReplaceStringMap = new Dictionary<string, string>
                    {
                        {"icon_color", IsInclude ? "#00ff00" : "#ff0000"}
                    };
                }  )

            });
            view.ActionButtons.Children.Add(grid);

            // For a new filter, selected is null, so nothing is preselected.
            view.SetData(values, selected ?? new FilterItemValueModel[0]);

            view.BackNotification = () =>
            {
                var selectedValues = view.GetViewModel<FilterItemValueModel>()!.SelectedItems.ToArray();
                // Returns only when nothing is selected and there were no values to pick from. If
                // values existed but none were picked, an empty selection is still saved.
                if ((selectedValues == null || selectedValues.Length == 0) && values.Count == 0) return;

                if (isEdit)
                {
                    // Finds the edited filter again by ParamName and changes its model in place.
                    // The two notifications refresh the row's value text and colour.
                    var itemEdit = Filters.First(x => x.Filter.ParamName == olapField.Id);
                    itemEdit.Filter.Values = selectedValues;
                    itemEdit.Filter.IsInclude = IsInclude;
                    itemEdit.FirePropertyChanged(nameof(ReportFilterItemViewModel.ValuesStr));
                    itemEdit.FirePropertyChanged(nameof(ReportFilterItemViewModel.IncludeColor));
                }
                else
                {
                    // Code takes the field's Name, which ParamName in the row later localizes for
                    // display.
                    Filters.Add(new ReportFilterItemViewModel(new FilterModel
                    {
                        Code = olapField.Name,
                        ParamName = olapField.Id,
                        Values = selectedValues,
                        IsInclude = IsInclude
                    }));
                }
            };

            await NavigationService.Instance.NavigateModalAsync(view);
        }
    }
}

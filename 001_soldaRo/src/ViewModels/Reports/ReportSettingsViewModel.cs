/*
 * Drives the editing of a report's settings: its type, its group and aggregation field lists, and
 * its filters. The constructor keeps the settings and date range, and gives a new report the
 * default filter set. Each list is shown as a comma-separated summary string. Each command opens
 * another view whose BackNotification writes back to Settings and raises change for the summaries
 * it may have altered. Changing the report type while fields exist clears both field lists after
 * confirmation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using soldaRo.Models;
using soldaRo.Models.OlapReport;
using soldaRo.Models.Report;
using soldaRo.Services;
using soldaRo.Views;
using Xamarin.Forms;

namespace soldaRo.ViewModels.Reports
{
    public class ReportSettingsViewModel : BaseViewModel
    {
        /// <summary>
        /// Kept only to pass on to the filter selection view.
        /// </summary>
        private readonly DateRange _dateRange;
        
        public ReportSettingsViewModel(ReportSettingsModel settings, bool isNew, DateRange dateRange)
        {
            Settings = settings;
            _dateRange = dateRange;

            if (isNew)
            {
                Settings.Filters = FilterService.CreateReportDefaultFilter();
            }

            Title = LocalizationService.Instance.GetLocalization(isNew ? "olapNewReport" : "olapEditReport");
        }

        private ReportSettingsModel _settings;

        public ReportSettingsModel Settings
        {
            get => _settings;
            set
            {
                if (Equals(_settings, value)) return;
                _settings = value;
                FirePropertyChanged(nameof(ListOfGroups));
                FirePropertyChanged(nameof(ListOfAggregations));
                FirePropertyChanged(nameof(ListOfFilters));
                FirePropertyChanged(nameof(SelectParamsCommand));
                FirePropertyChanged(nameof(SelectFiltersCommand));
                FirePropertyChanged(nameof(Settings));
            }
        }

        public string ListOfGroups
        {
            get
            {
                // A null list gives an empty string. Otherwise field names are joined, so fields
                // named Date and Store give "Date, Store", and a wrapper with no field adds an
                // empty entry.
                if (Settings.Groups == null)
                    return string.Empty;
                return string.Join(", ", Settings.Groups.Select(x => x.Field?.Name));
            }
        }

        public string ListOfAggregations
        {
            get
            {
                if (Settings.Summary == null)
                    return string.Empty;
                return string.Join(", ", Settings.Summary.Select(x => x.Field?.Name));
            }
        }

        public string ListOfFilters
        {
            get
            {
                if (Settings.Filters == null)
                    return string.Empty;
                // Each filter is shown as the localized text of its Code.
                return string.Join(", ", Settings.Filters.Select(x => LocalizationService.Instance.GetLocalization(x.Code)));
            }
        }

        public Command<string> SelectParamsCommand =>
            new Command<string>((p) =>
            {
                // Parameter "1" opens the group list, and any other value opens the aggregation
                // list. The view gets this same Settings object, and on return only the matching
                // summary is refreshed.
                var view = new ReportParamsView(Settings, p == "1");
                view.BackNotification = () =>
                {
                    FirePropertyChanged(p == "1" ? nameof(ListOfGroups) : nameof(ListOfAggregations));
                };
                NavigationService.Instance.NavigationTo(view, false);
            });

        public Command SelectReportTypeCommand =>
            new Command(async () =>
            {
                var view = new SelectView(false, false, "", true);
                // All three report types are offered, with the current type preselected.
                view.SetData(new []
                {
                    new ReportTypeSelectWrapper(OlapReportType.SALES), 
                    new ReportTypeSelectWrapper(OlapReportType.TRANSACTIONS), 
                    new ReportTypeSelectWrapper(OlapReportType.DELIVERIES)
                }, new []
                {
                    new ReportTypeSelectWrapper(Settings.ReportType)
                });
                view.BackNotification = async () =>
                {
                    var selected = view.GetViewModel<ReportTypeSelectWrapper>().SelectedItems.FirstOrDefault();
                    if (selected == null) return;
                    // Changing the type while any group or aggregation exists asks first;
                    // declining leaves the settings as they were.
                    if (Settings.ReportType != selected.ReportType && (Settings.Groups.Count > 0 || Settings.Summary.Count > 0))
                    {
                        var answer =
                            await NavigationService.Instance.DisplayYesNoDialogBoxAsync("",
                                LocalizationService.Instance.GetLocalization("removeReportFields"));
                        if (!answer) return;

                        Settings.ReportType = selected.ReportType;
                        // Both field lists start empty for the new type.
                        Settings.Groups = new List<ReportFieldWrapper>();
                        Settings.Summary = new List<ReportFieldWrapper>();
                        // TRANSACTIONS reports start with no filters; the other types get the
                        // default filter set.
                        Settings.Filters = selected.ReportType == OlapReportType.TRANSACTIONS
                            ? new List<FilterModel>()
                            : FilterService.CreateReportDefaultFilter();
                        FirePropertyChanged(nameof(ListOfGroups));
                        FirePropertyChanged(nameof(ListOfAggregations));
                        FirePropertyChanged(nameof(ListOfFilters));
                    }
                    else if (Settings.ReportType != selected.ReportType)
                    {
                        Settings.ReportType = selected.ReportType;
                        Settings.Filters = selected.ReportType == OlapReportType.TRANSACTIONS
                            ? new List<FilterModel>()
                            : FilterService.CreateReportDefaultFilter();
                        FirePropertyChanged(nameof(ListOfFilters));
                    }
                    // Raised in every case, including when the selected type equals the current
                    // one.
                    FirePropertyChanged(nameof(Settings));
                };
                await NavigationService.Instance.NavigateModalAsync(view);
            });

        public Command SelectFiltersCommand =>
            new Command(() =>
            {
                var view = new ReportSelectFiltersView(Settings.Filters, Settings.ReportType, _dateRange);
                view.BackNotification = () =>
                {
                    // On each return, the filters are replaced with an array of the view model's
                    // filters, in their listed order.
                    Settings.Filters = view.ViewModel.Filters.Select(x => x.Filter).ToArray();
                    FirePropertyChanged(nameof(ListOfFilters));
                };
                NavigationService.Instance.NavigationTo(view, false);
            });

    }
}

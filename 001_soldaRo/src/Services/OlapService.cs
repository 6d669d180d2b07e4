/*
 * Fetches OLAP report metadata and data from a server API and turns the results into lists that
 * filter pickers can use. GetOlapColumnsAsync and GetOlapReportAsync both send their request
 * through NetworkService and pass the current key in the query string. If the server replies that
 * the token is expired or invalid, each logs in again and calls itself once more.
 * GetOlapFiltersAsync runs a grouped report over recent days and gathers the distinct values of
 * each grouping column. FillDefaultOlapFilterValues then adds fixed, localized value sets, and
 * every failure is shown to the user as an alert.
 */
using soldaRo.Models;
using soldaRo.Models.OlapReport;
using soldaRo.Networking;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace soldaRo.Services
{
    public class OlapService
    {
        /// <summary>
        /// The ".000" part is not a DateTime format specifier, so every formatted timestamp gets
        /// zero milliseconds: a moment at 14:05:30.789 is written with ":30.000".
        /// </summary>
        private const string DateFormat = "yyyy-MM-ddTHH:mm:ss.000";

        private static OlapService _instance;
        /// <summary>
        /// The instance comes from Xamarin's DependencyService on first access and is cached in
        /// _instance, so later calls get the same object.
        /// </summary>
        public static OlapService Instance => _instance ?? (_instance = DependencyService.Resolve<OlapService>());

        /// <summary>
        /// Returns the server's columns as OlapFieldModel items for the given report type, or an
        /// empty array when the request fails or the server sends no data.
        /// </summary>
        public async Task<IList<OlapFieldModel>> GetOlapColumnsAsync(OlapReportType reportType = OlapReportType.SALES)
        {
            // The server replies with a dictionary keyed by column id, and each key becomes the Id
            // of the resulting field.
            var result = await NetworkService.Instance.SendGetRequestAsync<Dictionary<string, OlapServerColumnModel>>($"resto/api/v2/reports/olap/columns?key={NetworkService.Instance.GetCurrentKey()}&reportType={reportType}");
            if (result.IsSuccess)
            {
                if (result.Result == null)
                    return new OlapFieldModel[0];
                // Columns that allow neither aggregation nor grouping are left out. A column that
                // only allows filtering is therefore never returned, even though IsFiltering is
                // copied for the columns that are kept.
                return result.Result
                            .Where(x=>x.Value.AggregationAllowed || x.Value.GroupingAllowed)
                            .Select(x => new OlapFieldModel
                            {
                                Id = x.Key,
                                IsAggregation = x.Value.AggregationAllowed,
                                IsGrouping = x.Value.GroupingAllowed,
                                IsFiltering = x.Value.FilteringAllowed,
                                IsPercent = x.Value.Type == "PERCENT",
                                Type = x.Value.Type,
                                Name = x.Value.Name
                            }).Distinct().ToArray();
            }

            // The exact error text is what triggers a re-login. If login succeeds, the whole
            // request is repeated with the new key; if it fails, control falls through to the
            // alert below.
            if(result.ErrorDescription == "Token is expired or invalid")
            {
                if(await NetworkService.Instance.LoginAsync())
                {
                    return await GetOlapColumnsAsync(reportType);
                }
            }

            DisplayErrorMessageAlert(result.ErrorDescription);
            return new OlapFieldModel[0];
        }

        /// <summary>
        /// Builds an OLAP request, adds the default date filter and adjusts the filters for the
        /// server's license, then posts it. The result model is returned, or null after an alert is
        /// shown. The self flag skips adding the date filter.
        /// </summary>
        public async Task<OlapReportResultModel> GetOlapReportAsync(DateRange range, IList<string> aggrFields = null, IList<string> groupByColFields = null, IList<string> groupByRowFields = null, Dictionary<string, OlapRequestFilterModel> filters = null, OlapReportType type = OlapReportType.SALES, bool self = false)
        {
            var key = NetworkService.Instance.GetCurrentKey();

            // A missing key triggers a login first, so that the request URL carries a usable key;
            // the result of that login is not checked here.
            if (string.IsNullOrEmpty(key))
            {
                await NetworkService.Instance.LoginAsync();

                key = NetworkService.Instance.GetCurrentKey();
            }

            // A null filter set is replaced with an empty one, so the additions below always have
            // a dictionary to write into. A dictionary passed in by the caller is changed in
            // place.
            if (filters == null)
                filters = new Dictionary<string, OlapRequestFilterModel>();

            if (!self)
            {
                // Transaction reports filter on DateTime.Typed and every other type filters on
                // OpenDate.Typed. A date filter the caller already supplied for that field is kept
                // unchanged.
                var dateFilterField = type == OlapReportType.TRANSACTIONS ? "DateTime.Typed" : "OpenDate.Typed";
                if (!filters.ContainsKey(dateFilterField))
                {
                    // For a single-day range, the end is taken from Start, so both bounds fall on
                    // the same day. For transaction reports the end becomes the last second of
                    // that day: a day D gives D 00:00:00 through D 23:59:59.
                    var endDate = range.GetPeriodType() == DateRange.DateRangePeriodType.Day ? range.Start.Date : range.End.Date;
                    if(type == OlapReportType.TRANSACTIONS)
                    {
                        endDate = endDate.Date.AddDays(1).AddSeconds(-1);
                    }

                    filters.Add(dateFilterField, FilterService.CreateFilter(new[] { range.Start.Date.ToString(DateFormat), endDate.ToString(DateFormat)}, true, true, true));
                }
            }

            var isOldServerVersion = false;

            if(SettingsService.Instance.ApplicationSettings?.Server?.LicenseInfo != null)
            {
                int version;
                // Only the part before the first dot is parsed. For example, "5.4.1" gives 5,
                // which counts as an old server, and "6.0" does not. A major part that cannot be
                // parsed is treated as a current server.
                isOldServerVersion = int.TryParse(SettingsService.Instance.ApplicationSettings.Server.LicenseInfo.Version.Split('.')[0], out version) && version < 6;
            }

            // For old servers a new dictionary is built without the "Storned" filter, so the
            // caller's dictionary keeps that entry.
            if (isOldServerVersion)
                filters = filters.Where(x => x.Key != "Storned").ToDictionary(x => x.Key, x => x.Value);

            // The Department filter is trimmed to the licensed market count: with 5 departments
            // and MarketCount 3, only the first 3 stay. If settings, Server or LicenseInfo is
            // null, the chained comparison is against null and evaluates false, so nothing is
            // trimmed.
            if (filters.ContainsKey("Department") && 
                    filters["Department"].Values?.Count > SettingsService.Instance.ApplicationSettings?.Server?.LicenseInfo.MarketCount)
            {
                filters["Department"].Values = filters["Department"].Values.Take(SettingsService.Instance.ApplicationSettings.Server.LicenseInfo.MarketCount).ToArray();
            }

            try
            {
                // BuildSummary is sent as null instead of true when the server is older than
                // version 6.
                var result = await NetworkService.Instance.PostAsync<OlapReportRequestModel, OlapReportResultModel>($"resto/api/v2/reports/olap?key={key}", new OlapReportRequestModel
                {
                    AggregateFields = aggrFields,
                    GroupByRowFields = groupByRowFields,
                    GroupByColFields = groupByColFields,
                    Filters = filters,
                    BuildSummary = isOldServerVersion ? (bool?)null : true,
                    ReportType = type.ToString()
                });

                if (result.IsSuccess)
                    return result.Result;

                if (result.ErrorDescription == "Token is expired or invalid")
                {
                    if (await NetworkService.Instance.LoginAsync())
                    {
                        // The retry passes self as true, so no second date filter is built. The
                        // filters already hold the one added on the first pass, because the
                        // dictionary was modified in place.
                        return await GetOlapReportAsync(range, aggrFields, groupByColFields, groupByRowFields, filters, type, true);
                    }
                }
                DisplayErrorMessageAlert(result.ErrorDescription);
            }
            catch(Exception ex)
            {
                // Exceptions from the post are turned into an alert as well, and the method then
                // returns null just like a failed response does.
                DisplayErrorMessageAlert(ex.Message);
            }
            // Null is the only failure signal, so callers have to check for it.
            // GetOlapFiltersAsync does so before reading Data.
            return null;
        }

        /// <summary>
        /// Collects the values that can be chosen for each filter by running a sales report grouped
        /// on the filter columns over the last few days.
        /// </summary>
        public async Task<OlapFilterValuesModel> GetOlapFiltersAsync(IList<OlapFieldModel> columns)
        {
            // The end point is today's UTC date plus almost one whole day. The start is DayCount
            // days earlier, and DayCount defaults to 7 when the setting is null.
            var to = DateTime.UtcNow.Date.AddDays(0.999999999);
            var from = to.AddDays(-(SettingsService.Instance.ApplicationSettings.Server.DayCount ?? 7));

            // The waiter column is chosen according to which id the server's column list contains.
            // The same name is used later to read the waiter values back out.
            string waiterName = columns.Any(x => x.Id == "OrderWaiter.Name") ? "OrderWaiter.Name" : "WaiterName";

            var groupFields = new string[]
            {
                "JurName",
                "Department",
                "Conception",
                waiterName,
                "RestorauntGroup",
                "CashRegisterName",
                "RestaurantSection",
                "CookingPlace",
                "PayTypes",
                "DishCategory",
                "OrderType"
            };

            Stopwatch sw = new Stopwatch();
            sw.Start();
            // The group fields are passed as row groupings with no aggregates, so each returned
            // row holds one combination of these column values.
            var result = await GetOlapReportAsync(new DateRange(from, to), null, null, groupFields);
            sw.Stop();

            // SaleMarkets starts as an empty array, so it is never null. The other lists are
            // assigned only inside the branch below.
            var values = new OlapFilterValuesModel { SaleMarkets = new FilterItemValueModel[0] };

            // Values are gathered only when a report came back and the license allows at least one
            // market. Otherwise only the empty SaleMarkets list is returned.
            if (result != null && 
                    SettingsService.Instance.ApplicationSettings.Server.LicenseInfo.MarketCount > 0)
            {
                var dict = new Dictionary<string, List<string>>();

                // Every key/value pair from every row is flattened into lists keyed by column
                // name. Duplicates are kept at this stage and removed by Distinct below.
                foreach (var pair in result.Data.SelectMany(x => x))
                {
                    if (!dict.ContainsKey(pair.Key))
                    {
                        dict.Add(pair.Key, new List<string>{ pair.Value});
                    }
                    else
                    {
                        dict[pair.Key].Add(pair.Value);
                    }
                }

                // Markets are de-duplicated and sorted, and only then capped at MarketCount. For
                // example, "B", "A", "C", "A" with MarketCount 2 gives A and B.
                if (dict.ContainsKey("Department"))
                    values.SaleMarkets = dict["Department"].Distinct().OrderBy(x => x)
                                                .Take(SettingsService.Instance.ApplicationSettings.Server.LicenseInfo.MarketCount)
                                                .Select(x => new FilterItemValueModel(x, x)).ToArray();

                // Each remaining column gets the same treatment without a cap: distinct values,
                // sorted, each used as both display text and value.
                if (dict.ContainsKey("Conception"))
                    values.Conceptions = dict["Conception"].Distinct().OrderBy(x => x)
                                                .Select(x => new FilterItemValueModel(x, x)).ToArray();

                if (dict.ContainsKey(waiterName))
                    values.Waiters = dict[waiterName].Distinct().OrderBy(x => x)
                                                .Select(x => new FilterItemValueModel(x, x)).ToArray();

                if (dict.ContainsKey("RestorauntGroup"))
                    values.RestorauntGroups = dict["RestorauntGroup"].Distinct().OrderBy(x => x)
                                                .Select(x => new FilterItemValueModel(x, x)).ToArray();

                if (dict.ContainsKey("CashRegisterName"))
                    values.Cashboxes = dict["CashRegisterName"].Distinct().OrderBy(x => x)
                                                .Select(x => new FilterItemValueModel(x, x)).ToArray();

                if (dict.ContainsKey("CookingPlace"))
                    values.CookingPlaces = dict["CookingPlace"].Distinct().OrderBy(x => x)
                                                .Select(x => new FilterItemValueModel(x, x)).ToArray();

                if (dict.ContainsKey("PayTypes"))
                    values.PayTypes = dict["PayTypes"].Distinct().OrderBy(x => x)
                                                .Select(x => new FilterItemValueModel(x, x)).ToArray();

                if (dict.ContainsKey("DishCategory"))
                    values.DishCategories = dict["DishCategory"].Distinct().OrderBy(x => x)
                                                .Select(x => new FilterItemValueModel(x, x)).ToArray();

                if (dict.ContainsKey("OrderType"))
                    values.OfferTypes = dict["OrderType"].Distinct().OrderBy(x => x)
                                                .Select(x => new FilterItemValueModel(x, x)).ToArray();

                if (dict.ContainsKey("JurName"))
                    values.LegalNames = dict["JurName"].Distinct().OrderBy(x => x)
                                                .Select(x => new FilterItemValueModel(x, x)).ToArray();

                if (dict.ContainsKey("RestaurantSection"))
                    values.RestaurantSection = dict["RestaurantSection"].Distinct().OrderBy(x => x)
                                                .Select(x => new FilterItemValueModel(x, x)).ToArray();

                // The fixed lists are added only when the data branch ran, so a failed report
                // leaves them unset as well.
                FillDefaultOlapFilterValues(values);
            }
             
            return values;
        }

        /// <summary>
        /// Sets fixed value lists on the given model. Most entries show localized text and send the
        /// untranslated code as the value.
        /// </summary>
        public void FillDefaultOlapFilterValues(OlapFilterValuesModel olapFilterValues)
        {
            olapFilterValues.DishDelete = new FilterItemValueModel[]
            {
                new FilterItemValueModel(LocalizationService.Instance.GetLocalization("NOT_DELETED"), "NOT_DELETED"),
                new FilterItemValueModel(LocalizationService.Instance.GetLocalization("DELETED_WITHOUT_WRITEOFF"), "DELETED_WITHOUT_WRITEOFF"),
                new FilterItemValueModel(LocalizationService.Instance.GetLocalization("DELETED_WITH_WRITEOFF"), "DELETED_WITH_WRITEOFF"),
            };

            olapFilterValues.OfferDelete = new FilterItemValueModel[]
            {
                new FilterItemValueModel(LocalizationService.Instance.GetLocalization("NOT_DELETED"), "NOT_DELETED"),
                new FilterItemValueModel(LocalizationService.Instance.GetLocalization("DELETED"), "DELETED")
            };

            olapFilterValues.DeliveryTypes = new FilterItemValueModel[]
            {
                new FilterItemValueModel(LocalizationService.Instance.GetLocalization("PICKUP"), "PICKUP"),
                new FilterItemValueModel(LocalizationService.Instance.GetLocalization("COURIER"), "COURIER"),
            };

            olapFilterValues.NomenclotureTypes = new FilterItemValueModel[]
            {
                new FilterItemValueModel(LocalizationService.Instance.GetLocalization("GOODS"), "GOODS"),
                new FilterItemValueModel(LocalizationService.Instance.GetLocalization("DISH"), "DISH"),
                new FilterItemValueModel(LocalizationService.Instance.GetLocalization("PREPARED"), "PREPARED"),
                new FilterItemValueModel(LocalizationService.Instance.GetLocalization("SERVICE"), "SERVICE"),
                new FilterItemValueModel(LocalizationService.Instance.GetLocalization("MODIFIER"), "MODIFIER"),
                new FilterItemValueModel(LocalizationService.Instance.GetLocalization("RATE"), "RATE")
            };

            olapFilterValues.Delivery = new FilterItemValueModel[]
            {
                new FilterItemValueModel(LocalizationService.Instance.GetLocalization("DELIVERY_ORDER"), "DELIVERY_ORDER"),
                new FilterItemValueModel(LocalizationService.Instance.GetLocalization("ORDER_WITHOUT_DELIVERY"), "ORDER_WITHOUT_DELIVERY"),
            };

            // The third Storned entry has null for both its text and its value.
            olapFilterValues.Storned = new FilterItemValueModel[]
            {
                new FilterItemValueModel(LocalizationService.Instance.GetLocalization("TRUE"), "TRUE"),
                new FilterItemValueModel(LocalizationService.Instance.GetLocalization("FALSE"), "FALSE"),
                new FilterItemValueModel(null, null),
            };

            olapFilterValues.Banquet = new FilterItemValueModel[]
            {
                new FilterItemValueModel(LocalizationService.Instance.GetLocalization("TRUE"), "TRUE"),
                new FilterItemValueModel(LocalizationService.Instance.GetLocalization("FALSE"), "FALSE"),
            };

            // For weekdays, the localized name is used as the value as well as the display text,
            // so the value sent changes with the app's language.
            olapFilterValues.WeekDays = new FilterItemValueModel[]
            {
                new FilterItemValueModel(LocalizationService.Instance.GetLocalization("D1"), LocalizationService.Instance.GetLocalization("D1")),
                new FilterItemValueModel(LocalizationService.Instance.GetLocalization("D2"), LocalizationService.Instance.GetLocalization("D2")),
                new FilterItemValueModel(LocalizationService.Instance.GetLocalization("D3"), LocalizationService.Instance.GetLocalization("D3")),
                new FilterItemValueModel(LocalizationService.Instance.GetLocalization("D4"), LocalizationService.Instance.GetLocalization("D4")),
                new FilterItemValueModel(LocalizationService.Instance.GetLocalization("D5"), LocalizationService.Instance.GetLocalization("D5")),
                new FilterItemValueModel(LocalizationService.Instance.GetLocalization("D6"), LocalizationService.Instance.GetLocalization("D6")),
                new FilterItemValueModel(LocalizationService.Instance.GetLocalization("D7"), LocalizationService.Instance.GetLocalization("D7"))
            };

            // Closing hours are the 24 values "0" to "23", with the same string used for text and
            // value.
            olapFilterValues.HourClose = new FilterItemValueModel[]
            {
                new FilterItemValueModel("0", "0"),
                new FilterItemValueModel("1", "1"),
                new FilterItemValueModel("2", "2"),
                new FilterItemValueModel("3", "3"),
                new FilterItemValueModel("4", "4"),
                new FilterItemValueModel("5", "5"),
                new FilterItemValueModel("6", "6"),
                new FilterItemValueModel("7", "7"),
                new FilterItemValueModel("8", "8"),
                new FilterItemValueModel("9", "9"),
                new FilterItemValueModel("10", "10"),
                new FilterItemValueModel("11", "11"),
                new FilterItemValueModel("12", "12"),
                new FilterItemValueModel("13", "13"),
                new FilterItemValueModel("14", "14"),
                new FilterItemValueModel("15", "15"),
                new FilterItemValueModel("16", "16"),
                new FilterItemValueModel("17", "17"),
                new FilterItemValueModel("18", "18"),
                new FilterItemValueModel("19", "19"),
                new FilterItemValueModel("20", "20"),
                new FilterItemValueModel("21", "21"),
                new FilterItemValueModel("22", "22"),
                new FilterItemValueModel("23", "23")
            };
        }

        /// <summary>
        /// The alert is queued on the UI thread and not awaited, so this method returns before the
        /// alert is shown. An empty string is passed as the alert's first argument.
        /// </summary>
        void DisplayErrorMessageAlert(string message)
        {
            Device.BeginInvokeOnMainThread( async () => 
            {
                await NavigationService.Instance.DisplayAlertAsync("", message);
            });
        }
    }
}

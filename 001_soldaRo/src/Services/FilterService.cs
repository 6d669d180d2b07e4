/*
 * Turns saved filter choices into request filters keyed by field name, and supplies the value
 * lists the choices are picked from. Filter codes (the word… constants) are mapped to field names
 * through FilterCodeToFieldName. GetFilterValues reads the configured value lists from
 * SettingsService, and CreateFilter builds each request filter. GetFilters, GetRatingsFilters and
 * CreateReportFilters then assemble a dictionary per request. They add a department filter over
 * the licensed departments whenever the caller's filters leave that field out. All state lives in
 * SettingsService.Instance, so results follow whatever settings are loaded at call time.
 */
using System;
using soldaRo.Models;
using soldaRo.Models.OlapReport;
using System.Collections.Generic;
using System.Linq;

namespace soldaRo.Services
{
    public class FilterService
    {
        /// <summary>
        /// FilterType strings written into OlapRequestFilterModel by CreateFilter. Values filters
        /// list members and Range filters give bounds.
        /// </summary>
        public static class FilterTypes
        {
            public static string IncludeValues { get; } = "IncludeValues";
            public static string ExcludeValues { get; } = "ExcludeValues";
            public static string Range { get; } = "Range";
            public static string DateRange { get; } = "DateRange";
        }

        /// <summary>
        /// Field names used as keys in the request filter dictionaries. DeliveryFieldKey and
        /// DeliveryIsDeliveryFieldKey hold the same string.
        /// </summary>
        public const string DepartmentFieldKey = "Department";
        public const string ConceptionFieldKey = "Conception";
        public const string RestorauntGroupFieldKey = "RestorauntGroup";
        public const string CashRegisterNameFieldKey = "CashRegisterName";
        public const string CookingPlaceFieldKey = "CookingPlace";
        public const string PayTypesFieldKey = "PayTypes";
        public const string DishCategoryFieldKey = "DishCategory";
        public const string DishTypeFieldKey = "DishType";
        public const string OrderWaiterNameFieldKey = "OrderWaiter.Name";
        public const string WaiterNameFieldKey = "WaiterName";
        public const string DishNameFieldKey = "DishName";
        public const string DeliveryIsDeliveryFieldKey = "Delivery.IsDelivery";
        public const string DeliveryServiceTypeFieldKey = "Delivery.ServiceType";
        public const string OrderTypeFieldKey = "OrderType";
        public const string OrderDeleteFieldKey = "OrderDeleted";
        public const string DishDeleteFieldKey = "DeletedWithWriteoff";
        public const string DeliveryFieldKey = "Delivery.IsDelivery";
        public const string StornedFieldKey = "Storned";
        public const string BanquetFieldKey = "Banquet";
        public const string LegalNameFieldKey = "JurName";
        public const string RestaurantSectionFieldKey = "RestaurantSection";
        public const string WeekDayFieldKey = "DayOfWeekOpen";
        public const string HourCloseFieldKey = "HourClose";

        /// <summary>
        /// Takes the configured department list in stored order and keeps only the first
        /// MarketCount entries. For example, 5 departments with MarketCount 3 give the first three,
        /// and a count of zero or less gives none. Indexing by DepartmentCodeKey throws
        /// KeyNotFoundException when no SaleMarkets list is configured.
        /// </summary>
        private static IList<FilterItemValueModel> GetAllEnabledDepartments()
        {
            return GetFilterValues()[DepartmentCodeKey].Take(SettingsService.Instance.ApplicationSettings.Server.LicenseInfo.MarketCount).ToArray();
        }

        /// <summary>
        /// Filter codes stored in FilterModel.Code. They are also the keys of the dictionary
        /// GetFilterValues returns.
        /// </summary>
        public const string DepartmentCodeKey = "wordDepartment";
        public const string ConceptionCodeKey = "wordConception";
        public const string RoomGroupCodeKey = "wordRoomGroup";
        public const string CashCodeKey = "wordCash";
        public const string CookingPlaceCodeKey = "wordCookingPlace";
        public const string PayTypeCodeKey = "wordPayType";
        public const string CategoryCodeKey = "wordCategory";
        public const string TypeNomenclatureCodeKey = "wordTypeNomenclature";
        public const string OfficiantCodeKey = "wordOfficiant";
        public const string DishCodeKey = "wordDish";
        public const string TypeDeliveryCodeKey = "wordTypeDelivery";
        public const string TypeOrderCodeKey = "wordTypeOrder";
        public const string DishDeleteCodeKey = "wordDishDelete";
        public const string OrderDeleteCodeKey = "wordOrderDelete";
        public const string DeliveryCodeKey = "wordDelivery";
        public const string StornedCodeKey = "wordOrderStorned";
        public const string BanquetCodeKey = "wordOrderBanquet";
        public const string LegalNameCodeKey = "wordJurName";
        public const string RestaurantSectionCodeKey = "wordRestaurantSection";
        public const string WeekDayCodeKey = "dayOfWeek";
        public const string HourCloseCodeKey = "hourClose";


        /// <summary>
        /// Lookups here use the indexer, so a FilterModel whose Code is not listed makes GetFilters
        /// and GetRatingsFilters throw KeyNotFoundException. The alternate waiter code has no value
        /// list in GetFilterValues.
        /// </summary>
        public static readonly Dictionary<string, string> FilterCodeToFieldName = new Dictionary<string, string>
        {
            { DepartmentCodeKey, DepartmentFieldKey },
            { ConceptionCodeKey, ConceptionFieldKey },
            { RoomGroupCodeKey, RestorauntGroupFieldKey },
            { CashCodeKey, CashRegisterNameFieldKey },
            { CookingPlaceCodeKey, CookingPlaceFieldKey },
            { PayTypeCodeKey, PayTypesFieldKey },
            { CategoryCodeKey, DishCategoryFieldKey },
            { TypeNomenclatureCodeKey, DishTypeFieldKey },
            { OfficiantCodeKey, OrderWaiterNameFieldKey },
            { "wordOfficiantAlternate", WaiterNameFieldKey },
            { DishCodeKey, DishNameFieldKey },
            { TypeDeliveryCodeKey, DeliveryServiceTypeFieldKey },
            { TypeOrderCodeKey, OrderTypeFieldKey },
            { DishDeleteCodeKey, DishDeleteFieldKey },
            { DeliveryCodeKey, DeliveryFieldKey },
            { OrderDeleteCodeKey, OrderDeleteFieldKey },
            { StornedCodeKey, StornedFieldKey },
            { BanquetCodeKey, BanquetFieldKey },
            { LegalNameCodeKey, LegalNameFieldKey },
            { RestaurantSectionCodeKey, RestaurantSectionFieldKey },
            { WeekDayCodeKey, WeekDayFieldKey },
            { HourCloseCodeKey, HourCloseFieldKey }
        };

        /// <summary>
        /// Builds a new dictionary on every call and adds a code only when its source list is
        /// non-null. Callers must not assume every code is present.
        /// </summary>
        public static Dictionary<string, IList<FilterItemValueModel>> GetFilterValues()
        {
            Dictionary<string, IList<FilterItemValueModel>> result = new Dictionary<string, IList<FilterItemValueModel>>();
            // A missing OlapFilterValues section is treated as an empty model, so every
            // filter-value entry is skipped rather than dereferencing null.
            OlapFilterValuesModel filterValues = SettingsService.Instance.ApplicationSettings.Server.OlapFilterValues ?? new OlapFilterValuesModel();
            if (filterValues.SaleMarkets != null)
            {
                result.Add(DepartmentCodeKey, filterValues.SaleMarkets.ToArray());
            }
            if (filterValues.LegalNames != null)
            {
                // LegalNames is added as the list itself, not copied with ToArray like most other
                // entries, so changes through the result reach the settings object.
                result.Add(LegalNameCodeKey, filterValues.LegalNames);
            }
            if (filterValues.Conceptions != null)
            {
                result.Add(ConceptionCodeKey, filterValues.Conceptions.ToArray());
            }
            if (filterValues.RestorauntGroups != null)
            {
                result.Add(RoomGroupCodeKey, filterValues.RestorauntGroups.ToArray());
            }
            if (filterValues.RestaurantSection != null)
            {
                result.Add(RestaurantSectionCodeKey, filterValues.RestaurantSection);
            }
            if (filterValues.Cashboxes != null)
            {
                result.Add(CashCodeKey, filterValues.Cashboxes.ToArray());
            }
            if (filterValues.CookingPlaces != null)
            {
                result.Add(CookingPlaceCodeKey, filterValues.CookingPlaces.ToArray());
            }
            if (filterValues.PayTypes != null)
            {
                result.Add(PayTypeCodeKey, filterValues.PayTypes.ToArray());
            }
            if (filterValues.DishCategories != null)
            {
                result.Add(CategoryCodeKey, filterValues.DishCategories.ToArray());
            }
            if (filterValues.NomenclotureTypes != null)
            {
                result.Add(TypeNomenclatureCodeKey, filterValues.NomenclotureTypes.ToArray());
            }
            if (filterValues.Waiters != null)
            {
                result.Add(OfficiantCodeKey, filterValues.Waiters.ToArray());
            }
            // Dish values come from the separate Nomenklature setting rather than
            // OlapFilterValues. Each item's Name is passed as both constructor arguments.
            if (SettingsService.Instance.ApplicationSettings.Server.Nomenklature != null)
            {
                result.Add(DishCodeKey, SettingsService.Instance.ApplicationSettings.Server.Nomenklature.Select(x => new FilterItemValueModel(x.Name, x.Name)).ToArray());
            }
            if (filterValues.DeliveryTypes != null)
            {
                result.Add(TypeDeliveryCodeKey, filterValues.DeliveryTypes.ToArray());
            }
            if (filterValues.OfferTypes != null)
            {
                result.Add(TypeOrderCodeKey, filterValues.OfferTypes.ToArray());
            }
            if (filterValues.DishDelete != null)
            {
                result.Add(DishDeleteCodeKey, filterValues.DishDelete.ToArray());
            }
            if (filterValues.OfferDelete != null)
            {
                result.Add(OrderDeleteCodeKey, filterValues.OfferDelete.ToArray());
            }
            if (filterValues.Delivery != null)
            {
                result.Add(DeliveryCodeKey, filterValues.Delivery.ToArray());
            }
            if (filterValues.Storned != null)
            {
                result.Add(StornedCodeKey, filterValues.Storned.ToArray());
            }
            if (filterValues.Banquet != null)
            {
                result.Add(BanquetCodeKey, filterValues.Banquet.ToArray());
            }
            if (filterValues.WeekDays != null)
            {
                result.Add(WeekDayCodeKey, filterValues.WeekDays.ToArray());
            }
            if (filterValues.HourClose != null)
            {
                result.Add(HourCloseCodeKey, filterValues.HourClose.ToArray());
            }
            return result;
        }

        /// <summary>
        /// Never returns null. When no global filters are saved, an empty array is returned so
        /// callers can iterate without a check.
        /// </summary>
        public static IList<FilterModel> GetIndicatorGlobalFilters()
        {
            return SettingsService.Instance.ApplicationSettings.Server.GlobalFilters ?? new FilterModel[0];
        }

        public static IList<FilterModel> GetRatingsGlobalFilters()
        {
            return SettingsService.Instance.ApplicationSettings.Server.GlobalRatingsFilters ?? new FilterModel[0];
        }

        /// <summary>
        /// The filters are assigned to the in-memory server settings first, then the server and
        /// application settings are saved in that order. Saving before the assignment would persist
        /// the old list.
        /// </summary>
        public static void SaveGlobalFilters(IList<FilterModel> filters)
        {
            SettingsService.Instance.ApplicationSettings.Server.GlobalFilters = filters;
            SettingsService.Instance.SaveServerSettings(SettingsService.Instance.ApplicationSettings.Server);
            SettingsService.Instance.SaveApplicationSettings(SettingsService.Instance.ApplicationSettings);
        }

        /// <summary>
        /// Same sequence as SaveGlobalFilters, but it writes the ratings list, which
        /// GetRatingsGlobalFilters reads.
        /// </summary>
        public static void SaveRatingsGlobalFilters(IList<FilterModel> filters)
        {
            SettingsService.Instance.ApplicationSettings.Server.GlobalRatingsFilters = filters;
            SettingsService.Instance.SaveServerSettings(SettingsService.Instance.ApplicationSettings.Server);
            SettingsService.Instance.SaveApplicationSettings(SettingsService.Instance.ApplicationSettings);
        }

        /// <summary>
        /// Builds one request filter. A range needs at least two values; with fewer, or with
        /// isRange false, a value-list filter is returned instead, and isInclude picks include or
        /// exclude.
        /// </summary>
        public static OlapRequestFilterModel CreateFilter(IList<object> values, bool isRange, bool isDate = false, bool isInclude = true)
        {
            // Example: isRange true, values {10, 20} gives a Range filter with From "10" and To
            // "20", both ends inclusive. Only the first two values are read.
            if (isRange && values != null && values.Count > 1)
            {
                OlapRequestFilterModel filter = new OlapRequestFilterModel
                {
                    FilterType = isDate ? FilterTypes.DateRange : FilterTypes.Range,
                    From = values[0].ToString(),
                    To = values[1].ToString(),
                    IncludeHigh = true,
                    IncludeLow = true
                };
                if (isDate)
                {
                    // Date ranges also carry the CUSTOM period type, so the explicit From/To
                    // bounds are what define the period.
                    filter.PeriodType = "CUSTOM";
                }
                return filter;
            }
            else
            {
                return new OlapRequestFilterModel
                {
                    FilterType = isInclude ? FilterTypes.IncludeValues : FilterTypes.ExcludeValues,
                    Values = values
                };
            }
        }

        /// <summary>
        /// Builds request filters for a rating. The rating's own filters take priority: global
        /// filters are used only when the rating has none. Every path ends with a department filter
        /// present.
        /// </summary>
        public static Dictionary<string, OlapRequestFilterModel> GetRatingsFilters(RatingSettingsModel settings , IList<FilterModel> globalFilters)
        {
            Dictionary<string, OlapRequestFilterModel> result = new Dictionary<string, OlapRequestFilterModel>();
            if (settings.Filters != null && settings.Filters.Count > 0)
            {
                foreach (FilterModel filter in settings.Filters)
                {
                    // Filters with null or empty Values are skipped, so an unset choice adds no
                    // constraint.
                    if (filter.Values?.Length > 0)
                    {
                        // Add throws ArgumentException if two of the rating's filters map to the
                        // same field name. All filters built here are include-value filters.
                        result.Add(FilterCodeToFieldName[filter.Code], CreateFilter(filter.Values.Select(x => x.Code).ToArray(), false));
                    }
                }
                OlapRequestFilterModel departmentFilter = result.ContainsKey(DepartmentFieldKey) ? result[DepartmentFieldKey] : null;
                // Without a department choice, the request is limited to the licensed departments
                // from GetAllEnabledDepartments.
                if (departmentFilter == null)
                {
                    result.Add(DepartmentFieldKey, CreateFilter(GetAllEnabledDepartments().Select(x => x.Code).ToArray(), false));
                }
                else if (departmentFilter.Values.Count == 0)
                {
                    result[DepartmentFieldKey].Values = (GetAllEnabledDepartments().Select(x => x.Code).ToArray());
                }

            }
            else
            {
                if (globalFilters != null && globalFilters.Count > 0)
                {
                    // Unlike the branch above, repeated field names are skipped, so the first
                    // global filter for a field wins.
                    foreach (FilterModel filter in globalFilters)
                    {
                        string filterName = FilterCodeToFieldName[filter.Code];
                        if (!result.ContainsKey(filterName))
                        {
                            if (filter.Values?.Length > 0)
                            {
                                result.Add(filterName, CreateFilter(filter.Values.Select(x => x.Code).ToArray(), false));
                            }
                        }
                    }
                }
                // Global filters may also omit departments, so the licensed-department fallback is
                // applied here too.
                if (!result.ContainsKey(DepartmentFieldKey))
                {
                    result.Add(DepartmentFieldKey, CreateFilter(GetAllEnabledDepartments().Select(x => x.Code).ToArray(), false));
                }
            }
            return result;
        }

        /// <summary>
        /// Same steps as GetRatingsFilters, but fed by indicator settings. The two methods must be
        /// kept in step when either changes.
        /// </summary>
        public static Dictionary<string, OlapRequestFilterModel> GetFilters(IndicatorSettingsModel settings , IList<FilterModel> globalFilters)
        {
            Dictionary<string, OlapRequestFilterModel> result = new Dictionary<string, OlapRequestFilterModel>();
            if (settings.Filters != null && settings.Filters.Count > 0)
            {
                foreach (FilterModel filter in settings.Filters)
                {
                    if (filter.Values?.Length > 0)
                    {
                        // Codes must appear in FilterCodeToFieldName, and two filters that map to
                        // one field make Add throw.
                        result.Add(FilterCodeToFieldName[filter.Code], CreateFilter(filter.Values.Select(x => x.Code).ToArray(), false));
                    }
                }
                OlapRequestFilterModel departmentFilter = result.ContainsKey(DepartmentFieldKey) ? result[DepartmentFieldKey] : null;
                if (departmentFilter == null)
                {
                    result.Add(DepartmentFieldKey, CreateFilter(GetAllEnabledDepartments().Select(x => x.Code).ToArray(), false));
                }
                else if (departmentFilter.Values.Count == 0)
                {
                    result[DepartmentFieldKey].Values = (GetAllEnabledDepartments().Select(x => x.Code).ToArray());
                }

            }
            else
            {
                // Reached only when the indicator has no filters of its own. A global filter with
                // no values adds nothing.
                if (globalFilters != null && globalFilters.Count > 0)
                {
                    foreach (FilterModel filter in globalFilters)
                    {
                        string filterName = FilterCodeToFieldName[filter.Code];
                        if (!result.ContainsKey(filterName))
                        {
                            if (filter.Values?.Length > 0)
                            {
                                result.Add(filterName, CreateFilter(filter.Values.Select(x => x.Code).ToArray(), false));
                            }
                        }
                    }
                }
                // Ensures the result always constrains departments, falling back to the licensed
                // set.
                if (!result.ContainsKey(DepartmentFieldKey))
                {
                    result.Add(DepartmentFieldKey, CreateFilter(GetAllEnabledDepartments().Select(x => x.Code).ToArray(), false));
                }
            }
            return result;
        }

        /// <summary>
        /// Default report filters: dish deletions with and without write-off, orders that are not
        /// deleted, and non-storned rows. The display texts are localised, and the codes are the
        /// fixed strings sent in the request.
        /// </summary>
        public static IList<FilterModel> CreateReportDefaultFilter()
        {
            return new FilterModel[]
            {
                new FilterModel
                {
                    // IsInclude is not set here, so this filter keeps the FilterModel default.
                    Code = DishDeleteCodeKey,
                    ParamName = DishDeleteFieldKey,
                    Values = new FilterItemValueModel[]{ new FilterItemValueModel(LocalizationService.Instance.GetLocalization("DELETED_WITHOUT_WRITEOFF"), "DELETED_WITHOUT_WRITEOFF"),new FilterItemValueModel(LocalizationService.Instance.GetLocalization("DELETED_WITH_WRITEOFF"), "DELETED_WITH_WRITEOFF") }
                },
                new FilterModel
                {
                    IsInclude = true,
                    ParamName = OrderDeleteFieldKey,
                    Code =  OrderDeleteCodeKey,
                    Values = new FilterItemValueModel[]{ new FilterItemValueModel(LocalizationService.Instance.GetLocalization("NOT_DELETED"), "NOT_DELETED"), }
                 },
                 new FilterModel
                 {
                     IsInclude = true,
                     Code = StornedCodeKey,
                     ParamName = StornedFieldKey,
                     Values = new FilterItemValueModel[]{ new FilterItemValueModel(null, null), new FilterItemValueModel(LocalizationService.Instance.GetLocalization("FALSE"), "FALSE") }
                 }
            };
        }

        /// <summary>
        /// Report filters are keyed by ParamName rather than mapped through FilterCodeToFieldName.
        /// Each code is parsed with ParseFilterValue, and IsInclude chooses include or exclude.
        /// </summary>
        public static Dictionary<string, OlapRequestFilterModel> CreateReportFilters(IList<FilterModel> filters)
        {
            // ToDictionary throws ArgumentException if two filters with values share a ParamName.
            // Filters without values are left out.
            Dictionary<string, OlapRequestFilterModel> result = filters.Where(x => x.Values?.Length > 0).ToDictionary(x => x.ParamName, x => CreateFilter(x.Values.Select(v => ParseFilterValue(v.Code)).ToArray(), false, false, x.IsInclude));
            // The check looks at ParamName only, so a department filter that is present but empty
            // suppresses this fallback and leaves departments unconstrained.
            if (!filters.Any(x => x.ParamName == DepartmentFieldKey))
            {
                // Same licence cap as GetAllEnabledDepartments: the first MarketCount configured
                // departments. It throws KeyNotFoundException when none are configured.
                IEnumerable<FilterItemValueModel> departments = GetFilterValues()[DepartmentCodeKey].Take(SettingsService.Instance.ApplicationSettings.Server.LicenseInfo.MarketCount);
                result.Add(DepartmentFieldKey, CreateFilter(departments.Select(x => x.Code).ToArray(), false));
            }
            return result;
        }
        
        /// <summary>
        /// Changes the given list in place so the department choice is never empty. It appends a
        /// new include filter over the licensed departments, or fills an existing one that has no
        /// values.
        /// </summary>
        public static void FillIsEmptyDepartment(IList<FilterModel> filters)
        {
            FilterModel departmentFilter = filters.FirstOrDefault(x => x.Code == DepartmentCodeKey);
            if (departmentFilter == null)
            {
                // Appending requires a resizable list. A fixed array passed as IList makes Add
                // throw NotSupportedException.
                filters.Add(new FilterModel()
                {
                    Code =  DepartmentCodeKey, IsInclude = true, ParamName =   DepartmentFieldKey, Values = GetAllEnabledDepartments().ToArray()
                });
            }
            else
            {
                if (departmentFilter.Values.Length == 0)
                {
                    departmentFilter.Values = GetAllEnabledDepartments().ToArray();
                }
            }
        }

        /// <summary>
        /// Turns numeric codes into int and leaves others as strings. For example, "42" becomes 42,
        /// "abc" stays "abc", and null fails TryParse and is returned as null.
        /// </summary>
        internal static object ParseFilterValue(string value)
        {
            int number;
            if (int.TryParse(value, out number))
            {
                return number;
            }
            return value;
        }
    }
}

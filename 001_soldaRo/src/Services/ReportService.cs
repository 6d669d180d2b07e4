/*
 * Reads, merges, clears and seeds the list of report definitions stored on
 * SettingsService.Instance.ApplicationSettings.Server, and hands out that object's three OLAP
 * column lists. Every write path first assigns into that shared server settings object and then
 * calls SaveCurrentSettings, so the in-memory settings change before they are persisted.
 * CreateDemoReports builds nine definitions by looking up column models by string Id in
 * OlapColumns, OlapTransactionsColumns and OlapDeliveryColumns, attaches filter lists from two
 * private factory helpers, and then replaces the whole stored list with them. The class keeps no
 * state of its own besides that settings singleton.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using soldaRo.Models;
using soldaRo.Models.OlapReport;
using soldaRo.Models.Report;

namespace soldaRo.Services
{
    /// <summary>
    /// Static facade; callers see changes made here immediately through the same settings
    /// singleton, since nothing is cached locally.
    /// </summary>
    public static class ReportService
    {
        public static IList<ReportSettingsModel> GetSettings()
        {
            // Returns the stored list itself when it exists, so edits to the result change the
            // live settings. When the stored value is null, a fresh empty list is returned and is
            // not attached to the settings until one of the Save overloads assigns it.
            return SettingsService.Instance.ApplicationSettings.Server.ReportSettings ?? new List<ReportSettingsModel>();
        }

        public static void Save(IList<ReportSettingsModel> reports)
        {
            // Replaces the stored reference with the caller's list rather than copying items, so
            // later edits to that list also change the live settings.
            SettingsService.Instance.ApplicationSettings.Server.ReportSettings = reports;
            // Persisting after the assignment writes the new list; calling it before would save
            // the previous list.
            SettingsService.Instance.SaveCurrentSettings();
        }

        /// <summary>
        /// Inserts or updates one report by Id and then persists the whole list. Example: stored
        /// Ids are A and B; saving a report with Id B leaves two entries with B updated, while
        /// saving Id C appends it and the count becomes three.
        /// </summary>
        public static void Save(ReportSettingsModel report)
        {
            // May be the live stored list or a detached empty one; either way the Save call below
            // stores it.
            var reports = GetSettings();

            if (reports == null)
                reports = new List<ReportSettingsModel> { report };
            else
            {
                // Matches on Id only; if duplicates share an Id, only the first is updated.
                var existReport = reports.FirstOrDefault(x => x.Id == report.Id);

                // An existing entry is updated through Map instead of being swapped out, so the
                // list keeps the same object and any other holders of that reference see the
                // change. Unmatched reports are appended at the end, with no Order adjustment.
                if (existReport != null)
                    existReport.Map(report);
                else
                    reports.Add(report);
            }

            // Writing the full list back also attaches it to the settings in the case where
            // GetSettings had produced a new empty list.
            Save(reports);
        }

        /// <summary>
        /// Unlike GetSettings there is no empty-list fallback here, so the caller receives exactly
        /// what is stored, null included.
        /// </summary>
        public static IList<OlapFieldModel> GetSaleColumns()
        {
            return SettingsService.Instance.ApplicationSettings.Server.OlapColumns;
        }

        /// <summary>
        /// Same pass-through as GetSaleColumns, for the transactions column list.
        /// </summary>
        public static IList<OlapFieldModel> GetTransactionsColumns()
        {
            return SettingsService.Instance.ApplicationSettings.Server.OlapTransactionsColumns;
        }

        /// <summary>
        /// Same pass-through, for the delivery column list.
        /// </summary>
        public static IList<OlapFieldModel> GetDeliveryColumns()
        {
            return SettingsService.Instance.ApplicationSettings.Server.OlapDeliveryColumns;
        }

        /// <summary>
        /// Clears all report definitions, persists, and returns the whole settings object so the
        /// caller can use the updated state directly.
        /// </summary>
        public static ApplicationSettingsModel DeleteAll()
        {
            // Raises the DeleteReportsManual flag before clearing, so the saved settings carry
            // both the flag and the empty list together.
            SettingsService.Instance.ApplicationSettings.Server.DeleteReportsManual = true;
            // A new empty list, not null, so a later GetSettings returns this stored instance and
            // edits to it stay attached.
            SettingsService.Instance.ApplicationSettings.Server.ReportSettings = new List<ReportSettingsModel>();
            SettingsService.Instance.SaveCurrentSettings();
            // The same singleton instance that was just saved, not a copy.
            return SettingsService.Instance.ApplicationSettings;
        }

        /// <summary>
        /// Builds nine report definitions with Order 1 to 9: six SALES reports from OlapColumns,
        /// two TRANSACTIONS reports from OlapTransactionsColumns and one DELIVERIES report from
        /// OlapDeliveryColumns. Every report and every field wrapper receives its own
        /// Guid.NewGuid(), so calling this twice yields distinct Ids each time. A column Id not
        /// found in its list gives a wrapper whose Field is null, because FirstOrDefault returns
        /// null for reference types.
        /// </summary>
        public static IList<ReportSettingsModel> CreateDemoReports()
        {
            // Collected locally and only written to the settings at the end, so a failure while
            // building leaves the stored list untouched.
            var reports = new List<ReportSettingsModel>();

            // Within Summary and Groups, Order runs from 1 upward and follows the position in each
            // list; Title comes from the localization key that matches the report Order.
            var settings = new ReportSettingsModel
            {
                Id = Guid.NewGuid(),
                Summary = new List<ReportFieldWrapper>
                 {
                    new ReportFieldWrapper { Id = Guid.NewGuid(), Order = 1, Field = SettingsService.Instance.ApplicationSettings.Server.OlapColumns.FirstOrDefault(x => x.Id == "DishDiscountSumInt.average") },

                    new ReportFieldWrapper { Id = Guid.NewGuid(), Order = 2, Field = SettingsService.Instance.ApplicationSettings.Server.OlapColumns.FirstOrDefault(x => x.Id == "DishDiscountSumInt") }
                 },

                Groups = new List<ReportFieldWrapper>
                 {
                    new ReportFieldWrapper { Id = Guid.NewGuid(), Order = 1, Field = SettingsService.Instance.ApplicationSettings.Server.OlapColumns.FirstOrDefault(x => x.Id == "OrderWaiter.Name") },

                    new ReportFieldWrapper { Id = Guid.NewGuid(), Order = 2, Field = SettingsService.Instance.ApplicationSettings.Server.OlapColumns.FirstOrDefault(x => x.Id == "PayTypes") }
                 },

                Filters = CreateDefaultDemoReportFilters(isAdd: true),

                ReportType = OlapReportType.SALES,
                Order = 1,
                Title = LocalizationService.Instance.GetLocalization("OLAP1")
            };

            // The object is already in the list, so assigning a new instance to the settings
            // variable below does not affect this entry.
            reports.Add(settings);

            // Same layout as the first report, but it groups by CashRegisterName and has a single
            // summary field; it also gets the PayTypes.IsPrintCheque filter through isAdd: true.
            settings = new ReportSettingsModel
            {
                Id = Guid.NewGuid(),
                Summary = new List<ReportFieldWrapper>
                 {
                    new ReportFieldWrapper { Id = Guid.NewGuid(), Order = 1, Field = SettingsService.Instance.ApplicationSettings.Server.OlapColumns.FirstOrDefault(x => x.Id == "DishDiscountSumInt") }
                 },

                Groups = new List<ReportFieldWrapper>
                 {
                    new ReportFieldWrapper { Id = Guid.NewGuid(), Order = 1, Field = SettingsService.Instance.ApplicationSettings.Server.OlapColumns.FirstOrDefault(x => x.Id == "CashRegisterName") },
                    new ReportFieldWrapper { Id = Guid.NewGuid(), Order = 2, Field = SettingsService.Instance.ApplicationSettings.Server.OlapColumns.FirstOrDefault(x => x.Id == "PayTypes") }
                 },

                Filters = CreateDefaultDemoReportFilters(isAdd: true),

                ReportType = OlapReportType.SALES,
                Order = 2,
                Title = LocalizationService.Instance.GetLocalization("OLAP2")
            };

            reports.Add(settings);

            // From this report on, the default filters are built without the fiscal-cheque filter
            // because isAdd is left false.
            settings = new ReportSettingsModel
            {
                Id = Guid.NewGuid(),
                Summary = new List<ReportFieldWrapper>
                 {
                    new ReportFieldWrapper { Id = Guid.NewGuid(), Order = 1, Field = SettingsService.Instance.ApplicationSettings.Server.OlapColumns.FirstOrDefault(x => x.Id == "DishDiscountSumInt") },
                    new ReportFieldWrapper { Id = Guid.NewGuid(), Order = 2, Field = SettingsService.Instance.ApplicationSettings.Server.OlapColumns.FirstOrDefault(x => x.Id == "PercentOfSummary.ByCol") }
                 },

                Groups = new List<ReportFieldWrapper>
                 {
                    new ReportFieldWrapper { Id = Guid.NewGuid(), Order = 1, Field = SettingsService.Instance.ApplicationSettings.Server.OlapColumns.FirstOrDefault(x => x.Id == "RestorauntGroup") },
                    new ReportFieldWrapper { Id = Guid.NewGuid(), Order = 2, Field = SettingsService.Instance.ApplicationSettings.Server.OlapColumns.FirstOrDefault(x => x.Id == "RestaurantSection") }
                 },

                Filters = CreateDefaultDemoReportFilters(),

                ReportType = OlapReportType.SALES,
                Order = 3,
                Title = LocalizationService.Instance.GetLocalization("OLAP3")
            };

            reports.Add(settings);

            // Summary fields here are GuestNum, DishDiscountSumInt and PercentOfSummary.ByCol,
            // grouped on three levels down to TableNum.
            settings = new ReportSettingsModel
            {
                Id = Guid.NewGuid(),
                Summary = new List<ReportFieldWrapper>
                 {
                    new ReportFieldWrapper { Id = Guid.NewGuid(), Order = 1, Field = SettingsService.Instance.ApplicationSettings.Server.OlapColumns.FirstOrDefault(x => x.Id == "GuestNum") },
                    new ReportFieldWrapper { Id = Guid.NewGuid(), Order = 2, Field = SettingsService.Instance.ApplicationSettings.Server.OlapColumns.FirstOrDefault(x => x.Id == "DishDiscountSumInt") },
                    new ReportFieldWrapper { Id = Guid.NewGuid(), Order = 3, Field = SettingsService.Instance.ApplicationSettings.Server.OlapColumns.FirstOrDefault(x => x.Id == "PercentOfSummary.ByCol") }
                 },

                Groups = new List<ReportFieldWrapper>
                 {
                    new ReportFieldWrapper { Id = Guid.NewGuid(), Order = 1, Field = SettingsService.Instance.ApplicationSettings.Server.OlapColumns.FirstOrDefault(x => x.Id == "RestorauntGroup") },

                    new ReportFieldWrapper { Id = Guid.NewGuid(), Order = 2, Field = SettingsService.Instance.ApplicationSettings.Server.OlapColumns.FirstOrDefault(x => x.Id == "RestaurantSection") },

                    new ReportFieldWrapper { Id = Guid.NewGuid(), Order = 3, Field = SettingsService.Instance.ApplicationSettings.Server.OlapColumns.FirstOrDefault(x => x.Id == "TableNum") }
                 },

                Filters = CreateDefaultDemoReportFilters(),

                ReportType = OlapReportType.SALES,
                Order = 4,
                Title = LocalizationService.Instance.GetLocalization("OLAP4")
            };

            reports.Add(settings);

            // Combines amount, sum and the two ProductCostBase fields, grouped by DishGroup and
            // then DishName.
            settings = new ReportSettingsModel
            {
                Id = Guid.NewGuid(),
                Summary = new List<ReportFieldWrapper>
                 {
                    new ReportFieldWrapper { Id = Guid.NewGuid(), Order = 1, Field = SettingsService.Instance.ApplicationSettings.Server.OlapColumns.FirstOrDefault(x => x.Id == "DishAmountInt") },
                    new ReportFieldWrapper { Id = Guid.NewGuid(), Order = 2, Field = SettingsService.Instance.ApplicationSettings.Server.OlapColumns.FirstOrDefault(x => x.Id == "DishDiscountSumInt") },
                    new ReportFieldWrapper { Id = Guid.NewGuid(), Order = 3, Field = SettingsService.Instance.ApplicationSettings.Server.OlapColumns.FirstOrDefault(x => x.Id == "ProductCostBase.Profit") },
                    new ReportFieldWrapper { Id = Guid.NewGuid(), Order = 4, Field = SettingsService.Instance.ApplicationSettings.Server.OlapColumns.FirstOrDefault(x => x.Id == "ProductCostBase.ProductCost") }
                 },

                Groups = new List<ReportFieldWrapper>
                 {
                    new ReportFieldWrapper { Id = Guid.NewGuid(), Order = 1, Field = SettingsService.Instance.ApplicationSettings.Server.OlapColumns.FirstOrDefault(x => x.Id == "DishGroup") },
                    new ReportFieldWrapper { Id = Guid.NewGuid(), Order = 2, Field = SettingsService.Instance.ApplicationSettings.Server.OlapColumns.FirstOrDefault(x => x.Id == "DishName") }
                 },

                Filters = CreateDefaultDemoReportFilters(),

                ReportType = OlapReportType.SALES,
                Order = 5,
                Title = LocalizationService.Instance.GetLocalization("OLAP5")
            };

            reports.Add(settings);

            #region ChangePrice
            // ToList yields a separate List that can be extended without touching any other
            // report's filter list.
            List<FilterModel> filters = CreateDefaultDemoReportFilters().ToList();
            // Code holds the Name of the matching column, or null through ?. when the Id is
            // missing; ParamName holds the raw Id. The Values array is left empty.
            filters.Add(new FilterModel
            {
                Code = SettingsService.Instance.ApplicationSettings.Server.OlapColumns.FirstOrDefault(x => x.Id == "DishName")?.Name,
                ParamName = "DishName",
                IsInclude = true,
                Values = new FilterItemValueModel[] { }
            });

            // A single value pair: the localized text of "DISH" as the first argument and the
            // untranslated key as the second.
            filters.Add(new FilterModel
            {
                Code = SettingsService.Instance.ApplicationSettings.Server.OlapColumns.FirstOrDefault(x => x.Id == "DishType")?.Name,
                ParamName = "DishType",
                IsInclude = true,
                Values = new FilterItemValueModel[] { new FilterItemValueModel(LocalizationService.Instance.GetLocalization("DISH"), "DISH") }
            });

            // Uses the extended filter list from above, so this report carries the default filters
            // plus the DishName and DishType entries.
            settings = new ReportSettingsModel
            {
                Id = Guid.NewGuid(),
                Summary = new List<ReportFieldWrapper>
                 {
                    new ReportFieldWrapper { Id = Guid.NewGuid(), Order = 1, Field = SettingsService.Instance.ApplicationSettings.Server.OlapColumns.FirstOrDefault(x => x.Id == "ProductCostBase.Percent") },
                    new ReportFieldWrapper { Id = Guid.NewGuid(), Order = 2, Field = SettingsService.Instance.ApplicationSettings.Server.OlapColumns.FirstOrDefault(x => x.Id == "DishDiscountSumInt.averagePrice") },
                    new ReportFieldWrapper { Id = Guid.NewGuid(), Order = 3, Field = SettingsService.Instance.ApplicationSettings.Server.OlapColumns.FirstOrDefault(x => x.Id == "ProductCostBase.OneItem") },
                    new ReportFieldWrapper { Id = Guid.NewGuid(), Order = 4, Field = SettingsService.Instance.ApplicationSettings.Server.OlapColumns.FirstOrDefault(x => x.Id == "DishAmountInt") },
                    new ReportFieldWrapper { Id = Guid.NewGuid(), Order = 5, Field = SettingsService.Instance.ApplicationSettings.Server.OlapColumns.FirstOrDefault(x => x.Id == "DishDiscountSumInt") }
                 },

                Groups = new List<ReportFieldWrapper>
                 {
                    new ReportFieldWrapper { Id = Guid.NewGuid(), Order = 1, Field = SettingsService.Instance.ApplicationSettings.Server.OlapColumns.FirstOrDefault(x => x.Id == "DishName") },
                    new ReportFieldWrapper { Id = Guid.NewGuid(), Order = 2, Field = SettingsService.Instance.ApplicationSettings.Server.OlapColumns.FirstOrDefault(x => x.Id == "OpenDate.Typed") }
                 },

                Filters = filters,

                ReportType = OlapReportType.SALES,
                Order = 6,
                Title = LocalizationService.Instance.GetLocalization("OLAP6")
            };

            reports.Add(settings);
            #endregion

            #region Store
            // The first TRANSACTIONS report; isAdd: true gives it five filters, the four standard
            // ones plus Store.
            settings = new ReportSettingsModel
            {
                Id = Guid.NewGuid(),
                Summary = new List<ReportFieldWrapper>
                 {
                    new ReportFieldWrapper { Id = Guid.NewGuid(), Order = 1, Field = SettingsService.Instance.ApplicationSettings.Server.OlapTransactionsColumns.FirstOrDefault(x => x.Id == "Amount.In") },
                    new ReportFieldWrapper { Id = Guid.NewGuid(), Order = 2, Field = SettingsService.Instance.ApplicationSettings.Server.OlapTransactionsColumns.FirstOrDefault(x => x.Id == "Product.AvgSum") },
                    new ReportFieldWrapper { Id = Guid.NewGuid(), Order = 3, Field = SettingsService.Instance.ApplicationSettings.Server.OlapTransactionsColumns.FirstOrDefault(x => x.Id == "Sum.Incoming") },
                 },

                Groups = new List<ReportFieldWrapper>
                 {
                    new ReportFieldWrapper { Id = Guid.NewGuid(), Order = 1, Field = SettingsService.Instance.ApplicationSettings.Server.OlapTransactionsColumns.FirstOrDefault(x => x.Id == "Counteragent.Name") },
                    new ReportFieldWrapper { Id = Guid.NewGuid(), Order = 2, Field = SettingsService.Instance.ApplicationSettings.Server.OlapTransactionsColumns.FirstOrDefault(x => x.Id == "DateTime.Typed") },
                    new ReportFieldWrapper { Id = Guid.NewGuid(), Order = 3, Field = SettingsService.Instance.ApplicationSettings.Server.OlapTransactionsColumns.FirstOrDefault(x => x.Id == "Document") },
                    new ReportFieldWrapper { Id = Guid.NewGuid(), Order = 4, Field = SettingsService.Instance.ApplicationSettings.Server.OlapTransactionsColumns.FirstOrDefault(x => x.Id == "Product.Name") },
                 },

                Filters = CreateTransactionDefaultDemoReportFilters(isAdd: true),

                ReportType = OlapReportType.TRANSACTIONS,
                Order = 7,
                Title = LocalizationService.Instance.GetLocalization("OLAP7")
            };

            reports.Add(settings);

            // Same summary fields as the previous report, but grouped by Product.Name first.
            // Without isAdd it gets only the four standard transaction filters.
            settings = new ReportSettingsModel
            {
                Id = Guid.NewGuid(),
                Summary = new List<ReportFieldWrapper>
                 {
                    new ReportFieldWrapper { Id = Guid.NewGuid(), Order = 1, Field = SettingsService.Instance.ApplicationSettings.Server.OlapTransactionsColumns.FirstOrDefault(x => x.Id == "Amount.In") },
                    new ReportFieldWrapper { Id = Guid.NewGuid(), Order = 2, Field = SettingsService.Instance.ApplicationSettings.Server.OlapTransactionsColumns.FirstOrDefault(x => x.Id == "Product.AvgSum") },
                    new ReportFieldWrapper { Id = Guid.NewGuid(), Order = 3, Field = SettingsService.Instance.ApplicationSettings.Server.OlapTransactionsColumns.FirstOrDefault(x => x.Id == "Sum.Incoming") },
                 },

                Groups = new List<ReportFieldWrapper>
                 {
                    new ReportFieldWrapper { Id = Guid.NewGuid(), Order = 1, Field = SettingsService.Instance.ApplicationSettings.Server.OlapTransactionsColumns.FirstOrDefault(x => x.Id == "Product.Name") },
                    new ReportFieldWrapper { Id = Guid.NewGuid(), Order = 2, Field = SettingsService.Instance.ApplicationSettings.Server.OlapTransactionsColumns.FirstOrDefault(x => x.Id == "Counteragent.Name") },
                    new ReportFieldWrapper { Id = Guid.NewGuid(), Order = 3, Field = SettingsService.Instance.ApplicationSettings.Server.OlapTransactionsColumns.FirstOrDefault(x => x.Id == "DateTime.Typed") },
                    new ReportFieldWrapper { Id = Guid.NewGuid(), Order = 4, Field = SettingsService.Instance.ApplicationSettings.Server.OlapTransactionsColumns.FirstOrDefault(x => x.Id == "Document") },
                 },

                Filters = CreateTransactionDefaultDemoReportFilters(),

                ReportType = OlapReportType.TRANSACTIONS,
                Order = 8,
                Title = LocalizationService.Instance.GetLocalization("OLAP8")
            };

            reports.Add(settings);
            #endregion

            #region Delivery

            // Assigning a new list instead of appending to the old one leaves report 6's filters
            // unchanged, because that report still holds the earlier list. The base filters come
            // from the default factory, while the two additions below look up their columns in
            // OlapDeliveryColumns.
            filters = CreateDefaultDemoReportFilters().ToList();
            // Empty Values, in the same pattern as the DishName filter above.
            filters.Add(new FilterModel
            {
                Code = SettingsService.Instance.ApplicationSettings.Server.OlapDeliveryColumns.FirstOrDefault(x => x.Id == "Delivery.City")?.Name,
                ParamName = "Delivery.City",
                IsInclude = true,
                Values = new FilterItemValueModel[] { }
            });

            // Code comes from the delivery column list, not OlapColumns; the single value carries
            // the localized label and the "DELIVERY_ORDER" key.
            filters.Add(new FilterModel
            {
                Code = SettingsService.Instance.ApplicationSettings.Server.OlapDeliveryColumns.FirstOrDefault(x => x.Id == "Delivery.IsDelivery")?.Name,
                ParamName = "Delivery.IsDelivery",
                IsInclude = true,
                Values = new FilterItemValueModel[] { new FilterItemValueModel(LocalizationService.Instance.GetLocalization("DELIVERY_ORDER"), "DELIVERY_ORDER") }
            });

            // The only DELIVERIES report; all of its summary and group fields are looked up in
            // OlapDeliveryColumns, including DishName.
            settings = new ReportSettingsModel
            {
                Id = Guid.NewGuid(),
                Summary = new List<ReportFieldWrapper>
                 {
                     new ReportFieldWrapper { Id = Guid.NewGuid(), Order = 1, Field = SettingsService.Instance.ApplicationSettings.Server.OlapDeliveryColumns.FirstOrDefault(x => x.Id == "UniqOrderId.OrdersCount") },
                     new ReportFieldWrapper { Id = Guid.NewGuid(), Order = 2, Field = SettingsService.Instance.ApplicationSettings.Server.OlapDeliveryColumns.FirstOrDefault(x => x.Id == "DishDiscountSumInt.average") },
                     new ReportFieldWrapper { Id = Guid.NewGuid(), Order = 3, Field = SettingsService.Instance.ApplicationSettings.Server.OlapDeliveryColumns.FirstOrDefault(x => x.Id == "DishDiscountSumInt") },
                 },

                Groups = new List<ReportFieldWrapper>
                 {
                     new ReportFieldWrapper { Id = Guid.NewGuid(), Order = 1, Field = SettingsService.Instance.ApplicationSettings.Server.OlapDeliveryColumns.FirstOrDefault(x => x.Id == "Delivery.City") },
                     new ReportFieldWrapper { Id = Guid.NewGuid(), Order = 2, Field = SettingsService.Instance.ApplicationSettings.Server.OlapDeliveryColumns.FirstOrDefault(x => x.Id == "Delivery.Courier") },
                     new ReportFieldWrapper { Id = Guid.NewGuid(), Order = 3, Field = SettingsService.Instance.ApplicationSettings.Server.OlapDeliveryColumns.FirstOrDefault(x => x.Id == "Delivery.Number") },
                     new ReportFieldWrapper { Id = Guid.NewGuid(), Order = 4, Field = SettingsService.Instance.ApplicationSettings.Server.OlapDeliveryColumns.FirstOrDefault(x => x.Id == "DishName") }
                 },

                Filters = filters,

                ReportType = OlapReportType.DELIVERIES,
                Order = 9,
                Title = LocalizationService.Instance.GetLocalization("OLAP9")
            };

            reports.Add(settings);
            #endregion

            // Replaces the whole stored list, so every report saved earlier is discarded rather
            // than merged with these nine.
            Save(reports);
            // The same list instance that was just stored, so later edits by the caller change the
            // live settings.
            return reports;
        }

        /// <summary>
        /// Each call returns a new List, so reports never share a filter list built by this helper.
        /// isAdd appends one extra include filter on PayTypes.IsPrintCheque.
        /// </summary>
        private static IList<FilterModel> CreateDefaultDemoReportFilters(bool isAdd = false)
        {
            // The base filters come from FilterService; ToList makes a List that can be appended
            // to here.
            List<FilterModel> filters = FilterService.CreateReportDefaultFilter().ToList();

            // The fiscal filter's Code is null if OlapColumns has no PayTypes.IsPrintCheque
            // column; ParamName is still set from the literal Id.
            if (isAdd)
                filters.Add(new FilterModel
                {
                    Code = SettingsService.Instance.ApplicationSettings.Server.OlapColumns.FirstOrDefault(x => x.Id == "PayTypes.IsPrintCheque")?.Name,
                    ParamName = "PayTypes.IsPrintCheque",
                    IsInclude = true,
                    Values = new FilterItemValueModel[] { new FilterItemValueModel(LocalizationService.Instance.GetLocalization("FISCAL"), "FISCAL") }
                });

            // Without isAdd the result holds only what CreateReportDefaultFilter returned; with
            // it, one more entry.
            return filters;
        }

        /// <summary>
        /// Always returns four filters, in this order: Account.StoreOrAccount, Counteragent.Name,
        /// Product.Name, TransactionType. isAdd appends Store as a fifth filter. Every Code is
        /// looked up in OlapTransactionsColumns and is null when the Id is absent.
        /// </summary>
        private static IList<FilterModel> CreateTransactionDefaultDemoReportFilters(bool isAdd = false)
        {
            // Unlike the default helper, this one does not start from FilterService defaults.
            List<FilterModel> filters = new List<FilterModel>();

            // Has one value, built from the localized "STORE" text and its key.
            filters.Add(new FilterModel
            {
                Code = SettingsService.Instance.ApplicationSettings.Server.OlapTransactionsColumns.FirstOrDefault(x => x.Id == "Account.StoreOrAccount")?.Name,
                ParamName = "Account.StoreOrAccount",
                IsInclude = true,
                Values = new FilterItemValueModel[] { new FilterItemValueModel(LocalizationService.Instance.GetLocalization("STORE"), "STORE") }
            });

            // Counteragent.Name and Product.Name below get empty Values arrays.
            filters.Add(new FilterModel
            {
                Code = SettingsService.Instance.ApplicationSettings.Server.OlapTransactionsColumns.FirstOrDefault(x => x.Id == "Counteragent.Name")?.Name,
                ParamName = "Counteragent.Name",
                IsInclude = true,
                Values = new FilterItemValueModel[] { }
            });

            filters.Add(new FilterModel
            {
                Code = SettingsService.Instance.ApplicationSettings.Server.OlapTransactionsColumns.FirstOrDefault(x => x.Id == "Product.Name")?.Name,
                ParamName = "Product.Name",
                IsInclude = true,
                Values = new FilterItemValueModel[] { }
            });

            // Has one value, built from the localized "INVOICE" text and its key.
            filters.Add(new FilterModel
            {
                Code = SettingsService.Instance.ApplicationSettings.Server.OlapTransactionsColumns.FirstOrDefault(x => x.Id == "TransactionType")?.Name,
                ParamName = "TransactionType",
                IsInclude = true,
                Values = new FilterItemValueModel[] { new FilterItemValueModel(LocalizationService.Instance.GetLocalization("INVOICE"), "INVOICE") }
            });

            // Store is added last and only when requested, so report 7 gets five filters and
            // report 8 gets four.
            if (isAdd)
                filters.Add(new FilterModel
                {
                    Code = SettingsService.Instance.ApplicationSettings.Server.OlapTransactionsColumns.FirstOrDefault(x => x.Id == "Store")?.Name,
                    ParamName = "Store",
                    IsInclude = true,
                    Values = new FilterItemValueModel[] { }
                });

            // The filters are returned in the order they were added.
            return filters;
        }
    }
}

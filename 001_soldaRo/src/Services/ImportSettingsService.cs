using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using soldaRo.Helpers;
using soldaRo.Models;
using soldaRo.Models.OlapReport;
using soldaRo.Models.Report;
using soldaRo.Views;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace soldaRo.Services
{
    /// <summary>
    /// Imports app and server settings, either from a legacy plist or from JSON, then saves them
    /// and restarts navigation at the loader.
    /// </summary>
    public class ImportSettingsService
    {
        private static ImportSettingsService _instance;

        /// <summary>
        /// Resolved through DependencyService on first access and cached in the static field
        /// afterwards.
        /// </summary>
        public static ImportSettingsService Instance => _instance ??= DependencyService.Resolve<ImportSettingsService>();

        public bool ImportInProcess { get; set; }

        /// <summary>
        /// Converts a legacy plist export into an ExportSettingsModel. Every server in the list is
        /// saved, but only one becomes the application's server. An empty content string or an
        /// empty server list leaves everything untouched.
        /// </summary>
        public async Task ImportOldAsync(string content)
        {
            if (string.IsNullOrEmpty(content))
            {
                return;
            }

            var plist = PlistHelper.ParsePlist(content);

            if (!plist.ContainsKey("servers") ||
                (plist["servers"] as List<object>)?.Count == 0)
            {
                return;
            }

            // Set before the servers are saved; SaveImportAsync clears it again.
            ImportInProcess = true;
            ServerSettingsModel defaultServer = null;
            var servers = new List<ServerSettingsModel>();
            foreach (var item in plist["servers"] as List<object>)
            {
                var serverParams = (Dictionary<string, object>) item;
                var server = await FillServerFromOldSettingsAsync(serverParams);
                // "active" is matched case-insensitively against "YES". If several servers are
                // active, the last one wins.
                if (serverParams["active"]?.ToString()?.ToUpper() == "YES")
                {
                    defaultServer = server;
                }

                // Each server is saved here. The default one is saved again in SaveImportAsync
                // after its period and background path are adjusted.
                SettingsService.Instance.SaveServerSettings(server);
                servers.Add(server);
            }

            // No server was marked active, so the first one is used. The list is never empty here,
            // because an empty list returned earlier.
            if (defaultServer == null)
            {
                defaultServer = servers.FirstOrDefault();
            }

            // "language" and "stateForPeriod" must be present, or the indexer throws.
            // "stateForPeriod" must also parse as an integer that is cast straight to PeriodType.
            var model = new ExportSettingsModel
            {
                ApplicationSettings = new ApplicationSettingsModel
                {
                    CompareWithLastYear = plist.ContainsKey("pastYear") && plist["pastYear"]?.ToString()?.ToUpper() == "YES",
                    LangCode = SettingsService.Instance.GetLangCode(plist["language"]?.ToString()),
                    Server = defaultServer
                },
                PeriodType = (PeriodType) int.Parse(plist["stateForPeriod"].ToString())
            };

            // The long-titles flag lives in the server's global indicator settings, so it is only
            // stored when there is a server to hold it.
            if (model.ApplicationSettings.Server != null)
            {
                if (model.ApplicationSettings.Server.IndicatorGlobalSettings == null)
                {
                    model.ApplicationSettings.Server.IndicatorGlobalSettings = new IndicatorsGlobalSettingsModel();
                }

                model.ApplicationSettings.Server.IndicatorGlobalSettings.LongName =
                    plist.ContainsKey("longTitles") && plist["longTitles"]?.ToString()?.ToUpper() == "YES";
            }

            await SaveImportAsync(model);
        }

        public async Task ImportAsync(string content)
        {
            if (string.IsNullOrEmpty(content))
            {
                return;
            }

            // Set before deserializing; SaveImportAsync clears it, including when the JSON
            // deserializes to null.
            ImportInProcess = true;

            var settings = JsonConvert.DeserializeObject<ExportSettingsModel>(content);
            await SaveImportAsync(settings);
        }

        /// <summary>
        /// Logs out, applies the imported language, server, period and Telegram settings, then
        /// clears navigation to the loader. When there is no server, nothing is saved, but the
        /// logout and the navigation still happen.
        /// </summary>
        private async Task SaveImportAsync(ExportSettingsModel settings)
        {
            if (settings == null)
            {
                ImportInProcess = false;
                return;
            }

            // Logout comes before any settings are replaced.
            await NetworkService.Instance.LogoutAsync();
            if (settings?.ApplicationSettings?.Server != null)
            {
                LocalizationService.Instance.CurrentLang = settings.ApplicationSettings.LangCode;
                // The imported background image path is not kept.
                settings.ApplicationSettings.Server.BgPath = null;
                // The imported period overrides the server's period. An absent CustomPeriod keeps
                // the one already stored.
                if (settings.PeriodType != null)
                {
                    var globalSettings = settings.ApplicationSettings.Server.IndicatorGlobalSettings ?? new IndicatorsGlobalSettingsModel();
                    globalSettings.Period = settings.PeriodType;
                    globalSettings.CustomPeriod = settings.CustomPeriod ?? globalSettings.CustomPeriod;
                    settings.ApplicationSettings.Server.IndicatorGlobalSettings = globalSettings;
                }

                SettingsService.Instance.SaveServerSettings(settings.ApplicationSettings.Server);
                SettingsService.Instance.SaveApplicationSettings(settings.ApplicationSettings);
                SettingsService.Instance.ResetApplicationSettings();
                SettingsService.Instance.ApplyStyle();

                if (settings.TelegramBotSettings != null)
                {
                    // Telegram settings are stored per server, keyed by the imported server's Id.
                    TelegramBotService.SaveSettings(settings.TelegramBotSettings, settings.ApplicationSettings.Server.Id);
                }
            }

            ImportInProcess = false;
            NavigationService.Instance.NavigationWithClear(new LoaderView(false));
        }

        /// <summary>
        /// Builds a server from one legacy plist entry. "name" is required. Optional keys override
        /// the defaults set below, and a value that does not parse as an integer is ignored.
        /// </summary>
        private async Task<ServerSettingsModel> FillServerFromOldSettingsAsync(Dictionary<string, object> serverParam)
        {
            if (serverParam == null)
            {
                return new ServerSettingsModel();
            }

            var server = new ServerSettingsModel
            {
                Name = serverParam["name"].ToString(),
                CurrentColor = "#81c7f8",
                PreviewColor = "#2DAA79",
                IndicatorGlobalSettings = new IndicatorsGlobalSettingsModel
                {
                    Period = PeriodType.Today
                }
            };

            // Legacy booleans are the strings "YES"/"NO", compared case-insensitively.
            if (serverParam.ContainsKey("https"))
            {
                server.UseHttps = serverParam["https"].ToString().ToUpper() == "YES";
            }

            if (serverParam.ContainsKey("numMonths"))
            {
                if (int.TryParse(serverParam["numMonths"]?.ToString(), out var dayCount))
                {
                    server.DayCount = dayCount;
                }
            }

            if (serverParam.ContainsKey("backGroundImageAlpha"))
            {
                if (int.TryParse(serverParam["backGroundImageAlpha"]?.ToString(), out var opacity))
                {
                    // Stored as a percentage, so 75 becomes 0.75.
                    server.Opacity = opacity / 100d;
                }
            }

            if (serverParam.ContainsKey("login"))
            {
                server.Login = serverParam["login"].ToString();
            }

            if (serverParam.ContainsKey("password"))
            {
                server.Pwd = serverParam["password"].ToString();
            }

            if (serverParam.ContainsKey("host"))
            {
                server.Host = serverParam["host"].ToString();
            }

            if (serverParam.ContainsKey("port"))
            {
                if (int.TryParse(serverParam["port"].ToString(), out var port))
                {
                    server.Port = port;
                }
            }

            if (serverParam.ContainsKey("curValColor"))
            {
                server.CurrentColor = serverParam["curValColor"].ToString();
            }

            if (serverParam.ContainsKey("pastValColor"))
            {
                server.PreviewColor = serverParam["pastValColor"].ToString();
            }

            // The three column lists are always set, even when empty, because the indicator,
            // rating and report lookups below read them.
            server.OlapColumns = new List<OlapFieldModel>();
            if (serverParam.ContainsKey("saleFields"))
            {
                if (serverParam["saleFields"] is Dictionary<string, object> saleFields)
                {
                    foreach (var item in saleFields)
                    {
                        var field = (Dictionary<string, object>) item.Value;
                        server.OlapColumns.Add(CreateOlapField(item.Key, field));
                    }
                }
            }

            server.OlapDeliveryColumns = new List<OlapFieldModel>();
            if (serverParam.ContainsKey("deliveryFields"))
            {
                if (serverParam["deliveryFields"] is Dictionary<string, object> deliveryFields)
                {
                    foreach (var item in deliveryFields)
                    {
                        var field = (Dictionary<string, object>) item.Value;
                        server.OlapDeliveryColumns.Add(CreateOlapField(item.Key, field));
                    }
                }
            }

            server.OlapTransactionsColumns = new List<OlapFieldModel>();
            if (serverParam.ContainsKey("provodkiFields"))
            {
                if (serverParam["provodkiFields"] is Dictionary<string, object> transactionFields)
                {
                    foreach (var item in transactionFields)
                    {
                        var field = (Dictionary<string, object>) item.Value;
                        server.OlapTransactionsColumns.Add(CreateOlapField(item.Key, field));
                    }
                }
            }

            if (serverParam.ContainsKey("indicators"))
            {
                if (serverParam["indicators"] is IList<object> indicators)
                {
                    server.IndicatorSettings = new List<IndicatorSettingsModel>();
                    // When the sale fields contain "WaiterName", the waiter filter maps to that
                    // field instead of "OrderWaiter.Name".
                    var alternateWaiterName = server.OlapColumns?.Any(x => x.Id == "WaiterName") == true;

                    var index = 1;
                    foreach (Dictionary<string, object> indicator in indicators)
                    {
                        var model = new IndicatorSettingsModel
                        {
                            Id = Guid.NewGuid(),
                            Order = index,
                            Title = indicator["nameOfIndicator"].ToString()
                        };

                        // Only the first aggregate cell is used. Its id must exist among the sale
                        // fields, because First throws when there is no match.
                        var paramId = ((IList<object>) indicator["agrCells"])[0].ToString();
                        model.Param = new OlapFieldModel
                        {
                            Id = paramId,
                            Name = server.OlapColumns.First(x => x.Id == paramId).Name
                        };

                        if (indicator.ContainsKey("localFilter"))
                        {
                            model.Filters = FillLocalFilters(indicator["localFilter"] as Dictionary<string, object>,
                                                             alternateWaiterName);
                        }

                        server.IndicatorSettings.Add(model);
                        index++;
                    }
                }
            }

            if (serverParam.ContainsKey("drcpArray"))
            {
                if (serverParam["drcpArray"] is IList<object> values)
                {
                    // Each entry of drcpArray is a row, and column i of every row feeds one filter
                    // category, so each row needs at least nine items. For example, rows
                    // ["A","X",…] and ["A","Y",…] give SaleMarkets ["A"] and Conceptions
                    // ["X","Y"].
                    server.OlapFilterValues = new OlapFilterValuesModel
                    {
                        SaleMarkets = CreateFilterItemValue(values, 0),
                        Conceptions = CreateFilterItemValue(values, 1),
                        Waiters = CreateFilterItemValue(values, 2),
                        RestorauntGroups = CreateFilterItemValue(values, 3),
                        Cashboxes = CreateFilterItemValue(values, 4),
                        CookingPlaces = CreateFilterItemValue(values, 5),
                        PayTypes = CreateFilterItemValue(values, 6),
                        DishCategories = CreateFilterItemValue(values, 7),
                        OfferTypes = CreateFilterItemValue(values, 8)
                    };

                    OlapService.Instance.FillDefaultOlapFilterValues(server.OlapFilterValues);
                    server.GlobalFilters = SettingsService.Instance.GetDefaultGlobalFilters(server.OlapFilterValues.SaleMarkets);
                }
            }

            // One network request per server. The imports run one after another.
            server.LicenseInfo = await NetworkService.Instance.GetLicenseInfoAsync(server);
            if (server.OlapFilterValues != null)
            {
                // When the license allows fewer markets than were imported, the list keeps only
                // the first MarketCount entries by Value. For example, five markets with a
                // MarketCount of 3 leave three. A null LicenseInfo makes the comparison false, so
                // nothing is trimmed.
                if (server.OlapFilterValues.SaleMarkets.Count > server.LicenseInfo?.MarketCount)
                {
                    server.OlapFilterValues.SaleMarkets = server.OlapFilterValues.SaleMarkets.OrderBy(x => x.Value).Take(server.LicenseInfo.MarketCount).ToList();
                }
            }

            if (serverParam.ContainsKey("ratings"))
            {
                if (serverParam["ratings"] is IList<object> rates)
                {
                    server.RatingSettings = new List<RatingSettingsModel>();
                    var alternateWaiterName = server.OlapColumns?.Any(x => x.Id == "WaiterName") == true;

                    var index = 1;
                    foreach (Dictionary<string, object> rating in rates)
                    {
                        var model = new RatingSettingsModel
                        {
                            Id = Guid.NewGuid(),
                            Order = index,
                            Title = rating["nameOfRate"].ToString()
                        };

                        // The parameter comes from the first agrId, and the subject from the last
                        // groupId. Both must be sale field ids, or First throws.
                        var id = ((IList<object>) rating["agrId"])[0].ToString();
                        model.Param = new OlapFieldModel
                        {
                            Id = id,
                            Name = server.OlapColumns.First(x => x.Id == id).Name
                        };

                        id = ((IList<object>) rating["groupId"]).Last().ToString();
                        model.Subject = new OlapFieldModel
                        {
                            Id = id,
                            Name = server.OlapColumns.First(x => x.Id == id).Name
                        };

                        if (rating.ContainsKey("localFilter"))
                        {
                            model.Filters = FillLocalFilters(rating["localFilter"] as Dictionary<string, object>,
                                                             alternateWaiterName);
                        }

                        server.RatingSettings.Add(model);
                        index++;
                    }

                    // The JSON round trip gives the rating filters their own copy of the global
                    // filters, so editing one list leaves the other unchanged.
                    server.GlobalRatingsFilters = JsonConvert.DeserializeObject<IList<FilterModel>>(JsonConvert.SerializeObject(server.GlobalFilters));
                }
            }

            if (serverParam.ContainsKey("olapReports"))
            {
                if (serverParam["olapReports"] is IList<object> reports)
                {
                    server.ReportSettings = new List<ReportSettingsModel>();
                    var alternateWaiterName = server.OlapColumns?.Any(x => x.Id == "WaiterName") == true;

                    var index = 1;
                    // SALES reads sale columns and DELIVERIES reads delivery columns. Every other
                    // report type reads transaction columns.
                    Func<OlapReportType, IList<OlapFieldModel>> fieldsFunc = type =>
                    {
                        switch (type)
                        {
                            case OlapReportType.SALES: return server.OlapColumns;
                            case OlapReportType.DELIVERIES: return server.OlapDeliveryColumns;
                            default: return server.OlapTransactionsColumns;
                        }
                    };
                    foreach (Dictionary<string, object> report in reports)
                    {
                        // The cast to OlapReportType is an unboxing cast. The plist value must be
                        // boxed as the enum's underlying type, or it throws InvalidCastException.
                        var model = new ReportSettingsModel
                        {
                            Id = Guid.NewGuid(),
                            Order = index,
                            Title = report["reportName"].ToString(),
                            ReportType = (OlapReportType) report["olapTypeIndex"],
                            Summary = new List<ReportFieldWrapper>(),
                            Groups = new List<ReportFieldWrapper>()
                        };

                        var subIndex = 1;
                        // Unlike the indicator lookups, an unknown field id here yields a wrapper
                        // with a null Field instead of throwing.
                        foreach (var item in ((IList<object>) report["agrArray"]).Select(x => x.ToString()))
                        {
                            model.Summary.Add(new ReportFieldWrapper
                            {
                                Id = Guid.Empty,
                                Order = subIndex,
                                Field = fieldsFunc(model.ReportType).FirstOrDefault(x => x.Id == item)
                            });
                            subIndex++;
                        }

                        subIndex = 1;
                        foreach (var item in ((IList<object>) report["groupArray"]).Select(x => x.ToString()))
                        {
                            model.Groups.Add(new ReportFieldWrapper
                            {
                                Id = Guid.Empty,
                                Order = subIndex,
                                Field = fieldsFunc(model.ReportType).FirstOrDefault(x => x.Id == item)
                            });
                            subIndex++;
                        }

                        model.Filters = new List<FilterModel>();
                        foreach (var item in (Dictionary<string, object>) report["filters"])
                        {
                            var filter = (Dictionary<string, object>) item.Value;
                            // Any filterType other than "ExcludeValues" counts as an include
                            // filter. Code is the field's display name, or null when the id is
                            // unknown.
                            model.Filters.Add(new FilterModel
                            {
                                Code = fieldsFunc(model.ReportType).FirstOrDefault(x => x.Id == item.Key)?.Name,
                                ParamName = item.Key,
                                IsInclude = filter["filterType"].ToString() != "ExcludeValues",
                                Values = ((List<object>) filter["values"]).Select(x => new FilterItemValueModel(LocalizationService.Instance.GetLocalization(x.ToString()), x.ToString())).ToArray()
                            });
                        }

                        server.ReportSettings.Add(model);
                        index++;
                    }
                }
            }

            return server;
        }

        /// <summary>
        /// Maps legacy short filter keys to a localization code and an OLAP parameter name. A null
        /// dictionary yields an empty list. An unrecognised key is still added, with an empty Code
        /// and ParamName.
        /// </summary>
        private static IList<FilterModel> FillLocalFilters(Dictionary<string, object> filters, bool alternateWaiterName)
        {
            var items = new List<FilterModel>();
            if (filters == null)
            {
                return items;
            }

            foreach (var item in filters)
            {
                string code = string.Empty;
                string param = string.Empty;
                switch (item.Key)
                {
                    case "d":
                        code = "wordDepartment";
                        param = "Department";
                        break;
                    case "conception":
                        code = "wordConception";
                        param = "Conception";
                        break;
                    case "r":
                        code = "wordRoomGroup";
                        param = "RestorauntGroup";
                        break;
                    case "cash":
                        code = "wordCash";
                        param = "CashRegisterName";
                        break;
                    case "c":
                        code = "wordCookingPlace";
                        param = "CookingPlace";
                        break;
                    case "p":
                        code = "wordPayType";
                        param = "PayTypes";
                        break;
                    case "category":
                        code = "wordCategory";
                        param = "DishCategory";
                        break;
                    case "nomType":
                        code = "wordTypeNomenclature";
                        param = "DishType";
                        break;
                    case "Officiant":
                        code = "wordOfficiant";
                        param = alternateWaiterName ? "WaiterName" : "OrderWaiter.Name";
                        break;
                    case "Dish":
                        code = "wordDish";
                        param = "DishName";
                        break;
                    case "DishDelete":
                        code = "wordDishDelete";
                        param = "DeletedWithWriteoff";
                        break;
                    case "Delivery":
                        code = "wordDelivery";
                        param = "Delivery.IsDelivery";
                        break;
                    case "typeDelivery":
                        code = "wordTypeDelivery";
                        param = "Delivery.ServiceType";
                        break;
                    case "typeOrder":
                        code = "wordTypeOrder";
                        param = "OrderType";
                        break;
                    case "orderDelete":
                        code = "wordOrderDelete";
                        param = "OrderDeleted";
                        break;
                    case "orderStorned":
                        code = "wordOrderStorned";
                        param = "Storned";
                        break;
                    case "orderBanquet":
                        code = "wordOrderBanquet";
                        param = "Banquet";
                        break;
                }

                // Each raw value becomes a localized label paired with the raw value itself.
                items.Add(new FilterModel
                {
                    Code = code,
                    ParamName = param,
                    Values = ((IList<object>) item.Value).Select(x => new FilterItemValueModel(LocalizationService.Instance.GetLocalization(x.ToString()), x.ToString())).ToArray()
                });
            }

            return items;
        }

        /// <summary>
        /// The three "...Allowed" entries must be "true"/"false" strings in any case, or bool.Parse
        /// throws. IsPercent requires the exact uppercase "PERCENT".
        /// </summary>
        private static OlapFieldModel CreateOlapField(string key, Dictionary<string, object> field)
        {
            return new OlapFieldModel
            {
                Id = key,
                IsAggregation = bool.Parse(field["aggregationAllowed"].ToString()),
                IsGrouping = bool.Parse(field["groupingAllowed"].ToString()),
                IsPercent = field["type"].ToString() == "PERCENT",
                Name = field["name"].ToString(),
                IsFiltering = bool.Parse(field["filteringAllowed"].ToString()),
                Type = field["type"].ToString()
            };
        }

        private static IList<FilterItemValueModel> CreateFilterItemValue(IList<object> filterValues, int index)
        {
            // Empty strings are dropped, and duplicates are removed keeping their first position.
            return filterValues.Select(x => ((IList<object>) x)[index].ToString()).Where(x => !string.IsNullOrEmpty(x)).Distinct()
                               .Select(x => new FilterItemValueModel(LocalizationService.Instance.GetLocalization(x), x))
                               .ToList();
        }
    }
}

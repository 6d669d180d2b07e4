/*
 * Reads and writes the indicator list and the indicator-wide global settings held in
 * SettingsService's shared application settings, and persists each change with
 * SaveCurrentSettings. The read methods walk the ApplicationSettings → Server chain and return
 * null or the built-in defaults when a link is missing, while the write methods expect both links
 * to exist. A single-indicator save goes through GetIndicatorSettings, merges by Id and then
 * writes the whole list back through SaveIndicators. The class also builds a fixed set of OLAP
 * fields, turns them into numbered demo indicators, and works out the report date range from the
 * global period setting.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using soldaRo.Models;
using soldaRo.Models.OlapReport;

namespace soldaRo.Services
{
    public class IndicatorService
    {
        public const string DeleteManualKey = "DeleteManualIndicators";
        /// <summary>
        /// Returns a new list sorted ascending by Order, or null when the application settings, the
        /// Server section or the stored list is missing. Because ToList makes a new list, adding to
        /// or removing from the result changes nothing stored until that list is passed to
        /// SaveIndicators.
        /// </summary>
        public static IList<IndicatorSettingsModel> GetIndicatorSettings()
        {
            var appSettings = SettingsService.Instance.ApplicationSettings;
            if (appSettings != null)
            {
                var settings = appSettings.Server;
                if (settings != null)
                {
                    var res = settings.IndicatorSettings;
                    if (res != null)
                    {
                        return res.OrderBy(x => x.Order).ToList();
                    }
                    return null;
                }
                return null;
            }
            else
            {
                return null;
            }
        }

        public static IndicatorsGlobalSettingsModel GetIndicatorGlobalSettings()
        {
            return SettingsService.Instance.ApplicationSettings?.Server?.IndicatorGlobalSettings;
        }

        public static void SaveIndicatorGlobalSettings(IndicatorsGlobalSettingsModel settings)
        {
            // Replaces the global settings object and then writes all settings at once; unlike the
            // read above, this assumes ApplicationSettings and Server are non-null.
            SettingsService.Instance.ApplicationSettings.Server.IndicatorGlobalSettings = settings;

            SettingsService.Instance.SaveCurrentSettings();
        }

        /// <summary>
        /// Upserts by Id: an entry with the same Id gets the new values copied in through Map, and
        /// otherwise the indicator is appended. With no stored list, a one-element array becomes
        /// the new list, and the whole list is then written back.
        /// </summary>
        public static void SaveIndicator(IndicatorSettingsModel indicator)
        {
            var list = GetIndicatorSettings();

            if (list == null)
            {
                list = new[] { indicator };
            }
            else
            {
                var old = list.FirstOrDefault(x => x.Id == indicator.Id);

                if (old != null)
                {
                    old.Map(indicator);
                }
                else
                {
                    // Add works here because GetIndicatorSettings returns a List, not the
                    // fixed-size array built in the null branch.
                    list.Add(indicator);
                }
            }

            SaveIndicators(list);
        }

        public static void SaveIndicators(IList<IndicatorSettingsModel> indicators)
        {
            SettingsService.Instance.ApplicationSettings.Server.IndicatorSettings = indicators;

            SettingsService.Instance.SaveCurrentSettings();
        }

        public static ApplicationSettingsModel DeleteAll()
        {
            // Sets the DeleteIndicatorManual flag and replaces the indicators with an empty list
            // rather than null, so later reads get an empty list. It then saves and returns the
            // whole settings object.
            SettingsService.Instance.ApplicationSettings.Server.DeleteIndicatorManual = true;
            SettingsService.Instance.ApplicationSettings.Server.IndicatorSettings = new List<IndicatorSettingsModel>();

            SettingsService.Instance.SaveCurrentSettings();

            return SettingsService.Instance.ApplicationSettings;
        }

        public static IList<OlapFieldModel> GetIndicatorParams()
        {
            // Prefers the OLAP columns stored under Server; when the settings, Server or the
            // column list is null, the built-in defaults are returned instead.
            return SettingsService.Instance.ApplicationSettings?.Server?.OlapColumns ?? GetDefaultIndicatorParams();
        }

        /// <summary>
        /// Builds a new array of 13 fields on every call, so callers may change the returned items
        /// without affecting later calls; IsPercent marks the three fields whose values are
        /// percentages.
        /// </summary>
        public static IList<OlapFieldModel> GetDefaultIndicatorParams()
        {
            return new OlapFieldModel[]
            {
                new OlapFieldModel
                {
                    Name = "Заказов",
                    Id = "UniqOrderId.OrdersCount"
                },
                new OlapFieldModel
                {
                    Name = "Количество гостей",
                    Id = "GuestNum"
                },
                new OlapFieldModel
                {
                    Name = "Сумма со скидкой",
                    Id = "DishDiscountSumInt"
                },
                new OlapFieldModel
                {
                    Name = "Средняя сумма заказа",
                    Id = "DishDiscountSumInt.average"
                },
                new OlapFieldModel
                {
                    Name = "Наценка(%)",
                    Id = "ProductCostBase.MarkUp",
                    IsPercent = true
                },
                new OlapFieldModel
                {
                    Name = "Наценка",
                    Id = "ProductCostBase.Profit"
                },

                new OlapFieldModel
                {
                    Name = "Процент скидки",
                    Id = "DiscountPercent",
                    IsPercent = true
                },
                new OlapFieldModel
                {
                    Name = "Сумма скидки",
                    Id = "DiscountSum"
                }, 
                new OlapFieldModel
                {
                    Name = "Себестоимость(%)",
                    Id = "ProductCostBase.Percent",
                    IsPercent = true
                },
                new OlapFieldModel
                {
                    Name = "Себестоимость",
                    Id = "ProductCostBase.ProductCost"
                },
                new OlapFieldModel
                {
                    Name = "Ср.время в пречеке (мин)",
                    Id = "OrderTime.AveragePrechequeTime"
                },
                new OlapFieldModel
                {
                    Name = "Сумма возврата",
                    Id = "DishReturnSum"
                },
                new OlapFieldModel
                {
                    Name = "Ср.кол-во гостей на чек",
                    Id = "GuestNum.Avg"
                }
            };
        }

        /// <summary>
        /// Creates one demo indicator per default field, with Order running 1 to 13 and titles
        /// taken from the localization keys I1 to I13. It replaces any stored indicators with these
        /// and shows a localized notice.
        /// </summary>
        public static IList<IndicatorSettingsModel> CreateDemoIndicators()
        {
            var result = new List<IndicatorSettingsModel>();

            var defaultParams = GetDefaultIndicatorParams();

            for (var i = 0; i < defaultParams.Count; i++)
            {
                var param = defaultParams[i];

                // Replaces the field's display name with the name of the stored OLAP column that
                // has the same Id; if Server, its columns or a matching Id is missing, Name
                // becomes null. For example, the field with Id GuestNum takes the name of the
                // stored GuestNum column.
                param.Name = SettingsService.Instance.ApplicationSettings.Server?.OlapColumns?.FirstOrDefault(x => x.Id == param.Id)?.Name; ;

                result.Add(new IndicatorSettingsModel
                {
                    Id = Guid.NewGuid(),
                    IsDemo = true,
                    Order = i + 1,
                    Param = param,
                    Title = LocalizationService.Instance.GetLocalization($"I{i + 1}")
                });
            }

            SaveIndicators(result);

            // The alert task is not awaited, so the list is returned while the dialog may still be
            // open.
            NavigationService.Instance.DisplayAlertAsync(string.Empty,
                LocalizationService.Instance.GetLocalization("defaultSettingsAdded"));

            return result;
        }

        /// <summary>
        /// Any period other than Custom maps to DateRange's default range for that period. For
        /// Custom, the stored range is used, or midnight yesterday to midnight today when none is
        /// stored: called on any day D, it yields D-1 00:00 to D 00:00.
        /// </summary>
        public static DateRange GetDateRange()
        {
            var indicatorGlobalSettings = GetIndicatorGlobalSettings();

            if (indicatorGlobalSettings.Period != PeriodType.Custom)
            {
                return DateRange.GetDefaultDateRangeFromPeriod(indicatorGlobalSettings.Period);
            }
            else
            {
                return indicatorGlobalSettings.CustomPeriod ?? new DateRange(
                           DateTime.Now.Date.AddDays(-1),
                           DateTime.Now.Date);
            }
        }
    }
}

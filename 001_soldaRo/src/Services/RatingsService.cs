/*
 * Reads and writes rating definitions and their display settings, all kept in the shared
 * SettingsService application settings and persisted straight after each change.
 * GetRatingDataAsync runs two OLAP sales reports at once, one for the requested period and one for
 * a comparison period. It turns each report row into a named value, sorts both lists the same way
 * and pads the shorter one with blank items so the two line up by rank. It then fills each item's
 * share of its list's total. CreateDemoRatings pairs the default params and subjects by index into
 * a starter set and saves it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using soldaRo.Models;
using soldaRo.Models.OlapReport;

namespace soldaRo.Services
{
    public class RatingsService
    {
        /// <summary>
        /// Returns a new list sorted by Order, or null when the application settings, the server
        /// section or the ratings list is missing.
        /// </summary>
        public static IList<RatingSettingsModel> GetSettings()
        {
            return SettingsService.Instance.ApplicationSettings?.Server?.RatingSettings?.OrderBy(x => x.Order).ToList();
        }

        public static RatingDisplaySettingsModel GetGlobalSettings()
        {
            return SettingsService.Instance.ApplicationSettings?.Server?.RatingsGlobalSettings;
        }

        public static IList<FilterModel> GetGlobalFilters()
        {
            return SettingsService.Instance.ApplicationSettings?.Server?.GlobalRatingsFilters;
        }

        public static IList<OlapFieldModel> GetParams()
        {
            // Unlike the getters above, this dereferences ApplicationSettings and Server without
            // null checks.
            return SettingsService.Instance.ApplicationSettings.Server.OlapColumns;
        }

        public static void SaveGlobalSettings(RatingDisplaySettingsModel settings)
        {
            // The in-memory settings are changed first, and SaveCurrentSettings then persists the
            // whole settings object.
            SettingsService.Instance.ApplicationSettings.Server.RatingsGlobalSettings = settings;
            SettingsService.Instance.SaveCurrentSettings();
        }

        public static void Save(RatingSettingsModel rating)
        {
            // GetSettings hands back a new sorted list, so adding to it does not touch the stored
            // list until Save below replaces it.
            var settings = GetSettings();
            if (settings == null)
                settings = new RatingSettingsModel[] {rating};
            else
            {
                // Ratings are matched by Id: a match is updated in place through Map, and an
                // unknown Id is appended after the entries already sorted by Order.
                var item = settings.FirstOrDefault(x => x.Id == rating.Id);
                if (item != null)
                    item.Map(rating);
                else
                    settings.Add(rating);
            }
            Save(settings);
        }

        public static void Save(IList<RatingSettingsModel> ratings)
        {
            SettingsService.Instance.ApplicationSettings.Server.RatingSettings = ratings;
            SettingsService.Instance.SaveCurrentSettings();
        }

        public static ApplicationSettingsModel DeleteAll()
        {
            // The list is replaced by an empty list rather than null, so GetSettings afterwards
            // returns an empty list. The DeleteRatingsManual flag is saved with it.
            SettingsService.Instance.ApplicationSettings.Server.DeleteRatingsManual = true;
            SettingsService.Instance.ApplicationSettings.Server.RatingSettings = new List<RatingSettingsModel>();
            SettingsService.Instance.SaveCurrentSettings();
            return SettingsService.Instance.ApplicationSettings;
        }

        public static async Task<IList<IList<RatingDetailItemModel>>> GetRatingDataAsync(RatingSettingsModel settings,
            DateRange datePeriod, IList<FilterModel> globalFilters = null)
        {
            // Only null falls back to the stored global filters; an empty list passed in is used
            // as is.
            if (globalFilters == null)
                globalFilters = GetGlobalFilters();
            var displaySettings = SettingsService.Instance.GetRatingDisplaySettings();
            OlapReportResultModel currentResult = null;
            var ratingsFilters = FilterService.GetRatingsFilters(settings, globalFilters);
            var task = OlapService.Instance.GetOlapReportAsync(datePeriod, new[] { settings.Param.Id },
                new[] { settings.Subject.Id }, null, ratingsFilters, OlapReportType.SALES)
                .ContinueWith(x => currentResult = x.Result);

            OlapReportResultModel previewResult = null;
            // A second filter set is built here. Only this one receives the HourClose filter
            // below, and only the comparison query uses it.
            ratingsFilters = FilterService.GetRatingsFilters(settings, globalFilters);
            if (displaySettings.YesterdayHour)
            {
                if (datePeriod.GetPeriodType() == DateRange.DateRangePeriodType.Hour ||
                    datePeriod.GetPeriodType() == DateRange.DateRangePeriodType.Day)
                {
                    string[] hours = null;
                    // With YesterdayHour on and an hour or day period, the comparison is limited
                    // to the hours elapsed so far. At 14:00 with no CloseHour, hours run "00" to
                    // "14". With CloseHour 5 they run "05" to "14". With CloseHour 20, which is
                    // later than now, they are "00" to "14" plus "20" to "23".
                    if (SettingsService.Instance.ApplicationSettings.Server.CloseHour == null)
                        hours = Enumerable.Range(0, DateTime.Now.Hour + 1).Select(x => x.ToString("D2")).ToArray();
                    else if (SettingsService.Instance.ApplicationSettings.Server.CloseHour <=
                        DateTime.Now.Hour)
                        hours = Enumerable
                            .Range((int) SettingsService.Instance.ApplicationSettings.Server.CloseHour,
                                DateTime.Now.Hour - (int) SettingsService.Instance.ApplicationSettings.Server.CloseHour + 1)
                            .Select(x => x.ToString("D2")).ToArray();
                    else
                        hours = Enumerable.Range(0, DateTime.Now.Hour + 1).Select(x => x.ToString("D2")).ToArray().Concat(
                            Enumerable
                                .Range((int) SettingsService.Instance.ApplicationSettings.Server.CloseHour,
                                    24 - (int) SettingsService.Instance.ApplicationSettings.Server.CloseHour)
                                .Select(x => x.ToString("D2")).ToArray()).ToArray();
                    ratingsFilters.Add("HourClose", FilterService.CreateFilter(hours, false, false, true));
                }
            }
            var previewPeriod = datePeriod.GetPreviewPeriod();
            // CompareWithLastYear replaces the preceding period with the same period a year
            // earlier.
            if (SettingsService.Instance.ApplicationSettings.CompareWithLastYear)
                previewPeriod = datePeriod.GetPreviewYear();
            var previewTask = OlapService.Instance.GetOlapReportAsync(previewPeriod, new[] { settings.Param.Id },
                    new[] { settings.Subject.Id }, null, ratingsFilters, OlapReportType.SALES)
                .ContinueWith(x => previewResult = x.Result);
            // Both reports run concurrently, and their continuations store the results in the
            // locals above. A faulted report makes x.Result throw inside its continuation, so the
            // await rethrows.
            await Task.WhenAll(task, previewTask);

            // Percent params are scaled by this factor, so a value of 0.25 is shown as 25.
            const int coef = 100;

            // Each row is keyed by field Id: the subject column gives the name and the param
            // column gives the value. The value is parsed with the invariant culture, so it must
            // use a dot decimal separator.
            var previewItems = previewResult.Data.Select(x => new RatingDetailItemModel
                {
                    Name = x[settings.Subject.Id],
                    Value = decimal.Parse(x[settings.Param.Id], NumberStyles.Float,
                        CultureInfo.InvariantCulture),
                    ValueType = settings.Param.Type
                })
                .Select(x =>
                {
                    if (settings.Param.IsPercent)
                        x.Value = x.Value * coef;
                    return x;
                }).OrderByDescending(x => x.Value).ToList();

            // This query stays lazy until it is sorted below, where parsing and scaling actually
            // run.
            var items = currentResult.Data.Select(x => new RatingDetailItemModel
                {
                    Name = x[settings.Subject.Id],
                    Value = decimal.Parse(x[settings.Param.Id], NumberStyles.Float,
                        CultureInfo.InvariantCulture),
                    ValueType = settings.Param.Type
                })
                .Select(x =>
                {
                    if (settings.Param.IsPercent)
                        x.Value = x.Value * coef;
                    return x;
                });

            List<RatingDetailItemModel> resultItems, previewResultItems;
            // Both lists are sorted in the same direction so that equal indexes compare equal
            // ranks across the two periods.
            if (displaySettings.SortByDesc)
            {
                resultItems = items.OrderByDescending(x => x.Value).ToList();
                previewResultItems = previewItems.OrderByDescending(x => x.Value).ToList();
            }
            else
            {
                resultItems = items.OrderBy(x => x.Value).ToList();
                previewResultItems = previewItems.OrderBy(x => x.Value).ToList();
            }


            // Blank items are appended after sorting, so they sit at the end. For example, 3
            // current items against 5 comparison items gets 2 blanks added to the current list,
            // and both lists end with 5 entries.
            if (previewResultItems.Count > resultItems.Count)
            {
                var defItems =
                    new RatingDetailItemModel[previewResultItems.Count - resultItems.Count];
                for (var i = 0; i < previewResultItems.Count - resultItems.Count; i++)
                {
                    defItems[i] = new RatingDetailItemModel();
                }
             

                resultItems.AddRange(defItems);
            }
            else if (previewResultItems.Count < resultItems.Count)
            {
                var defItems =
                    new RatingDetailItemModel[resultItems.Count - previewResultItems.Count];
                for (var i = 0; i < resultItems.Count - previewResultItems.Count; i++)
                      defItems[i] = new RatingDetailItemModel();
            
                previewResultItems.AddRange(defItems);
            }

            // Each item gets its share of the list total, skipped for empty lists and percent
            // params. Values 30 and 10 sum to 40 and give Percent 75 and 25, with Progress 0.75
            // and 0.25. A zero total gives 0 for valued items and avoids dividing by zero. Blank
            // padding items keep a null Percent.
            void FillPercents(IList<RatingDetailItemModel> ratingItems)
            {
                if (ratingItems.Count == 0 || settings.Param.IsPercent)
                    return;
                var sum = ratingItems.Sum(x => x.Value);
                foreach (var item in ratingItems)
                {
                    item.Percent = sum == 0 && item.Value != null ? 0 : (double?) (item.Value / sum) * 100;
                    item.Progress = item.Percent / 100;
                }
            }

            FillPercents(resultItems);
            FillPercents(previewResultItems);

            // The current period's list comes first and the comparison list second.
            return new List<IList<RatingDetailItemModel>>
            {
                resultItems ??
                new List<RatingDetailItemModel>(),
                previewResultItems ??
                new List<RatingDetailItemModel>()
            };
        }

        public static IList<OlapFieldModel> GetDefaultParams()
        {
            // These nine entries are paired by position with the nine entries of
            // GetDefaultSubjects in CreateDemoRatings, so reordering either list changes which
            // param goes with which subject. Index 0, for example, rates DishDiscountSumInt by
            // TableNum.
            return new[]
            {
                new OlapFieldModel
                {
                    Id = "DishDiscountSumInt"
                },
                new OlapFieldModel
                {
                    Id = "DishDiscountSumInt"
                },
                new OlapFieldModel
                {
                    Id = "GuestNum"
                },
                new OlapFieldModel
                {
                    Id = "ProductCostBase.Profit"
                },
                new OlapFieldModel
                {
                    Id = "DishDiscountSumInt"
                },
                new OlapFieldModel
                {
                    Id = "DishDiscountSumInt"
                },
                new OlapFieldModel
                {
                    Id = "DishDiscountSumInt.average"
                },
                new OlapFieldModel
                {
                    Id = "DishDiscountSumInt.average"
                },
                new OlapFieldModel
                {
                    Id = "DishDiscountSumInt.average"
                }
            };
        }

        public static IList<OlapFieldModel> GetDefaultSubjects()
        {
            return new[]
            {
                new OlapFieldModel
                {
                    Id = "TableNum"
                },
                new OlapFieldModel
                {
                    Id = "OrderWaiter.Name"
                },
                new OlapFieldModel
                {
                    Id = "OrderWaiter.Name"
                },
                new OlapFieldModel
                {
                    Id = "DishName"
                },
                new OlapFieldModel
                {
                    Id = "DishName",
                    IsPercent = true
                },
                new OlapFieldModel
                {
                    Id = "DishCategory"
                },
                new OlapFieldModel
                {
                    Id = "DayOfWeekOpen",
                    IsPercent = true
                },
                new OlapFieldModel
                {
                    Id = "CookingPlace"
                },
                new OlapFieldModel
                {
                    Id = "OrderWaiter.Name",
                    IsPercent = true
                }
            };
        }

        public static IList<RatingSettingsModel> CreateDemoRatings()
        {
            var res = new List<RatingSettingsModel>();
            var ratingParams = GetDefaultParams();
            var subjectParams = GetDefaultSubjects();
            // The loop runs over the params count and indexes the subjects with the same i, so the
            // subject list must be at least as long.
            for (var i = 0; i < ratingParams.Count; i++)
            {
                var param = ratingParams[i];
                var subject = subjectParams[i];
                // Display names come from the configured OLAP columns by Id. The name stays null
                // when there is no such column or no column list.
                param.Name = SettingsService.Instance.ApplicationSettings.Server?.OlapColumns?
                    .FirstOrDefault(x => x.Id == param.Id)?.Name;
                subject.Name = SettingsService.Instance.ApplicationSettings.Server?.OlapColumns?
                    .FirstOrDefault(x => x.Id == subject.Id)?.Name;
                res.Add(new RatingSettingsModel
                {
                    Id = Guid.NewGuid(),
                    Order = i + 1,
                    Subject = subject,
                    Param = param,
                    Title = LocalizationService.Instance.GetLocalization($"R{i + 1}")
                });
            }
            // The demo set replaces any stored ratings entirely rather than merging with them.
            Save(res);
            return res;
        }
    }
}

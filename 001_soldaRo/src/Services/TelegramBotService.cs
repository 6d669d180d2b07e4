/*
 * Syncs a Telegram notification bot with the app's indicators, ratings and reports, keeping the
 * Telegram id and one JSON settings entry per server id in Preferences. The public SyncAsync
 * gathers the objects, substituting demo ones when a list is missing, or empty and not deleted by
 * hand, seeds stored settings if needed, and then emits one entry per enabled object and trigger.
 * Each entry carries a number format, field ids, fire times and OLAP query JSON dated today and,
 * for indicators and ratings, yesterday. The request is posted to the sync server, and a failure
 * shows an alert.
 */
using soldaRo.Models;
using soldaRo.Models.OlapReport;
using soldaRo.Models.Report;
using soldaRo.Models.TelegramBot;
using soldaRo.Models.TelegramBot.Settings;
using soldaRo.Models.TelegramBot.Sync;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace soldaRo.Services
{
    public static class TelegramBotService
    {
        /// <summary>
        /// All bot data lives in this one Preferences container, so the Telegram id key and the
        /// per-server settings keys share its key space.
        /// </summary>
        private const string _telegramContainer = "Telegram";

        private const string _telegramIdName = "Id";

        /// <summary>
        /// Overwrites any earlier id; GetTelegramId returns an empty string until this has been
        /// called.
        /// </summary>
        public static void SetTelegramId(string telegramId)
        {
            Preferences.Set(_telegramIdName, telegramId, _telegramContainer);
        }

        public static string GetTelegramId()
        {
            return Preferences.Get(_telegramIdName, string.Empty, _telegramContainer);
        }

        /// <summary>
        /// Builds the request synchronously first, then hands it to the private overload that posts
        /// it.
        /// </summary>
        public static Task SyncAsync()
        {
            return SyncAsync(CreateSyncObject());
        }

        /// <summary>
        /// Seeds settings for the current server with every indicator but only the first rating and
        /// the first report, each marked enabled.
        /// </summary>
        public static void InitDefault()
        {
            var indicators = IndicatorService.GetIndicatorSettings();
            var ratings= RatingsService.GetSettings()?.Take(1)?.ToArray();
            var reports = ReportService.GetSettings()?.Take(1)?.ToArray();

            // && binds tighter than ||, so demo objects are used when the list is null, or when it
            // is empty and the user did not delete these objects by hand; an empty list after a
            // manual delete stays empty. The rating and report checks below follow the same rule.
            if (indicators == null || indicators.Count == 0 && !SettingsService.Instance.ApplicationSettings.Server.DeleteIndicatorManual)
            {
                indicators = IndicatorService.CreateDemoIndicators();
            }

            if (ratings == null || ratings.Length == 0 && !SettingsService.Instance.ApplicationSettings.Server.DeleteRatingsManual)
            {
                ratings = RatingsService.CreateDemoRatings().Take(1).ToArray();
            }

            if (reports == null || reports.Length == 0 && !SettingsService.Instance.ApplicationSettings.Server.DeleteReportsManual)
            {
                reports = ReportService.CreateDemoReports().Take(1).ToArray();
            }

            // Replaces whatever was stored for the current server.
            SaveSettings(new TelegramBotSettings
            {
                Indicators = indicators.Select(x => new TelegramBotObjectSettings(x.Id) { IsEnabled = true }).ToArray(),
                Ratings = ratings.Select(x => new TelegramBotObjectSettings(x.Id) { IsEnabled = true }).ToArray(),
                Reports = reports.Select(x => new TelegramBotObjectSettings(x.Id) { IsEnabled = true }).ToArray(),
            });
        }

        /// <summary>
        /// Returns the 48 half-hour slots from "00:00" to "23:30"; the loop stops once adding 30
        /// minutes goes past 23:30.
        /// </summary>
        public static string[] ScheduleTimes()
        {
            List<string> result = new List<string>(48);

            for (TimeSpan time = new TimeSpan(0, 0, 0); time <= new TimeSpan(23, 30, 0); time = time.Add(new TimeSpan(0, 30, 0)))
            {
                result.Add(time.ToString(@"hh\:mm"));
            }

            return result.ToArray();
        }

        /// <summary>
        /// Keyed by the current server's id, so each server has its own settings; returns null when
        /// nothing was stored.
        /// </summary>
        public static TelegramBotSettings GetSettings()
        {
            var data = Preferences.Get(SettingsService.Instance.ApplicationSettings.Server.Id.ToString(), null, _telegramContainer);

            return string.IsNullOrEmpty(data) ? null : JsonConvert.DeserializeObject<TelegramBotSettings>(data);
        }

        public static void SaveSettings(TelegramBotSettings settings)
        {
            Preferences.Set(SettingsService.Instance.ApplicationSettings.Server.Id.ToString(), JsonConvert.SerializeObject(settings), _telegramContainer);
        }

        /// <summary>
        /// Same as the overload above but for an explicit server, so settings can be written for a
        /// server other than the current one.
        /// </summary>
        public static void SaveSettings(TelegramBotSettings settings, Guid serverId)
        {
            Preferences.Set(serverId.ToString(), JsonConvert.SerializeObject(settings), _telegramContainer);
        }

        /// <summary>
        /// Posts to the address in the "BotSyncServer" preference, or a built-in default, followed
        /// by "SAVE_DB". Only the success flag of the response is used, and a failure shows a
        /// localized alert with no title.
        /// </summary>
        private async static Task SyncAsync(BRARATROSyncRequest request)
        {
            var result = await NetworkService.Instance.PostAsync<BRARATROSyncRequest, object>(Preferences.Get("BotSyncServer", "https://notify-sync.example:8443/BRARATRO/") + "SAVE_DB", request);

            if (!result.IsSuccess)
                await NavigationService.Instance.DisplayAlertAsync("", LocalizationService.Instance.GetLocalization("telegramBotErrorSync"));
        }

        /// <summary>
        /// Builds the full sync request from the current server's objects and its stored bot
        /// settings.
        /// </summary>
        private static BRARATROSyncRequest CreateSyncObject()
        {
            var indicators = IndicatorService.GetIndicatorSettings();
            var ratings = RatingsService.GetSettings();
            var reports = ReportService.GetSettings();
            // Set when any list was replaced by demo objects, so that defaults can be seeded for
            // them below.
            var wasDemo = false;

            if (indicators == null || indicators.Count == 0 && !SettingsService.Instance.ApplicationSettings.Server.DeleteIndicatorManual)
            {
                indicators = IndicatorService.CreateDemoIndicators();
                wasDemo = true;
            }

            if (ratings == null || ratings.Count == 0 && !SettingsService.Instance.ApplicationSettings.Server.DeleteRatingsManual)
            {
                ratings = RatingsService.CreateDemoRatings();
                wasDemo = true;
            }

            if (reports == null || reports.Count == 0 && !SettingsService.Instance.ApplicationSettings.Server.DeleteReportsManual)
            {
                reports = ReportService.CreateDemoReports();
                wasDemo = true;
            }

            // Seeds defaults only if demo objects were used and this server has no stored settings
            // yet, so stored settings are never overwritten here. GetSettings is read again
            // afterwards, which lets the loops see what InitDefault saved.
            if (wasDemo && GetSettings() == null)
            {
                InitDefault();
            }

            var server = SettingsService.Instance.ApplicationSettings.Server;
            string pswHash;

            // The password is sent as the lowercase hex SHA-1 of its UTF-8 bytes: 20 bytes become
            // 40 hex characters.
            using (SHA1 shaM = SHA1.Create())
            {
                var rawData = shaM.ComputeHash(Encoding.UTF8.GetBytes(server.Pwd));
                var sBuilder = new StringBuilder(rawData.Length);

                foreach (var b in rawData)
                {
                    sBuilder.Append(b.ToString("x2"));
                }

                pswHash = sBuilder.ToString();
            }

            // GMT takes only the whole-hour part of the local offset, so a +05:30 zone sends 5;
            // the host loses any trailing slash.
            var result = new BRARATROSyncRequest
            {
                Language = LocalizationService.Instance.CurrentLang.ToUpper(),
                GMT = TimeZoneInfo.Local.GetUtcOffset(DateTime.Now).Hours,
                Host = NetworkService.Instance.GetServerHost().TrimEnd('/'),
                Login = server.Login,
                ServerName = server.Name,
                Password = pswHash,
                TelegramId = GetTelegramId()
            };

            var settings = GetSettings();

            foreach (var indicator in indicators)
            {
                // Objects with no settings entry, or disabled in settings, are not synced.
                var indicatorSettings = settings.Indicators.FirstOrDefault(x => x.LinkObjectId == indicator.Id);

                if (indicatorSettings == null || !indicatorSettings.IsEnabled)
                {
                    continue;
                }

                var triggers = indicatorSettings.Triggers;

                // An object with no triggers gets one disabled default trigger, so it still
                // produces a sync entry carrying its fire times. The trigger is added to the
                // loaded settings in memory, and nothing in this method saves it.
                if (triggers.Count == 0)
                {
                    triggers.Add(CreateDefaultTrigger());
                }

                // j counts triggers so that only the first one is sent as the main trigger, the
                // only one that carries fire times.
                var j = 0;

                foreach (var trigger in indicatorSettings.Triggers)
                {
                    var allFields = new[] { indicator.Param };
                    var filters = FilterService.GetFilters(indicator, FilterService.GetIndicatorGlobalFilters());

                    var sync = CreateSyncBase<SyncIndicator>(TelegramBotObjectType.Indicator, trigger, settings, indicatorSettings, allFields, j == 0, indicator.Param);

                    sync.NameOfIndicator = indicator.Title;
                    sync.JsonToday = CreateSyncJson(OlapReportType.SALES, filters, allFields, new OlapFieldModel[0], true);

                    // Filters are fetched again because CreateSyncJson puts the dictionary it gets
                    // into its request and writes its date-range entry into it; reusing the
                    // dictionary would turn the today query, which holds it, into a yesterday
                    // query.
                    filters = FilterService.GetFilters(indicator, FilterService.GetIndicatorGlobalFilters());
                    sync.JsonYesterday = CreateSyncJson(OlapReportType.SALES, filters, allFields, new OlapFieldModel[0], false);

                    result.Indicators.Add(sync);

                    j++;
                }
            }

            foreach (var rating in ratings)
            {
                var ratingSettings = settings.Ratings.FirstOrDefault(x => x.LinkObjectId == rating.Id);

                if (ratingSettings == null || !ratingSettings.IsEnabled)
                {
                    continue;
                }

                var triggers = ratingSettings.Triggers;

                if (triggers.Count == 0)
                {
                    triggers.Add(CreateDefaultTrigger());
                }

                var j = 0;

                foreach (var trigger in ratingSettings.Triggers)
                {
                    // Ratings sum Param grouped by Subject. Subject comes first in allFields, so
                    // the number format is chosen from the Subject field's type.
                    var allFields = new[] { rating.Subject, rating.Param };
                    var fieldSum = new[] { rating.Param };
                    var fieldGroup = new[] { rating.Subject };
                    var filters = FilterService.GetRatingsFilters(rating, FilterService.GetRatingsGlobalFilters());
                    var sync = CreateSyncBase<SyncRating>(TelegramBotObjectType.Rating, trigger, settings, ratingSettings, allFields, j == 0, rating.Param);

                    sync.NameOfRate = rating.Title;
                    sync.JsonToday = CreateSyncJson(OlapReportType.SALES, filters, fieldSum, fieldGroup, true);

                    filters = FilterService.GetRatingsFilters(rating, FilterService.GetRatingsGlobalFilters());
                    sync.JsonYesterday = CreateSyncJson(OlapReportType.SALES, filters, fieldSum, fieldGroup, false);

                    result.Ratings.Add(sync);

                    j++;
                }
            }

            // Reports have no triggers, so each enabled report yields one main entry with fire
            // times and only a today query.
            foreach (var report in reports)
            {
                var reportSettings = settings.Reports.FirstOrDefault(x => x.LinkObjectId == report.Id);

                if (reportSettings == null || !reportSettings.IsEnabled)
                {
                    continue;
                }

                // Only the first summary field is summed, and at most the first two group fields
                // are used. Groups come first in fields, so the format follows the first group
                // field, or the summed field when there are no groups.
                var fieldSum = report.Summary.Take(1).Select(x => x.Field).ToArray();
                var fieldGroup = report.Groups.Take(2).Select(x => x.Field).ToArray();
                var fields = fieldGroup.Concat(fieldSum).ToArray();
                var sync = CreateSyncBase<SyncReport>(TelegramBotObjectType.Report, null, settings, reportSettings, fields, true);

                sync.ReportName = report.Title;
                sync.JsonToday = CreateSyncJson(report.ReportType, FilterService.CreateReportFilters(report.Filters), fieldSum, fieldGroup, true);
                result.Reports.Add(sync);
            }

            return result;
        }

        /// <summary>
        /// Fills the fields shared by every entry type: the format from the first field's type,
        /// field ids joined with ";", and fire times only for the main trigger. valueField decides
        /// whether the trigger value is treated as a percent.
        /// </summary>
        private static T CreateSyncBase<T>(TelegramBotObjectType type, TelegramBotTrigger trigger, TelegramBotSettings settings, TelegramBotObjectSettings objSettings, IList<OlapFieldModel> allFields, bool isMainTrigger, OlapFieldModel valueField = null) where T : SyncBase, new()
        {
            var result = new T
            {
                Format = GetFormat(allFields[0].Type),
                FieldsArray = string.Join(";", allFields.Select(x => x.Id)),
                FireTimes = isMainTrigger ? GetFireTimes(objSettings, settings, type) : string.Empty,
            };

            if (trigger != null)
            {
                var triggerValue = trigger.Value;

                // Percent thresholds are sent as fractions: "15%" loses its sign, parses to 15
                // and, being above 1, becomes 0.15; "0,5" becomes "0.5" and is kept, since values
                // up to 1 are taken to be fractions already.
                if (valueField?.Type == "PERCENT" || triggerValue?.Contains("%") == true)
                {
                    triggerValue = triggerValue.Replace("%", "").Replace(",", ".");

                    if (double.TryParse(triggerValue, NumberStyles.Float, CultureInfo.InvariantCulture, out double triggerRaw) && triggerRaw > 1)
                    {
                        // ToString uses the current culture and may write a decimal comma; the
                        // Replace on TriggerValue below turns it back into a dot.
                        triggerValue = (triggerRaw / 100).ToString();
                    }
                }

                // Days are sent twice: as the day numbers joined with ";", and as a D1 to D7 map
                // of "yes" or "no". Days {1, 3} give "1;3" and D1 yes, D2 no, D3 yes, the rest no.
                result.Trigger = new SyncTrigger
                {
                    TriggerConditionType = trigger.ConditionType,
                    TriggerDays = string.Join(";", trigger.Days),
                    TriggerDaysSource = new[] { "D1", "D2", "D3", "D4", "D5", "D6", "D7" }
                        .Select((x, i) => new Tuple<string, string>(x, trigger.Days.Contains(i + 1) ? "yes" : "no"))
                        .ToDictionary(x => x.Item1, x => x.Item2),
                    TriggerEnabled = trigger.IsEnabled ? "1" : "0",
                    TriggerMain = isMainTrigger ? "1" : "0",
                    TriggerName = trigger.Name,
                    TriggerTimeCheck = trigger.TimeCheck,
                    TriggerType = trigger.Type,
                    TriggerValue = triggerValue.Replace(",", ".")
                };
            }

            return result;
        }

        /// <summary>
        /// Wraps an OLAP query holding the field ids to aggregate and group by, plus the given
        /// filters with a date-range filter forced in.
        /// </summary>
        private static SyncSelectJson CreateSyncJson(OlapReportType reportType, Dictionary<string, OlapRequestFilterModel> filters, IList<OlapFieldModel> fields, IList<OlapFieldModel> groups, bool isToday)
        {
            var request = new SyncSelectJson
            {
                ReportType = reportType.ToString(),
                Filters = filters,
                AggregateFields = fields.Select(x => x.Id).ToArray(),
                GroupByRowFields = groups.Select(x => x.Id).ToArray(),
            };

            // Transaction reports filter on DateTime.Typed; all other report types filter on
            // OpenDate.Typed.
            var key = reportType == OlapReportType.TRANSACTIONS ? "DateTime.Typed" : "OpenDate.Typed";
            // From and To are both today's UTC midnight. The period type, "TODAY" or "YESTERDAY",
            // tells which day is meant, and both ends are inclusive.
            var value = new OlapRequestFilterModel
            {
                FilterType = "DateRange",
                From = DateTime.UtcNow.Date.ToString("yyyy-MM-ddTHH:mm:ss.fff"),
                To = DateTime.UtcNow.Date.ToString("yyyy-MM-ddTHH:mm:ss.fff"),
                PeriodType = (isToday ? PeriodType.Today : PeriodType.Yesterday).ToString().ToUpper(),
                IncludeHigh = true,
                IncludeLow = true,
            };

            // Replaces any date filter the caller's filters already held, so the bot's period
            // always wins. The dictionary is changed in place, which is why callers fetch fresh
            // filters for each query.
            if (request.Filters.ContainsKey(key))
            {
                request.Filters[key] = value;
            }
            else
            {
                request.Filters.Add(key, value);
            }

            return request;
        }

        /// <summary>
        /// Type -1, disabled and value "0" stand in for a missing trigger; Value must not be null
        /// because CreateSyncBase calls Replace on it.
        /// </summary>
        private static TelegramBotTrigger CreateDefaultTrigger()
        {
            return new TelegramBotTrigger
            {
                Type = -1,
                Name = string.Empty,
                IsEnabled = false,
                TimeCheck = "",
                Value = "0",
            };
        }

        /// <summary>
        /// An object's own schedules take priority; otherwise the global list for its type is used,
        /// with reports falling to the default branch. A missing list gives an empty string.
        /// </summary>
        private static string GetFireTimes(TelegramBotObjectSettings settings, TelegramBotSettings globalSettings, TelegramBotObjectType type)
        {
            if (settings.Schedules?.Count > 0)
            {
                return string.Join(";", settings.Schedules);
            }

            switch (type)
            {
                case TelegramBotObjectType.Indicator: return string.Join(";", globalSettings.IndicatorSchedules ?? new string[0]);
                case TelegramBotObjectType.Rating: return string.Join(";", globalSettings.RatingSchedules ?? new string[0]);
                default: return string.Join(";", globalSettings.ReportSchedules ?? new string[0]);
            }
        }

        /// <summary>
        /// Picks a display pattern by field type, and RoundToCell drops the decimals. Money and
        /// integers get two decimals, amounts three, percents two with a trailing "^", and unknown
        /// types two.
        /// </summary>
        private static string GetFormat(string type)
        {
            var roundToCell = SettingsService.Instance.ApplicationSettings.Server.RoundToCell;

            switch (type)
            {
                case "MONEY":
                case "INTEGER":
                    return roundToCell ? "### ### ### ##0" : "### ### ### ##0.00";
                case "PERCENT":
                    return roundToCell ? "### ### ### ##0^" : "### ### ### ##0.00^";
                case "AMOUNT":
                    return roundToCell ? "### ### ### ##0" : "### ### ### ##0.000";
                default:
                    return "### ### ### ##0.00";
            }
        }
    }
}

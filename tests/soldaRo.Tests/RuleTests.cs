/*
 * Tests for the rules the UI tests rely on. DateRange period math is checked against dates
 * computed independently. NetworkService login and licence calls, and OlapService request bodies,
 * are checked through the requests the local server records in Received. SettingsService
 * persistence is checked by reading saved settings back with a fresh instance. The date tests
 * register SettingsService themselves, while the others start an AppSession with the server.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using IikoServer;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using soldaRo.Models;
using soldaRo.Models.OlapReport;
using soldaRo.Services;
using Xamarin.Forms;
using Xunit;

namespace soldaRo.Tests
{
    // The rules the jobs rest on: periods, the server session, the OLAP request and its figures, old settings files, stored settings.
    public class RuleTests
    {
        [Theory]
        [InlineData(PeriodType.Today, false)]
        [InlineData(PeriodType.Today, true)]
        [InlineData(PeriodType.Yesterday, false)]
        [InlineData(PeriodType.CurrentWeek, false)]
        [InlineData(PeriodType.LastWeek, false)]
        [InlineData(PeriodType.CurrentMonth, false)]
        [InlineData(PeriodType.LastMonth, false)]
        [InlineData(PeriodType.CurrentYear, false)]
        [InlineData(PeriodType.LastYear, false)]
        public void EachPeriodTypeStartsOnItsDayWeekMonthOrYearAndTheDayClosesAtTheCloseHour(PeriodType period, bool beforeCloseHour)
        {
            // Period math reads CloseHour from SettingsService.Instance, so the service is
            // registered and given settings first. A close hour one hour ahead means the business
            // day is still yesterday, which is why today is shifted back a day.
            DependencyService.Register<SettingsService>();
            SettingsService.Instance.ApplicationSettings = new ApplicationSettingsModel { Server = new ServerSettingsModel { CloseHour = beforeCloseHour ? DateTime.Now.Hour + 1 : (int?)null } };
            var today = DateTime.Today.AddDays(beforeCloseHour ? -1 : 0);
            // (DayOfWeek + 6) % 7 counts days since Monday: Sunday (0) gives 6 and Wednesday (3)
            // gives 2.
            var monday = today.AddDays(-(((int)today.DayOfWeek + 6) % 7));
            var month = new DateTime(today.Year, today.Month, 1);
            var year = new DateTime(today.Year, 1, 1);
            // Ends are inclusive last days. For example, CurrentMonth in February 2024 runs from
            // Feb 1 to Feb 29.
            var (start, end) = period switch
            {
                PeriodType.Today => (today, today),
                PeriodType.Yesterday => (today.AddDays(-1), today.AddDays(-1)),
                PeriodType.CurrentWeek => (monday, monday.AddDays(6)),
                PeriodType.LastWeek => (monday.AddDays(-7), monday.AddDays(-1)),
                PeriodType.CurrentMonth => (month, month.AddMonths(1).AddDays(-1)),
                PeriodType.LastMonth => (month.AddMonths(-1), month.AddDays(-1)),
                PeriodType.CurrentYear => (year, year.AddYears(1).AddDays(-1)),
                _ => (year.AddYears(-1), year.AddDays(-1))
            };

            Assert.Equal(new DateRange(start, end), DateRange.GetDefaultDateRangeFromPeriod(period));
        }

        /// <summary>
        /// The rows cover the edges. Yesterday on 2024-03-01 steps back to the leap day. A week
        /// crosses the year boundary. Last year's February ends on the 28th. A custom four-day span
        /// steps by four days either way, while the year-back range shifts both ends by one year.
        /// </summary>
        [Theory]
        [InlineData(PeriodType.Yesterday, "2024-03-01", "2024-03-01", "2024-02-29", "2024-02-29", "2024-03-02", "2024-03-02", "2023-03-01", "2023-03-01")]
        [InlineData(PeriodType.CurrentWeek, "2026-12-28", "2027-01-03", "2026-12-21", "2026-12-27", "2027-01-04", "2027-01-10", "2025-12-28", "2026-01-03")]
        [InlineData(PeriodType.CurrentMonth, "2024-02-01", "2024-02-29", "2024-01-01", "2024-01-31", "2024-03-01", "2024-03-31", "2023-02-01", "2023-02-28")]
        [InlineData(PeriodType.LastYear, "2024-01-01", "2024-12-31", "2023-01-01", "2023-12-31", "2025-01-01", "2025-12-31", "2023-01-01", "2023-12-31")]
        [InlineData(PeriodType.Custom, "2024-02-27", "2024-03-01", "2024-02-23", "2024-02-26", "2024-03-02", "2024-03-05", "2023-02-27", "2023-03-01")]
        public void PreviousAndNextPeriodAndTheSamePeriodLastYear(PeriodType period, string start, string end, string prevStart, string prevEnd, string nextStart, string nextEnd, string yearStart, string yearEnd)
        {
            var range = Range(start, end);

            Assert.Equal(Range(prevStart, prevEnd), range.GetPreviewPeriod(period));
            Assert.Equal(Range(nextStart, nextEnd), range.GetNextPeriod(period));
            Assert.Equal(Range(yearStart, yearEnd), range.GetPreviewYear());
        }

        [Fact]
        public async Task NetworkServiceLogsInWithTheHashedPasswordAndReadsTheRefusedLicence()
        {
            using (var session = new AppSession())
            {
                await session.StartWithServerAsync();
                var network = NetworkService.Instance;
                var server = SettingsService.Instance.ApplicationSettings.Server;
                // The login query must carry the lowercase hex SHA-1 of the password "resto#test",
                // not the password itself.
                var hash = string.Concat(SHA1.HashData(Encoding.UTF8.GetBytes("resto#test")).Select(b => b.ToString("x2")));
                Assert.Contains($"GET /resto/api/auth?login=admin&pass={hash}", session.Iiko.Received);

                // Reading the licence must leave the current key unchanged and send a logout with
                // a different key.
                var key = network.GetCurrentKey();
                var licence = await network.GetLicenseInfoAsync(server);
                // The refused licence reads as zero counts with the server version.
                Assert.Equal((0, 0, 0, "7.9.0"), (licence.MarketCount, licence.TelegramBot, licence.Olap, licence.Version));
                Assert.Equal(key, network.GetCurrentKey());
                Assert.Contains(session.Iiko.Received, r => r.StartsWith("GET /resto/api/logout?key=") && !r.Contains(key));
            }
        }

        [Fact]
        public async Task OlapRequestCarriesThePeriodAndFiltersAndTheServerSumsMatchTheSalesFile()
        {
            using (var session = new AppSession())
            {
                await session.StartWithServerAsync();
                await session.UnlockAsync();
                var today = DateTime.Today;
                var range = new DateRange(today.AddDays(-13), today.AddDays(-2));
                var filters = FilterService.CreateReportFilters(new List<FilterModel>
                {
                    new FilterModel { ParamName = "Department", IsInclude = false, Values = new[] { new FilterItemValueModel("Harbour", "Harbour") } },
                    new FilterModel { ParamName = "OrderDeleted", IsInclude = true, Values = new[] { new FilterItemValueModel("Not deleted", "NOT_DELETED") } }
                });
                // Requests recorded before this point are skipped, so LastOlapBody sees only the
                // requests made by the calls below.
                var sent = session.Iiko.Received.Count;

                var result = await OlapService.Instance.GetOlapReportAsync(range, new[] { "DishDiscountSumInt" }, null, new[] { "Department" }, filters);
                var body = LastOlapBody(session, sent);
                // The TRANSACTIONS report filters on DateTime.Typed and ends the day at
                // 23:59:59.000. The SALES report uses OpenDate.Typed with both ends at midnight
                // and both included.
                var oneDay = await OlapService.Instance.GetOlapReportAsync(new DateRange(today, today), new[] { "Sum.Incoming" }, type: OlapReportType.TRANSACTIONS);
                var transactionsBody = LastOlapBody(session, sent);

                // All top-level property names of the body must start with a lowercase letter.
                Assert.True(body.Properties().All(p => char.IsLower(p.Name[0])), body.ToString());
                Assert.Equal(("SALES", true, "Department", "DishDiscountSumInt"), ((string)body["reportType"], (bool)body["buildSummary"], (string)body["groupByRowFields"][0], (string)body["aggregateFields"][0]));
                // The two given filters plus the date filter, compared in ordinal order.
                Assert.Equal(new[] { "Department", "OpenDate.Typed", "OrderDeleted" }, ((JObject)body["filters"]).Properties().Select(p => p.Name).OrderBy(n => n, StringComparer.Ordinal));
                var date = body["filters"]["OpenDate.Typed"];
                Assert.Equal(("DateRange", "CUSTOM", true, true), ((string)date["filterType"], (string)date["periodType"], (bool)date["includeLow"], (bool)date["includeHigh"]));
                Assert.Equal((Day(range.Start), Day(range.End)), ((string)date["from"], (string)date["to"]));
                Assert.Equal(("ExcludeValues", "Harbour"), ((string)body["filters"]["Department"]["filterType"], (string)body["filters"]["Department"]["values"].Single()));
                Assert.Equal(("IncludeValues", "NOT_DELETED"), ((string)body["filters"]["OrderDeleted"]["filterType"], (string)body["filters"]["OrderDeleted"]["values"].Single()));
                date = transactionsBody["filters"]["DateTime.Typed"];
                Assert.Equal((Day(today), today.ToString("yyyy-MM-dd") + "T23:59:59.000"), ((string)date["from"], (string)date["to"]));
                Assert.NotNull(oneDay);

                // The same sums computed by hand from the sales file: not deleted orders of days 2..13 before the server's start day, Harbour excluded.
                var sales = JObject.Parse(File.ReadAllText(Path.Combine(Path.GetDirectoryName(typeof(IikoServerHost).Assembly.Location), "sales.json")));
                // Orders from 2 to 13 days before, inclusive, not deleted and not in Harbour,
                // summed per department as price times amount minus discount.
                var expected = sales["orders"].Where(o => (int)o[1] >= 2 && (int)o[1] <= 13 && (int)o[11] == 0 && (string)o[3] != "Harbour")
                    .GroupBy(o => (string)o[3])
                    .ToDictionary(g => g.Key, g => g.SelectMany(o => o[16]).Sum(l => (decimal)sales["dishes"][(int)l[0]]["price"] * (decimal)l[1] - (decimal)l[2]));
                Assert.Equal(3, expected.Count);
                // Server sums are parsed with the invariant culture, rounded to two decimals and
                // compared sorted by department.
                Assert.Equal(expected.OrderBy(x => x.Key), result.Data.ToDictionary(r => r["Department"], r => Math.Round(decimal.Parse(r["DishDiscountSumInt"], CultureInfo.InvariantCulture), 2)).OrderBy(x => x.Key));
            }
        }

        [Fact]
        public async Task ServerSettingsSavedInPreferencesAreReadBackByAFreshSettingsService()
        {
            using (var session = new AppSession())
            {
                await session.StartWithServerAsync();
                var settings = SettingsService.Instance;
                var server = settings.ApplicationSettings.Server;
                // Changes to the current server and the app flag are saved, and then a second
                // server is added.
                server.CloseHour = 5;
                server.OlapFilterValues = new OlapFilterValuesModel { Storned = new[] { new FilterItemValueModel("True", "TRUE") } };
                settings.ApplicationSettings.CompareWithLastYear = true;
                settings.SaveCurrentSettings();
                var second = new ServerSettingsModel { Name = "Second", Host = "127.0.0.1", Port = 9000, Login = "manager", Pwd = "manager#2" };
                settings.SaveServerSettings(second);

                // A new SettingsService reads everything back from Preferences.
                var fresh = new SettingsService();
                var servers = fresh.GetListServerSettings().Where(s => s.Host == "127.0.0.1").ToList();
                // The first server keeps its close hour of 5. The second has none, which the tuple
                // reads as 0.
                Assert.Equal(new[] { (server.Id, "Local", 5), (second.Id, "Second", 0) }, servers.Select(s => (s.Id, s.Name, s.CloseHour ?? 0)));
                Assert.NotEqual(Guid.Empty, second.Id);
                Assert.Equal(new[] { "TRUE", null }, servers[0].OlapFilterValues.Storned.Select(x => x.Code));
                // The fresh service has the same current server, port, close hour and flag, with
                // language "en".
                Assert.Equal((server.Id, session.Iiko.Port, 5, true, "en"), (fresh.ApplicationSettings.Server.Id, fresh.ApplicationSettings.Server.Port.Value, fresh.ApplicationSettings.Server.CloseHour.Value, fresh.ApplicationSettings.CompareWithLastYear, fresh.ApplicationSettings.LangCode));

                // Yet another fresh service confirms the deletion reached storage.
                fresh.DeleteServerSettings(second);
                Assert.DoesNotContain(new SettingsService().GetListServerSettings(), s => s.Id == second.Id);
            }
        }

        private static DateRange Range(string start, string end) => new DateRange(DateTime.Parse(start, CultureInfo.InvariantCulture), DateTime.Parse(end, CultureInfo.InvariantCulture));

        /// <summary>
        /// Midnight of the day in the "yyyy-MM-ddT00:00:00.000" form the request bodies use.
        /// </summary>
        private static string Day(DateTime date) => date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) + "T00:00:00.000";

        private static JObject LastOlapBody(AppSession session, int skip)
        {
            // A recorded request is the request line, a newline and the body. Splitting at the
            // first newline into two parts keeps the whole body.
            var body = session.Iiko.Received.Skip(skip).Last(r => r.StartsWith("POST /resto/api/v2/reports/olap?")).Split('\n', 2)[1];
            // DateParseHandling.None keeps date strings as text so they compare with Day().
            // Otherwise Json.NET would turn them into DateTime values.
            return JsonConvert.DeserializeObject<JObject>(body, new JsonSerializerSettings { DateParseHandling = DateParseHandling.None });
        }
    }
}

/*
 * Tests the main settings page through AppSession: Apply, the language and compare-with-last-year
 * choices, refreshing the data fields, deleting and restoring presets, and login across sleep and
 * resume. The tests tap controls by caption and wait for pages. They assert on the first lines of
 * the requests session.Iiko received, on SettingsService state and on page text from
 * Describe.Describe. Request order is checked by index, so login before the licence request and
 * the licence before the column fetches is part of what they pin down.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using soldaRo.Models;
using soldaRo.Models.OlapReport;
using soldaRo.Services;
using soldaRo.ViewModels;
using soldaRo.Views;
using Xamarin.Forms;
using Xunit;
using Describe = soldaRo.Example.Phone;

namespace soldaRo.Tests
{
    // J1-J4 (settings page: apply, language, dictionaries, service functions) and J27 (session).
    public class SettingsJobTests
    {
        /// <summary>
        /// Reads the current server on each use, so after Apply or an unlock it gives the updated
        /// one.
        /// </summary>
        private static ServerSettingsModel Server => SettingsService.Instance.ApplicationSettings.Server;

        [Fact]
        public async Task ApplyLogsInFetchesTheRefusedLicenceSyncsAndShowsTheIndicators()
        {
            using (var session = new AppSession())
            {
                await session.StartWithServerAsync();
                // A saved licence of 3 departments is shown before Apply; after Apply the licence
                // request is refused and the page shows 0.
                SettingsService.Instance.SaveLicenseInfo(new LicenseInfo { MarketCount = 3, TelegramBot = 1, Version = "7.9.0" });
                var page = await OpenSettingsAsync(session);
                Assert.Contains("Departments available: 3", Describe.Describe(page));

                var sent = await ApplyAsync(session, page);

                Assert.IsType<MainView>(Application.Current.MainPage);
                var login = sent.FindIndex(r => r.StartsWith("GET /resto/api/auth?login=admin&pass="));
                var licence = sent.FindIndex(r => r.StartsWith("GET /resto/api/licence/info?key="));
                // The login index must be below the licence index, and the licence must have been
                // requested.
                Assert.InRange(login, 0, licence - 1);
                foreach (var type in new[] { "SALES", "DELIVERIES", "TRANSACTIONS" })
                {
                    // Each of the three report types must have its columns fetched after the
                    // licence request.
                    Assert.InRange(sent.FindIndex(r => r.StartsWith("GET /resto/api/v2/reports/olap/columns?") && r.EndsWith("reportType=" + type)), licence + 1, sent.Count);
                }
                var text = Describe.Describe(await OpenSettingsAsync(session));
                Assert.Contains("Departments available: 0", text);
                Assert.Contains("Telegram Bot Extension - 0", text);
            }
        }

        [Fact]
        public async Task ApplyWithAWrongPasswordShowsTheServersErrorTextAndStays()
        {
            using (var session = new AppSession())
            {
                // The app starts from a settings file with a wrong password, so the loader ends in
                // a connection error and its Settings button opens the settings page.
                session.Phone.Start(session.WriteSettingsFile(password: "wrong"));
                await Ui.UntilAsync(() => AppSession.Shown is LoaderView l && ((LoaderViewModel)l.BindingContext).IsConnectionError);
                Ui.Tap(AppSession.Shown, "Settings");
                var page = await session.WaitForPageAsync<SettingsView>();

                Ui.Tap(Ui.HeaderButtons(page).Last());
                // The alert text is the error that session.Iiko returned for the failed login.
                await Ui.UntilAsync(() => session.Phone.Events.Any(e => e.StartsWith("ALERT : Wrong login or password")));

                Assert.Same(page, AppSession.Shown);
                // With no login there must be no licence request.
                Assert.DoesNotContain(session.Iiko.Received, r => r.StartsWith("GET /resto/api/licence"));
            }
        }

        // Apply syncs the dictionaries only while no department values are held.
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public async Task ApplySyncsOnlyWithoutDepartmentValues(bool departmentsHeld)
        {
            using (var session = new AppSession())
            {
                await session.StartWithServerAsync();
                if (departmentsHeld)
                {
                    // UnlockAsync is what fills in the department values for the held case.
                    await session.UnlockAsync();
                }

                var sent = await ApplyAsync(session, await OpenSettingsAsync(session));

                // Column fetches happen only in the case where no departments were held.
                Assert.Equal(!departmentsHeld, sent.Any(r => r.StartsWith("GET /resto/api/v2/reports/olap/columns")));
            }
        }

        [Fact]
        public async Task ChosenLanguageAndCompareWithLastYearTakeEffectOnApplyAndAreSaved()
        {
            using (var session = new AppSession())
            {
                await session.StartWithServerAsync();
                var page = await OpenSettingsAsync(session);
                Ui.Tap(page, "English");
                var select = await session.WaitForPageAsync<SelectView>();
                var list = Ui.All<ListView>(select).Single();
                // The language list offers nine entries.
                Assert.Equal(9, ((IEnumerable<SelectItemViewModel<string>>)list.ItemsSource).Count());
                list.SelectedItem = ((IEnumerable<SelectItemViewModel<string>>)list.ItemsSource).Single(i => i.Item == "Deutsch");
                // Back from the list returns to the same settings page instance, not a new one.
                select.SendBackButtonPressed();
                Assert.Same(page, AppSession.Shown);
                Ui.Text(page, "Deutsch");
                Ui.All<Switch>(page).Single().IsToggled = true;
                Ui.Text(page, "Compared with the same period last year");

                await ApplyAsync(session, page);

                var indicators = (IndicatorsView)AppSession.Shown;
                var vm = (HasPeriodViewModel)indicators.BindingContext;
                // After Apply the indicators title and the flyout's Settings item are in German.
                Assert.Equal("Kennzahlen", indicators.Title);
                // With the comparison on, the indicators show the previous year of the current
                // period.
                Ui.Text(indicators, vm.CurrentPeriod.GetPreviewYear().ToString());
                Ui.Text(((MainView)Application.Current.MainPage).Flyout, "Einstellungen");
                var saved = SettingsService.Instance.GetApplicationSettings();
                Assert.Equal("de", saved.LangCode);
                Assert.True(saved.CompareWithLastYear);
            }
        }

        // The nine languages of the list and their codes, both ways (the code picks the texts).
        [Fact]
        public async Task RefreshDataFieldsReloadsTheColumnsAndTheRefusedLicenceShutsTheDepartments()
        {
            using (var session = new AppSession())
            {
                await session.StartWithServerAsync();
                await session.UnlockAsync(departments: 2);
                // Empty column lists make the refresh refill all three.
                Server.OlapColumns = Server.OlapDeliveryColumns = Server.OlapTransactionsColumns = new List<OlapFieldModel>();
                SettingsService.Instance.SaveCurrentSettings();
                var page = await OpenSettingsAsync(session);
                Assert.Contains("Departments available: 2", Describe.Describe(page));
                var from = session.Iiko.Received.Count;

                Ui.Tap(page, "Refresh data fields");
                // The refresh is done once the page's IsLoading flag drops.
                await Ui.UntilAsync(() => !((BaseViewModel)page.BindingContext).IsLoading);

                var sent = session.Iiko.Received.Skip(from).ToList();
                Assert.Contains(Server.OlapColumns, c => c.Id == "DishDiscountSumInt" && c.Name == "Sales after discount");
                Assert.Contains(Server.OlapDeliveryColumns, c => c.Id == "Delivery.Courier");
                Assert.Contains(Server.OlapTransactionsColumns, c => c.Id == "Sum.Incoming");
                // The refresh posts an OLAP report grouped by JurName, Department, Conception and
                // OrderWaiter.Name, starting seven days before today's UTC date.
                Assert.Contains(sent, r => r.StartsWith("POST /resto/api/v2/reports/olap?")
                    && r.Contains("\"groupByRowFields\":[\"JurName\",\"Department\",\"Conception\",\"OrderWaiter.Name\"")
                    && r.Contains($"\"from\":\"{DateTime.UtcNow.Date.AddDays(-7):yyyy-MM-dd}T00:00:00.000\""));
                // The refresh also reads the licence, which is refused here, so the departments
                // drop to 0 and SaleMarkets empties.
                Assert.Contains("Departments available: 0", Describe.Describe(page));
                Assert.Empty(Server.OlapFilterValues.SaleMarkets);
            }
        }

        // Behind the licence gate: the departments of the last DayCount days in sales.json, sorted, as many as licensed.
        [Theory]
        [InlineData(0, "")]
        [InlineData(2, "Airport,Central")]
        public async Task FilterValuesHoldTheLicensedDepartments(int licensed, string expected)
        {
            using (var session = new AppSession())
            {
                await session.StartWithServerAsync();

                await session.UnlockAsync(departments: licensed);

                Assert.Equal(expected, string.Join(",", Server.OlapFilterValues.SaleMarkets.Select(x => x.Value)));
            }
        }

        [Fact]
        public async Task DeleteAllAsksFirstAndAddDemoPresetsBringsThemBack()
        {
            using (var session = new AppSession())
            {
                await session.StartWithServerAsync();
                Ui.OpenMenu("OLAP reports");
                await session.WaitForPageAsync<ReportsView>();
                var page = await OpenSettingsAsync(session);

                // AnswerAlert returning false answers No, and the event is logged with "-> No",
                // which the wait looks for.
                session.Phone.AnswerAlert = a => false;
                Ui.Tap(page, "Delete all OLAP reports");
                await Ui.UntilAsync(() => session.Phone.Events.Any(e => e.StartsWith("ALERT") && e.EndsWith("-> No")));
                // Refusing leaves all nine report presets in place.
                Assert.Equal(9, Server.ReportSettings.Count);
                session.Phone.AnswerAlert = a => true;
                Ui.Tap(page, "Delete all indicators");
                Ui.Tap(page, "Delete all ratings");
                Ui.Tap(page, "Delete all OLAP reports");
                // Waiting for the report count covers the last of the three deletions.
                await Ui.UntilAsync(() => Server.ReportSettings.Count == 0);

                Assert.Contains(session.Phone.Events, e => e.Contains("Delete all indicators?"));
                Assert.DoesNotContain("Orders", await ShownInMenuAsync<IndicatorsView>(session, "Indicators"));
                Assert.DoesNotContain("Revenue by table", await ShownInMenuAsync<RatingsView>(session, "Ratings"));
                Assert.DoesNotContain("Waiters by payment type", await ShownInMenuAsync<ReportsView>(session, "OLAP reports"));

                Ui.Tap(await OpenSettingsAsync(session), "Add demo presets");

                Assert.Contains("Orders", await ShownInMenuAsync<IndicatorsView>(session, "Indicators"));
                Assert.Contains("Revenue by table", await ShownInMenuAsync<RatingsView>(session, "Ratings"));
                Assert.Contains("Waiters by payment type", await ShownInMenuAsync<ReportsView>(session, "OLAP reports"));
            }
        }

        [Fact]
        public async Task SleepLogsOutResumeLogsInAndAnExpiredTokenLogsInAgain()
        {
            using (var session = new AppSession())
            {
                await session.StartWithServerAsync();
                await session.UnlockAsync();
                var page = (IndicatorsView)AppSession.Shown;
                var figures = await PullToRefreshAsync(session, page);
                // The returned text is what the phone shows after settling.
                Assert.Contains("271.95", figures); // today's revenue in sales.json, by hand
                // The key is kept so the logout request can be matched to it.
                var key = NetworkService.Instance.GetCurrentKey();

                Application.Current.SendSleep();
                await Ui.UntilAsync(() => session.Iiko.Received.Contains("GET /resto/api/logout?key=" + key));
                var from = session.Iiko.Received.Count;
                Application.Current.SendResume();
                await Ui.UntilAsync(() => NetworkService.Instance.GetCurrentKey() != null);
                Assert.Contains(session.Iiko.Received.Skip(from), r => r.StartsWith("GET /resto/api/auth"));
                // Expired tokens make the next OLAP request fail; the app must log in again and
                // retry without showing the expiry error.
                session.Iiko.ExpireAllTokens();
                from = session.Iiko.Received.Count;

                Assert.Equal(figures, await PullToRefreshAsync(session, page));
                var sent = session.Iiko.Received.Skip(from).ToList();
                var login = sent.FindIndex(r => r.StartsWith("GET /resto/api/auth"));
                // The login must come right after a failed OLAP post, and the figures must match
                // those from before.
                Assert.True(login > 0 && sent[login - 1].StartsWith("POST /resto/api/v2/reports/olap"));
                Assert.DoesNotContain(session.Phone.Events, e => e.Contains("Token is expired"));
            }
        }

        private static async Task<SettingsView> OpenSettingsAsync(AppSession session)
        {
            var main = (MainView)Application.Current.MainPage;
            main.IsPresented = true;
            Ui.Tap(main.Flyout, "Settings");
            return await session.WaitForPageAsync<SettingsView>();
        }

        // Taps Apply and returns what the server received until the indicators are shown.
        private static async Task<List<string>> ApplyAsync(AppSession session, SettingsView page)
        {
            var from = session.Iiko.Received.Count;
            Ui.Tap(Ui.HeaderButtons(page).Last());
            await Ui.UntilAsync(() => AppSession.Shown != page);
            await session.WaitForPageAsync<IndicatorsView>();
            // Only the first line of each request is kept, so the checks match the method and the
            // path with its query.
            return session.Iiko.Received.Skip(from).Select(r => r.Split('\n')[0]).ToList();
        }

        private static async Task<string> ShownInMenuAsync<T>(AppSession session, string item) where T : Page
        {
            Ui.OpenMenu(item);
            await session.WaitForPageAsync<T>();
            // Returns the phone's text once the opened page has settled.
            return await session.Phone.SettleAsync();
        }

        private static async Task<string> PullToRefreshAsync(AppSession session, IndicatorsView page)
        {
            var from = session.Iiko.Received.Count;
            Ui.All<RefreshView>(page).Single().IsRefreshing = true;
            // Waits for the refresh to send a request, then returns the settled text.
            await Ui.UntilAsync(() => session.Iiko.Received.Count > from);
            return await session.Phone.SettleAsync();
        }
    }
}

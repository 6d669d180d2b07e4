/*
 * Tests the Telegram Bot screens from start to end: the hub opened by a deep link, the users list,
 * notification schedules and triggers, and the JSON that a sync posts to the bot. Every test opens
 * the hub through OpenHubAsync or OpenLicensedHubAsync, works the pages through Ui as a finger
 * would, and then checks the page state, the saved settings, Preferences, or session.Bot's
 * SavedRequests and users. SaveUserAsync and Post call the bot directly over HTTP to set up what
 * other phones would have done. Metric, Swipe, Touchable and the Trigger helpers find rows inside
 * the first ItemsView of a page by their binding context.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using soldaRo.Models;
using soldaRo.Models.TelegramBot;
using soldaRo.Models.TelegramBot.Settings;
using soldaRo.Services;
using soldaRo.ViewModels;
using soldaRo.ViewModels.TelegramBot;
using soldaRo.Views;
using soldaRo.Views.TelegramBot;
using Xamarin.CommunityToolkit.Effects;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;

namespace soldaRo.Tests
{
    public class TelegramJobTests
    {
        /// <summary>
        /// A second server host, so that users can belong to a server other than the current one.
        /// </summary>
        private const string OtherHost = "http://10.1.1.1:8080";

        // J24: the bot's link stores the Telegram id and opens the hub; Update is shut without the licence and syncs with it.
        [Fact]
        public async Task TheBotLinkOpensTheHubWhichSyncsOnlyWithTheLicence()
        {
            using (var session = new AppSession())
            {
                // The hub is opened without a licence here, so the first half of the test sees the
                // locked state.
                var hub = await OpenHubAsync(session, "123");

                Assert.Equal("123", TelegramBotService.GetTelegramId());
                Assert.Contains("Telegram Bot licence is not active", Example.Phone.Describe(hub));
                Ui.Tap(hub, "Update bot data");
                // Without the licence, tapping "Update bot data" must not start loading.
                Assert.False(((BaseViewModel)hub.BindingContext).IsLoading);
                Ui.Tap(hub, "Video guide");
                // The video guide is opened as a LAUNCH event, not as a page inside the app.
                Assert.Contains("LAUNCH https://www.youtube.com/watch?v=BpzxRnZ3Jhw", session.Phone.Events);

                // Grants one Telegram Bot licence, and the hub is then reopened from the menu so
                // that it shows the licence as active.
                await session.UnlockAsync(telegramBot: 1);
                Ui.OpenMenu("Telegram Bot");
                hub = await session.WaitForPageAsync<TelegramBotView>();
                Assert.Contains("Telegram Bot licence is active", Example.Phone.Describe(hub));
                Ui.Tap(hub, "Update bot data");
                // SyncedAsync parses the one request the bot saved, so this tap must cause exactly
                // one sync.
                var sync = await SyncedAsync(session);

                // The sync carries the stored Telegram id, the current server's host and the
                // hashed password.
                Assert.Equal("123", (string)sync["telegramId"]);
                Assert.Equal($"http://127.0.0.1:{session.Iiko.Port}", (string)sync["host"]);
                Assert.Equal("21663f8caaca1d77b05d12a0d3db27da5a8f8ae9", (string)sync["password"]); // SHA1 of resto#test
                // The indicators are sent in the same order as IndicatorService lists them, each
                // under nameOfIndicator.
                Assert.Equal(IndicatorService.GetIndicatorSettings().Select(i => i.Title), sync["indicators"].Select(i => (string)i["nameOfIndicator"]));
                Assert.Equal("Revenue by table", (string)sync["ratings"].Single()["nameOfRate"]);
                var report = sync["reports"].Single();
                Assert.Equal("Waiters by payment type", (string)report["reportName"]);
                // Each report carries its grouping in JSON_TODAY's groupByRowFields, in this
                // order.
                Assert.Equal(new[] { "OrderWaiter.Name", "PayTypes" }, report["JSON_TODAY"]["groupByRowFields"].Select(f => (string)f));
                // The yesterday variant of an indicator filters OpenDate.Typed with periodType
                // YESTERDAY.
                Assert.Equal("YESTERDAY", (string)sync["indicators"][0]["JSON_YESTERDAY"]["filters"]["OpenDate.Typed"]["periodType"]);
                var user = session.Bot.GetUsers().Single();
                // The bot stored one user with the Telegram id, the server name and the login of
                // the phone's user.
                Assert.Equal("123 Local admin", $"{user["TLG_ID"]} {user["Name"]} {user["BRARATRO_USER"]}");
                // This is awaited because the launch comes after the sync has finished, and only
                // then is the success alert expected.
                await Ui.UntilAsync(() => session.Phone.Events.Contains("LAUNCH https://play.google.com/store/apps/details?id=org.telegram.messenger"));
                Assert.Contains(session.Phone.Events, e => e.StartsWith("ALERT") && e.Contains("Bot data updated"));
            }
        }

        // J25: the users of every server of this Telegram user, the current server first; a swipe deletes a user.
        [Fact]
        public async Task BotUsersListTheCurrentServerFirstAndASwipeDeletesAUser()
        {
            using (var session = new AppSession())
            {
                // The licensed hub and one sync register user 123 on the current server before the
                // other users are saved.
                var hub = await OpenLicensedHubAsync(session, "123");
                await TelegramBotService.SyncAsync();
                await SaveUserAsync(session, "456", HostOf(session), "Local", "waiter");
                await SaveUserAsync(session, "123", OtherHost, "Other", "boss");
                await SaveUserAsync(session, "789", OtherHost, "Other", "manager");

                Ui.Tap(hub, "Users");
                var page = await session.WaitForPageAsync<TelegramBotUsersView>();

                // The group order shows the current server's group first; the third group has a
                // null ServerName.
                Assert.Equal(new[] { "Local", "Other", null }, Groups(page).Select(g => g.ServerName));
                // Users leaves out the group rows, so the ids are 123 and 456 under Local, then
                // 123 and 789 under Other.
                Assert.Equal(new[] { "123", "456", "123", "789" }, Users(page).Select(u => u.TelegramId));
                // The user 789 on another server shows no Delete item, while 456 on the current
                // server does.
                Assert.Null(DeleteItem(page, "789"));
                DeleteItem(page, "456").OnInvoked();
                await Ui.UntilAsync(() => Users(page).All(u => u.TelegramId != "456"));
                Assert.DoesNotContain(session.Bot.GetUsers(), u => (string)u["TLG_ID"] == "456");
                // Four users were stored (the synced 123, 456, and 123 and 789 on the other host);
                // removing 456 leaves 3.
                Assert.Equal(3, session.Bot.GetUsers().Count);
            }
        }

        // J25 rules: users beyond three per bot licence on the current server are red; a delete the bot refuses shows the error.
        [Fact]
        public async Task UsersBeyondTheLicenceAreRedAndARefusedDeleteShowsTheError()
        {
            using (var session = new AppSession())
            {
                // With one licence, the current server ends up with four users: the synced 123
                // plus 201, 202 and 203.
                var hub = await OpenLicensedHubAsync(session, "123");
                await TelegramBotService.SyncAsync();
                foreach (var id in new[] { "201", "202", "203" })
                {
                    await SaveUserAsync(session, id, HostOf(session), "Local", "u" + id);
                }
                await SaveUserAsync(session, "123", OtherHost, "Other", "boss");

                Ui.Tap(hub, "Users");
                var page = await session.WaitForPageAsync<TelegramBotUsersView>();
                // The first three current-server users share one color and the fourth gets
                // another, as it is beyond three; the user on the other server gets a third. ToHex
                // adds an alpha pair, and the Replace strips it before the compare.
                Assert.Equal(new[] { "#3B7405", "#3B7405", "#3B7405", "#722A27", "#0F121A" }, Users(page).Select(u => u.CurrentColor.ToHex().Replace("#FF", "#")));

                // Removes the user from the bot behind the app's back, so that the app's own
                // delete that follows is refused.
                await Post(session, "DELETE_USER", new FormUrlEncodedContent(new[] { Pair("ID", "123"), Pair("TLG_ID", "123"), Pair("URL", OtherHost) }));
                DeleteItem(page, "123", OtherHost).OnInvoked();
                await Ui.UntilAsync(() => session.Phone.Events.Any(e => e.Contains("Could not delete the user")));
                // After the refused delete, the row stays in the list.
                Assert.Contains(Users(page), u => u.Host == OtherHost && u.TelegramId == "123");
            }
        }

        // J26: toggles, own and global schedules and a trigger are kept per server and sent on the next sync; reset clears them.
        [Fact]
        public async Task NotificationSettingsAreKeptAndSentOnTheNextSync()
        {
            using (var session = new AppSession())
            {
                var hub = await OpenLicensedHubAsync(session, "123");
                Ui.Tap(hub, "Notifications");
                var page = await session.WaitForPageAsync<TelegramBotMetricesView>();

                TouchEffect.SendTouched(Touchable(page, Metric(page, "Orders")));
                // Revenue gets its own schedule of two slots through the edit swipe.
                await PickTimesAsync(session, () => Swipe(page, Metric(page, "Revenue"), m => m.ScheduleEditCommand), "09:00", "18:30");
                // With timer set to true, Metric picks the row whose CanChangeEnabled is false,
                // which is the schedule row of Ratings and later of OLAP reports.
                await PickTimesAsync(session, () => TouchEffect.SendTouched(Touchable(page, Metric(page, "Ratings", timer: true))), "12:00");
                await PickTimesAsync(session, () => TouchEffect.SendTouched(Touchable(page, Metric(page, "OLAP reports", timer: true))), "20:00");
                Swipe(page, Metric(page, "Revenue"), m => m.TriggersEditCommand);
                var triggers = await session.WaitForPageAsync<TelegramBotTriggersView>();
                // The taps set the comparison, the condition and the days; the value 10% is later
                // sent as 0.1.
                await AddTriggerAsync(session, triggers, "Low revenue", "10%", "Change vs yesterday", "<", "7. Sunday");
                triggers.SendBackButtonPressed();
                // Targets lists each trigger name after a prefix, ending in a carriage return and
                // line feed.
                Assert.Equal("🎯 Low revenue\r\n", Metric(page, "Revenue").Targets);

                // Going back to the hub and opening Notifications again rebuilds the page, so the
                // checks that follow read what was saved.
                Application.Current.MainPage.SendBackButtonPressed();
                Ui.Tap(await session.WaitForPageAsync<TelegramBotView>(), "Notifications");
                page = await session.WaitForPageAsync<TelegramBotMetricesView>();
                Assert.Equal("⏰ 12:00", Metric(page, "Ratings", timer: true).Schedule);
                Assert.False(Metric(page, "Orders").IsEnabled);
                // The schedules are stored in Preferences under the server Id, in the "Telegram"
                // shared store.
                Assert.Contains("12:00", Preferences.Get(SettingsService.Instance.ApplicationSettings.Server.Id.ToString(), null, "Telegram"));

                Application.Current.MainPage.SendBackButtonPressed();
                Ui.Tap(await session.WaitForPageAsync<TelegramBotView>(), "Update bot data");
                var sync = await SyncedAsync(session);
                // A switched-off indicator is left out of the sync entirely.
                Assert.DoesNotContain(sync["indicators"], i => (string)i["nameOfIndicator"] == "Orders");
                var revenue = sync["indicators"].Single(i => (string)i["nameOfIndicator"] == "Revenue");
                Assert.Equal("09:00;18:30", (string)revenue["fireTimes"]);
                // The expected string is the seven trigger fields joined by "|", in the order
                // listed; the days hold 1 to 6 after the tap on Sunday.
                Assert.Equal("Low revenue|1|1|0|0.1|1;2;3;4;5;6|22:00", string.Join("|", new[] { "triggerName", "triggerEnabled", "triggerType", "triggerConditionType",
                    "triggerValue", "triggerDays", "triggerTimeCheck" }.Select(k => (string)revenue["trigger"][k])));
                Assert.Equal("12:00", (string)sync["ratings"].Single()["fireTimes"]);
                Assert.Equal("20:00", (string)sync["reports"].Single()["fireTimes"]);

                // This uses the hub from the start of the test again, and it still opens
                // Notifications.
                Ui.Tap(hub, "Notifications");
                page = await session.WaitForPageAsync<TelegramBotMetricesView>();
                // The last header button resets the settings: no schedule icon is left and Orders
                // is on again.
                Ui.Tap(Ui.HeaderButtons(page).Last());
                Assert.DoesNotContain("⏰", Example.Phone.Describe(page));
                Assert.True(Metric(page, "Orders").IsEnabled);
            }
        }

        // J26 rules, unlicensed on a phone that has its ratings and reports: the page sets up the bot settings itself;
        // a copied trigger gets its own id and moves; deleting renumbers the order that is saved.
        [Fact]
        public async Task TriggerListCopiesMovesAndDeletesInOrder()
        {
            using (var session = new AppSession())
            {
                // Visiting Ratings and OLAP reports before the link means the phone has them,
                // while no licence is granted.
                var hub = await OpenHubAsync(session, "123", ratingsAndReportsSeen: true);
                Ui.Tap(hub, "Notifications");
                var page = await session.WaitForPageAsync<TelegramBotMetricesView>();
                Swipe(page, Metric(page, "Guests"), m => m.TriggersEditCommand);
                var triggers = await session.WaitForPageAsync<TelegramBotTriggersView>();
                await AddTriggerAsync(session, triggers, "A", "5");
                await AddTriggerAsync(session, triggers, "B", "7");

                // Trace with rows A and B: copying B adds its copy at index 2, and a tap on that
                // row switches the copy off. The move and the up arrow then put the copy at index
                // 1, and deleting A leaves the copy (off, order 1) and B (on, order 2).
                TriggerAction(triggers, 1, "olapReportCopy");
                Ui.Tap(TriggerTap(triggers, 2, null));
                TriggerAction(triggers, 2, "move");
                Ui.Tap(TriggerTap(triggers, 2, "2"));
                TriggerAction(triggers, 0, "wordDelete");
                triggers.SendBackButtonPressed();

                // The triggers are read back from the saved bot settings of the Guests indicator.
                var saved = TelegramBotService.GetSettings().Indicators.Single(s => s.LinkObjectId == Metric(page, "Guests").LinkObjectId).Triggers;
                Assert.Equal("B False 1|B True 2", string.Join("|", saved.Select(t => $"{t.Name} {t.IsEnabled} {t.Order}")));
                // The copy must not share B's id.
                Assert.NotEqual(saved[0].Id, saved[1].Id);
            }
        }

        // Sync rules: the first trigger carries the schedule, percent values become fractions, commas become points.
        [Fact]
        public async Task SyncSendsEachTriggerWithItsValueAsTheBotReadsIt()
        {
            using (var session = new AppSession())
            {
                // This test writes settings straight through TelegramBotService instead of through
                // the pages.
                await OpenLicensedHubAsync(session, "123");
                var settings = TelegramBotService.GetSettings();
                var indicators = IndicatorService.GetIndicatorSettings();
                // Each trigger takes its value as its name too, so the values can be told apart.
                TelegramBotTrigger Trigger(string value) => new TelegramBotTrigger { Name = value, Value = value, Days = new[] { 1 }, IsEnabled = true };
                Guid Id(string title) => indicators.Single(i => i.Title == title).Id;
                var revenue = settings.Indicators.Single(s => s.LinkObjectId == Id("Revenue"));
                // Only the first trigger of an indicator is expected to carry this schedule in
                // fireTimes.
                revenue.Schedules = new[] { "10:00" };
                revenue.Triggers = new[] { Trigger("1500,5"), Trigger("10,5%") };
                settings.Indicators.Single(s => s.LinkObjectId == Id("Markup, %")).Triggers = new[] { Trigger("25"), Trigger("0.3") };
                TelegramBotService.SaveSettings(settings);
                RatingsService.Save(new List<RatingSettingsModel>()); // each rating deleted: the sync sets the demo ratings again and keeps the triggers

                await TelegramBotService.SyncAsync();

                var sync = JObject.Parse(session.Bot.SavedRequests.Last());
                string Sent(string title) => string.Join(" ", sync["indicators"].Where(i => (string)i["nameOfIndicator"] == title)
                    .Select(i => $"{i["trigger"]["triggerValue"]}/{i["trigger"]["triggerMain"]}/{i["fireTimes"]}"));
                // "1500,5" is sent as 1500.5 with triggerMain 1 and fireTimes 10:00; "10,5%" is
                // sent as 0.105 with triggerMain 0 and empty fireTimes.
                Assert.Equal("1500.5/1/10:00 0.105/0/", Sent("Revenue"));
                // On "Markup, %", 25 is sent as 0.25, while 0.3 is sent unchanged; only the first
                // trigger is main, and there are no fireTimes because no schedule was set.
                Assert.Equal("0.25/1/ 0.3/0/", Sent("Markup, %"));
            }
        }

        /// <summary>
        /// Logs in to the server, optionally visits Ratings and OLAP reports first, then starts the
        /// phone through the deep link that carries the Telegram id.
        /// </summary>
        private static async Task<TelegramBotView> OpenHubAsync(AppSession session, string telegramId, bool ratingsAndReportsSeen = false)
        {
            await session.StartWithServerAsync();
            if (ratingsAndReportsSeen)
            {
                Ui.OpenMenu("Ratings");
                await session.WaitForPageAsync<RatingsView>();
                Ui.OpenMenu("OLAP reports");
                await session.WaitForPageAsync<ReportsView>();
            }
            session.Phone.Start("soldaro://telegram?id=" + telegramId);
            return await session.WaitForPageAsync<TelegramBotView>();
        }

        // The hub as a licensed user opens it from the menu (the loader has just fetched the refusing licence answer).
        private static async Task<TelegramBotView> OpenLicensedHubAsync(AppSession session, string telegramId)
        {
            // The hub has to be open before the unlock, and it is reopened from the menu
            // afterwards so that the page reads the new licence.
            await OpenHubAsync(session, telegramId);
            await session.UnlockAsync(telegramBot: 1);
            Ui.OpenMenu("Telegram Bot");
            return await session.WaitForPageAsync<TelegramBotView>();
        }

        /// <summary>
        /// Waits until the bot has saved a request and the shown page's view model has stopped
        /// loading. Single then throws if more than one request was saved.
        /// </summary>
        private static async Task<JObject> SyncedAsync(AppSession session)
        {
            await Ui.UntilAsync(() => session.Bot.SavedRequests.Count > 0 && !((BaseViewModel)AppSession.Shown.BindingContext).IsLoading);
            return JObject.Parse(session.Bot.SavedRequests.Single());
        }

        /// <summary>
        /// The same host string that a sync sends for the current server.
        /// </summary>
        private static string HostOf(AppSession session) => $"http://127.0.0.1:{session.Iiko.Port}";

        // Another phone's sync: the bot keeps that user.
        private static Task SaveUserAsync(AppSession session, string telegramId, string host, string serverName, string login)
        {
            var body = JsonConvert.SerializeObject(new { TelegramId = telegramId, Host = host, ServerName = serverName, Login = login });
            return Post(session, "SAVE_DB", new StringContent(body, Encoding.UTF8, "application/json"));
        }

        /// <summary>
        /// Posts to the bot's base URL with the action name appended; EnsureSuccessStatusCode
        /// throws on a non-success status, so a failed setup stops the test.
        /// </summary>
        private static async Task Post(AppSession session, string action, HttpContent content)
        {
            using (var client = new HttpClient())
            {
                (await client.PostAsync(session.Bot.BaseUrl + action, content)).EnsureSuccessStatusCode();
            }
        }

        private static System.Collections.Generic.KeyValuePair<string, string> Pair(string key, string value) => new System.Collections.Generic.KeyValuePair<string, string>(key, value);

        /// <summary>
        /// The item views of the first ItemsView on the page; every row helper below searches
        /// these.
        /// </summary>
        private static Element[] ItemViews(Page page) => Ui.All<ItemsView>(page).First().ItemViews.ToArray();

        private static TelegramBotServer[] Groups(Page page) => ItemViews(page).Select(v => v.BindingContext).OfType<TelegramBotServer>().ToArray();

        /// <summary>
        /// Only entries whose Text is null count as users, so rows that have Text are left out.
        /// </summary>
        private static TelegramBotServerUser[] Users(Page page) => ItemViews(page).Select(v => v.BindingContext).OfType<TelegramBotServerUser>().Where(u => u.Text == null).ToArray();

        // The visible Delete swipe item of a user, or null when the user cannot be removed.
        private static SwipeItem DeleteItem(Page page, string telegramId, string host = null)
        {
            // With host null, a user on any host matches; First throws when no such row exists.
            var view = ItemViews(page).First(v => v.BindingContext is TelegramBotServerUser u && u.TelegramId == telegramId && (host == null || u.Host == host));
            // A Delete item counts only when its parent is shown; otherwise the result is null.
            return Ui.All<SwipeItem>(view).FirstOrDefault(s => Ui.IsShown(s.Parent));
        }

        /// <summary>
        /// Two rows can share a name, so timer chooses between them by CanChangeEnabled.
        /// </summary>
        private static TelegramBotMetricGroupItemViewModel Metric(Page page, string name, bool timer = false) =>
            ItemViews(page).Select(v => v.BindingContext).OfType<TelegramBotMetricGroupItemViewModel>().First(m => m.Name == name && m.CanChangeEnabled != timer);

        private static View MetricView(Page page, TelegramBotMetricGroupItemViewModel metric) => (View)ItemViews(page).First(v => v.BindingContext == metric);

        // The visible part of a row that takes a touch.
        private static View Touchable(Page page, TelegramBotMetricGroupItemViewModel metric) =>
            Ui.All<View>(MetricView(page, metric)).First(v => TouchEffect.GetCommand(v) != null && Ui.IsShown(v));

        /// <summary>
        /// Finds the row's swipe item bound to the very command that the selector returns, and
        /// invokes it.
        /// </summary>
        private static void Swipe(Page page, TelegramBotMetricGroupItemViewModel metric, Func<TelegramBotMetricGroupItemViewModel, Command> command) =>
            Ui.All<SwipeItemView>(MetricView(page, metric)).First(s => s.Command == command(metric)).OnInvoked();

        // Opens the 30-minute slots, switches the given ones on and goes back.
        private static async Task PickTimesAsync(AppSession session, Action open, params string[] times)
        {
            open();
            var select = await session.WaitForPageAsync<SelectView>();
            var list = Ui.All<ListView>(select).First();
            foreach (var time in times)
            {
                // Single throws if the time is not one of the offered slots.
                list.SelectedItem = list.ItemsSource.Cast<SelectItemViewModel<string>>().Single(i => i.Item == time);
            }
            select.SendBackButtonPressed();
        }

        /// <summary>
        /// The last header button opens a new trigger; the first entry takes the name, the second
        /// the value, and each tap matches visible text.
        /// </summary>
        private static async Task AddTriggerAsync(AppSession session, TelegramBotTriggersView triggers, string name, string value, params string[] taps)
        {
            Ui.Tap(Ui.HeaderButtons(triggers).Last());
            var page = await session.WaitForPageAsync<TelegramBotTriggerSettingsView>();
            var entries = Ui.All<Entry>(page).ToArray();
            entries[0].Text = name;
            entries[1].Text = value;
            foreach (var tap in taps)
            {
                Ui.Tap(page, tap);
            }
            page.SendBackButtonPressed();
            // Waits for the list again so that the next call starts from the triggers page.
            await session.WaitForPageAsync<TelegramBotTriggersView>();
        }

        /// <summary>
        /// The index counts trigger rows only.
        /// </summary>
        private static Element TriggerView(Page page, int index) => ItemViews(page).Where(v => v.BindingContext is TelegramBotTriggerItemViewModel).ElementAt(index);

        // The row itself (parameter null: toggles the trigger) or a move arrow ("2" up, "3" down).
        private static View TriggerTap(Page page, int index, string parameter) => Ui.All<Grid>(TriggerView(page, index))
            .First(g => g.GestureRecognizers.OfType<TapGestureRecognizer>().Any(t => Equals(t.CommandParameter, parameter)));

        /// <summary>
        /// The swipe item is found by its localized text, so the key must match the text shown.
        /// </summary>
        private static void TriggerAction(Page page, int index, string key) =>
            Ui.All<SwipeItem>(TriggerView(page, index)).First(s => s.Text == LocalizationService.Instance.GetLocalization(key)).OnInvoked();
    }
}

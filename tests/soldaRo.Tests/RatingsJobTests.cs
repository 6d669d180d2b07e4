/*
 * Drives the ratings page through an AppSession. Each test opens it with OpenRatingsAsync, taps
 * controls, then compares shown texts, view-model values, saved settings and the request bodies
 * received by the session's server against figures that Expected computes by hand from sales.json.
 * Expected groups line sums per order column for a day, sorts them largest first and adds each
 * one's share. Sum, OpenSum and Rows render the expectation and the screen as the same "|"-joined
 * strings, so a whole card is compared at once. LoadedAsync must be awaited after each action that
 * reloads ratings, because every rating loads on its own.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using IikoServer;
using Newtonsoft.Json.Linq;
using soldaRo.Controls;
using soldaRo.Models;
using soldaRo.Services;
using soldaRo.ViewModels;
using soldaRo.Views;
using Xamarin.Forms;
using Xunit;

namespace soldaRo.Tests
{
    // J16-J20: ratings, their display settings, editor and action sheet, detail list and chart.
    public class RatingsJobTests
    {
        /// <summary>
        /// Index of the order column, in each order array of sales.json, that Expected groups by.
        /// </summary>
        private const int Waiter = 4;

        [Fact]
        public async Task J16_RatingsShowTheLeadersOfThePeriodAndTheArrowsChangeThem()
        {
            using (var session = new AppSession())
            {
                var (page, vm) = await OpenRatingsAsync(session);

                // Expected is sorted largest first, so index 0 is the leader: today's (offset 0)
                // as current and yesterday's (offset 1) as previous.
                var (current, preview) = (Expected(0, Waiter)[0], Expected(1, Waiter)[0]);
                Assert.Equal(Sum("Revenue by waiter", current, preview), OpenSum(page, "Revenue by waiter"));
                // The bars take fractions rather than percents, so 37.5 % must show as 0.375; the
                // current bar comes before the previous one.
                Assert.Equal(new[] { current.Percent / 100, preview.Percent / 100 }, Ui.All<ProgressBar>(Control(page, "Revenue by waiter")).Select(p => p.Progress));

                Ui.TapIcon(page, "angle-left");
                await LoadedAsync(vm);

                // One tap moves the period back one day, so the current period becomes yesterday
                // and the previous one the day before.
                Assert.Equal(DateTime.Today.AddDays(-1).ToShortDateString(), vm.CurrentPeriodText);
                // Day offsets shift with the period: current is offset 1 and previous is offset 2.
                Assert.Equal(Sum("Revenue by waiter", Expected(1, Waiter)[0], Expected(2, Waiter)[0]), OpenSum(page, "Revenue by waiter"));

                // a second tap while the ratings still load the first: they end on the day of the last tap
                var left = Ui.Icon(page, "angle-left");
                // Both taps use the same icon instance, and the second comes before the first
                // reload finishes.
                Ui.Tap(left);
                Ui.Tap(left);
                await LoadedAsync(vm);
                // From offset 1, two taps land on offset 3, so the previous period is offset 4.
                Assert.Equal(Sum("Revenue by waiter", Expected(3, Waiter)[0], Expected(4, Waiter)[0]), OpenSum(page, "Revenue by waiter"));

                // the server gone: a pull fails and the ratings stop loading
                session.Iiko.Dispose();
                // Setting IsRefreshing starts a pull on the refresh view, now against a server
                // that is gone.
                Ui.All<RefreshView>(page).First().IsRefreshing = true;
                await session.Phone.SettleAsync(300, 10000);
                // Only the end of loading is asserted here; no figures are checked after the
                // failure.
                await LoadedAsync(vm);
            }
        }

        [Fact]
        public async Task J17_DisplaySettingsFromTheGearSortTheRatingsAscending()
        {
            using (var session = new AppSession())
            {
                var (page, vm) = await OpenRatingsAsync(session);

                // Header button 0 opens the display settings.
                Ui.Tap(Ui.HeaderButtons(page)[0]);
                var settings = await session.WaitForPageAsync<RatingDisplaySettingsView>();
                Ui.Tap(settings, "Sort descending");
                // After that one tap every switch is off, so sort descending was the only switch
                // on before it; the switch order is the one
                // DisplaySettingLabelTogglesTheSettingItNames checks.
                Assert.Equal(new[] { false, false, false, false, false }, Switches(settings).Select(s => s.IsToggled));
                Ui.Tap(settings, "APPLY");
                await session.WaitForPageAsync<RatingsView>();
                await LoadedAsync(vm);

                Assert.False(SettingsService.Instance.GetRatingDisplaySettings().SortByDesc);
                // Expected lists largest first, so its last entry is the lowest, which ascending
                // order puts on top.
                var lowest = Expected(0, Waiter).Last();
                Assert.Equal(lowest.Name, vm.Ratings.First(r => r.Title == "Revenue by waiter").CurrentName);
                Assert.Contains(lowest.Value.ToString("N2"), OpenSum(page, "Revenue by waiter"));
            }
        }

        // "Up to current hour": the previous day counts only the orders closed up to this hour (RatingsService's HourClose filter).
        [Fact]
        public async Task UpToCurrentHourComparesWithThePreviousDayOnlyUpToThisHour()
        {
            using (var session = new AppSession())
            {
                var (page, vm) = await OpenRatingsAsync(session);

                Ui.Tap(Ui.HeaderButtons(page)[0]);
                var settings = await session.WaitForPageAsync<RatingDisplaySettingsView>();
                Ui.Tap(settings, "Up to current hour");
                Ui.Tap(settings, "APPLY");
                await session.WaitForPageAsync<RatingsView>();
                await LoadedAsync(vm);

                // Limits the previous day to orders whose close hour is at most the current hour.
                // With no such orders, FirstOrDefault gives a tuple with a null name, and the
                // rating must then show a null previous name and percent.
                var preview = Expected(1, Waiter, maxHour: DateTime.Now.Hour).FirstOrDefault();
                var rating = vm.Ratings.First(r => r.Title == "Revenue by waiter");
                Assert.Equal((preview.Name, preview.Name == null ? null : (double?)preview.Percent), (rating.PreviewName, rating.PreviewPeriodPercent));
                // The request must filter HourClose to the two-digit hours from 00 through now; at
                // 14 o'clock that is "00" to "14", since Range(0, hour + 1) includes the current
                // hour.
                Assert.Contains(session.Iiko.Received, r => r.Contains($"\"HourClose\":{{\"filterType\":\"IncludeValues\",\"values\":[{string.Join(",", Enumerable.Range(0, DateTime.Now.Hour + 1).Select(h => $"\"{h:D2}\""))}]"));

                // a close hour later than now: the previous day counts from the close hour on and up to this hour
                var hour = DateTime.Now.Hour;
                // One hour past now, capped at 23; at 23 o'clock the close hour stays at the
                // current hour.
                SettingsService.Instance.ApplicationSettings.Server.CloseHour = Math.Min(hour + 1, 23);
                // Counting the requests first lets the check below look only at those sent by this
                // reload.
                var before = session.Iiko.Received.Count;
                rating.LoadData();
                await LoadedAsync(vm);
                // The text after "HourClose" up to the first ']' is the values list of the new
                // request, and it must still contain the current hour.
                Assert.Contains(session.Iiko.Received.Skip(before), r => r.Contains("\"HourClose\"") && r.Split("\"HourClose\"")[1].Split(']')[0].Contains($"\"{hour:D2}\""));
            }
        }

        // Each label of the display settings toggles the setting it names, and only that one.
        [Theory]
        [InlineData("Up to current hour", 0)]
        [InlineData("Pie chart", 1)]
        [InlineData("3D", 2)]
        [InlineData("Show all", 3)]
        [InlineData("Sort descending", 4)]
        public async Task DisplaySettingLabelTogglesTheSettingItNames(string label, int row)
        {
            using (var session = new AppSession())
            {
                await session.StartWithServerAsync();
                // Built directly with the Chart display type, without navigation; only the
                // switches and the model are inspected.
                var page = new RatingDisplaySettingsView(DisplayRatingType.Chart);
                var before = Switches(page).Select(s => s.IsToggled).ToArray();

                Ui.Tap(page, label);

                var after = Switches(page).Select(s => s.IsToggled).ToArray();
                // Exactly the switch at row flips; every other switch keeps its state.
                Assert.Equal(Enumerable.Range(0, 5).Select(i => i == row ? !before[i] : before[i]), after);
                var model = ((RatingDisplaySettingsViewModel)page.BindingContext).Settings;
                // The switches map in order to YesterdayHour, IsPie, Use3D, ShowAll and
                // SortByDesc.
                Assert.Equal(after, new[] { model.YesterdayHour, model.IsPie, model.Use3D, model.ShowAll, model.SortByDesc });
            }
        }

        [Fact]
        public async Task J18_PlusOpensTheEditorAndTheNewRatingComesFirstWithItsSubjectParameterAndFilter()
        {
            using (var session = new AppSession())
            {
                var (page, vm) = await OpenRatingsAsync(session);
                // The saved count before adding, checked against count + 1 once the editor is
                // closed.
                var count = RatingsService.GetSettings().Count;

                // Header button 2 is the plus that opens an empty editor.
                Ui.Tap(Ui.HeaderButtons(page)[2]);
                var editor = await session.WaitForPageAsync<RatingSettingsView>();
                Ui.All<Entry>(editor).First().Text = "Central waiters";
                Ui.Tap(editor, "Group by");
                await PickAsync(session, "Order waiter");
                Ui.Tap(editor, "Indicator");
                await PickAsync(session, "Sales before discount");
                Ui.Tap(Ui.All<Label>(editor).First(l => l.Parent is Grid g && Grid.GetRow(g) == 3)); // the local filters row
                var filters = await session.WaitForPageAsync<SelectFiltersView>();
                var list = Ui.All<ListView>(filters).First();
                // Selecting the department row of the filter list opens a SelectView with its
                // values.
                list.SelectedItem = ((IEnumerable)list.ItemsSource).Cast<FilterItemViewModel>().First(f => f.Filter.Code == FilterService.DepartmentCodeKey);
                // close is true because the department values are picked as a multiple choice,
                // which needs back to close.
                await PickAsync(session, "Central", close: true);
                filters.SendBackButtonPressed();
                await session.WaitForPageAsync<RatingSettingsView>();
                Assert.Contains("Department", Example.Phone.Describe(editor));
                // Going back from the editor returns to the ratings, where the new rating must be
                // first and saved.
                editor.SendBackButtonPressed();
                await session.WaitForPageAsync<RatingsView>();
                await LoadedAsync(vm);

                Assert.Equal("Central waiters", vm.Ratings[0].Title);
                Assert.Equal(count + 1, RatingsService.GetSettings().Count);
                // "Sales before discount" is why afterDiscount is false; both days count only the
                // Central department.
                Assert.Equal(Sum("Central waiters", Expected(0, Waiter, false, "Central")[0], Expected(1, Waiter, false, "Central")[0]), OpenSum(page, "Central waiters"));
                var saved = RatingsService.GetSettings().First();
                Assert.Equal(("Central waiters", "OrderWaiter.Name", "DishSumInt"), (saved.Title, saved.Subject.Id, saved.Param.Id));
                // One request must group by the waiter field, aggregate the chosen indicator and
                // filter on Department = Central together.
                Assert.Contains(session.Iiko.Received, r => r.Contains("\"groupByColFields\":[\"OrderWaiter.Name\"]") && r.Contains("\"aggregateFields\":[\"DishSumInt\"]")
                    && r.Contains("\"Department\":{\"filterType\":\"IncludeValues\",\"values\":[\"Central\"]"));

                Ui.OpenMenu("Ratings");
                var reopened = await session.WaitForPageAsync<RatingsView>();
                // The menu builds a new page, so the new rating being first there comes from the
                // saved settings, not from the old view model.
                Assert.NotSame(page, reopened);
                Assert.Equal("Central waiters", ((RatingsViewModel)reopened.BindingContext).Ratings[0].Title);

                // no returns today: every waiter's figure is 0 and the rating still shows its leader with 0 %
                vm = (RatingsViewModel)reopened.BindingContext;
                Ui.Tap(Ui.HeaderButtons(reopened)[2]);
                editor = await session.WaitForPageAsync<RatingSettingsView>();
                Ui.All<Entry>(editor).First().Text = "Returns by waiter";
                Ui.Tap(editor, "Group by");
                await PickAsync(session, "Order waiter");
                Ui.Tap(editor, "Indicator");
                await PickAsync(session, "Returns");
                editor.SendBackButtonPressed();
                await session.WaitForPageAsync<RatingsView>();
                await LoadedAsync(vm);
                Assert.NotNull(vm.Ratings[0].CurrentName);
                // With every figure 0, the leader keeps a name, and its value and percent show as
                // 0.
                Assert.Equal((0m, 0d), (vm.Ratings[0].CurrentPeriodValue, vm.Ratings[0].CurrentPeriodPercent));
            }
        }

        // The "…" action sheet: copy goes right below, move swaps with the neighbour, edit retitles, delete removes; each is saved in that order.
        [Fact]
        public async Task ActionSheetCopiesMovesEditsAndDeletesInPlace()
        {
            using (var session = new AppSession())
            {
                var (page, vm) = await OpenRatingsAsync(session);
                // Titles before any change; every later expectation is built from these indexes.
                var titles = vm.Ratings.Select(r => r.Title).ToList();

                await ActionAsync(session, page, titles[0], "Copy");
                // The copy sits right after its original, pushing titles[1] to index 2.
                Assert.Equal(new[] { titles[0], titles[0], titles[1] }, vm.Ratings.Take(3).Select(r => r.Title));

                // The Move answer puts the card in a mode where the arrows move it and OK
                // confirms.
                await ActionAsync(session, page, titles[1], "Move");
                var control = Control(page, titles[1]);
                Ui.TapIcon(control, "arrow-up");
                Ui.Tap(Control(page, titles[1]), "OK");
                // Moving titles[1] up swaps it with the copy above it.
                Assert.Equal(new[] { titles[0], titles[1], titles[0] }, vm.Ratings.Take(3).Select(r => r.Title));

                await ActionAsync(session, page, titles[1], "Edit");
                var editor = await session.WaitForPageAsync<RatingSettingsView>();
                Ui.All<Entry>(editor).First().Text = "Renamed";
                editor.SendBackButtonPressed();
                await LoadedAsync(vm);

                // titles[2] sits at index 3 by now, after the copy, and is the one removed.
                await ActionAsync(session, page, titles[2], "Delete");

                // Ratings beyond the first three keep their order after the original third one is
                // deleted.
                var expected = new[] { titles[0], "Renamed", titles[0] }.Concat(titles.Skip(3)).ToArray();
                Assert.Equal(expected, vm.Ratings.Select(r => r.Title).Take(expected.Length));
                var saved = RatingsService.GetSettings();
                Assert.Equal(expected, saved.Select(r => r.Title).Take(expected.Length));
                // Orders are renumbered 1 to Count with no gaps after the copy, move and delete.
                Assert.Equal(Enumerable.Range(1, saved.Count), saved.Select(r => r.Order));

                // reopened with more ratings than it shows: the last one shown moves down, past one not shown yet
                await ActionAsync(session, page, titles[0], "Copy");
                Ui.OpenMenu("Ratings");
                page = await session.WaitForPageAsync<RatingsView>();
                vm = (RatingsViewModel)page.BindingContext;
                await LoadedAsync(vm);
                var last = vm.Ratings.Last();
                var position = vm.Ratings.Count;
                // The reopened page shows fewer ratings than are saved, which is the case under
                // test.
                Assert.True(position < RatingsService.GetSettings().Count);
                await ActionAsync(session, page, last.Title, "Move");
                // Found by view model, since several shown ratings can share a title.
                var lastControl = Ui.All<RatingControl>(page).Single(c => c.BindingContext == last);
                Ui.TapIcon(lastControl, "arrow-down");
                Ui.Tap(lastControl, "OK");
                // Moved down one place, the rating sits at index position, just past where it was
                // last shown, both on screen and in the saved order.
                Assert.Same(last, vm.Ratings[position]);
                Assert.Equal(last.Settings.Id, RatingsService.GetSettings()[position].Id);
            }
        }

        // The header filter saves the rating global filters and reloads every rating with them.
        [Fact]
        public async Task GlobalRatingFilterReloadsTheRatings()
        {
            using (var session = new AppSession())
            {
                var (page, vm) = await OpenRatingsAsync(session);

                // Header button 1 opens the rating global filters.
                Ui.Tap(Ui.HeaderButtons(page)[1]);
                var filters = await session.WaitForPageAsync<SelectFiltersView>();
                var list = Ui.All<ListView>(filters).First();
                list.SelectedItem = ((IEnumerable)list.ItemsSource).Cast<FilterItemViewModel>().First(f => f.Filter.Code == FilterService.DepartmentCodeKey);
                await PickAsync(session, "Central", close: true);
                filters.SendBackButtonPressed();
                await session.WaitForPageAsync<RatingsView>();
                await LoadedAsync(vm);

                // The saved global filter holds only the Central department code.
                Assert.Equal(new[] { "Central" }, FilterService.GetRatingsGlobalFilters().Single(f => f.Code == FilterService.DepartmentCodeKey).Values.Select(v => v.Code));
                // Unlike J18's indicator, this one counts sales after discount, now for Central
                // only on both days.
                Assert.Equal(Sum("Revenue by waiter", Expected(0, Waiter, true, "Central")[0], Expected(1, Waiter, true, "Central")[0]), OpenSum(page, "Revenue by waiter"));
            }
        }

        [Fact]
        public async Task J19_TitleTapOpensTheOrderedDetailListWithPercents()
        {
            using (var session = new AppSession())
            {
                var (page, _) = await OpenRatingsAsync(session);

                var detail = await OpenDetailAsync(session, page, "Revenue by waiter");

                var current = Expected(0, Waiter);
                var preview = Expected(1, Waiter);
                var rows = Rows(detail);
                // One row per waiter with sales today.
                Assert.Equal(current.Count, rows.Count);
                for (var i = 0; i < rows.Count; i++)
                {
                    // Where yesterday has fewer entries than today, the previous columns read "No
                    // data".
                    var prev = i < preview.Count ? $"{preview[i].Name}|{preview[i].Percent:N2}%|{preview[i].Value:N2}" : "No data|No data%|No data";
                    Assert.Equal($"{i + 1}|{current[i].Name}|{current[i].Percent:N2}%|{current[i].Value:N2}|{prev}", rows[i]);
                }

                // the detail's own arrows reload the rows for the day before
                var dvm = (RatingDetailViewModel)detail.BindingContext;
                Ui.TapIcon(detail, "angle-left");
                // The row count must reach yesterday's entry count as well, so rows still showing
                // today's data are not read.
                await Ui.UntilAsync(() => !dvm.IsLoading && Rows(detail).Count == Expected(1, Waiter).Count);
                // After the tap the first row is yesterday's leader.
                Assert.StartsWith($"1|{preview[0].Name}|{preview[0].Percent:N2}%", Rows(detail)[0]);
            }
        }

        [Fact]
        public async Task J20_DetailRowTapOpensTheChartWithCurrentAndPreviousPositions()
        {
            using (var session = new AppSession())
            {
                var (page, _) = await OpenRatingsAsync(session);
                var detail = await OpenDetailAsync(session, page, "Revenue by waiter");

                var list = Ui.All<ListView>(detail).First();
                // Selecting the second row opens the chart.
                list.SelectedItem = ((IEnumerable)list.ItemsSource).Cast<object>().ElementAt(1);
                var chart = await session.WaitForPageAsync<RatingChartView>();

                var vm = (RatingChartViewModel)chart.BindingContext;
                var current = Expected(0, Waiter);
                var preview = Expected(1, Waiter);
                Assert.Equal(current.Select((x, i) => $"№ {i + 1} {x.Name} : {x.Value:N2}({x.Percent:N2}%)"), vm.ChartCurrentValues.Select(c => c.Label));
                Assert.Equal(current.Select(x => x.Value), vm.ChartCurrentValues.Select(c => c.Value));
                // Entries marked Fake are padding; without them the previous values match
                // yesterday's in order.
                Assert.Equal(preview.Select(x => x.Value), vm.ChartPreviewValues.Where(c => !c.Fake).Select(c => c.Value));
                // Previous values are padded up to the number of current entries.
                Assert.Equal(current.Count, vm.ChartPreviewValues.Count);
                Assert.Contains("Positions: 10", Example.Phone.Describe(chart));
                Assert.Contains("Revenue by waiter", Example.Phone.Describe(chart));
            }
        }

        private static async Task<(RatingsView, RatingsViewModel)> OpenRatingsAsync(AppSession session)
        {
            // Start, unlock, then the menu: each test here starts from a loaded ratings page.
            await session.StartWithServerAsync();
            await session.UnlockAsync();
            Ui.OpenMenu("Ratings");
            var page = await session.WaitForPageAsync<RatingsView>();
            var vm = (RatingsViewModel)page.BindingContext;
            await LoadedAsync(vm);
            return (page, vm);
        }

        // Every rating has its figures (each starts loading as soon as it is made or its period or filters change).
        private static async Task LoadedAsync(RatingsViewModel vm)
        {
            // Count > 0 is needed because All is true on an empty list, which would pass before
            // any rating exists.
            await Ui.UntilAsync(() => vm.Ratings.Count > 0 && vm.Ratings.All(r => !r.IsLoading));
        }

        private static RatingControl Control(Page page, string title)
        {
            // First throws when no card has the title, failing the test at the lookup.
            return Ui.All<RatingControl>(page).First(c => ((RatingViewModel)c.BindingContext).Title == title);
        }

        // Opens a rating's figures (the arrow at its right) and returns the texts it shows.
        private static string OpenSum(Page page, string title)
        {
            var control = Control(page, title);
            // Checking IsOpenSum first leaves a card that is already open as it is.
            if (!((RatingViewModel)control.BindingContext).IsOpenSum)
            {
                Ui.TapIcon(control, "angle-down");
            }
            // Only labels currently shown are joined, in the same form that Sum builds.
            return string.Join("|", Ui.All<Label>(control).Where(Ui.IsShown).Select(l => l.Text));
        }

        private static string Sum(string title, (string Name, decimal Value, double Percent) current, (string Name, decimal Value, double Percent) preview)
        {
            // Current block, then previous block, each with name, percent and value to two
            // decimals.
            return $"{title}|Current period|{current.Name}|{current.Percent:N2}%|{current.Value:N2}|Previous period|{preview.Name}|{preview.Percent:N2}%|{preview.Value:N2}";
        }

        private static async Task ActionAsync(AppSession session, Page page, string title, string action)
        {
            // The phone answers the next action sheet with the given action.
            session.Phone.AnswerActionSheet = a => action;
            // Last picks the lowest card with that title, which matters once Copy has made two.
            var control = Ui.All<RatingControl>(page).Last(c => ((RatingViewModel)c.BindingContext).Title == title);
            Ui.TapIcon(control, "dots");
            // Waits for the logged action sheet that answered with this action; clearing the log
            // stops the next call from matching this event.
            await Ui.UntilAsync(() => session.Phone.Events.Any(e => e.StartsWith("ACTION SHEET") && e.EndsWith("-> " + action)));
            session.Phone.Events.Clear();
            await session.Phone.SettleAsync(300, 10000);
        }

        // Picks a row of the shown SelectView (a single choice closes it; a multiple one is closed with back).
        private static async Task PickAsync(AppSession session, string text, bool close = false)
        {
            var view = await session.WaitForPageAsync<SelectView>();
            var list = Ui.All<ListView>(view).First();
            // Rows are matched by the string form of their Item property, read by reflection.
            list.SelectedItem = ((IEnumerable)list.ItemsSource).Cast<object>().First(i => i.GetType().GetProperty("Item").GetValue(i).ToString() == text);
            if (close)
            {
                view.SendBackButtonPressed();
            }
            // Waits until another page is shown, whether the pick or back closed the SelectView.
            await Ui.UntilAsync(() => AppSession.Shown != view);
        }

        private static async Task<RatingDetailView> OpenDetailAsync(AppSession session, Page page, string title)
        {
            // Taps the title text inside the card.
            Ui.Tap(Control(page, title), title);
            var detail = await session.WaitForPageAsync<RatingDetailView>();
            // The detail page can show before its rows load, so waiting for rows keeps Rows from
            // reading an empty list.
            await Ui.UntilAsync(() => Rows(detail).Count > 0);
            return detail;
        }

        private static List<string> Rows(Page detail)
        {
            // Each cell becomes its shown label texts joined by "|", in the same layout that J19
            // builds.
            return Ui.All<ListView>(detail).First().ItemViews
                .Select(cell => string.Join("|", Ui.All<Label>(cell).Where(Ui.IsShown).Select(l => l.Text))).ToList();
        }

        private static IList<Switch> Switches(Page page) => Ui.All<Switch>(page).ToList();

        // What the server must compute, by hand from sales.json: sales (after or before discount) per value of an order column
        // closed on the day dayOffset days before today up to maxHour, largest first, with each one's share of the total.
        private static List<(string Name, decimal Value, double Percent)> Expected(int dayOffset, int column, bool afterDiscount = true, string department = null, int maxHour = 23)
        {
            // sales.json is read from the folder of the server host's assembly.
            var data = JObject.Parse(File.ReadAllText(Path.Combine(Path.GetDirectoryName(typeof(IikoServerHost).Assembly.Location), "sales.json")));
            var dishes = (JArray)data["dishes"];
            // An order counts when o[1] equals the day offset, o[3] the department if one is
            // given, and the first two characters of o[2] are an hour up to maxHour. Each line in
            // o[16] adds the price of dish l[0] times quantity l[1], minus discount l[2] after
            // discount; price 10, quantity 3 and discount 5 give 25 after discount and 30 before.
            var sums = data["orders"].Where(o => (int)o[1] == dayOffset && (department == null || (string)o[3] == department) && int.Parse(((string)o[2]).Substring(0, 2)) <= maxHour)
                .SelectMany(o => o[16].Select(l => (Name: (string)o[column], Value: (decimal)dishes[(int)l[0]]["price"] * (decimal)l[1] - (afterDiscount ? (decimal)l[2] : 0))))
                .GroupBy(x => x.Name, x => x.Value).Select(g => (Name: g.Key, Value: g.Sum())).OrderByDescending(x => x.Value).ToList();
            var total = sums.Sum(x => x.Value);
            // Each share is value / total * 100, so 120 out of 200 gives 60.
            return sums.Select(x => (x.Name, x.Value, (double)(x.Value / total) * 100)).ToList();
        }
    }
}

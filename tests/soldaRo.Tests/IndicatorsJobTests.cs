using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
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
    // Indicator jobs J9-J15: every figure is computed here from sales.json, whose days are relative to the server's start day.
    public class IndicatorsJobTests
    {
        /// <summary>
        /// Captured once when the class is first used; D and the custom-range pickers count days
        /// from it, matching the day offsets stored in sales.json.
        /// </summary>
        private static readonly DateTime Today = DateTime.Today;

        [Fact]
        public async Task J9_TilesShowTheServersFiguresForTodayMoreOnScrollingAndReloadOnPull()
        {
            using (var session = new AppSession())
            {
                var page = await StartUnlockedAsync(session);
                var vm = Vm(page);

                // The first start on an empty phone seeds the demo indicators and reports it as a
                // phone event.
                Assert.Contains(session.Phone.Events, e => e.Contains("Demo indicators added"));
                // Six tiles come with the first page; the scroll below adds two more (6 to 8).
                Assert.Equal(6, vm.Indicators.Count);
                Assert.Equal(new[] { "Revenue", N(Revenue(0)), N(Revenue(1)) }, Shown(Tile(page, "Revenue")));
                var markup = Lines(0, 0).ToList();
                // Markup is (sum after discount − cost) / cost × 100 over today's lines, e.g. 150
                // after discount on a cost of 100 gives 50, shown as "50.00".
                Assert.Equal(N((markup.Sum(l => l[1]) - markup.Sum(l => l[2])) / markup.Sum(l => l[2]) * 100), Shown(Tile(page, "Markup, %"))[1]);

                // Simulates scrolling to the end of the list, which is what loads the next page of
                // tiles.
                Ui.All<CollectionView>(page).First().SendRemainingItemsThresholdReached();
                Assert.Equal(8, vm.Indicators.Count);
                await LoadedAsync(page);
                var before = session.Iiko.Received.Count;
                // Setting IsRefreshing is the pull gesture.
                Ui.All<RefreshView>(page).First().IsRefreshing = true;
                await Ui.UntilAsync(() => session.Iiko.Received.Count >= before + 16);
                await LoadedAsync(page);
                Assert.Equal(N(Revenue(0)), Shown(Tile(page, "Revenue"))[1]);
            }
        }

        [Fact]
        public async Task J10_ThePeriodListTheArrowsAndACustomRangeChangeTheTextsAndTheFigures()
        {
            using (var session = new AppSession())
            {
                var page = await StartUnlockedAsync(session);
                var vm = Vm(page);

                await ChoosePeriodAsync(session, page, "Yesterday");
                await LoadedAsync(page);
                // The previous period of a single day is the day before it: Yesterday pairs with
                // the day before yesterday.
                Assert.Equal(new[] { D(-1), D(-2) }, new[] { vm.CurrentPeriodText, vm.PreviewPeriodText });
                Ui.Text(page, "Yesterday");
                Assert.Equal(N(Revenue(1)), Shown(Tile(page, "Revenue"))[1]);

                Ui.TapIcon(page, "angle-left");
                await LoadedAsync(page);
                // One left arrow moves both periods back a day: current is two days ago, previous
                // three.
                Assert.Equal(new[] { D(-2), N(Revenue(2)), N(Revenue(3)) }, new[] { vm.CurrentPeriodText }.Concat(Shown(Tile(page, "Revenue")).Skip(1)));

                // a second tap while the tiles still load the first: they end on the day of the last tap
                var left = Ui.Icon(page, "angle-left");
                // Both taps go in without awaiting anything between them.
                Ui.Tap(left);
                Ui.Tap(left);
                await LoadedAsync(page);
                Assert.Equal(new[] { D(-4), N(Revenue(4)), N(Revenue(5)) }, new[] { vm.CurrentPeriodText }.Concat(Shown(Tile(page, "Revenue")).Skip(1)));

                await ChoosePeriodAsync(session, page, "Custom period");
                var custom = await session.WaitForPageAsync<SelectCustomPeriodView>();
                var pickers = Ui.All<DatePicker>(custom).ToList();
                // Only the order of the default dates is checked; the test then sets its own
                // range.
                Assert.True(pickers[0].Date <= pickers[1].Date, "the default custom range is inverted");
                pickers[0].Date = Today.AddDays(-1);
                pickers[1].Date = Today;
                Ui.Tap(custom, "APPLY");
                await session.WaitForPageAsync<IndicatorsView>();
                await LoadedAsync(page);
                // A custom range shows both ends joined by " - ".
                Assert.Equal(D(-1) + " - " + D(0), vm.CurrentPeriodText);
                // For a two-day range (days 0 and 1) the previous period is the two days before it
                // (days 2 and 3).
                Assert.Equal(N(Revenue(0, 1)), Shown(Tile(page, "Revenue"))[1]);
                Assert.Equal(N(Revenue(2, 3)), Shown(Tile(page, "Revenue"))[2]);
            }
        }

        [Fact]
        public async Task J11_AGlobalDepartmentFilterReloadsEveryTileForThatDepartment()
        {
            using (var session = new AppSession())
            {
                var page = await StartUnlockedAsync(session);

                // The second header button opens the global filter list.
                Ui.Tap(Ui.HeaderButtons(page)[1]);
                var filters = await session.WaitForPageAsync<SelectFiltersView>();
                // "harb" is not part of "Central", so the search typed after the choice hides the
                // chosen value; Ui.Text on the filter list then checks that the choice survived
                // it.
                await PickValueAsync(session, filters, "wordDepartment", "Central", typed: "harb");
                Ui.Text(filters, "Central");
                filters.SendBackButtonPressed();
                await session.WaitForPageAsync<IndicatorsView>();
                await LoadedAsync(page);

                // Both the current and previous figures must now count only Central's orders.
                Assert.Equal(new[] { "Revenue", N(Revenue(0, 0, "Central")), N(Revenue(1, 1, "Central")) }, Shown(Tile(page, "Revenue")));
                // The choice must also be saved in the server settings, not only shown.
                Assert.Equal(new[] { "Central" }, SettingsService.Instance.ApplicationSettings.Server.GlobalFilters.First(f => f.Code == "wordDepartment").Values.Select(v => v.Code));
            }
        }

        [Fact]
        public async Task J12_DisplaySettingsLongTitlesAndUpToTheCurrentHourAreAppliedAndKept()
        {
            using (var session = new AppSession())
            {
                var page = await StartUnlockedAsync(session);
                SettingsService.Instance.ApplicationSettings.Server.CloseHour = null; // no close hour: "up to the current hour" is 00..now

                Ui.Tap(Ui.HeaderButtons(page)[0]);
                var settings = await session.WaitForPageAsync<IndicatorViewSettingsView>();
                foreach (var toggle in Ui.All<Switch>(settings))
                {
                    toggle.IsToggled = true;
                }
                // Read before APPLY because the expected previous-day figure is cut at this hour.
                var hour = DateTime.Now.Hour;
                Ui.Tap(settings, "APPLY");
                await session.WaitForPageAsync<IndicatorsView>();
                await LoadedAsync(page);

                // The previous value (index 2) is yesterday up to the current hour, so "up to the
                // current hour" applies to the compared period too.
                Assert.Equal(N(Revenue(1, 1, maxHour: hour)), Shown(Tile(page, "Revenue"))[2]);
                // 80 is the tile header height the long-titles option gives every tile.
                Assert.All(Vm(page).Indicators, i => Assert.Equal(80, i.HeaderHeight));
                Ui.OpenMenu("Indicators");
                page = await session.WaitForPageAsync<IndicatorsView>();
                await LoadedAsync(page);
                // The menu builds the page again, so this checks that the height comes back from
                // saved settings, not from the page already open.
                Assert.Equal(80, Ui.All<Grid>(Tile(page, "Revenue")).First(g => g.HeightRequest > 0).HeightRequest);
                Assert.Equal(N(Revenue(1, 1, maxHour: hour)), Shown(Tile(page, "Revenue"))[2]);

                // a close hour later than now: the previous day counts from the close hour on and up to this hour
                SettingsService.Instance.ApplicationSettings.Server.CloseHour = Math.Min(hour + 1, 23);
                var before = session.Iiko.Received.Count;
                Ui.All<RefreshView>(page).First().IsRefreshing = true;
                // 12 is twice the six tiles on a freshly opened page.
                await Ui.UntilAsync(() => session.Iiko.Received.Count >= before + 12);
                await LoadedAsync(page);
                // Looks in the new requests for a "HourClose" filter whose list, up to the first
                // ']', holds the current hour as two digits, e.g. "09" at 9 o'clock.
                Assert.Contains(session.Iiko.Received.Skip(before), r => r.Contains("\"HourClose\"") && r.Split("\"HourClose\"")[1].Split(']')[0].Contains($"\"{hour:D2}\""));
            }
        }

        [Fact]
        public async Task J13_AnAddedIndicatorWithItsOwnFilterIsShownFirstOnceAndCanBeEdited()
        {
            using (var session = new AppSession())
            {
                var page = await StartUnlockedAsync(session);
                var vm = Vm(page);

                Ui.Tap(Ui.HeaderButtons(page)[2]);
                var editor = await session.WaitForPageAsync<IndicatorSettingsView>();
                // The editor's tappable rows are used by position: the first opens the column
                // list, the second the filter list.
                Ui.Tap(Tappables(editor)[0]);
                var columns = await session.WaitForPageAsync<SelectView>();
                var list = Ui.All<ListView>(columns).First();
                // Picks the column by its field id; the editor then fills the title from that
                // column.
                list.SelectedItem = ((IEnumerable<SelectItemViewModel<Models.OlapReport.OlapFieldModel>>)list.ItemsSource).First(i => i.Item.Id == "DishSumInt");
                await session.WaitForPageAsync<IndicatorSettingsView>();
                Assert.Equal("Sales before discount", Ui.All<Entry>(editor).First().Text);
                Ui.All<Entry>(editor).First().Text = "Harbour sales";
                Ui.Tap(Tappables(editor)[1]);
                var filters = await session.WaitForPageAsync<SelectFiltersView>();
                await PickValueAsync(session, filters, "wordDepartment", "Harbour");
                filters.SendBackButtonPressed();
                await session.WaitForPageAsync<IndicatorSettingsView>();
                Assert.Contains(Shown(editor), t => t.StartsWith("Department"));
                editor.SendBackButtonPressed();
                await session.WaitForPageAsync<IndicatorsView>();
                await LoadedAsync(page);

                Assert.Equal("Harbour sales", vm.Indicators[0].Title);
                // The new indicator shows the sum before discount (element 0 of a line) of today's
                // Harbour orders.
                Assert.Equal(N(Lines(0, 0, "Harbour").Sum(l => l[0])), Shown(Tile(page, "Harbour sales"))[1]);
                // Keeps asking for more tiles until a request adds none; count starts at 0 so the
                // first pass always runs.
                for (var count = 0; count != vm.Indicators.Count;)
                {
                    count = vm.Indicators.Count;
                    Ui.All<CollectionView>(page).First().SendRemainingItemsThresholdReached();
                }
                // Fourteen distinct ids among fourteen tiles: the added indicator is not listed a
                // second time further down.
                Assert.Equal(14, vm.Indicators.Select(i => i.Settings.Id).Distinct().Count());
                Assert.Equal(14, vm.Indicators.Count);

                session.Phone.AnswerActionSheet = a => "Edit";
                Ui.TapIcon(Tile(page, "Harbour sales"), "dots");
                editor = await session.WaitForPageAsync<IndicatorSettingsView>();
                Ui.All<Entry>(editor).First().Text = "Harbour";
                editor.SendBackButtonPressed();
                await session.WaitForPageAsync<IndicatorsView>();
                Assert.Equal("Harbour", vm.Indicators[0].Title);
                Assert.Equal("Harbour", IndicatorService.GetIndicatorSettings().First().Title);
            }
        }

        [Fact]
        public async Task J14_TheTileMenuCopiesMovesAndDeletesAndTheOrderIsSaved()
        {
            using (var session = new AppSession())
            {
                var page = await StartUnlockedAsync(session);
                var vm = Vm(page);
                // The first five saved titles, in saved order.
                Func<string[]> saved = () => IndicatorService.GetIndicatorSettings().Select(s => s.Title).Take(5).ToArray();

                session.Phone.AnswerActionSheet = a => "Copy";
                Ui.TapIcon(Tile(page, "Revenue"), "dots");
                // A copy is saved directly after the original.
                Assert.Equal(new[] { "Orders", "Guests", "Revenue", "Revenue", "Average check" }, saved());

                session.Phone.AnswerActionSheet = a => "Move";
                var orders = Tile(page, "Orders");
                Ui.TapIcon(orders, "dots");
                // Opening the menu with "Move" shows the arrows; the right arrow and OK swap
                // Orders with the next tile.
                Ui.TapIcon(orders, "angle-right");
                Ui.Tap(orders, "OK");
                Assert.Equal(new[] { "Guests", "Orders" }, vm.Indicators.Take(2).Select(i => i.Title));
                Assert.Equal(new[] { "Guests", "Orders", "Revenue", "Revenue", "Average check" }, saved());

                session.Phone.AnswerActionSheet = a => "Delete";
                Ui.TapIcon(Tile(page, "Guests"), "dots");
                // Deleting Guests removes it from the saved list; the rest close up.
                Assert.Equal(new[] { "Orders", "Revenue", "Revenue", "Average check", "Markup, %" }, saved());
                // Saved orders are renumbered 1 to 13 with no gap after the delete.
                Assert.Equal(Enumerable.Range(1, 13), IndicatorService.GetIndicatorSettings().Select(s => s.Order));
                Assert.DoesNotContain(vm.Indicators, i => i.Title == "Guests");

                // the last tile shown moves right, next to a tile not shown yet
                session.Phone.AnswerActionSheet = a => "Move";
                var last = vm.Indicators.Last();
                var position = vm.Indicators.Count;
                var tile = Ui.All<IndicatorControl>(page).Single(t => t.BindingContext == last);
                Ui.TapIcon(tile, "dots");
                Ui.TapIcon(tile, "angle-right");
                Ui.Tap(tile, "OK");
                // The tile lands at the index one past the tiles shown before the move, and the
                // saved list holds its id at that same index.
                Assert.Same(last, vm.Indicators[position]);
                Assert.Equal(last.Settings.Id, IndicatorService.GetIndicatorSettings()[position].Id);
            }
        }

        [Fact]
        public async Task J15_TheDetailChartHoldsTheHourlyFiguresAndFollowsTheSavedChartSettings()
        {
            using (var session = new AppSession())
            {
                var page = await StartUnlockedAsync(session);

                Ui.Tap(Tile(page, "Revenue"), "Revenue");
                var detail = await session.WaitForPageAsync<IndicatorDetailView>();
                var chart = Ui.All<NChartControl>(detail).First();
                // Summed over all points, the chart must equal today's and yesterday's revenue
                // from sales.json.
                Assert.Equal(Revenue(0), chart.CurrentData.Sum(p => p.Value));
                Assert.Equal(Revenue(1), chart.PreviewData.Sum(p => p.Value));
                // The first point falls at the earliest closing hour among today's lines, so hours
                // before any sale are not plotted.
                Assert.Equal(Lines(0, 0).Select(l => l[3]).Min(), chart.CurrentData.First().Date.Hour);
                Assert.True(chart.IsLineMode);

                Ui.Tap(Ui.HeaderButtons(detail)[0]);
                var settings = await session.WaitForPageAsync<ChartSettingsView>();
                foreach (var toggle in Ui.All<Switch>(settings))
                {
                    toggle.IsToggled = true;
                }
                Ui.Tap(settings, "APPLY");
                await session.WaitForPageAsync<IndicatorDetailView>();

                // With every switch on, the last point carries the whole day's revenue rather than
                // one hour's.
                Assert.Equal(Revenue(0), chart.CurrentData.Last().Value);
                // Line mode is off once column type is switched on.
                Assert.Equal(new[] { false, true, true }, new[] { chart.IsLineMode, chart.Use3D, chart.UseSmooth });
                var kept = SettingsService.Instance.GetChartSettings();
                Assert.True(kept.Arange && kept.ColumnType && kept.Use3D && kept.UseAntialias);
            }
        }

        // A close hour later than now moves every default range back a day: a year then starts on the 31st of December.
        [Theory]
        [InlineData("This year")]
        public async Task YearChartsHaveMonthPointsWhenTheCloseHourMovesTheYearToTheLastDayOfDecember(string period)
        {
            using (var session = new AppSession())
            {
                var page = await StartUnlockedAsync(session);
                // An hour later than now, as in J12, moves the range back a day.
                SettingsService.Instance.ApplicationSettings.Server.CloseHour = DateTime.Now.Hour + 1;
                await ChoosePeriodAsync(session, page, period);
                await LoadedAsync(page);

                Ui.Tap(Tile(page, "Revenue"), "Revenue");
                var detail = await session.WaitForPageAsync<IndicatorDetailView>();
                var chart = Ui.All<NChartControl>(detail).First();
                Assert.NotEmpty(chart.CurrentData);
                // Every point, current and previous, must lie on the first day of a month.
                Assert.All(chart.CurrentData.Concat(chart.PreviewData), p => Assert.Equal(1, p.Date.Day));
                // decimal.Parse reads the tile text back in the current culture, group separators
                // included, so chart and tile are compared as numbers.
                Assert.Equal(decimal.Parse(Shown(Tile(page, "Revenue"))[1]), chart.CurrentData.Sum(p => p.Value));
            }
        }

        /// <summary>
        /// Brings each test to the same start: server imported and logged in, licence and filter
        /// values saved, then the Indicators page opened again from the menu and fully loaded.
        /// </summary>
        private static async Task<IndicatorsView> StartUnlockedAsync(AppSession session)
        {
            await session.StartWithServerAsync();
            await session.UnlockAsync();
            Ui.OpenMenu("Indicators");
            var page = await session.WaitForPageAsync<IndicatorsView>();
            await LoadedAsync(page);
            return page;
        }

        private static async Task ChoosePeriodAsync(AppSession session, IndicatorsView page, string period)
        {
            // The current period text is itself the label that opens the period list.
            Ui.Tap(Ui.Text(page, Vm(page).CurrentPeriodText));
            var select = await session.WaitForPageAsync<SelectPeriodView>();
            // Selecting the list item whose name (Item2) matches is the choice; callers then wait
            // for the page and its tiles themselves.
            Ui.All<ListView>(select).First().SelectedItem = select.ViewModel.Periods.First(p => p.Item2 == period);
        }

        // In a filter list: taps the filter, taps the value in its value list (then types into the search, if given) and goes back to the filter list.
        private static async Task PickValueAsync(AppSession session, SelectFiltersView filters, string code, string value, string typed = null)
        {
            // Opens a filter's value list by its code, not by its shown name.
            Ui.All<ListView>(filters).First().SelectedItem = filters.ViewModel.ListFilters.First(f => f.Filter.Code == code);
            var select = await session.WaitForPageAsync<SelectView>();
            var list = Ui.All<ListView>(select).First();
            // Matches the value by its text; First throws if the server lists no such value.
            list.SelectedItem = ((IEnumerable<SelectItemViewModel<FilterItemValueModel>>)list.ItemsSource).First(i => i.Item.Value == value);
            if (typed != null)
            {
                // Single requires exactly one Entry, the search box, on the value list.
                Ui.All<Entry>(select).Single().Text = typed;
            }
            select.SendBackButtonPressed();
            await session.WaitForPageAsync<SelectFiltersView>();
        }

        private static IndicatorsViewModel Vm(IndicatorsView page) => (IndicatorsViewModel)page.BindingContext;

        // Until no tile has loaded for 300 ms.
        private static async Task LoadedAsync(IndicatorsView page)
        {
            // quiet grows by 50 after each delay in which every tile is idle and drops to 0 when
            // any tile loads, so the loop ends after six idle checks in a row (about 300 ms); with
            // no tiles All is true and it only waits.
            for (var quiet = 0; quiet < 300; quiet = Vm(page).Indicators.All(i => !i.IsLoading) ? quiet + 50 : 0)
            {
                await Ui.UntilAsync(() => Vm(page).Indicators.All(i => !i.IsLoading));
                await Task.Delay(50);
            }
        }

        /// <summary>
        /// With two tiles of one title, such as a copied Revenue, the first in tree order is taken;
        /// none throws.
        /// </summary>
        private static IndicatorControl Tile(Page page, string title) =>
            Ui.All<IndicatorControl>(page).First(t => ((IndicatorViewModel)t.BindingContext).Title == title);

        /// <summary>
        /// Order follows Ui.All, which fixes the meaning of the indices the tests use.
        /// </summary>
        private static IList<View> Tappables(Element root) =>
            Ui.All<View>(root).Where(v => v.GestureRecognizers.OfType<TapGestureRecognizer>().Any()).ToList();

        // The visible texts: on a tile its title, current value and previous value.
        private static string[] Shown(Element root) =>
            Ui.All<Label>(root).Where(l => Ui.IsShown(l) && !string.IsNullOrWhiteSpace(l.Text)).Select(l => l.Text).ToArray();

        /// <summary>
        /// Formats as the tiles do in the current culture, e.g. 1234.5 becomes "1,234.50" in
        /// English.
        /// </summary>
        private static string N(decimal value) => value.ToString("N2");

        /// <summary>
        /// Short date in the current culture, e.g. D(-1) is yesterday.
        /// </summary>
        private static string D(int days) => Today.AddDays(days).ToShortDateString();

        /// <summary>
        /// A negative toDaysAgo means the single day fromDaysAgo; the sum is after discount
        /// (element 1), e.g. Revenue(1, 1, "Central") is yesterday's Central revenue.
        /// </summary>
        private static decimal Revenue(int fromDaysAgo, int toDaysAgo = -1, string department = null, int maxHour = 23) =>
            Lines(fromDaysAgo, toDaysAgo < 0 ? fromDaysAgo : toDaysAgo, department, maxHour).Sum(l => l[1]);

        // The order lines of sales.json that the default filters keep (orders and dishes not deleted, not storned):
        // { sum before discount, sum after discount, cost, closing hour, order number }.
        private static IEnumerable<decimal[]> Lines(int fromDaysAgo, int toDaysAgo, string department = null, int maxHour = 23)
        {
            // The file is read once per call, from the test output folder; the query below is
            // enumerated lazily.
            var data = JObject.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "sales.json")));
            var dishes = (JArray)data["dishes"];
            // Day offsets must satisfy fromDaysAgo <= toDaysAgo, otherwise nothing matches; the
            // hour is the first two characters of the order's time text.
            return from o in data["orders"]
                   let hour = int.Parse(((string)o[2]).Substring(0, 2))
                   where (int)o[1] >= fromDaysAgo && (int)o[1] <= toDaysAgo && (int)o[11] == 0 && (string)o[12] != "TRUE"
                       && (department == null || (string)o[3] == department) && hour <= maxHour
                   from l in o[16]
                   where ((JArray)l).Count < 4 || (string)l[3] == "NOT_DELETED"
                   let dish = dishes[(int)l[0]]
                   select new[] { (decimal)dish["price"] * (decimal)l[1], (decimal)dish["price"] * (decimal)l[1] - (decimal)l[2], (decimal)dish["cost"] * (decimal)l[1], hour, (decimal)o[0] };
        }
    }
}

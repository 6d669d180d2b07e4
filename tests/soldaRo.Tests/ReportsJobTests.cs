/*
 * UI tests that drive the app through AppSession and the Ui helpers against a local server. Each
 * test opens the OLAP report list with OpenReportsAsync, then taps, picks and answers action
 * sheets and alerts. It checks both what the pages show and what ReportService and Preferences
 * hold afterwards. The helpers at the end read titles, choices and grid rows as plain strings, so
 * rows computed by hand from sales.json in DishSales compare directly as lists of "|"-joined
 * cells. Every step waits for the next page or condition before touching it, and each session sits
 * in a using block so it is disposed even when an assertion fails.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using ClosedXML.Excel;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using soldaRo.Controls;
using soldaRo.Models;
using soldaRo.Models.OlapReport;
using soldaRo.Models.Report;
using soldaRo.Services;
using soldaRo.ViewModels;
using soldaRo.Views;
using Syncfusion.SfDataGrid.XForms;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;

namespace soldaRo.Tests
{
    // J21-J23: the OLAP report list, building and editing a report, the report table with its period, menu and Excel export.
    public class ReportsJobTests
    {
        [Fact]
        public async Task J21_ReportListShowsTheDemoReportsOnceAndKeepsThemSaved()
        {
            using (var session = await OpenReportsAsync())
            {
                // The nine demo titles come from the localized keys OLAP1 to OLAP9. Assert.Equal
                // on lists also checks their order.
                var demo = Enumerable.Range(1, 9).Select(i => Loc("OLAP" + i)).ToList();
                var list = AppSession.Shown;
                Assert.Equal(demo, Titles(list));
                // Today's date is looked up on the list. The previous day's label and the
                // empty-list hint exist in the page but must be hidden while demo reports are
                // listed.
                Ui.Text(list, DateTime.Today.ToShortDateString());
                Assert.False(Ui.IsShown(Ui.All<Label>(list).First(l => l.Text == DateTime.Today.AddDays(-1).ToShortDateString())), "the previous period is shown");
                Assert.False(Ui.IsShown(Ui.All<Label>(list).First(l => l.Text == "Tap + to add a field")));
                // The ids kept by ReportService must equal, in order, the ids in the JSON stored
                // under the "ApplicationSettings" preference, so the demo set was written to
                // storage when first shown.
                var ids = ReportService.GetSettings().Select(r => r.Id).ToList();
                var stored = JsonConvert.DeserializeObject<ApplicationSettingsModel>(Preferences.Get("ApplicationSettings", ""));
                Assert.Equal(ids, stored.Server.ReportSettings.Select(r => r.Id));

                // After a restart the app opens on the indicators page. Finding the same titles
                // and the same ids afterwards shows the demo set was read back rather than created
                // again, which would give new ids.
                session.Phone.Start();
                await session.WaitForPageAsync<IndicatorsView>();
                Ui.OpenMenu("OLAP reports");
                Assert.Equal(demo, Titles(await session.WaitForPageAsync<ReportsView>()));
                Assert.Equal(ids, ReportService.GetSettings().Select(r => r.Id));
            }
        }

        [Fact]
        public async Task J22_NewReportIsBuiltFromTypeFieldsAndServerFilterValuesAndSaved()
        {
            using (var session = await OpenReportsAsync())
            {
                // The "+" icon opens the settings page in its new-report mode. The page's only
                // Entry holds the title, and the current type "Sales" is a tappable line that
                // opens the type picker.
                Ui.TapIcon(AppSession.Shown, "plus");
                var page = await session.WaitForPageAsync<ReportSettingsView>();
                Ui.Text(page, "New report");
                Ui.All<Entry>(page).Single().Text = "Couriers";
                Ui.Tap(page, "Sales");
                var types = await session.WaitForPageAsync<SelectView>();
                Assert.Equal(new[] { "Sales", "Transactions", "Deliveries" }, Choices(types));
                Pick(types, "Deliveries");
                Ui.Text(await session.WaitForPageAsync<ReportSettingsView>(), "Deliveries");
                // "1" selects the groups section, so Delivery city and Courier become group fields
                // 1 and 2.
                await AddFieldsAsync(session, page, "1", "Delivery city", "Courier");
                // The groups page is reopened through the tap gesture whose CommandParameter is
                // "1", the same way AddFieldsAsync finds it.
                Ui.Tap(Ui.All<View>(page).First(v => v.GestureRecognizers.OfType<TapGestureRecognizer>().Any(t => Equals(t.CommandParameter, "1"))));
                var groups = await session.WaitForPageAsync<ReportParamsView>();
                session.Phone.AnswerActionSheet = a => "Move";
                var courier = Ui.All<ReportParamControl>(groups).Last();
                Ui.TapIcon(courier, "dots");
                Ui.TapIcon(courier, "arrow-down"); // the last field moved down stays last
                Ui.Tap(courier, "OK");
                Ui.TapIcon(groups, "back");
                await session.WaitForPageAsync<ReportSettingsView>();
                // "0" selects the sums section.
                await AddFieldsAsync(session, page, "0", "Sales after discount");
                // The line showing the report's current filters is tapped to open the filter page.
                Ui.Tap(page, "Deleted dishes, Deleted orders, Storno");
                var values = await FilterValuesAsync(session, await session.WaitForPageAsync<ReportSelectFiltersView>(), "Dish");
                Assert.Equal(new[] { "Delivery fee", "Mineral water", "Quattro formaggi" }, Choices(values)); // today's delivery (sales.json)
                Ui.Tap(values.ActionButtons.Children.First()); // include -> exclude
                Pick(values, "Mineral water");
                Ui.TapIcon(values, "back");
                var filters = await session.WaitForPageAsync<ReportSelectFiltersView>();
                Ui.Text(filters, "Mineral water");
                Ui.TapIcon(filters, "back");
                // The filter line now ends with the new "Dish" filter after the default ones.
                Ui.Text(await session.WaitForPageAsync<ReportSettingsView>(), "Deleted dishes, Deleted orders, Storno, Dish");
                Ui.Tap(page, "Deliveries");
                (await session.WaitForPageAsync<SelectView>()).SendBackButtonPressed(); // the type picker left with the same type keeps the filters
                Ui.Text(await session.WaitForPageAsync<ReportSettingsView>(), "Deleted dishes, Deleted orders, Storno, Dish");
                // Leaving the settings page saves the report, which is appended at the end of the
                // list.
                Ui.TapIcon(page, "back");

                Assert.Equal("Couriers", Titles(await session.WaitForPageAsync<ReportsView>()).Last());
                var saved = ReportService.GetSettings().Last();
                Assert.Equal(OlapReportType.DELIVERIES, saved.ReportType);
                // Group fields come first, then sum fields, each in the order they were added.
                Assert.Equal(new[] { "Delivery.City", "Delivery.Courier", "DishDiscountSumInt" }, saved.Groups.Concat(saved.Summary).Select(f => f.Field.Id));
                Assert.Equal(new[] { 1, 2 }, saved.Groups.Select(f => f.Order));
                var dish = saved.Filters.Single(f => f.ParamName == "DishName");
                Assert.False(dish.IsInclude);
                Assert.Equal("Mineral water", dish.Values.Single().Code);
                // The Dish values shown earlier were fetched from the server with a DELIVERIES
                // request grouped by DishName, matching the type chosen at that point.
                Assert.Contains(session.Iiko.Received, r => r.Contains("\"reportType\":\"DELIVERIES\"") && r.Contains("\"groupByRowFields\":[\"DishName\"]"));
            }
        }

        [Theory]
        [InlineData("Copy")]
        [InlineData("Move")]
        [InlineData("Delete")]
        [InlineData("Edit")]
        public async Task J22_ReportMenuCopiesMovesDeletesAndEditsInTheSavedOrder(string answer)
        {
            using (var session = await OpenReportsAsync())
            {
                var list = AppSession.Shown;
                var expected = Titles(list);
                // Single makes the answer fail if the sheet lacks the tested button or shows it
                // twice.
                session.Phone.AnswerActionSheet = a => a.Buttons.Single(b => b == answer);
                // "Dish sales" is at index 4 of the list. Copy puts the copy right after it at
                // index 5, and Delete removes index 4. Move up swaps indexes 3 and 4 (Reverse(3,
                // 2)), so [A, Dish sales] becomes [Dish sales, A]. Edit renames index 4 in place.
                Ui.TapIcon(Report(list, "Dish sales"), "dots");
                switch (answer)
                {
                    case "Copy":
                        expected.Insert(5, "Dish sales");
                        break;
                    case "Delete":
                        expected.RemoveAt(4);
                        break;
                    case "Move":
                        Ui.TapIcon(Report(list, "Dish sales"), "arrow-up");
                        Ui.Tap(Report(list, "Dish sales"), "OK");
                        expected.Reverse(3, 2);
                        break;
                    case "Edit":
                        var page = await session.WaitForPageAsync<ReportSettingsView>();
                        Ui.Text(page, "Edit report");
                        Ui.All<Entry>(page).Single().Text = "Dishes";
                        Ui.TapIcon(page, "back");
                        await session.WaitForPageAsync<ReportsView>();
                        expected[4] = "Dishes";
                        break;
                }

                // The list refreshes asynchronously, so the test waits for the titles first. The
                // saved orders must then run 1..n with no gap or repeat after a copy, delete or
                // move.
                await Ui.UntilAsync(() => Titles(list).SequenceEqual(expected));
                Assert.Equal(expected, ReportService.GetSettings().Select(r => r.Title));
                Assert.Equal(Enumerable.Range(1, expected.Count), ReportService.GetSettings().Select(r => r.Order));
            }
        }

        // The back check of a new report: without a title the page asks and the user stays; the phone's back button
        // goes through the same check, and a complete report is added once.
        [Theory]
        [InlineData("", false, 0)]
        [InlineData("", true, 0)]
        [InlineData("Mine", true, 1)]
        public async Task NewReportPageRefusesToLeaveWithoutTitle(string title, bool phoneBack, int added)
        {
            using (var session = await OpenReportsAsync())
            {
                var list = AppSession.Shown;
                Ui.TapIcon(list, "plus");
                var page = await session.WaitForPageAsync<ReportSettingsView>();
                var columns = SettingsService.Instance.ApplicationSettings.Server.OlapColumns;
                // Fields are added straight to the view model so that only the title decides
                // whether the page may be left.
                page.ViewModel.Settings.Groups.Add(new ReportFieldWrapper { Id = Guid.NewGuid(), Order = 1, Field = columns.First(c => c.Id == "DishName") });
                page.ViewModel.Settings.Summary.Add(new ReportFieldWrapper { Id = Guid.NewGuid(), Order = 1, Field = columns.First(c => c.Id == "DishAmountInt") });
                Ui.All<Entry>(page).Single().Text = title;
                // The alert is answered with false, the "Stay" choice.
                session.Phone.AnswerAlert = a => false; // "Stay"
                if (phoneBack)
                {
                    Application.Current.MainPage.SendBackButtonPressed();
                }
                else
                {
                    Ui.TapIcon(page, "back");
                }
                // When the user stays no new page appears to wait for, so a fixed settle time is
                // used instead.
                await session.Phone.SettleAsync(300);

                // With an empty title the settings page stays shown; with "Mine" the report list
                // is shown again.
                Assert.Same(added == 0 ? (Page)page : list, AppSession.Shown);
                // The "Report not saved" alert must appear only when leaving is refused.
                Assert.Equal(added == 0, session.Phone.Events.Any(e => e.StartsWith("ALERT Report not saved")));
                // The nine demo reports plus the one added, both in storage and in the list.
                Assert.Equal(9 + added, ReportService.GetSettings().Count);
                Assert.Equal(9 + added, Titles(list).Count);
            }
        }

        // "Delete all OLAP reports" in the settings: the list stays empty (no demo set again) and takes a new report.
        [Fact]
        public async Task AfterDeletingAllReportsTheListStaysEmptyAndTakesANewReport()
        {
            using (var session = await OpenReportsAsync())
            {
                // The settings page is opened through the master page by its localized menu label.
                Ui.Tap(((MainView)Application.Current.MainPage).MasterPage, Loc("tabBarOptionsName"));
                Ui.Tap(await session.WaitForPageAsync<SettingsView>(), "Delete all OLAP reports");
                // Waits until the deletion has reached ReportService before reopening the list.
                await Ui.UntilAsync(() => ReportService.GetSettings().Count == 0);
                Ui.OpenMenu("OLAP reports");
                var list = await session.WaitForPageAsync<ReportsView>();
                Assert.Empty(Titles(list));
                // With no reports the empty-list hint is shown, and the empty list must not be
                // refilled with demo reports.
                Ui.Text(list, "Tap + to add a field");

                Ui.TapIcon(list, "plus");
                var page = await session.WaitForPageAsync<ReportSettingsView>();
                Ui.All<Entry>(page).Single().Text = "Mine";
                // One group field and one sum field make the report complete enough to be saved on
                // back.
                await AddFieldsAsync(session, page, "1", "Dish");
                await AddFieldsAsync(session, page, "0", "Orders");
                Ui.TapIcon(page, "back");
                await session.WaitForPageAsync<ReportsView>();
                Assert.Equal(new[] { "Mine" }, Titles(list));
                Assert.Equal("Mine", ReportService.GetSettings().Single().Title);
            }
        }

        [Fact]
        public async Task J23_ReportTableShowsTheServersRowsForThePeriodAndExportsThemToExcel()
        {
            using (var session = await OpenReportsAsync())
            {
                var list = AppSession.Shown;
                Ui.TapIcon(list, "angle-left"); // the list one day back: the table opens on that day
                Ui.Tap(list, "Dish sales");
                var detail = await session.WaitForPageAsync<ReportDetailView>();
                var grid = Ui.All<SfDataGrid>(detail).Single();
                // The expected column headers, also used for the Excel check below.
                var headers = new[] { "Dish group", "Dish", "Dish quantity", "Sales after discount", "Gross profit", "Cost" };
                Assert.Equal(headers, grid.Columns.Select(c => c.HeaderText));
                // The grid is grouped by the dish group column.
                Assert.Equal("DishGroup", grid.GroupColumnDescriptions.Single().ColumnName);
                Ui.Text(detail, DateTime.Today.AddDays(-1).ToShortDateString());
                // The table opened one day back must hold that day's rows from sales.json.
                Assert.Equal(DishSales(1), Rows(grid));

                // The same detail and grid objects are checked again, so the next day's rows have
                // to appear in the grid already shown.
                Ui.TapIcon(detail, "angle-right");
                await session.WaitForPageAsync<ReportDetailView>();
                Ui.Text(detail, DateTime.Today.ToShortDateString());
                Assert.Equal(DishSales(0), Rows(grid));

                // Each menu item is picked through the "settings" action sheet. Collapse and
                // expand switch AutoExpandGroups, and the themes switch the grid style type.
                await MenuAsync(session, detail, "Collapse all");
                Assert.False(grid.AutoExpandGroups);
                await MenuAsync(session, detail, "Expand all");
                Assert.True(grid.AutoExpandGroups);
                await MenuAsync(session, detail, "Dark theme");
                Assert.Equal("Dark", grid.GridStyle.GetType().Name);
                await MenuAsync(session, detail, "Light theme");
                Assert.Equal("Light", grid.GridStyle.GetType().Name);
                // Changing the theme must not change the columns.
                Assert.Equal(headers, grid.Columns.Select(c => c.HeaderText));

                // The export shares a file, and the shared path is the text after the "SHARE Dish
                // sales: " prefix of the phone's event.
                await MenuAsync(session, detail, "Export to Excel");
                var share = session.Phone.Events.Single(e => e.StartsWith("SHARE Dish sales: "));
                var path = Path.GetFullPath(share.Substring("SHARE Dish sales: ".Length));
                try
                {
                    using (var book = new XLWorkbook(path))
                    {
                        var sheet = book.Worksheet(1);
                        // Row 1 holds the headers. The data rows' six cells are formatted like
                        // Rows (numbers through Cell, the rest as text) so they compare with
                        // DishSales(0).
                        Assert.Equal(headers, sheet.Row(1).CellsUsed().Select(c => c.GetString()));
                        Assert.Equal(DishSales(0), sheet.RowsUsed().Skip(1).Select(r => string.Join("|", r.Cells(1, 6).Select(c => c.Value.IsNumber ? Cell(c.Value.GetNumber()) : c.GetString()))));
                    }
                }
                finally
                {
                    // The exported file is deleted in finally so a failed assertion does not leave
                    // it behind.
                    File.Delete(path);
                }
            }
        }

        // The filter button of the table: a filter made there is saved with the report and the table reloads with it.
        [Fact]
        public async Task J23_FilterMadeFromTheTableReloadsItWithTheFilter()
        {
            using (var session = await OpenReportsAsync())
            {
                // No day change here, so the table opens on today and DishSales(0) applies.
                Ui.Tap(AppSession.Shown, "Dish sales");
                var detail = await session.WaitForPageAsync<ReportDetailView>();
                Ui.TapIcon(detail, "filter");
                var values = await FilterValuesAsync(session, await session.WaitForPageAsync<ReportSelectFiltersView>(), "Dish group");
                // Distinct keeps first-seen order, and DishSales sorts by group, so the choices
                // must come in group order.
                Assert.Equal(DishSales(0).Select(r => r.Split('|')[0]).Distinct(), Choices(values));
                Ui.Tap(values.ActionButtons.Children.First()); // include -> exclude
                Pick(values, "Kitchen");
                Ui.TapIcon(values, "back");
                // Two backs: from the value list to the filter page, then from the filter page to
                // the table, which reloads with the filter.
                Ui.TapIcon(await session.WaitForPageAsync<ReportSelectFiltersView>(), "back");
                await session.WaitForPageAsync<ReportDetailView>();

                // Every today row of the "Kitchen" group must be gone from the table, and the
                // saved filter must be an exclude.
                Assert.Equal(DishSales(0).Where(r => !r.StartsWith("Kitchen|")), Rows(Ui.All<SfDataGrid>(detail).Single()));
                Assert.False(ReportService.GetSettings().Single(r => r.Title == "Dish sales").Filters.Single(f => f.ParamName == "DishGroup").IsInclude);
            }
        }

        /// <summary>
        /// Starts the app with the server, unlocks it and opens the report list. On failure the
        /// session is disposed before rethrowing, because the caller's using block never receives
        /// it.
        /// </summary>
        private static async Task<AppSession> OpenReportsAsync()
        {
            var session = new AppSession();
            try
            {
                await session.StartWithServerAsync();
                await session.UnlockAsync();
                Ui.OpenMenu("OLAP reports");
                await session.WaitForPageAsync<ReportsView>();
                return session;
            }
            catch
            {
                session.Dispose();
                throw;
            }
        }

        private static string Loc(string key) => LocalizationService.Instance.GetLocalization(key);

        /// <summary>
        /// The first Label inside each ReportControl is taken as the report's title.
        /// </summary>
        private static List<string> Titles(Page list) => Ui.All<ReportControl>(list).Select(c => Ui.All<Label>(c).First().Text).ToList();

        private static ReportControl Report(Page list, string title) => Ui.All<ReportControl>(list).First(c => Ui.All<Label>(c).First().Text == title);

        /// <summary>
        /// Choices are the texts of the SwitchCell rows of the page's single ListView, in display
        /// order.
        /// </summary>
        private static List<string> Choices(Page select) => Ui.All<ListView>(select).Single().ItemViews.OfType<SwitchCell>().Select(c => c.Text).ToList();

        /// <summary>
        /// Picking sets the list's SelectedItem to the cell's BindingContext. First throws if no
        /// row has that text.
        /// </summary>
        private static void Pick(Page select, string text)
        {
            var list = Ui.All<ListView>(select).Single();
            list.SelectedItem = list.ItemViews.OfType<SwitchCell>().First(c => c.Text == text).BindingContext;
        }

        // Groups ("1") or sums ("0") of the report settings page: "+" and a field from the list, for each field, then back.
        private static async Task AddFieldsAsync(AppSession session, Page settings, string groups, params string[] fields)
        {
            // The section is found by the tap gesture whose CommandParameter equals groups: "1"
            // for groups, "0" for sums.
            Ui.Tap(Ui.All<View>(settings).First(v => v.GestureRecognizers.OfType<TapGestureRecognizer>().Any(t => Equals(t.CommandParameter, groups))));
            var page = await session.WaitForPageAsync<ReportParamsView>();
            foreach (var field in fields)
            {
                Ui.TapIcon(page, "plus");
                Pick(await session.WaitForPageAsync<SelectView>(), field);
                // Each pick returns to the fields page, and the test waits for it before the next
                // "+".
                await session.WaitForPageAsync<ReportParamsView>();
            }
            Ui.TapIcon(page, "back");
            await session.WaitForPageAsync<ReportSettingsView>();
        }

        // "+" on the filter page, a field, and the page of its values that the server gave.
        private static async Task<SelectView> FilterValuesAsync(AppSession session, Page filters, string field)
        {
            Ui.TapIcon(filters, "plus");
            Pick(await session.WaitForPageAsync<SelectView>(), field);
            // The field list and the value list are both SelectViews, so the value page is
            // recognised by its SelectViewModel<FilterItemValueModel> binding context rather than
            // by page type.
            await Ui.UntilAsync(() => AppSession.Shown.BindingContext is SelectViewModel<FilterItemValueModel>);
            return (SelectView)AppSession.Shown;
        }

        private static async Task MenuAsync(AppSession session, Page detail, string answer)
        {
            // The answer is set before the tap, and the settle time lets the chosen action run,
            // since no new page appears to wait for.
            session.Phone.AnswerActionSheet = a => a.Buttons.Single(b => b == answer);
            Ui.TapIcon(detail, "settings");
            await session.Phone.SettleAsync(300);
        }

        /// <summary>
        /// ItemsSource rows are dictionaries keyed by each column's MappingName. Cells are joined
        /// in column order, with doubles formatted by Cell and other values left as they are.
        /// </summary>
        private static List<string> Rows(SfDataGrid grid) =>
            ((IEnumerable<Dictionary<string, object>>)grid.ItemsSource).Select(r => string.Join("|", grid.Columns.Select(c => r[c.MappingName] is double d ? Cell(d) : r[c.MappingName]))).ToList();

        /// <summary>
        /// Up to two decimals with the invariant culture, so 2.346 gives "2.35" and 3.0 gives "3".
        /// </summary>
        private static string Cell(double value) => value.ToString("0.##", CultureInfo.InvariantCulture);

        // The demo report "Dish sales" for one day, computed from sales.json (dates are the server's start day minus dayOffset):
        // lines of orders neither deleted nor storned, dishes not deleted; by dish group and dish: amount, sum after discount,
        // profit, cost.
        private static List<string> DishSales(int daysAgo)
        {
            var data = JObject.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "sales.json")));
            var dishes = (JArray)data["dishes"];
            // Each order's lines sit at index 16. A line holds the dish index, amount and
            // discount, and a line with fewer than four entries counts as not deleted. The sum is
            // price times amount minus discount, so price 10, amount 3 and discount 5 give 25.
            // Profit is that sum minus cost times amount. Rows sort by group, then name, ignoring
            // case.
            return data["orders"].Where(o => (int)o[1] == daysAgo && (int)o[11] == 0 && (string)o[12] != "TRUE")
                .SelectMany(o => o[16]).Where(l => l.Count() < 4 || (string)l[3] == "NOT_DELETED")
                .GroupBy(l => dishes[(int)l[0]])
                .Select(g => (Group: (string)g.Key["group"], Name: (string)g.Key["name"], Amount: g.Sum(l => (double)l[1]),
                    Sum: g.Sum(l => (double)g.Key["price"] * (double)l[1] - (double)l[2]), Cost: g.Sum(l => (double)g.Key["cost"] * (double)l[1])))
                .OrderBy(r => r.Group, StringComparer.OrdinalIgnoreCase).ThenBy(r => r.Name, StringComparer.OrdinalIgnoreCase)
                .Select(r => string.Join("|", r.Group, r.Name, Cell(r.Amount), Cell(r.Sum), Cell(r.Sum - r.Cost), Cell(r.Cost)))
                .ToList();
        }
    }
}

/*
 * Builds every page and control of the app with constructor arguments like those the app itself
 * passes, after the session has started against its server, opened the ratings page and been
 * unlocked. A reflection check first requires that every concrete Page or ContentView type, and
 * every type with a XamlResourceId attribute, has an entry in the creation list, so a new view
 * without an entry fails the test. Each element is then constructed, and every x:Name in its
 * embedded XAML outside templates must be found on it. Failures are collected rather than thrown,
 * so one run reports every broken view together.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Xml.Linq;
using soldaRo.Controls;
using soldaRo.Models;
using soldaRo.Models.Report;
using soldaRo.Models.TelegramBot.Settings;
using soldaRo.Services;
using soldaRo.Views;
using soldaRo.Views.TelegramBot;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xunit;

namespace soldaRo.Tests
{
    public class PagesTests
    {
        // Every page and control of the app, created with the arguments the app passes, loads its XAML and finds every named element.
        [Fact]
        public async Task EveryPageAndControlIsCreatedAsTheAppCreatesItAndLoadsItsXaml()
        {
            // Disposing the session ends the app run whatever the assertions do, so no state leaks
            // into the next test.
            using (var session = new AppSession())
            {
                await session.StartWithServerAsync();
                Ui.OpenMenu("Ratings");
                await session.WaitForPageAsync<RatingsView>();
                await session.UnlockAsync();
                TelegramBotService.SetTelegramId("5550001");
                // Several factories below call First on server.IndicatorSettings, RatingSettings
                // and ReportSettings, so the loaded server settings must hold at least one of
                // each; otherwise First throws inside that factory and the type is reported as a
                // failure.
                var server = SettingsService.Instance.ApplicationSettings.Server;
                // Seven days ending today: AddDays(-6) to today inclusive, so a run on the 10th
                // covers the 4th to the 10th.
                var period = new DateRange(DateTime.Today.AddDays(-6), DateTime.Today);
                // The same two-item list is passed as both the current and the previous items to
                // the rating detail and chart views.
                var items = new List<RatingDetailItemModel> { new RatingDetailItemModel { Order = 1, Name = "Central", Value = 120 }, new RatingDetailItemModel { Order = 2, Name = "Harbour", Value = 80 } };
                // Enumerable.Range(1, 7) yields 1 to 7, so the trigger is set for seven days; the
                // one instance is shared by the triggers list and the trigger settings view.
                var trigger = new TelegramBotTrigger { TimeCheck = "22:00", Days = Enumerable.Range(1, 7).ToList(), Id = Guid.NewGuid(), IsEnabled = true };
                // A delegate rather than a value, so each call reads the first report settings
                // when that factory runs, not when the list is built.
                Func<ReportSettingsModel> report = () => server.ReportSettings.First();
                // Factories instead of instances, so each constructor runs inside the try below
                // and one throwing constructor is recorded without stopping the rest; the list
                // order is also the construction order.
                var create = new List<(Type Type, Func<Element> New)>
                {
                    // The bot pages first: the loader below reads the licence again and the server refuses it.
                    (typeof(TelegramBotView), () => new TelegramBotView(false)),
                    (typeof(TelegramBotUsersView), () => new TelegramBotUsersView()),
                    (typeof(TelegramBotMetricesView), () => new TelegramBotMetricesView()),
                    (typeof(TelegramBotTriggersView), () => new TelegramBotTriggersView(new List<TelegramBotTrigger> { trigger })),
                    (typeof(TelegramBotTriggerSettingsView), () => new TelegramBotTriggerSettingsView(trigger)),
                    (typeof(MainView), () => new MainView(new LoaderView())),
                    (typeof(LoaderView), () => new LoaderView()),
                    (typeof(MasterView), () => new MasterView()),
                    (typeof(SettingsView), () => new SettingsView()),
                    (typeof(ListServerSettingsView), () => new ListServerSettingsView()),
                    (typeof(ServerSettingsView), () => new ServerSettingsView(server)),
                    (typeof(SelectColorView), () => new SelectColorView()),
                    (typeof(SelectView), () => new SelectView(true, true, LocalizationService.Instance.GetLocalization("olapReportSelectFieldTitle"), false)),
                    (typeof(SelectPeriodView), () => new SelectPeriodView()),
                    (typeof(SelectCustomPeriodView), () => new SelectCustomPeriodView(null)),
                    (typeof(SelectFiltersView), () => new SelectFiltersView(FilterService.GetIndicatorGlobalFilters(), true)),
                    (typeof(IndicatorsView), () => new IndicatorsView()),
                    (typeof(IndicatorViewSettingsView), () => new IndicatorViewSettingsView()),
                    (typeof(IndicatorSettingsView), () => new IndicatorSettingsView(new IndicatorSettingsModel { Id = Guid.NewGuid(), Title = string.Empty, Order = 1 })),
                    (typeof(IndicatorDetailView), () => new IndicatorDetailView(server.IndicatorSettings.First(), period)),
                    (typeof(ChartSettingsView), () => new ChartSettingsView(server.IndicatorSettings.First().Param.IsPercent)),
                    (typeof(RatingsView), () => new RatingsView()),
                    (typeof(RatingDisplaySettingsView), () => new RatingDisplaySettingsView(DisplayRatingType.List)),
                    (typeof(RatingSettingsView), () => new RatingSettingsView(new RatingSettingsModel { Id = Guid.NewGuid(), Order = 1 }, true)),
                    (typeof(RatingDetailView), () => new RatingDetailView(new RatingDetailContextModel { CurrentItems = items, PreviewItems = items, Settings = server.RatingSettings.First(), CurrentPeriod = period })),
                    (typeof(RatingChartView), () => new RatingChartView(items, items, server.RatingSettings.First(), period)),
                    (typeof(ReportsView), () => new ReportsView()),
                    (typeof(ReportSettingsView), () => new ReportSettingsView(report(), false, period)),
                    (typeof(ReportParamsView), () => new ReportParamsView(report(), true)),
                    (typeof(ReportSelectFiltersView), () => new ReportSelectFiltersView(report().Filters ?? new List<FilterModel>(), report().ReportType, period)),
                    (typeof(ReportDetailView), () => new ReportDetailView(report(), period)),
                    (typeof(HeaderControl), () => new HeaderControl()),
                    (typeof(PeriodNavigationControl), () => new PeriodNavigationControl()),
                    (typeof(IndicatorControl), () => new IndicatorControl()),
                    (typeof(RatingControl), () => new RatingControl()),
                    (typeof(ReportControl), () => new ReportControl()),
                    (typeof(ReportParamControl), () => new ReportParamControl())
                };
                var app = typeof(App).Assembly;
                // Maps each type to its embedded XAML resource id; App is left out because it has
                // no entry in the list. ToDictionary throws if two attributes name the same type.
                var xaml = app.GetCustomAttributes<XamlResourceIdAttribute>().Where(x => x.Type != typeof(App)).ToDictionary(x => x.Type, x => x.ResourceId);
                var all = app.GetTypes().Where(t => !t.IsAbstract && (typeof(Page).IsAssignableFrom(t) || typeof(ContentView).IsAssignableFrom(t)));
                // A type found by either reflection query but missing from the list fails here,
                // before anything is built; types only in the list are not reported by this set
                // difference.
                Assert.Empty(all.Concat(xaml.Keys).Except(create.Select(x => x.Type)));

                var failures = new List<string>();
                foreach (var (type, make) in create)
                {
                    try
                    {
                        var element = make();
                        // IsType demands the exact type, so a factory returning a subclass or
                        // another view fails.
                        Assert.IsType(type, element);
                        // An element with no logical children has not loaded its content.
                        Assert.NotEmpty(element.LogicalChildren);
                        if (xaml.TryGetValue(type, out var resource))
                        {
                            // Every name read from the resource must resolve on the element
                            // itself; the missing names go into the failure message.
                            var missing = Names(app, resource).Where(n => element.FindByName<object>(n) == null).ToList();
                            Assert.True(missing.Count == 0, "not found: " + string.Join(", ", missing));
                        }
                    }
                    catch (Exception e)
                    {
                        // The full exception text, stack included, is kept under the type name so
                        // the final message shows where each element broke.
                        failures.Add($"{type.Name}: {e}");
                    }
                }
                // Lets the work started by the constructors settle before the failures are
                // asserted and the session is disposed.
                await session.Phone.SettleAsync(300, 10000);

                // One assertion for all elements, with each failure on its own line.
                Assert.True(failures.Count == 0, string.Join(Environment.NewLine, failures));
            }
        }

        // The x:Name values of a XAML file outside its templates.
        private static IEnumerable<string> Names(Assembly app, string resource)
        {
            using (var stream = app.GetManifestResourceStream(resource))
            {
                // The XAML 2009 namespace, whose Name attribute is what x:Name is written as.
                XNamespace x = "http://schemas.microsoft.com/winfx/2009/xaml";
                // Elements under any ancestor whose name ends in Template are skipped, because
                // those are created per item and are not found by name on the page; the ToList
                // call reads the names before the stream is disposed.
                return XDocument.Load(stream).Descendants()
                    .Where(e => e.Attribute(x + "Name") != null && !e.Ancestors().Any(a => a.Name.LocalName.EndsWith("Template")))
                    .Select(e => e.Attribute(x + "Name").Value).ToList();
            }
        }
    }
}

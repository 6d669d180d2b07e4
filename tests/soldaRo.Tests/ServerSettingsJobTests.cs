/*
 * Drives the app's server-settings screens end to end through an AppSession, moving from the
 * flyout's Settings page to the server list and then to one server's edit page. Each test edits
 * entries, switches, the background and colours, then presses back and taps Apply so the app
 * stores the choice and loads the indicators. Assertions read the list rows as text, the settings
 * held by SettingsService, the application style resources and the requests session.Iiko received.
 * Export and import are checked by writing or starting a settings file and waiting for the app to
 * log in with the server that file carries. The private helpers find controls by their caption
 * text, so a renamed caption breaks these tests. Each test runs in its own session, disposed when
 * its using block ends.
 */
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using FFImageLoading.Forms;
using Newtonsoft.Json;
using SkiaSharp;
using soldaRo.Models;
using soldaRo.Services;
using soldaRo.ViewModels;
using soldaRo.Views;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;

namespace soldaRo.Tests
{
    // J5 server connections, J6 appearance per server, J7 export, J8 import.
    public class ServerSettingsJobTests
    {
        /// <summary>
        /// Adds a server with the list's last header button, copies one with the edit page's first
        /// header button and deletes one with its second. Rows marks a switched-on row with an
        /// asterisk, and the last steps show that the starred server is the one Apply makes
        /// current.
        /// </summary>
        [Fact]
        public async Task TheServerListAddsCopiesDeletesAndTheSelectedServerBecomesCurrent()
        {
            using (var session = new AppSession())
            {
                await session.StartWithServerAsync();
                var list = await OpenServerListAsync(session);
                // The list's last header button opens an empty edit page for a new server.
                Ui.Tap(Ui.HeaderButtons(list).Last());
                var edit = await session.WaitForPageAsync<ServerSettingsView>();
                SetEntry(edit, "Server name", "Second");
                SetEntry(edit, "Host", "127.0.0.1");
                SetEntry(edit, "Port", session.Iiko.Port.ToString());
                SetEntry(edit, "Login", "admin");
                SetEntry(edit, "Password", "resto#test");
                SetEntry(edit, "Number of months", "5");
                SetEntry(edit, "Night shift until (hour)", "3");
                // Turning on the last switch of the edit page is what makes RoundToCell read true
                // after Apply.
                Ui.All<Switch>(edit).Last().IsToggled = true;
                // Going back appends the new server to the list and gives it the star, as the next
                // assertion expects.
                PressBack();
                list = await session.WaitForPageAsync<ListServerSettingsView>();
                Assert.Equal("DEMO, Local, Second*", Rows(list));

                edit = await EditAsync(session, list, "Local");
                // The copy of Local is appended at the end of the list, and the star stays on
                // Second.
                Ui.Tap(Ui.HeaderButtons(edit)[0]);
                list = await session.WaitForPageAsync<ListServerSettingsView>();
                Assert.Equal("DEMO, Local, Second*, Local", Rows(list));
                edit = await EditAsync(session, list, "DEMO");
                // Deleting the open server removes DEMO from the head of the list.
                Ui.Tap(Ui.HeaderButtons(edit)[1]);
                list = await session.WaitForPageAsync<ListServerSettingsView>();
                Assert.Equal("Local, Second*, Local", Rows(list));
                // Tapping "Demo server" appends DEMO again and moves the star to it, so at most
                // one row is starred.
                Ui.Tap(list, "Demo server");
                Assert.Equal("Local, Second, Local, DEMO*", Rows(list));

                // Switching Second's row back on makes it the server that the settings page names
                // and that Apply uses.
                Row(list, "Second").On = true;
                PressBack();
                var page = await session.WaitForPageAsync<SettingsView>();
                Assert.True(Ui.IsShown(Ui.Text(page, "Second")));
                await ApplyAsync(session, page);
                var server = SettingsService.Instance.ApplicationSettings.Server;
                // DayCount 5 and CloseHour 3 come from the months and night-shift entries typed
                // earlier, and RoundToCell from the last switch.
                Assert.Equal(("Second", 5, 3, true), (server.Name, server.DayCount, server.CloseHour, server.RoundToCell));
                // Apply fetched the OLAP columns for the new server, so that request must have
                // reached session.Iiko.
                Assert.Contains(session.Iiko.Received, r => r.StartsWith("GET /resto/api/v2/reports/olap/columns"));
                list = await OpenServerListAsync(session);
                // Reopening the list shows the star on Second only, so the choice outlived Apply.
                Assert.Equal("Local, Second*, Local, DEMO", Rows(list));
            }
        }

        /// <summary>
        /// Each case leaves either Host or Port blank; Apply must raise an alert, keep the settings
        /// page and send no login request.
        /// </summary>
        [Theory]
        [InlineData("Host")]
        [InlineData("Port")]
        public async Task AServerWithoutHostOrPortIsRefusedAtApplyWithTheErrorShown(string blank)
        {
            using (var session = new AppSession())
            {
                await session.StartWithServerAsync();
                var list = await OpenServerListAsync(session);
                Ui.Tap(Ui.HeaderButtons(list).Last());
                var edit = await session.WaitForPageAsync<ServerSettingsView>();
                SetEntry(edit, "Host", blank == "Host" ? "" : "127.0.0.1");
                SetEntry(edit, "Port", blank == "Port" ? "" : session.Iiko.Port.ToString());
                SetEntry(edit, "Login", "admin");
                PressBack();
                await session.WaitForPageAsync<ListServerSettingsView>();
                PressBack();
                var page = await session.WaitForPageAsync<SettingsView>();
                // These counts are taken before the tap, so the checks below look only at the
                // requests and phone events that Apply caused.
                var requests = session.Iiko.Received.Count;
                var events = session.Phone.Events.Count;
                Ui.Tap(Ui.HeaderButtons(page).Last());

                // Skip(events) leaves out any alert raised earlier in the session.
                await Ui.UntilAsync(() => session.Phone.Events.Skip(events).Any(e => e.StartsWith("ALERT")));
                Assert.IsType<SettingsView>(await session.WaitForPageAsync<SettingsView>());
                Assert.DoesNotContain(session.Iiko.Received.Skip(requests), r => r.StartsWith("GET /resto/api/auth"));
            }
        }

        /// <summary>
        /// Checks that a text file offered as background leaves BgPath null while a real PNG is
        /// stored. The slider and two colour picks reach the indicators page and the app styles
        /// after Apply, and Restore defaults deletes the stored file and resets the colour.
        /// </summary>
        [Fact]
        public async Task BackgroundOpacityAndColoursOfAServerAreAppliedAndReset()
        {
            using (var session = new AppSession())
            {
                await session.StartWithServerAsync();
                var picture = Path.Combine(session.DataFolder, "picked.png");
                // An 800 by 400 bitmap painted coral and saved as PNG becomes the picture the
                // picker returns later.
                using (var bitmap = new SKBitmap(800, 400))
                using (var image = SKImage.FromBitmap(bitmap))
                {
                    bitmap.Erase(SKColors.Coral);
                    File.WriteAllBytes(picture, image.Encode(SKEncodedImageFormat.Png, 100).ToArray());
                }
                var text = Path.Combine(session.DataFolder, "notes.txt");
                File.WriteAllText(text, "not a picture");
                // FilePicker.HostPick sets which file the picker hands back; the text file comes
                // first.
                FilePicker.HostPick = options => new FileResult(text);
                var edit = await EditAsync(session, await OpenServerListAsync(session), "Local");
                var server = ((ServerSettingsViewModel)edit.BindingContext).Settings;
                Ui.Tap(edit, "Choose background"); // a file that is no picture changes nothing
                // There is no change to wait for, so the phone settles for 300 before the test
                // checks that BgPath is still null.
                await session.Phone.SettleAsync(300);
                Assert.Null(server.BgPath);
                FilePicker.HostPick = options => new FileResult(picture);
                Ui.Tap(edit, "Choose background");
                await Ui.UntilAsync(() => server.BgPath != null);
                // The only slider sets the opacity: 40 is shown as "40 %" and reaches the
                // background as 0.4.
                Ui.All<Slider>(edit).Single().Value = 40;
                // The box at index 2 is picked for current values and the box at index 3 for
                // previous values; the hex colours asserted below are the ones those boxes carry.
                await PickColourAsync(session, edit, "Current values colour", 2);
                await PickColourAsync(session, edit, "Previous values colour", 3);
                Assert.True(Ui.IsShown(Ui.Text(edit, "40 %")));
                PressBack();
                await session.WaitForPageAsync<ListServerSettingsView>();
                PressBack();
                var indicators = await ApplyAsync(session, await session.WaitForPageAsync<SettingsView>());

                // The first CachedImage of the indicators page is the background, and its source
                // is the stored copy in BgPath, not the picked file.
                var background = Ui.All<CachedImage>(indicators).First();
                Assert.Equal(server.BgPath, ((FileImageSource)background.Source).File);
                Assert.Equal(0.4, background.Opacity, 3);
                using (var saved = SKBitmap.Decode(server.BgPath))
                {
                    // The stored copy is 411 by 205 rather than 800 by 400, so the picture is
                    // rescaled when saved; 411/205 is about 2.005, so the aspect ratio is kept to
                    // within a pixel.
                    Assert.Equal((411, 205), (saved.Width, saved.Height));
                }
                // The picked colours land in application styles: the current colour on
                // IndicatorCurrentPeriod text and ProgressCurrentPeriod bars, and the previous
                // colour on IndicatorPreviewPeriod text.
                Assert.Equal(Color.FromHex("#866EFF"), StyleValue("IndicatorCurrentPeriod", Label.TextColorProperty));
                Assert.Equal(Color.FromHex("#866EFF"), StyleValue("ProgressCurrentPeriod", ProgressBar.ProgressColorProperty));
                Assert.Equal(Color.FromHex("#EF9DAC"), StyleValue("IndicatorPreviewPeriod", Label.TextColorProperty));

                // The path is kept so the file can still be checked after Restore defaults.
                var backgroundFile = server.BgPath;
                edit = await EditAsync(session, await OpenServerListAsync(session), "Local");
                Ui.Tap(edit, "Restore defaults");
                Assert.False(File.Exists(backgroundFile));
                // The colour button shows its colour as its background, so after the reset it must
                // equal SettingsService.DefaultCurrentValueColor.
                Assert.Equal(Color.FromHex(SettingsService.DefaultCurrentValueColor), Ui.Text(edit, "Current values colour").BackgroundColor);
            }
        }

        /// <summary>
        /// Share writes settings.iikoinfo2 in the cache folder with the edited server, the language
        /// and the period; starting the app with that file makes the server current and logs in.
        /// </summary>
        [Fact]
        public async Task ShareWritesTheServerToASettingsFileThatOpensWithTheApp()
        {
            using (var session = new AppSession())
            {
                await session.StartWithServerAsync();
                var edit = await EditAsync(session, await OpenServerListAsync(session), "Local");
                SetEntry(edit, "Server name", "Shared");
                SetEntry(edit, "Number of months", "9");
                // The third header button of the edit page is Share; the name and months were
                // edited but never applied, yet the export carries them.
                Ui.Tap(Ui.HeaderButtons(edit)[2]);

                var file = Path.Combine(FileSystem.CacheDirectory, "settings.iikoinfo2");
                // The SHARE event names the title and the path, and waiting for it makes sure the
                // file exists before it is read.
                await Ui.UntilAsync(() => session.Phone.Events.Contains("SHARE Export settings: " + file));
                var export = JsonConvert.DeserializeObject<ExportSettingsModel>(File.ReadAllText(file));
                var server = export.ApplicationSettings.Server;
                // Host, port, login and password are those StartWithServerAsync set up; the name
                // and months come from the edits just made.
                Assert.Equal(("Shared", "127.0.0.1", session.Iiko.Port, "admin", "resto#test", 9), (server.Name, server.Host, server.Port, server.Login, server.Pwd, server.DayCount));
                Assert.Equal(("en", PeriodType.Today), (export.ApplicationSettings.LangCode, export.PeriodType));

                // Requests are counted first, so the check below finds the login caused by opening
                // the file.
                var requests = session.Iiko.Received.Count;
                // Starting the phone with the file as its argument imports it.
                session.Phone.Start(file);
                await Ui.UntilAsync(() => SettingsService.Instance.GetApplicationSettings().Server.Name == "Shared");
                await session.WaitForPageAsync<IndicatorsView>();
                Assert.Contains(SettingsService.Instance.GetListServerSettings(), s => s.Name == "Shared" && s.DayCount == 9);
                Assert.Contains(session.Iiko.Received.Skip(requests), r => r.StartsWith("GET /resto/api/auth"));
            }
        }

        /// <summary>
        /// Imports an old plist with two servers, the first inactive. When the second is marked YES
        /// it becomes current with 5 months; with NO the first becomes current with 3 months.
        /// </summary>
        [Theory]
        [InlineData("YES", "Old second", 5)]
        [InlineData("NO", "Old first", 3)]
        public async Task AnOldSettingsFileIsImportedAndTheLoaderLogsInWithItsActiveServer(string secondActive, string current, int days)
        {
            using (var session = new AppSession())
            {
                var file = Path.Combine(session.DataFolder, "settings.iikoinfo");
                File.WriteAllText(file, OldPlist(session.Iiko.Port, secondActive));
                session.Phone.Start(file);
                var page = await session.WaitForPageAsync<IndicatorsView>();

                var settings = SettingsService.Instance.ApplicationSettings;
                var server = settings.Server;
                // Opacity 0.6 comes from backGroundImageAlpha 60 taken as a percentage, and
                // CompareWithLastYear comes from pastYear YES.
                Assert.Equal((current, days, 0.6, "#866EFF", true), (server.Name, server.DayCount, server.Opacity, server.CurrentColor, settings.CompareWithLastYear));
                // The two old servers are added after DEMO in the order the file lists them.
                Assert.Equal(new[] { "DEMO", "Old first", "Old second" }, SettingsService.Instance.GetListServerSettings().Select(s => s.Name));
                // The period stored in stateForPeriod shows as "Last week", and both old indicator
                // names appear on the page.
                Assert.True(Ui.IsShown(Ui.Text(page, "Last week")));
                Assert.True(Ui.IsShown(Ui.Text(page, "Old revenue")) && Ui.IsShown(Ui.Text(page, "Old guests")));
                // The text colours of the first indicator tile's labels must include both imported
                // colours.
                var tile = Ui.All<Label>(Ui.All<soldaRo.Controls.IndicatorControl>(page).First()).Select(l => l.TextColor).ToList();
                Assert.True(tile.Contains(Color.FromHex("#866EFF")) && tile.Contains(Color.FromHex("#EF9DAC")), "the imported colours are not on the tile");
                // The first indicator's localFilter key d ends up as a Department filter on
                // Centre.
                Assert.Equal("Department:Centre", string.Join(";", server.IndicatorSettings[0].Filters.Select(f => f.ParamName + ":" + f.Values.Single().Code)));
                var rating = server.RatingSettings.Single();
                // The rating's groupId lists Department and DishName, but only DishName becomes
                // the subject.
                Assert.Equal(("Old dishes", "DishDiscountSumInt", "DishName"), (rating.Title, rating.Param.Id, rating.Subject.Id));
                var report = server.ReportSettings.Single();
                var filter = report.Filters.Single();
                Assert.Equal(("Old sales", "Department", "DishDiscountSumInt,GuestNum"), (report.Title, report.Groups.Single().Field.Id, string.Join(",", report.Summary.Select(x => x.Field.Id))));
                // The file's ExcludeValues filter turns into IsInclude false on DishName.
                Assert.Equal(("DishName", false, "Borscht"), (filter.ParamName, filter.IsInclude, filter.Values.Single().Code));
                Assert.Contains(session.Iiko.Received, r => r.StartsWith("POST /resto/api/v2/reports/olap?"));
                // The second indicator's Delivery filter is sent as Delivery.IsDelivery with
                // IncludeValues; the test waits because the indicators load after the page
                // appears.
                await Ui.UntilAsync(() => session.Iiko.Received.Any(r => r.Contains("\"Delivery.IsDelivery\":{\"filterType\":\"IncludeValues\",\"values\":[\"ORDER_WITHOUT_DELIVERY\"]")));
            }
        }

        /// <summary>
        /// Opens the flyout, taps Settings and then the Server item, waiting for each page in turn.
        /// </summary>
        private static async Task<ListServerSettingsView> OpenServerListAsync(AppSession session)
        {
            var main = (MainView)Application.Current.MainPage;
            main.IsPresented = true;
            Ui.Tap(main.Flyout, "Settings");
            Ui.Tap(await session.WaitForPageAsync<SettingsView>(), "Server");
            return await session.WaitForPageAsync<ListServerSettingsView>();
        }

        /// <summary>
        /// Finds a row by its text; First throws if no row has that name.
        /// </summary>
        private static SwitchCell Row(ListServerSettingsView list, string name)
        {
            return Ui.All<ListView>(list).Single().ItemViews.Cast<SwitchCell>().First(c => c.Text == name);
        }

        /// <summary>
        /// Joins the row texts with ", " and adds "*" to rows switched on, for example "DEMO,
        /// Local, Second*".
        /// </summary>
        private static string Rows(ListServerSettingsView list)
        {
            return string.Join(", ", Ui.All<ListView>(list).Single().ItemViews.Cast<SwitchCell>().Select(c => c.Text + (c.On ? "*" : "")));
        }

        // A tap on a row of the list opens that server's settings.
        private static async Task<ServerSettingsView> EditAsync(AppSession session, ListServerSettingsView list, string name)
        {
            // Setting SelectedItem to the row's binding context acts as the tap.
            Ui.All<ListView>(list).Single().SelectedItem = Row(list, name).BindingContext;
            return await session.WaitForPageAsync<ServerSettingsView>();
        }

        /// <summary>
        /// Finds the label by its text, then the only Entry in the Grid that holds it; a parent
        /// that is not a Grid, or a grid without exactly one Entry, throws.
        /// </summary>
        private static void SetEntry(Page page, string label, string text)
        {
            ((Grid)Ui.Text(page, label).Parent).Children.OfType<Entry>().Single().Text = text;
        }

        // The phone's back key: Android hands it to the app's main page.
        private static void PressBack() => Application.Current.MainPage.SendBackButtonPressed();

        /// <summary>
        /// Apply is the settings page's last header button; the wait ends once IndicatorsView is
        /// the shown page.
        /// </summary>
        private static async Task<IndicatorsView> ApplyAsync(AppSession session, SettingsView page)
        {
            Ui.Tap(Ui.HeaderButtons(page).Last());
            await Ui.UntilAsync(() => AppSession.Shown is IndicatorsView);
            return await session.WaitForPageAsync<IndicatorsView>();
        }

        /// <summary>
        /// colour is the index among the BoxViews on the colour page; the method returns once the
        /// edit page is shown again.
        /// </summary>
        private static async Task PickColourAsync(AppSession session, ServerSettingsView edit, string button, int colour)
        {
            Ui.Tap(edit, button);
            Ui.Tap(Ui.All<BoxView>(await session.WaitForPageAsync<SelectColorView>()).ElementAt(colour));
            await Ui.UntilAsync(() => AppSession.Shown == edit);
        }

        /// <summary>
        /// Reads one setter of a named application style; Single throws unless the style has
        /// exactly one setter for that property.
        /// </summary>
        private static object StyleValue(string style, BindableProperty property)
        {
            return ((Style)Application.Current.Resources[style]).Setters.Single(s => s.Property == property).Value;
        }

        // A settings file of the old app (plist): two servers on the stand-in, the second active or none.
        private static string OldPlist(int port, string secondActive)
        {
            // Builds one column entry whose aggregation and grouping flags are opposite, so sums
            // aggregate and the rest group; filtering is always allowed.
            string Field(string id, string name, string type, bool sum) =>
                $"<key>{id}</key><dict><key>name</key><string>{name}</string><key>type</key><string>{type}</string><key>aggregationAllowed</key><{sum.ToString().ToLower()}/>" +
                $"<key>groupingAllowed</key><{(!sum).ToString().ToLower()}/><key>filteringAllowed</key><true/></dict>";
            string Strings(params string[] values) => "<array>" + string.Concat(values.Select(v => $"<string>{v}</string>")) + "</array>";
            string Server(string name, string active, int days) =>
                $"<dict><key>name</key><string>{name}</string><key>active</key><string>{active}</string><key>https</key><string>NO</string><key>host</key><string>127.0.0.1</string>" +
                $"<key>port</key><string>{port}</string><key>login</key><string>admin</string><key>password</key><string>resto#test</string><key>numMonths</key><integer>{days}</integer>" +
                "<key>backGroundImageAlpha</key><integer>60</integer><key>curValColor</key><string>#866EFF</string><key>pastValColor</key><string>#EF9DAC</string><key>saleFields</key><dict>" +
                Field("DishDiscountSumInt", "Sales after discount", "MONEY", true) + Field("GuestNum", "Guests", "INTEGER", true) +
                Field("Department", "Department", "ENUM", false) + Field("DishName", "Dish", "STRING", false) + "</dict>" +
                "<key>indicators</key><array><dict><key>nameOfIndicator</key><string>Old revenue</string><key>agrCells</key>" + Strings("DishDiscountSumInt") +
                "<key>localFilter</key><dict><key>d</key>" + Strings("Centre") + "</dict></dict>" +
                "<dict><key>nameOfIndicator</key><string>Old guests</string><key>agrCells</key>" + Strings("GuestNum") +
                "<key>localFilter</key><dict><key>Delivery</key>" + Strings("ORDER_WITHOUT_DELIVERY") + "</dict></dict></array>" +
                "<key>drcpArray</key><array>" + Strings("Centre", "Main", "Anna", "Hall", "Cash 1", "Kitchen", "Cash", "Soups", "Dine in") +
                Strings("Harbour", "Main", "Boris", "Hall", "Cash 2", "Bar", "Card", "Drinks", "Delivery") + "</array>" +
                "<key>ratings</key><array><dict><key>nameOfRate</key><string>Old dishes</string><key>agrId</key>" + Strings("DishDiscountSumInt") +
                "<key>groupId</key>" + Strings("Department", "DishName") + "</dict></array>" +
                "<key>olapReports</key><array><dict><key>reportName</key><string>Old sales</string><key>olapTypeIndex</key><integer>0</integer>" +
                "<key>agrArray</key>" + Strings("DishDiscountSumInt", "GuestNum") + "<key>groupArray</key>" + Strings("Department") +
                "<key>filters</key><dict><key>DishName</key><dict><key>filterType</key><string>ExcludeValues</string><key>values</key>" + Strings("Borscht") + "</dict></dict></dict></array></dict>";
            // The top level sets English, stateForPeriod 3 and pastYear YES, and lists the first
            // server inactive ahead of the second.
            return "<?xml version=\"1.0\" encoding=\"UTF-8\"?><plist version=\"1.0\"><dict><key>language</key><string>English</string><key>stateForPeriod</key><integer>3</integer>" +
                "<key>pastYear</key><string>YES</string><key>longTitles</key><string>NO</string><key>servers</key><array>" +
                Server("Old first", "NO", 3) + Server("Old second", secondActive, 5) + "</array></dict></plist>";
        }
    }
}

/*
 * Drives app starts through an AppSession and checks which page ends up inside the MainView
 * flyout: the settings page on a first start, the indicators after a login with saved settings,
 * and each section the menu opens. Each test runs inside one AppSession, which a using block
 * creates and disposes.
 */
using System.Threading.Tasks;
using soldaRo.Views;
using Xamarin.Forms;
using Xunit;

namespace soldaRo.Tests
{
    public class StartTests
    {
        [Fact]
        public async Task FirstStartShowsTheSettingsPageWithTheDemoServerInsideTheMenu()
        {
            using (var session = new AppSession())
            {
                // A start with no link and no saved server, which is what makes it a first start.
                session.Phone.Start();
                var page = await session.WaitForPageAsync<SettingsView>();

                Assert.IsType<MainView>(Application.Current.MainPage);
                // Describe renders the page as text, and the settings page has to mention the demo
                // server there.
                Assert.Contains("DEMO", Example.Phone.Describe(page));
                // Alerts are recorded in Phone.Events as entries that start with "ALERT".
                Assert.Contains(session.Phone.Events, e => e.StartsWith("ALERT") && e.Contains("demo server"));
            }
        }

        [Fact]
        public async Task StartWithSavedSettingsLogsInAndShowsTheIndicatorsInsideTheMenu()
        {
            using (var session = new AppSession())
            {
                await session.StartWithServerAsync();
                session.Phone.Start();
                var page = await session.WaitForPageAsync<IndicatorsView>();

                Assert.IsType<MainView>(Application.Current.MainPage);
                // The login shows up as a GET on the auth path among the requests that Iiko
                // received.
                Assert.Contains(session.Iiko.Received, r => r.StartsWith("GET /resto/api/auth"));
                // The licence info is read from the server saved in the settings, so these values
                // prove that the login answer was stored.
                Assert.Equal("7.9.0", Services.SettingsService.Instance.ApplicationSettings.Server.LicenseInfo.Version);
                Assert.Equal(0, Services.SettingsService.Instance.ApplicationSettings.Server.LicenseInfo.MarketCount);
            }
        }

        [Fact]
        public async Task TheMenuOpensEachSectionInsideTheFlyout()
        {
            using (var session = new AppSession())
            {
                await session.StartWithServerAsync();

                Ui.OpenMenu("Ratings");
                await session.WaitForPageAsync<RatingsView>();
                Ui.OpenMenu("OLAP reports");
                await session.WaitForPageAsync<ReportsView>();
                Ui.OpenMenu("Indicators");
                await session.WaitForPageAsync<IndicatorsView>();

                // Ui.OpenMenu sets IsPresented to true, so this false shows that opening the last
                // section closed the flyout again.
                Assert.False(((MainView)Application.Current.MainPage).IsPresented);
            }
        }
    }
}

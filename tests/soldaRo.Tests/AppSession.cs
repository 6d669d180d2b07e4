using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using BotServer;
using IikoServer;
using Newtonsoft.Json;
using soldaRo.Example;
using soldaRo.Models;
using soldaRo.Services;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace soldaRo.Tests
{
    // One start of the app as a phone gives it: a fresh data folder, the stand-in servers on 127.0.0.1,
    // MainActivity started with an Intent, alerts answered by the phone.
    public sealed class AppSession : IDisposable
    {
        public AppSession()
        {
            // Cleared before the servers and the phone start, so nothing this session creates can
            // pick up a singleton, service or page left by the previous session.
            ResetProcessState();
            // A new folder per session under the temp folder, so no session reads preferences or
            // files another one wrote.
            DataFolder = Path.Combine(Path.GetTempPath(), "soldaRo-tests", Guid.NewGuid().ToString("N"));
            Iiko = IikoServerHost.Start();
            Bot = BotServerHost.Start();
            Phone = new Phone(DataFolder) { Output = null };
            Preferences.Set("BotSyncServer", Bot.BaseUrl);
            Preferences.Set("BotUsersServer", Bot.BaseUrl);
        }

        public string DataFolder { get; }

        public IikoServerHost Iiko { get; }

        public BotServerHost Bot { get; }

        public Phone Phone { get; }

        /// <summary>
        /// Phone here names the class, since a static member cannot reach the instance property:
        /// ShownPage is the one page shown in the whole process.
        /// </summary>
        public static Page Shown => Phone.ShownPage;

        // An exported settings file (.iikoinfo2) for the stand-in server, as a user would open it.
        public string WriteSettingsFile(string password = "resto#test", string lang = "en", string name = "Local")
        {
            var model = new
            {
                ApplicationSettings = new
                {
                    LangCode = lang,
                    Server = new { Id = Guid.NewGuid(), Name = name, Host = "127.0.0.1", Port = Iiko.Port, Login = "admin", Pwd = password, DayCount = 7, CloseHour = 0 }
                },
                PeriodType = PeriodType.Today
            };
            var path = Path.Combine(DataFolder, "local.iikoinfo2");
            File.WriteAllText(path, JsonConvert.SerializeObject(model));
            return path;
        }

        // First start on an empty phone with the settings file opened: the app imports it, logs in and shows the indicators.
        public async Task<Page> StartWithServerAsync()
        {
            Phone.Start(WriteSettingsFile());
            return await WaitForPageAsync<Views.IndicatorsView>();
        }

        public async Task<T> WaitForPageAsync<T>(int timeoutMilliseconds = 30000) where T : Page
        {
            // Only the 50 ms delays are counted, so time spent settling or drawing is added on top
            // of the timeout.
            for (var waited = 0; waited < timeoutMilliseconds; waited += 50)
            {
                // A page still loading its view model does not count as shown yet.
                if (Shown is T page && !(page.BindingContext is BaseViewModel vm && vm.IsLoading))
                {
                    await Phone.SettleAsync(300, 10000);
                    // Shown is read again after settling; if another page came up meanwhile, the
                    // cast throws.
                    return (T)Shown;
                }
                await Task.Delay(50);
            }
            throw new TimeoutException($"{typeof(T).Name} not shown; shown: {Phone.Describe(Shown)}");
        }

        // Behind the licence gate: the test itself puts a licence into the settings and refreshes the filter values with it.
        public async Task UnlockAsync(int departments = 4, int telegramBot = 1)
        {
            // The licence is saved first, because the filter values below are fetched with it.
            SettingsService.Instance.SaveLicenseInfo(new LicenseInfo { MarketCount = departments, TelegramBot = telegramBot, Olap = 1, Version = "7.9.0" });
            var server = SettingsService.Instance.ApplicationSettings.Server;
            server.OlapFilterValues = await OlapService.Instance.GetOlapFiltersAsync(server.OlapColumns);
            // Stores the fetched filter values with the server settings.
            SettingsService.Instance.SaveCurrentSettings();
        }

        // The app keeps static state (Application.Current, service singletons) as a phone process does; a new session starts clean.
        private static void ResetProcessState()
        {
            Application.Current = null;
            // Reached by private field names; renaming any of these fields makes the reset fail
            // with a null reference.
            var instances = (IDictionary)typeof(DependencyService).GetField("s_instances", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            lock (instances)
            {
                instances.Clear();
            }
            foreach (var type in typeof(App).Assembly.GetTypes())
            {
                // Only private static fields named exactly _instance are reset; a singleton kept
                // under another name carries over into the next session.
                foreach (var field in type.GetFields(BindingFlags.NonPublic | BindingFlags.Static).Where(f => f.Name == "_instance"))
                {
                    field.SetValue(null, null);
                }
            }
            var resources = (IDictionary)typeof(LocalizationService).GetField("_resources", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            resources.Clear();
            // No file pick from an earlier test answers this session.
            FilePicker.HostPick = null;
        }

        // The logout of the sleep lands before the server stops: a request that meets a closing listener faults a task
        // nobody observes, and the app logs out on that in whichever session is running when it is collected.
        public void Dispose()
        {
            // Read before the sleep, while the session is still logged in; null means there is
            // nothing to wait for.
            var key = NetworkService.Instance.GetCurrentKey();
            Application.Current?.SendSleep();
            System.Threading.SpinWait.SpinUntil(() => key == null || Iiko.Received.Contains("GET /resto/api/logout?key=" + key), 2000);
            Phone.Dispose();
            Iiko.Dispose();
            Bot.Dispose();
        }
    }
}

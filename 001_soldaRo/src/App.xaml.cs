/*
 * Sets up the app: it registers a component license, loads the XAML, registers the services with
 * DependencyService, applies a style and shows a main view that wraps a loader view. The session
 * follows the app lifecycle and any crash, logging out on sleep or on an unhandled or unobserved
 * task exception, and logging back in on resume.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System;
using System.Threading.Tasks;
using soldaRo.Services;
using soldaRo.ViewModels;
using soldaRo.Views;
using Syncfusion.Licensing;

namespace soldaRo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class App : Application
    {
        public App ()
        {
            SyncfusionLicenseProvider.RegisterLicense("YOUR-SYNCFUSION-LICENSE-KEY");
            InitializeComponent();

            DependencyService.Register<LocalizationService>();
            DependencyService.Register<NavigationService>();
            DependencyService.Register<SettingsService>();
            DependencyService.Register<NetworkService>();
            DependencyService.Register<OlapService>();
            DependencyService.Register<ImportSettingsService>();
            DependencyService.Register<IDetectDeviceLangService>();
            
            // Either kind of unhandled failure ends the session through the shared NetworkService
            // instance.
            AppDomain.CurrentDomain.UnhandledException += async (s, e) => {
                await NetworkService.Instance.LogoutAsync();
            };
            TaskScheduler.UnobservedTaskException += async (s, e) => {
                await NetworkService.Instance.LogoutAsync();
            };
            SettingsService.Instance.ApplyStyle();
            MainPage = new MainView(new LoaderView());
        }
        
        protected override void OnStart()
        {
        }

        /// <summary>
        /// Going to the background logs out, so OnResume must log in again.
        /// </summary>
        protected override async void OnSleep()
        {
            await NetworkService.Instance.LogoutAsync();
        }

        protected override async void OnResume()
        {
            await NetworkService.Instance.LoginAsync();
        }
        
        public static Version SyncVersion { get; } = new Version(1, 0, 3);
    }
}

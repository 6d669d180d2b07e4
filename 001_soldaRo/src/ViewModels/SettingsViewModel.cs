/*
 * Drives the main options screen over the app-wide ApplicationSettingsModel. The constructor
 * checks a Preferences flag to tell a first start from later starts. On a first start it creates
 * demo server settings, saves them and shows an alert; on later starts it loads the stored
 * settings. Commands edit Settings in place or replace it with results from the indicator, rating,
 * report and settings services. ApplySettingsCommand then saves, logs in, syncs reference data
 * when needed and navigates to the indicators screen.
 */
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using soldaRo.Models;
using soldaRo.Services;
using soldaRo.Views;
using Newtonsoft.Json;
using Xamarin.Forms;
using Application = Xamarin.Forms.Application;
using Xamarin.Essentials;
using ServerSettings = soldaRo.Models.ServerSettingsModel;

namespace soldaRo.ViewModels
{
    public class SettingsViewModel : BaseViewModel
    {
        /// <summary>
        /// Preferences key whose presence shows that the defaults were already created.
        /// </summary>
        public const string FirstRunKey = "FirstRun";
        public const string BgImageKey = "BgImagePath";

        private ApplicationSettingsModel _settings;

        public ApplicationSettingsModel Settings
        {
            get => _settings;
            set
            {
                if (Equals(_settings, value))
                {
                    return;
                }

                _settings = value;
                FirePropertyChanged(nameof(AddedDefaultIndicatorsCommand));
                FirePropertyChanged(nameof(CompareWithLastYear));

                FirePropertyChanged(nameof(Settings));
            }
        }

        public SettingsViewModel()
        {
            Title = LocalizationService.Instance.GetLocalization("navBarTitleOptions");
            if (!Preferences.ContainsKey(FirstRunKey))
            {
                // SetDefaultSettings runs before the flag is set, so its Preferences.Get still
                // returns the false default and the first-launch alert is shown.
                SetDefaultSettings();
                Preferences.Set(FirstRunKey, true);
            }
            else
            {
                LoadingSettings();
            }
        }

        private void LoadingSettings()
        {
            Settings = SettingsService.Instance.GetApplicationSettings();
        }

        private void SetDefaultSettings()
        {
            Settings = new ApplicationSettingsModel
            {
                Server = SettingsService.Instance.CreateDemoServerSettings(),
                LangCode = LocalizationService.Instance.CurrentLang
            };
            // The defaults become the service's current settings and are saved right away, so the
            // next start takes the LoadingSettings path.
            SettingsService.Instance.ApplicationSettings = Settings;
            SettingsService.Instance.SaveCurrentSettings();
            if (!Preferences.Get(FirstRunKey, false))
            {
                // The alert is not awaited, so the constructor goes on while it is shown.
                Application.Current.MainPage.DisplayAlert("",
                    LocalizationService.Instance.GetLocalization("messageFirstLaunchText"), "OK");
            }
        }

        public ICommand ApplySettingsCommand
        {
            get
            {
                return new Xamarin.Forms.Command(async () =>
                {
                    // Saving and applying the style happen first; then the service's cached
                    // ApplicationSettings is set to null before login.
                    SettingsService.Instance.SaveApplicationSettings(Settings);
                    SettingsService.Instance.ApplyStyle();
                    SettingsService.Instance.ApplicationSettings = null;

                    // IsLoading is cleared at the end after both login success and login failure.
                    IsLoading = true;
                    if (await NetworkService.Instance.LoginAsync())
                    {
                        await NetworkService.Instance.GetLicenseInfoAsync(null);
                        var isSynced = false;
                        // A language change switches the localization, syncs the data, rebuilds
                        // the navigation stack with a fresh SettingsView and replaces MainView's
                        // master page. isSynced then prevents a second sync below.
                        if (LocalizationService.Instance.CurrentLang != Settings.LangCode)
                        {
                            LocalizationService.Instance.CurrentLang = Settings.LangCode;
                            var view = new SettingsView();
                            await SettingsService.Instance.SyncDataWithServer();
                            isSynced = true;
                            NavigationService.Instance.NavigationWithClear(view);

                            if (Application.Current.MainPage is MainView mainView)
                            {
                                mainView.MasterPage = new MasterView();
                            }
                        }

                        // Without a language change, data is synced only when the server has no
                        // OLAP filter values or its SaleMarkets list is empty.
                        if (!isSynced && (SettingsService.Instance.ApplicationSettings.Server.OlapFilterValues == null ||
                            SettingsService.Instance.ApplicationSettings.Server.OlapFilterValues.SaleMarkets.Count==0))
                        {
                            await SettingsService.Instance.SyncDataWithServer();
                        }

                        NavigationService.Instance.NavigationWithClear(new IndicatorsView());
                    }
                    else
                    {
                        // On login failure the last HTTP error text from NetworkService is shown,
                        // and no navigation happens.
                        await Application.Current.MainPage.DisplayAlert("",
                            NetworkService.Instance.LastHttpErrorText, "OK");
                    }

                    IsLoading = false;
                });
            }
        }

        public Command ServerSettingsCommand
        {
            get
            {
                return new Command(() =>
                {
                    // Logout starts on the thread pool and is not awaited, so the list page opens
                    // without waiting for it.
                    Task.Run(() =>
                    {
                        return NetworkService.Instance.LogoutAsync();
                    });

                    var view = new ListServerSettingsView();
                    view.BackNotification = () =>
                    {
                        // On return, the first row marked selected supplies the server settings.
                        // With no selected row, the server becomes an empty ServerSettingsModel.
                        var currentServer = view.ViewModel.Settings
                            .FirstOrDefault(x => x.IsSelect);
                        if (currentServer != null)
                        {
                            Settings.Server = currentServer.Settings;
                            FirePropertyChanged(nameof(Settings));
                        }
                        else
                        {
                            Settings.Server = new ServerSettingsModel();
                        }
                    };
                    NavigationService.Instance.NavigationTo(view, false);
                });
            }
        }

        public Command AddedDefaultIndicatorsCommand
        {
            get
            {
                return new Command(() =>
                {
                    // A missing server is created first so that the demo lists have a model to go
                    // into.
                    if (Settings.Server == null)
                    {
                        Settings.Server = new ServerSettingsModel();
                    }

                    // The three demo lists are assigned in order and exceptions are swallowed, so
                    // a failure in a later service leaves the earlier lists already replaced.
                    try
                    {
                        Settings.Server.IndicatorSettings = IndicatorService.CreateDemoIndicators();
                        Settings.Server.RatingSettings = RatingsService.CreateDemoRatings();
                        Settings.Server.ReportSettings = ReportService.CreateDemoReports();
                    }
                    catch
                    {
                    }
                });
            }
        }

        public Command RefreshDictionaryDataCommand
        {
            get
            {
                return new Command(async () =>
                {
                    await SyncDataWithServer();
                });
            }
        }

        public Command DeleteIndicatorsCommand
        {
            get
            {
                return new Command(async () =>
                {
                    if (await NavigationService.Instance.DisplayYesNoDialogBoxAsync(
                        LocalizationService.Instance.GetLocalization("deleteIndicatorsQuestionTitle"),
                        LocalizationService.Instance.GetLocalization("deleteIndicatorsQuestion")
                    ))
                    {
                        // DeleteAll returns the settings to show, and assigning them through
                        // Settings raises the dependent notifications.
                        Settings = IndicatorService.DeleteAll();
                    }
                });
            }
        }

        public Command DeleteRatingsCommand
        {
            get
            {
                return new Command(async () =>
                {
                    if (await NavigationService.Instance.DisplayYesNoDialogBoxAsync(
                        LocalizationService.Instance.GetLocalization("deleteRatingsQuestionTitle"),
                        LocalizationService.Instance.GetLocalization("deleteRatingsQuestion")
                    ))
                    {
                        Settings = RatingsService.DeleteAll();
                    }
                });
            }
        }

        public Command DeleteReportsCommand
        {
            get
            {
                return new Command(async () =>
                {
                    if (await NavigationService.Instance.DisplayYesNoDialogBoxAsync(
                        LocalizationService.Instance.GetLocalization("deleteOlapQuestionTitle"),
                        LocalizationService.Instance.GetLocalization("deleteOlapQuestion")
                    ))
                    {
                        Settings = ReportService.DeleteAll();
                    }
                });
            }
        }

        public Command SelectLangCommand
        {
            get
            {
                return new Command(async () =>
                {
                    // The list shows language texts, not codes, so the current code is converted
                    // to its text for preselection.
                    var view = new SelectView(false, false, "", false);
                    view.SetData(SettingsService.Instance.Langs, 
                        new[] {SettingsService.Instance.GetLangText(Settings.LangCode)});
                    view.BackNotification = () =>
                    {
                        // The chosen text is mapped back to a code. The new language is only
                        // stored here; it takes effect in ApplySettingsCommand, which compares it
                        // with the current language.
                        Settings.LangCode = SettingsService.Instance.GetLangCode(view.GetViewModel<string>()
                           .SelectedItems?.FirstOrDefault());
                        FirePropertyChanged(nameof(Settings));

                    };
                    await NavigationService.Instance.NavigateModalAsync(view);
                });
            }
        }

        public bool CompareWithLastYear
        {
            // Returns false while Settings is null. The setter writes straight into Settings and
            // needs it to be set.
            get => Settings?.CompareWithLastYear ?? false;
            set
            {
                if (CompareWithLastYear == value)
                {
                    return;
                }

                Settings.CompareWithLastYear = value;
                FirePropertyChanged();
                FirePropertyChanged(nameof(CompareWithLastYear));
            }
        }
        /// <summary>
        /// Replaces Settings with the synced result from the service, with IsLoading set before the
        /// call and cleared after it.
        /// </summary>
        public async Task SyncDataWithServer()
        {
            IsLoading = true;
            Settings = await SettingsService.Instance.SyncDataWithServer();
            IsLoading = false;
        }
    }
}

/*
 * Stores and loads the app's settings as JSON strings in device preferences under four keys: chart
 * settings, rating display settings, the current application settings and a list of saved server
 * profiles. The application settings are cached in memory on first read. Most helpers read the
 * current server profile from that cache and fall back to fixed default colours, opacity or
 * background image when values are missing. Saving writes the profile into the stored list,
 * matched by Id, and writes the application settings under their own key, so both must be saved to
 * stay in step. SyncDataWithServer fetches server data into the cached profile, fills and
 * localizes its filters, saves both stores and then drops the cache.
 */
using soldaRo.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace soldaRo.Services
{
    public class SettingsService
    {
        /// <summary>
        /// Backing field for Instance; it is set on first access and reused after that.
        /// </summary>
        private static SettingsService _instance;
        private const string ChartSettingsKey = "ChartSettings";
        private const string RatingsSettingsKey = "RatingsDisplaySettings";
        private const string ApplicationSettingsKey = "ApplicationSettings";
        private const string ServerSettingsKey = "ServerSettings";
        public const string DefaultCurrentValueColor = "#81c7f8";
        public const string DefaultPreviewValueColor = "#2DAA79";
        /// <summary>
        /// Cache for ApplicationSettings. A null value means the next read reloads from
        /// preferences, which is how ResetApplicationSettings forces a reread.
        /// </summary>
        private ApplicationSettingsModel _applicationSettings;
        /// <summary>
        /// Resolves the service through the Xamarin.Forms DependencyService on first use and keeps
        /// that object, so later callers share the same cached settings.
        /// </summary>
        public static SettingsService Instance => _instance ?? (_instance = DependencyService.Resolve<SettingsService>());

        public ApplicationSettingsModel ApplicationSettings
        {
            get
            {

                // The first read deserializes from preferences, or creates an empty model if
                // nothing is stored. Later reads return that same object, so edits to it are seen
                // everywhere until it is saved or reset.
                return _applicationSettings ?? (_applicationSettings = GetApplicationSettings());
            }
            set
            {
                // Replaces only the in-memory cache; nothing is written to preferences until
                // SaveApplicationSettings or SaveCurrentSettings runs.
                _applicationSettings = value;
            }
        }
        /// <summary>
        /// Українська ua, російська ru, англійська en, німецька de, чеська cz, литовська lt, латвийська lv, польська pl, румынская ro  
        /// </summary>
        public string[] Langs
        {
            get
            {
                // A new array is built on each read. Its names are the ones GetLangCode and
                // GetLangText map to and from codes.
                return new string[] { "Русский", "Український", "English", "Deutsch", "Česky", "Lietuvis", "Latvietis", "Polski", "Română" };
            }
        }

        public string GetLangCode(string lang)
        {
            // Any name not listed falls to the default and yields "ru", including "Русский", null
            // or an unknown string. For example "Polski" gives "pl" and "Foo" gives "ru".
            switch (lang)
            {
                case "Latvietis":
                    return "lv";
                case "Український":
                    return "ua";
                case "English":
                    return "en";
                case "Deutsch":
                    return "de";
                case "Česky":
                    return "cz";
                case "Lietuvis":
                    return "lt";
                case "Polski":
                    return "pl";
                case "Română":
                    return "ro";
                default:
                    return "ru";

            }
        }

        public string GetLangText(string code)
        {
            // Inverse of GetLangCode: unknown or null codes give "Русский", so
            // GetLangText(GetLangCode(x)) returns x for every name in Langs.
            switch (code)
            {
                case "lv":
                    return "Latvietis";
                case "ua":
                    return "Український";
                case "en":
                    return "English";
                case "de":
                    return "Deutsch";
                case "cz":
                    return "Česky";
                case "lt":
                    return "Lietuvis";
                case "pl":
                    return "Polski";
                case "ro":
                    return "Română";
                default:
                    return "Русский";
            }


        }

        public double GetBgOpacity()
        {
            // With no settings, no server profile or no stored opacity, the result is 1, a fully
            // opaque background.
            return ApplicationSettings?.Server?.Opacity ?? 1D;
        }

        public ColorSettingsModel GetColorSettings()
        {
            // Unlike GetBgOpacity, this reads Server without null checks, so a server profile must
            // be set before calling it. Empty or null colours are replaced by the default hex
            // strings.
            return new ColorSettingsModel
            {
                CurrentColor = string.IsNullOrEmpty(ApplicationSettings.Server.CurrentColor) ? DefaultCurrentValueColor : ApplicationSettings.Server.CurrentColor,
                PreviewColor = string.IsNullOrEmpty(ApplicationSettings.Server.PreviewColor) ? DefaultPreviewValueColor : ApplicationSettings.Server.PreviewColor
            };
        }

        public ImageSource GetBgImage()
        {
            // An opacity of 0 or below gives no image at all. Otherwise the stored path is used,
            // or "bg.jpg" when none is set; with no server profile the opacity is 1, so "bg.jpg"
            // is loaded.
            return GetBgOpacity() > 0 ?
                ImageSource.FromFile(string.IsNullOrEmpty(ApplicationSettings?.Server?.BgPath) ? "bg.jpg" : ApplicationSettings.Server.BgPath) :
                null;
        }

        public ChartSettingsModel GetChartSettings()
        {
            // A missing key yields an empty string, which becomes a default model instead of being
            // deserialized.
            var data = Preferences.Get(ChartSettingsKey, string.Empty);

            return string.IsNullOrEmpty(data) ? new ChartSettingsModel() : JsonConvert.DeserializeObject<ChartSettingsModel>(data);

        }
        public void SaveChartSettings(ChartSettingsModel settings)
        {
            // Overwrites the whole stored chart settings with the serialized model; nothing is
            // merged with the earlier value.
            Preferences.Set(ChartSettingsKey, JsonConvert.SerializeObject(settings));
        }

        public RatingDisplaySettingsModel GetRatingDisplaySettings()
        {
            var data = Preferences.Get(RatingsSettingsKey, string.Empty);

            // Same read pattern as the chart settings: nothing stored means a fresh default model.
            return string.IsNullOrEmpty(data) ? new RatingDisplaySettingsModel() : JsonConvert.DeserializeObject<RatingDisplaySettingsModel>(data);
        }

        public void SaveRatingDisplaySettings(RatingDisplaySettingsModel settings)
        {
            Preferences.Set(RatingsSettingsKey, JsonConvert.SerializeObject(settings));
        }

        public void SaveApplicationSettings(ApplicationSettingsModel model)
        {
            // Writes only the application settings key; the server profile list is a separate key
            // kept by SaveServerSettings.
            Preferences.Set(ApplicationSettingsKey, JsonConvert.SerializeObject(model));
        }
        public ApplicationSettingsModel GetApplicationSettings()
        {
            var data = Preferences.Get(ApplicationSettingsKey, string.Empty);

            // Returns a new object on each call, separate from the cached ApplicationSettings.
            // Changes to one are not seen in the other until saved and reloaded.
            return string.IsNullOrEmpty(data) ? new ApplicationSettingsModel() : JsonConvert.DeserializeObject<ApplicationSettingsModel>(data);
        }

        public IList<ServerSettingsModel> GetListServerSettings()
        {
            var data = Preferences.Get(ServerSettingsKey, string.Empty);

            // With nothing stored this returns an empty fixed-size array, so callers that add must
            // first copy it to a list, as SaveServerSettings does.
            return string.IsNullOrEmpty(data) ? new ServerSettingsModel[0] : JsonConvert.DeserializeObject<IList<ServerSettingsModel>>(data);
        }

        public void SaveServerSettings(ServerSettingsModel model)
        {
            // Ensures the Storned values hold one entry with both Code and Value null. For
            // example, [FALSE] becomes [FALSE, (null, null)], and a list that already has such an
            // entry is left alone.
            if (model.OlapFilterValues?.Storned != null)
            {
                var item = model.OlapFilterValues.Storned.FirstOrDefault(x => x.Code == null && x.Value == null);
                if (item == null)
                {
                    var arr = model.OlapFilterValues.Storned.ToList();
                    arr.Add(new FilterItemValueModel(null, null));
                    model.OlapFilterValues.Storned = arr.ToArray();
                }
            }

            var items = GetListServerSettings();

            bool found = false;
            // Every stored profile whose Id equals the model's Id is passed the model through its
            // Map, and the loop does not stop at the first match.
            foreach (var x in items)
            {
                if (x.Id == model.Id)
                {
                    x.Map(model);
                    found = true;
                }
            }
            if (!found)
            {
                // Copied to a list because the result for empty storage is an array that cannot
                // grow.
                items = items.ToList();
                // A model with no Id gets a fresh Guid before it is added, so later saves of the
                // same object match it by Id instead of adding it again.
                if (Guid.Empty == model.Id)
                {
                    model.Id = Guid.NewGuid();
                }

                items.Add(model);
            }

            // The whole list, updated or extended, replaces the stored list.
            Preferences.Set(ServerSettingsKey, JsonConvert.SerializeObject(items));
        }

        public ServerSettingsModel CreateDemoServerSettings()
        {
            // The current language picks one of two demo profiles: "ro" gets the HTTPS profile on
            // port 443, and any other language gets the other profile. Both get a new Id, so each
            // call makes a distinct profile.
            if (LocalizationService.Instance.CurrentLang != "ro")
            {
                return new ServerSettingsModel
                {
                    Id = Guid.NewGuid(),
                    Host = "demo-server.example",
                    Port = 51423,
                    Login = "demo",
                    Pwd = "<demo-password>",
                    Name = "DEMO",
                    Opacity = 0.75,
                    CurrentColor = SettingsService.DefaultCurrentValueColor,
                    PreviewColor = SettingsService.DefaultPreviewValueColor
                };
            }
            else
            {
                return new ServerSettingsModel
                {
                    Id = Guid.NewGuid(),
                    Host = "demo-secure.example",
                    Port = 443,
                    Login = "dashboard",
                    Pwd = "<demo-password>",                    
                    Name = "DEMO",
                    Opacity = 0.75,
                    CurrentColor = SettingsService.DefaultCurrentValueColor,
                    PreviewColor = SettingsService.DefaultPreviewValueColor,
                    UseHttps = true
                };
            }
        }

        public void DeleteServerSettings(ServerSettingsModel settings)
        {
            var items = GetListServerSettings();

            // A null argument gives a null Id, which matches no stored profile, so nothing is
            // removed or written.
            var existing = items.FirstOrDefault(x => x.Id == settings?.Id);
            if (existing != null)
            {
                items.Remove(existing);
                // Preferences are written only when a profile was removed.
                Preferences.Set(ServerSettingsKey, JsonConvert.SerializeObject(items));
            }

        }

        public void ApplyStyle()
        {
            // Reads the stored settings, not the in-memory cache, so unsaved changes to
            // ApplicationSettings are not applied here.
            var appSettings = GetApplicationSettings();
            if (appSettings?.Server != null)
            {
                // Edits four shared styles in the app resources in place. The preview styles get
                // the profile's preview colour and the current styles get its current colour, with
                // the defaults when a stored colour is null. A style without the matching setter
                // is skipped.
                var setter = (Application.Current.Resources["IndicatorPreviewPeriod"] as Style)
                .Setters.FirstOrDefault(x => x.Property == Label.TextColorProperty);
                if (setter != null)
                    setter.Value = Color.FromHex(appSettings.Server.PreviewColor ?? SettingsService.DefaultPreviewValueColor);

                setter = (Application.Current.Resources["IndicatorCurrentPeriod"] as Style)
                .Setters.FirstOrDefault(x => x.Property == Label.TextColorProperty);
                if (setter != null)
                    setter.Value = Color.FromHex(appSettings.Server.CurrentColor ?? SettingsService.DefaultCurrentValueColor);

                setter = (Application.Current.Resources["ProgressPreviewPeriod"] as Style)
                .Setters.FirstOrDefault(x => x.Property == ProgressBar.ProgressColorProperty);
                if (setter != null)
                    setter.Value = Color.FromHex(appSettings.Server.PreviewColor ?? SettingsService.DefaultPreviewValueColor);

                setter = (Application.Current.Resources["ProgressCurrentPeriod"] as Style)
                .Setters.FirstOrDefault(x => x.Property == ProgressBar.ProgressColorProperty);
                if (setter != null)
                    setter.Value = Color.FromHex(appSettings.Server.CurrentColor ?? SettingsService.DefaultCurrentValueColor);
            }
        }

        public void SaveLicenseInfo(LicenseInfo info)
        {
            // The licence goes into the cached profile and into a freshly loaded copy of the
            // stored application settings. That way the application settings key gets only the
            // licence change, while the server list receives the cached profile as it stands.
            ApplicationSettings.Server.LicenseInfo = info;
            var model = GetApplicationSettings();
            model.Server.LicenseInfo = info;
            SaveApplicationSettings(model);
            SaveServerSettings(ApplicationSettings.Server);
        }

        public void SaveCurrentSettings()
        {
            // The server list is written first because SaveServerSettings may give the cached
            // profile a new Id. The application settings saved afterwards then carry that same Id.
            SaveServerSettings(ApplicationSettings.Server);
            SaveApplicationSettings(ApplicationSettings);
        }

        /// <summary>
        /// sync data with server
        /// </summary>
        /// <returns></returns>
        public async Task<ApplicationSettingsModel> SyncDataWithServer()
        {

            // Logs in only when there is no current key, then loads the licence info before any
            // data requests.
            if (string.IsNullOrEmpty(NetworkService.Instance.GetCurrentKey()))
            {
                await NetworkService.Instance.LoginAsync();
            }
            await NetworkService.Instance.GetLicenseInfoAsync();

           // The four requests run concurrently, and each continuation writes its result into the
           // cached server profile. The sales continuation also fetches filter values for the
           // sales columns and blocks until they arrive. WhenAll waits for the continuations, so
           // every field is set before the filter steps below use it.
           var nomenklaturaTask = NetworkService.Instance.GetNomenklaturaAsync().ContinueWith(r => Instance.ApplicationSettings.Server.Nomenklature = r.Result);
            var salesColumnsTask = OlapService.Instance.GetOlapColumnsAsync(Models.OlapReport.OlapReportType.SALES).ContinueWith(r =>
            {
                ApplicationSettings.Server.OlapColumns = r.Result;
                ApplicationSettings.Server.OlapFilterValues = Task.Run(() => { return OlapService.Instance.GetOlapFiltersAsync(r.Result); }).GetAwaiter().GetResult();
            });
            var deliveryColumnsTask = OlapService.Instance.GetOlapColumnsAsync(Models.OlapReport.OlapReportType.DELIVERIES).ContinueWith(r => { ApplicationSettings.Server.OlapDeliveryColumns = r.Result; });
            var transactionsColumnsTask = OlapService.Instance.GetOlapColumnsAsync(Models.OlapReport.OlapReportType.TRANSACTIONS).ContinueWith(r => { ApplicationSettings.Server.OlapTransactionsColumns = r.Result; });

            await Task.WhenAll(nomenklaturaTask, salesColumnsTask, deliveryColumnsTask, transactionsColumnsTask);

            var server = ApplicationSettings.Server;

            //localize global filters
            if (server.GlobalFilters != null)
            {
                // For the listed filter codes, each value is rebuilt from the localized text of
                // its Code and the Code itself.
                foreach (var item in server.GlobalFilters)
                {
                    if (item.Code == "wordDishDelete" || item.Code == "wordOrderDelete" || item.Code == "wordDepartment" || item.Code == "wordCategory" || item.Code == "wordTypeDelivery")
                        if (item.Values != null)
                            item.Values = item.Values.Select(x => new FilterItemValueModel(LocalizationService.Instance.GetLocalization(x.Code), x.Code)).ToArray();
                }
                
                // The storned filter must keep a value whose Value is null. If none exists, one
                // with both fields null is appended, the same rule SaveServerSettings applies to
                // the OLAP storned values.
                var stornedFilter = server.GlobalFilters.FirstOrDefault(x=>x.Code == "wordOrderStorned");
                if (stornedFilter != null)
                {

                    var emptyValue = stornedFilter.Values.FirstOrDefault(x => x.Value == null);

                    if (emptyValue == null)
                    {
                        var arr = stornedFilter.Values.ToList();
                        arr.Add(new FilterItemValueModel(null, null));
                        stornedFilter.Values = arr.ToArray();
                    }
                }
            }
            else
            {
                // With no filters yet, the default set is built, and the fetched sales markets
                // fill the department filter.
                server.GlobalFilters = GetDefaultGlobalFilters(Instance.ApplicationSettings.Server.OlapFilterValues?.SaleMarkets);                
            }

            // A missing or empty department filter is filled from the fetched sales markets,
            // either by setting its values or by adding a new filter. With no markets it stays as
            // it was.
            var departmentFilter = server.GlobalFilters.FirstOrDefault(x => x.Code == "wordDepartment");
            if (departmentFilter == null || (departmentFilter.Values?.Length ?? 0) == 0)
            {
                if (Instance.ApplicationSettings.Server.OlapFilterValues.SaleMarkets?.Count > 0)
                {
                    if (departmentFilter != null)
                        departmentFilter.Values = Instance.ApplicationSettings.Server.OlapFilterValues.SaleMarkets.ToArray();
                    else
                        server.GlobalFilters.Add(CreateDepartmentFilter(Instance.ApplicationSettings.Server.OlapFilterValues.SaleMarkets));
                }
            }


            if (server.IndicatorSettings != null)
            {
                foreach (var item in server.IndicatorSettings)
                {
                    if (item.Param != null)
                    {
                        // Each parameter's display name is refreshed by Id from the freshly
                        // fetched sales columns. An Id no longer among the columns leaves the name
                        // null.
                        item.Param.Name = server.OlapColumns.FirstOrDefault(x => x.Id == item.Param.Id)?.Name;
                    }
                }
            }
            if (server.RatingSettings != null)
            {
                foreach (var item in server.RatingSettings)
                {
                    if (item.Param != null)
                    {
                        item.Param.Name = server.OlapColumns.FirstOrDefault(x => x.Id == item.Param.Id)?.Name;
                    }

                    if (item.Subject != null)
                    {
                        // Subjects are renamed the same way as parameters.
                        item.Subject.Name = server.OlapColumns.FirstOrDefault(x => x.Id == item.Subject.Id)?.Name;
                    }
                }
            }

            // Saves the profile into the list and then the application settings. The cache is then
            // cleared, so the returned ApplicationSettings is a fresh copy read back from
            // preferences.
            SaveServerSettings(server);
            SaveApplicationSettings(ApplicationSettings);

            Instance.ResetApplicationSettings();

            // Stored only after the settings are saved, so the version is written only when the
            // sync got through every earlier step without an exception.
            Preferences.Set("Version", App.SyncVersion.ToString(3));
            return ApplicationSettings;
        }

        public IList<FilterModel> GetDefaultGlobalFilters(IList<FilterItemValueModel> saleMarkets)
        {
           // Builds three fixed filters with localized names: non-deleted orders, non-deleted
           // dishes, and not-storned orders together with the empty value. The department filter
           // is added last.
           var collection = new List<FilterModel>
                {
                    new FilterModel
                    {
                        Code = "wordOrderDelete",
                        ParamName = LocalizationService.Instance.GetLocalization("wordOrderDelete"),
                        Values = new FilterItemValueModel[]
                        {
                            new FilterItemValueModel(LocalizationService.Instance.GetLocalization("NOT_DELETED"), "NOT_DELETED")
                        }
                    },
                    new FilterModel
                    {
                        Code = "wordDishDelete",
                        ParamName = LocalizationService.Instance.GetLocalization("wordDishDelete"),
                        Values = new FilterItemValueModel[]
                        {
                            new FilterItemValueModel(LocalizationService.Instance.GetLocalization("NOT_DELETED"), "NOT_DELETED")
                        }
                    },
                    new FilterModel
                    {
                        Code = "wordOrderStorned",
                        ParamName = LocalizationService.Instance.GetLocalization("wordOrderStorned"),
                        Values = new FilterItemValueModel[]
                        {
                            new FilterItemValueModel(LocalizationService.Instance.GetLocalization("FALSE"), "FALSE"),
                            new FilterItemValueModel(null,null)
                        }
                    }
                };

            collection.Add(CreateDepartmentFilter(saleMarkets));

            return collection;
        }

        public FilterModel CreateDepartmentFilter(IList<FilterItemValueModel> saleMarkets)
        {
            // A null markets list leaves the values null rather than an empty array, which the
            // department check in SyncDataWithServer treats the same as empty.
            return new FilterModel
            {
                Code = "wordDepartment",
                ParamName = LocalizationService.Instance.GetLocalization("wordDepartment"),
                Values = saleMarkets != null ? saleMarkets.ToArray() : null
            };
        }

        public void ResetApplicationSettings()
        {
            // The next read of ApplicationSettings deserializes a new object from preferences.
            // References to the old object still work but are no longer the cached one.
            _applicationSettings = null;
        }
    }
}

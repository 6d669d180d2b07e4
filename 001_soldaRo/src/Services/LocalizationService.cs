/*
 * Loads translated string tables for nine language codes from embedded JSON resources into a
 * static dictionary, then answers lookups by key against the current language's table. The current
 * language comes from saved settings, then the device language, and falls back to "en" if neither
 * is in the list.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using System.IO;
using System.Linq;
using System.Reflection;
using Xamarin.Forms;

namespace soldaRo.Services
{
    public class LocalizationService
    {
        private static readonly Dictionary<string, Dictionary<string, string>> _resources =
            new Dictionary<string, Dictionary<string, string>>();

        private static LocalizationService _instance;

        /// <summary>
        /// Resolved through DependencyService on first access and cached in _instance afterwards.
        /// </summary>
        public static LocalizationService Instance =>
            _instance ?? (_instance = DependencyService.Resolve<LocalizationService>());
        
        public string CurrentLang { get; set; }

        public LocalizationService()
        {
            var langCodes = new[] {"cz", "de", "en", "lt", "lv", "ru", "ua", "pl", "ro"};

            CurrentLang = SettingsService.Instance.GetApplicationSettings()?.LangCode;

            // A missing settings object or an empty LangCode both lead to asking the device for
            // its language.
            if(string.IsNullOrEmpty(CurrentLang))
            {
                CurrentLang = DependencyService.Resolve<IDetectDeviceLangService>().GetDeviceLang();
            }

            // For example, a device language of "fr" is not in the list, so CurrentLang becomes
            // "en".
            if (!langCodes.Contains(CurrentLang))
            {
                CurrentLang = "en";
            }

            foreach (var langCode in langCodes)
            {
                using (var stream =
                    Assembly.GetExecutingAssembly()
                        .GetManifestResourceStream($"soldaRo.Resources.Localizations.{langCode}.json"))
                using (var streamReader = new StreamReader(stream))
                {
                    var res =
                        JsonConvert.DeserializeObject<Dictionary<string, string>>(streamReader.ReadToEnd());

                    foreach(var key in res.Keys.ToArray())
                    {
                        if(!string.IsNullOrEmpty(res[key]))
                        {
                            // Turns the literal two-character sequences \r and \n in JSON values
                            // into real carriage return and line feed characters.
                            res[key] = res[key].Replace("\\r", "\r").Replace("\\n", "\n");
                        }
                    }

                    _resources.Add(langCode, res);
                }
            }
        }

        public string GetLocalization(string key)
        {
            if (key == null)
                return string.Empty;

            // A key missing from the current table is returned unchanged, so untranslated text
            // shows its key.
            if (_resources[CurrentLang].ContainsKey(key))
            {
                return _resources[CurrentLang][key];
            }

            return key;

        }

    }
}

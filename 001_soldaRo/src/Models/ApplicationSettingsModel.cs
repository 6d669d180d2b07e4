/*
 * Holds the app's settings; Lang is worked out on every read by asking SettingsService for the
 * text of LangCode.
 */
using soldaRo.Services;

namespace soldaRo.Models
{
    public class ApplicationSettingsModel
    {
        public ServerSettingsModel Server { get; set; }

        public string Lang
        {
            get { return SettingsService.Instance.GetLangText(LangCode); }
        }

        public string LangCode { get; set; }
    
        public bool CompareWithLastYear { get; set; }
    }
}

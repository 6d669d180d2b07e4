/*
 * Reports the device's default locale language to shared code through the Xamarin.Forms dependency
 * service.
 */
using System;
using soldaRo.Services;
using Java.Util;

[assembly: Xamarin.Forms.Dependency(typeof(soldaRo.Droid.Services.DetectDeviceLangService))]

namespace soldaRo.Droid.Services
{
    public class DetectDeviceLangService : IDetectDeviceLangService
    {
        public string GetDeviceLang()
        {
            string lang = Locale.Default.Language;

            // Keeps only the part before an underscore, lowercased, e.g. "pt_br" becomes "pt".
            if (lang.Contains("_"))
            {
                lang = lang.Split('_')[0]?.ToLower();
            }

            return lang;
        }
    }
}

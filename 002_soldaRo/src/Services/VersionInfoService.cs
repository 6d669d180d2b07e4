/*
 * Returns the app's version name as declared in its package, exposed to shared code through the
 * Xamarin.Forms dependency service.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using soldaRo.Services;

[assembly: Xamarin.Forms.Dependency(typeof(soldaRo.Droid.Services.VersionInfoService))]

namespace soldaRo.Droid.Services
{
    public class VersionInfoService : IVersionInfoService
    {
        public string GetVersionName()
        {
            // Flags 0 asks for the basic package info only.
            return Application.Context.PackageManager.GetPackageInfo(Application.Context.PackageName, 0).VersionName;
        }
    }
}

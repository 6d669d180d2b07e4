// Stand-in for Mono.Android: Activity, Context, Intent, Uri, PackageManager, Resources and View, only what soldaRo's Android head calls.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;

namespace Android.OS
{
    public class Bundle
    {
    }
}

namespace Android.Runtime
{
    public class PreserveAttribute : Attribute
    {
    }
}

namespace Android.Widget
{
    public class Toast
    {
    }
}

namespace Android.Util
{
    public class DisplayMetrics
    {
        /// <summary>
        /// Fixed at 1 unless set, so GetLocationOnScreen's pixels equal Forms units; Android
        /// reports the device's own scale factor here.
        /// </summary>
        public float Density { get; set; } = 1;
    }
}

namespace Android.Net
{
    public class Uri
    {
        private readonly System.Uri _uri;

        private Uri(System.Uri uri)
        {
            _uri = uri;
        }

        /// <summary>
        /// Only absolute URI strings parse here, and anything else throws UriFormatException,
        /// whereas Android's Uri.parse accepts any string.
        /// </summary>
        public static Uri Parse(string uriString) => new Uri(new System.Uri(uriString, UriKind.Absolute));

        public string Scheme => _uri.Scheme;

        public string Path => _uri.IsFile ? _uri.LocalPath : _uri.AbsolutePath;

        public string GetQueryParameter(string key)
        {
            return _uri.Query.TrimStart('?').Split('&').Select(x => x.Split(new[] { '=' }, 2))
                .Where(x => x.Length == 2 && x[0] == key).Select(x => System.Uri.UnescapeDataString(x[1])).FirstOrDefault();
        }

        public override string ToString() => _uri.ToString();
    }
}

namespace Android.Content.Res
{
    public class Resources
    {
        public Android.Util.DisplayMetrics DisplayMetrics { get; } = new Android.Util.DisplayMetrics();
    }
}

namespace Android.Content.PM
{
    public enum PackageInfoFlags
    {
        None = 0
    }

    public class PackageInfo
    {
        public string VersionName { get; set; }
    }

    public class PackageManager
    {
        private readonly Assembly _assembly;

        public PackageManager(Assembly assembly)
        {
            _assembly = assembly;
        }

        // Reads android:versionName from the AndroidManifest.xml that the app's Android head embeds.
        public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags)
        {
            // packageName and flags are ignored, and the manifest embedded in the assembly given
            // at construction is read; Android looks the package up and throws
            // NameNotFoundException for an unknown one.
            var name = _assembly.GetManifestResourceNames().FirstOrDefault(x => x.EndsWith("AndroidManifest.xml"));
            if (name == null)
            {
                return new PackageInfo();
            }

            using (var stream = _assembly.GetManifestResourceStream(name))
            {
                var android = XNamespace.Get("http://schemas.android.com/apk/res/android");
                return new PackageInfo { VersionName = (string)XDocument.Load(stream).Root.Attribute(android + "versionName") };
            }
        }
    }
}

namespace Android.Content
{
    public class Context
    {
        public Context()
        {
            PackageManager = new PackageManager(GetType().Assembly);
        }

        public PackageManager PackageManager { get; }

        public string PackageName => GetType().Assembly.GetName().Name;

        public Resources Resources { get; } = new Resources();

        public ContentResolver ContentResolver { get; } = new ContentResolver();
    }

    public class ContentResolver
    {
        // Opens file:// and plain paths; the stand-in has no content providers.
        public Stream OpenInputStream(Android.Net.Uri uri) => File.OpenRead(uri.Path);
    }

    public class Intent
    {
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionMain = "android.intent.action.MAIN";

        public Intent(string action, Android.Net.Uri data = null)
        {
            Action = action;
            Data = data;
        }

        public string Action { get; }

        public Android.Net.Uri Data { get; }
    }
}

namespace Android.App
{
    public class Application
    {
        public static Context Context { get; internal set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class ActivityAttribute : Attribute
    {
        public string Label { get; set; }

        public bool MainLauncher { get; set; }
    }

    public class Activity : Context
    {
        protected Activity()
        {
            // Each activity made here becomes Application.Context, unlike Android, where that is
            // the application context.
            Application.Context = this;
        }

        public Intent Intent { get; set; } = new Intent(Intent.ActionMain);

        protected virtual void OnCreate(Android.OS.Bundle savedInstanceState)
        {
        }

        // What Android does when it starts the activity.
        public void PerformCreate(Android.OS.Bundle savedInstanceState) => OnCreate(savedInstanceState);
    }
}

namespace Android.Views
{
    public class View
    {
        private readonly Xamarin.Forms.VisualElement _element;

        public View(Context context, Xamarin.Forms.VisualElement element)
        {
            Context = context;
            _element = element;
        }

        public Context Context { get; }

        // Screen position in pixels: the element's offsets up the tree, scaled by the density.
        public void GetLocationOnScreen(int[] location)
        {
            double x = 0, y = 0;
            for (var element = _element; element != null; element = element.Parent as Xamarin.Forms.VisualElement)
            {
                x += element.X;
                y += element.Y;
            }

            var density = Context.Resources.DisplayMetrics.Density;
            location[0] = (int)(x * density);
            location[1] = (int)(y * density);
        }
    }
}

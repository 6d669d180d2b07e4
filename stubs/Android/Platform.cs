// Stand-in for Xamarin.Forms.Platform.Android: Forms.Init, FormsAppCompatActivity.LoadApplication and Platform.GetRenderer; nothing is drawn.
using System;
using System.Linq;
using System.Reflection;
using Android.OS;

namespace Xamarin.Forms
{
    public static class Forms
    {
        // Registers every [assembly: Dependency] of the loaded assemblies, as Xamarin.Forms does at start.
        public static void Init(Android.Content.Context activity, Bundle bundle)
        {
            DependencyService.Initialize(AppDomain.CurrentDomain.GetAssemblies()
                .Concat(new[] { Assembly.GetCallingAssembly() }).Distinct().ToArray());
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public interface IVisualElementRenderer
    {
        global::Android.Views.View View { get; }
    }

    public static class Platform
    {
        private class Renderer : IVisualElementRenderer
        {
            public global::Android.Views.View View { get; set; }
        }

        public static IVisualElementRenderer GetRenderer(VisualElement element)
        {
            return new Renderer { View = new global::Android.Views.View(global::Android.App.Application.Context, element) };
        }
    }

    public class FormsAppCompatActivity : global::Android.App.Activity
    {
        protected void LoadApplication(Application application)
        {
            // Only raises the app's start here; Xamarin.Forms' LoadApplication also sets up the
            // native renderers for its pages.
            application.SendStart();
        }
    }
}

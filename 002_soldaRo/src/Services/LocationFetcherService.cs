/*
 * Finds where a Xamarin.Forms element sits on the screen by asking its Android renderer's native
 * view, returning device-independent coordinates.
 */
using Android.Views;
using soldaRo.Services;
using System.Drawing;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace soldaRo.Droid.Services
{
    public class LocationFetcherService : ILocationFetcherService
    {
        public PointF GetCoordinates(VisualElement view)
        {
            var renderer = Platform.GetRenderer(view);
            var nativeView = renderer.View;

            int[] location = new int[2];

            var density = nativeView.Context.Resources.DisplayMetrics.Density;

            nativeView.GetLocationOnScreen(location);

            // Divides the pixel position by display density, e.g. an x of 300 pixels at density 2
            // gives 150.
            return new PointF(location[0] / density, location[1] / density);
        }
    }
}

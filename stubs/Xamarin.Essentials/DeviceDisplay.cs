// Stands in for Xamarin.Essentials DeviceDisplay: reports the display the host set.
namespace Xamarin.Essentials
{
    public static class DeviceDisplay
    {
        public static DisplayInfo MainDisplayInfo { get; set; } = new DisplayInfo(DisplayOrientation.Portrait);
    }

    public readonly struct DisplayInfo
    {
        public DisplayInfo(DisplayOrientation orientation)
        {
            Orientation = orientation;
        }

        public DisplayOrientation Orientation { get; }
    }

    public enum DisplayOrientation
    {
        Unknown,
        Portrait,
        Landscape
    }
}

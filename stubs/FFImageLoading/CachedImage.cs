// Stands in for FFImageLoading.Forms CachedImage and ImageSourceConverter: an image view holding its source (nothing is drawn).
using Xamarin.Forms;
using FFImageLoading.Svg.Forms;

namespace FFImageLoading.Forms
{
    public class CachedImage : View
    {
        /// <summary>
        /// Only Source and Aspect exist here; the FFImageLoading view also has properties such as
        /// loading and error placeholders and transformations.
        /// </summary>
        public static readonly BindableProperty SourceProperty = BindableProperty.Create(nameof(Source), typeof(ImageSource), typeof(CachedImage), null);

        public static readonly BindableProperty AspectProperty = BindableProperty.Create(nameof(Aspect), typeof(Aspect), typeof(CachedImage), Aspect.AspectFit);

        [TypeConverter(typeof(ImageSourceConverter))]
        public ImageSource Source
        {
            get => (ImageSource)GetValue(SourceProperty);
            set => SetValue(SourceProperty, value);
        }

        public Aspect Aspect
        {
            get => (Aspect)GetValue(AspectProperty);
            set => SetValue(AspectProperty, value);
        }
    }

    // "resource://name" names an embedded SVG; anything else is a file.
    public class ImageSourceConverter : TypeConverter
    {
        private const string ResourcePrefix = "resource://";

        public override object ConvertFromInvariantString(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return null;
            }
            return value.StartsWith(ResourcePrefix)
                ? SvgImageSource.FromResource(value.Substring(ResourcePrefix.Length))
                : ImageSource.FromFile(value);
        }
    }
}

// Stands in for FFImageLoading.Svg.Forms SvgCachedImage and SvgImageSource: an SVG view holding its source and colour map.
using System.Collections.Generic;
using FFImageLoading.Forms;
using Xamarin.Forms;

namespace FFImageLoading.Svg.Forms
{
    /// <summary>
    /// Unlike FFImageLoading, nothing here renders SVG or applies ReplaceStringMap; the view and
    /// source only hold their values.
    /// </summary>
    public class SvgCachedImage : CachedImage
    {
        public static readonly BindableProperty ReplaceStringMapProperty =
            BindableProperty.Create(nameof(ReplaceStringMap), typeof(Dictionary<string, string>), typeof(SvgCachedImage), null);

        public Dictionary<string, string> ReplaceStringMap
        {
            get => (Dictionary<string, string>)GetValue(ReplaceStringMapProperty);
            set => SetValue(ReplaceStringMapProperty, value);
        }
    }

    public class SvgImageSource : ImageSource
    {
        private SvgImageSource(string resource)
        {
            Resource = resource;
        }

        public string Resource { get; }

        public static SvgImageSource FromResource(string resource) => new SvgImageSource(resource);

        public override string ToString() => "resource://" + Resource;
    }
}

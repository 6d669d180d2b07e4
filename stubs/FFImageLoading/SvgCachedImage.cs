// Stands in for FFImageLoading.Svg.Forms SvgCachedImage and SvgImageSource: an SVG view holding its source and colour map.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using FFImageLoading.Forms;
using Xamarin.Forms;

namespace FFImageLoading.Svg.Forms
{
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
        private SvgImageSource(string resource, Assembly assembly)
        {
            Resource = resource;
            ResolvingAssembly = assembly;
        }

        public string Resource { get; }

        public Assembly ResolvingAssembly { get; }

        public static SvgImageSource FromResource(string resource, Assembly resolvingAssembly = null) => new SvgImageSource(resource, resolvingAssembly);

        // The SVG text, from the given assembly or any loaded one that embeds it; null when none does.
        public string ReadSvg()
        {
            var assembly = ResolvingAssembly ?? AppDomain.CurrentDomain.GetAssemblies()
                .FirstOrDefault(a => !a.IsDynamic && a.GetManifestResourceNames().Contains(Resource));
            using (var stream = assembly?.GetManifestResourceStream(Resource))
            {
                return stream == null ? null : new StreamReader(stream).ReadToEnd();
            }
        }

        public override string ToString() => "resource://" + Resource;
    }
}

// Stands in for Xamarin.CommunityToolkit converters, TouchEffect and the toolkit XAML namespace.
using System;
using System.Globalization;
using System.Windows.Input;
using Xamarin.Forms;

[assembly: XmlnsDefinition("http://xamarin.com/schemas/2020/toolkit", "Xamarin.CommunityToolkit.Converters")]
[assembly: XmlnsDefinition("http://xamarin.com/schemas/2020/toolkit", "Xamarin.CommunityToolkit.Effects")]
[assembly: XmlnsDefinition("http://xamarin.com/schemas/2020/toolkit", "Xamarin.CommunityToolkit.ObjectModel")]

namespace Xamarin.CommunityToolkit.Converters
{
    public class InvertedBoolConverter : IValueConverter
    {
        /// <summary>
        /// Any value that is not a bool, null included, gives true here, while the toolkit's
        /// InvertedBoolConverter throws an ArgumentException for it; ConvertBack inverts the same
        /// way.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => !(value is bool b && b);

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => !(value is bool b && b);
    }

    public class IsNotNullOrEmptyConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => !(value == null || value is string s && s.Length == 0);

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }
}

namespace Xamarin.CommunityToolkit.Effects
{
    public static class TouchEffect
    {
        public static readonly BindableProperty CommandProperty = BindableProperty.CreateAttached("Command", typeof(ICommand), typeof(TouchEffect), null);

        public static ICommand GetCommand(BindableObject view) => (ICommand)view.GetValue(CommandProperty);

        public static void SetCommand(BindableObject view, ICommand value) => view.SetValue(CommandProperty, value);

        // Host input: the user touches the view.
        public static void SendTouched(BindableObject view)
        {
            var command = GetCommand(view);
            if (command != null && command.CanExecute(null))
            {
                command.Execute(null);
            }
        }
    }
}

// Imported by the app, no member used. It must hold no TranslateExtension: the app has its own.
namespace Xamarin.CommunityToolkit.Extensions
{
    internal static class Marker
    {
    }
}

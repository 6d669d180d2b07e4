/*
 * Binding converter that turns a flag into a localized label: true gives the compareLastYearOn
 * text, and anything else, including null or a non-bool value, gives the compareLastYearOff text;
 * converting back is not supported.
 */
using System;
using System.Globalization;
using soldaRo.Services;
using Xamarin.Forms;

namespace soldaRo.Converters
{
    public class CompareLastYearLabelConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return LocalizationService.Instance.GetLocalization(value is bool b && b
                ? "compareLastYearOn"
                : "compareLastYearOff");
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}

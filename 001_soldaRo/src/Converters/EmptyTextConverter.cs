/*
 * Binding converter for empty values: when the value is null or its text is empty, the converter
 * parameter is used as a localization key and its text is shown; otherwise the value passes
 * through unchanged. Converting back is not supported.
 */
using System;
using System.Globalization;
using soldaRo.Services;
using Xamarin.Forms;

namespace soldaRo.Converters
{
    public class EmptyTextConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (string.IsNullOrEmpty(value?.ToString()))
            {
                return LocalizationService.Instance.GetLocalization(parameter as string);
            }

            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}

/*
 * Binding converter that localizes a report type: an int is first cast to OlapReportType, so the
 * enum member's name becomes the key, or the number itself when no member has that value; other
 * values use their ToString text. Converting back is not supported.
 */
using System;
using System.Globalization;
using soldaRo.Models.OlapReport;
using soldaRo.Services;
using Xamarin.Forms;

namespace soldaRo.Converters
{
    public class ReportTypeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is int index)
            {
                value = (OlapReportType)index;
            }

            return LocalizationService.Instance.GetLocalization(value?.ToString());
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}

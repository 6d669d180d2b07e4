using System;
using System.Globalization;
using soldaRo.Models.TelegramBot;
using Xamarin.Forms;

namespace soldaRo.Converters
{
    public class TelegramBotMarginConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var server = value as TelegramBotServer;

            // The last group only carries a help text: it has no server name or host to show.
            if (string.IsNullOrEmpty(server?.ServerName) && string.IsNullOrEmpty(server?.Host))
            {
                return new Thickness(0);
            }

            return new Thickness(0, 15, 0, 5);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}

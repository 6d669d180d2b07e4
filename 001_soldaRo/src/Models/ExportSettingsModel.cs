/*
 * Groups application settings, Telegram bot settings and an optional period type or custom date
 * range into one object.
 */
using soldaRo.Models.TelegramBot.Settings;

namespace soldaRo.Models
{
    public class ExportSettingsModel
    {
        public ApplicationSettingsModel ApplicationSettings { get; set; }
        public TelegramBotSettings TelegramBotSettings { get; set; }
        public PeriodType? PeriodType { get; set; }
        public DateRange? CustomPeriod { get; set; }
    }
}

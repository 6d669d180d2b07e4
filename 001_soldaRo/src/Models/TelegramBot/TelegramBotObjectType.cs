/*
 * Three object kinds for Telegram bot settings: indicator, rating, report.
 */
namespace soldaRo.Models.TelegramBot
{
    public enum TelegramBotObjectType
    {
        Indicator,
        Rating,
        Report
    }
}

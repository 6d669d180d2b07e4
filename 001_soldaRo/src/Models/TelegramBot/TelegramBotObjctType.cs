namespace soldaRo.Models.TelegramBot
{
    public enum TelegramBotObjctType
    {
        Indicator,
        Rating,
        Report
    }
}

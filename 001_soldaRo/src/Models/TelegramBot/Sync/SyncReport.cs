/*
 * Unlike indicators and ratings, JSON_YESTERDAY here is a plain string that starts empty instead
 * of null.
 */
using Newtonsoft.Json;

namespace soldaRo.Models.TelegramBot.Sync
{
    public class SyncReport : SyncBase
    {
        [JsonProperty("JSON_YESTERDAY")]
        public string JsonYesterday { get; set; } = string.Empty;

        public string ReportName { get; set; }
    }
}

/*
 * An indicator sync entry that adds a yesterday query, written as JSON_YESTERDAY, and the
 * indicator's name.
 */
using Newtonsoft.Json;

namespace soldaRo.Models.TelegramBot.Sync
{
    public class SyncIndicator : SyncBase 
    {
        [JsonProperty("JSON_YESTERDAY")]
        public SyncSelectJson JsonYesterday { get; set; }

        public string NameOfIndicator { get; set; }
    }
}

/*
 * A rating sync entry that adds a yesterday query under JSON_YESTERDAY and the rating's name.
 */
using Newtonsoft.Json;

namespace soldaRo.Models.TelegramBot.Sync
{
    public class SyncRating : SyncBase    
    {
        [JsonProperty("JSON_YESTERDAY")]
        public SyncSelectJson JsonYesterday { get; set; }

        public string NameOfRate { get; set; }
    }
}

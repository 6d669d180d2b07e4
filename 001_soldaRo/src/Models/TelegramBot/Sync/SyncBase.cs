/*
 * Holds the fields shared by indicator, rating and report sync entries. JsonToday is written under
 * the JSON key JSON_TODAY.
 */
using Newtonsoft.Json;

namespace soldaRo.Models.TelegramBot.Sync
{
    public class SyncBase
    {
        public string Format { get; set; }

        [JsonProperty("JSON_TODAY")]
        public SyncSelectJson JsonToday { get; set; }

        public string FireTimes { get; set; }

        public string FieldsArray { get; set; }

        public SyncTrigger Trigger { get; set; }
    }
}

/*
 * Newtonsoft.Json serializes this into one request body. The body carries a login, a server, a
 * Telegram identity and the ratings, indicators and reports to synchronize. Action defaults to
 * "Save". The three lists start empty, so a request with nothing added serializes them as empty
 * arrays instead of null.
 */
using System.Collections.Generic;
using soldaRo.Models.TelegramBot.Sync;
using Newtonsoft.Json;

namespace soldaRo.Models.TelegramBot
{
    public class BRARATROSyncRequest
    {
        [JsonProperty("Action")]
        public string Action { get; set; } = "Save";

        [JsonProperty("GMT")]
        public int GMT { get; set; }

        public string Login { get; set; }

        public string Password { get; set; }

        [JsonProperty("Language")]
        public string Language { get; set; }

        public string ServerName { get; set; }

        public string Host { get; set; }

        public IList<SyncRating> Ratings { get; set; } = new List<SyncRating>();

        public IList<SyncIndicator> Indicators { get; set; } = new List<SyncIndicator>();
        public string TelegramId { get; set; }

        public IList<SyncReport> Reports { get; set; } = new List<SyncReport>();
    }

}

/*
 * A flat sync form of a trigger that keeps most values as strings. TriggerDaysSource is a
 * string-to-string map, and TriggerConditionType defaults to 1, matching
 * TelegramBotTrigger.ConditionType.
 */
using System.Collections.Generic;

namespace soldaRo.Models.TelegramBot.Sync
{
    public class SyncTrigger
    {
        public int TriggerConditionType { get; set; } = 1;
        public int TriggerType { get; set; }
        public string TriggerName { get; set; }
        /// <summary>
        /// Kept as a string, unlike the bool IsEnabled on TelegramBotTrigger.
        /// </summary>
        public string TriggerEnabled { get; set; }
        public string TriggerValue { get; set; }
        public string TriggerMain { get; set; }
        public string TriggerDays { get; set; }
        public Dictionary<string, string> TriggerDaysSource { get; set; }
        public string TriggerTimeCheck { get; set; }
    }
}

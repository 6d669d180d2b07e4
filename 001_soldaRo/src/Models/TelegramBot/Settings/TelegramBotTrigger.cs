/*
 * Holds one trigger's settings. ConditionType starts at 1, Days starts empty and IsEnabled starts
 * false, so a new trigger stays off until it is set.
 */
using System;
using System.Collections.Generic;

namespace soldaRo.Models.TelegramBot.Settings
{
    public class TelegramBotTrigger
    {
        public IList<int> Days { get; set; } = new List<int>();
        public int ConditionType { get; set; } = 1;
        public Guid Id { get; set; }
        public int Type { get; set; }
        public string Name { get; set; }
        public bool IsEnabled { get; set; }
        public string Value { get; set; }
        public int Order { get; set; }

        public string TimeCheck { get; set; }
    }
}

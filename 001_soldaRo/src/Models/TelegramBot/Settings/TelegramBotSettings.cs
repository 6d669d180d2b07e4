/*
 * TelegramBotObjectSettings holds the on/off flag, schedules and triggers for one linked object.
 * TelegramBotSettings gathers these in separate lists for indicators, ratings and reports, next to
 * three flat schedule lists.
 */
using System;
using System.Collections.Generic;

namespace soldaRo.Models.TelegramBot.Settings
{
    public class TelegramBotObjectSettings
    {
        /// <summary>
        /// Leaves LinkObjectId at Guid.Empty and IsEnabled false, so the linked object must be
        /// assigned afterwards.
        /// </summary>
        public TelegramBotObjectSettings()
        {
            
        }

        public TelegramBotObjectSettings(Guid linkObjectId)
        {
            LinkObjectId = linkObjectId;
        }

        public bool IsEnabled { get; set; }

        public Guid LinkObjectId { get; set; }

        /// <summary>
        /// Schedules and Triggers start as empty lists, so a newly built instance can be added to
        /// without a null check.
        /// </summary>
        public IList<string> Schedules { get; set; } = new List<string>();

        public IList<TelegramBotTrigger> Triggers { get; set; } = new List<TelegramBotTrigger>();
    }

    public class TelegramBotSettings
    {
        /// <summary>
        /// Each list starts empty, and each entry is matched to its object by LinkObjectId.
        /// </summary>
        public IList<TelegramBotObjectSettings> Indicators { get; set; } = new List<TelegramBotObjectSettings>();

        public IList<TelegramBotObjectSettings> Ratings { get; set; } = new List<TelegramBotObjectSettings>();

        public IList<TelegramBotObjectSettings> Reports { get; set; } = new List<TelegramBotObjectSettings>();

        /// <summary>
        /// Мигратор, не использовать
        /// </summary>
        public IList<string> IndicatorSchedules { get; set; } = new List<string>();

        /// <summary>
        /// Мигратор, не использовать
        /// </summary>
        public IList<string> RatingSchedules { get; set; } = new List<string>();

        /// <summary>
        /// Мигратор, не использовать
        /// </summary>
        public IList<string> ReportSchedules { get; set; } = new List<string>();
    }
}

/*
 * Describes one query: filters keyed by string, row grouping fields, aggregate fields and a report
 * type. Every member starts as null until it is set.
 */
using System.Collections.Generic;
using soldaRo.Models.OlapReport;

namespace soldaRo.Models.TelegramBot.Sync
{
    public class SyncSelectJson
    {
        public Dictionary<string, OlapRequestFilterModel> Filters { get; set; }
        public string[] GroupByRowFields { get; set; }
        public string[] AggregateFields { get; set; }
        public string ReportType { get; set; }
    }
}

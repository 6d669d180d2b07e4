/*
 * Describes one OLAP report query: the report type, row and column grouping fields, aggregated
 * fields, and filters in a string-keyed dictionary.
 */
using System.Collections.Generic;

namespace soldaRo.Models.OlapReport
{
    public class OlapReportRequestModel
    {
        public string ReportType { get; set; }
        public bool? BuildSummary { get; set; }
        public IList<string> GroupByRowFields { get; set; }
        public IList<string> GroupByColFields { get; set; }
        public IList<string> AggregateFields { get; set; }
        public Dictionary<string, OlapRequestFilterModel> Filters { get; set; }
    }
}

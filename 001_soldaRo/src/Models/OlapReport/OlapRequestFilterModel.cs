/*
 * Holds one OLAP filter condition: its type, a value list, a From and To range with
 * bound-inclusion flags, and a period type.
 */
using System.Collections.Generic;

namespace soldaRo.Models.OlapReport
{
    public class OlapRequestFilterModel
    {
        public string FilterType { get; set; }
        public IList<object> Values { get; set; }
        public string From { get; set; }
        public string To { get; set; }
        public bool IncludeLow { get; set; }
        public bool IncludeHigh { get; set; }
        public string PeriodType { get; set; }
    }
}

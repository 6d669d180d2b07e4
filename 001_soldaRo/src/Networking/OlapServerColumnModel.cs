/*
 * One OLAP server column: its name, its type, and whether aggregation, grouping and filtering are
 * allowed.
 */
namespace soldaRo.Networking
{
    public class OlapServerColumnModel
    {
        public string Name { get; set; }
        public string Type { get; set; }
        public bool AggregationAllowed { get; set; }
        public bool GroupingAllowed { get; set; }
        public bool FilteringAllowed { get; set; }
    }
}

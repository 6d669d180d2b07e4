/*
 * Describes one OLAP field: its id, name and type, plus flags for aggregation, grouping, filtering
 * and percent; ToString returns Name.
 */
namespace soldaRo.Models.OlapReport
{
    public class OlapFieldModel
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Type { get; set; }
        public bool IsAggregation { get; set; }
        public bool IsGrouping { get; set; }
        public bool IsFiltering { get; set; }
        public bool IsPercent { get; set; }

        public override string ToString()
        {
            return Name;
        }
    }
}

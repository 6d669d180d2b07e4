/*
 * Holds four boolean chart options, set and read as plain properties.
 */
namespace soldaRo.Models
{
    public class ChartSettingsModel
    {
        public bool ColumnType { get; set; }

        public bool Arange { get; set; }

        public bool Use3D { get; set; }

        public bool UseAntialias { get; set; }
    }
}

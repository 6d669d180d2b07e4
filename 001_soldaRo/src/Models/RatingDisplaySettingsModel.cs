/*
 * Display flags for ratings; SortByDesc starts as true, while the other flags default to false.
 */
namespace soldaRo.Models
{
    public class RatingDisplaySettingsModel
    {
        public bool YesterdayHour { get; set; }

        public bool IsPie { get; set; }

        public bool Use3D { get; set; }

        public bool SortByDesc { get; set; } = true;

        public bool ShowAll { get; set; }
    }
}

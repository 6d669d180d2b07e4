/*
 * Global indicator options; DateRange uses Period as its default when no period is passed.
 */
namespace soldaRo.Models
{
    public class IndicatorsGlobalSettingsModel
    {
        public PeriodType? Period { get; set; }

        public DateRange? CustomPeriod { get; set; }

        public bool YesterdayHour { get; set; }

        public bool LongName { get; set; }
    }
}

/*
 * Passes one indicator's settings, period and display flags to a view, together with edit, delete,
 * copy and move callbacks keyed by the indicator's Guid.
 */
using System;

namespace soldaRo.Models
{
    public class IndicatorViewModelContext
    {
        public IndicatorSettingsModel Settings { get; set; }
        public DateRange Period { get; set; }

        public bool UseLongName { get; set; }

        public bool UseYesterdayHour { get; set; }

        public Action<Guid> Edit { get; set; }
        public Action<Guid> Delete { get; set; }
        public Action<Guid> Copy { get; set; }
        public Action<Guid, DirectionType> Move { get; set; }
    }
}

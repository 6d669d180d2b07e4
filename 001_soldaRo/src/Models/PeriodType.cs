/*
 * Lists the selectable report periods. Each member carries a Description attribute with its
 * upper-case, underscore-separated string form, for example CURRENT_WEEK for CurrentWeek and
 * LAST_YEAR for LastYear.
 */
using System.ComponentModel;

namespace soldaRo.Models
{
    public enum PeriodType
    {
        [Description("TODAY")]
        Today,
        [Description("YESTERDAY")]
        Yesterday,
        [Description("CURRENT_WEEK")]
        CurrentWeek,
        [Description("LAST_WEEK")]
        LastWeek,
        [Description("CURRENT_MONTH")]
        CurrentMonth,
        [Description("LAST_MONTH")]
        LastMonth,
        [Description("CURRENT_YEAR")]
        CurrentYear,
        [Description("LAST_YEAR")]
        LastYear,
        [Description("CUSTOM")]
        Custom
    }
}

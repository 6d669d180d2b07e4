/*
 * Represents an inclusive span of days and derives related spans from it. GetPreviewPeriod and
 * GetNextPeriod step one period back or forward according to a PeriodType. When no PeriodType is
 * passed they fall back to the global indicator period from SettingsService. When that is also
 * null or unmatched, they shift by the range's own length. GetDefaultDateRangeFromPeriod builds a
 * range from the current clock time, then moves it one day back while the server close hour has
 * not yet passed. GetPeriodType classifies a range by its length.
 */
using System;
using soldaRo.Services;

namespace soldaRo.Models
{
    public struct DateRange
    {
        public DateRange(DateTime start, DateTime end)
        {
            Start = start;
            End = end;
        }

        public DateTime Start { get; set; }
        public DateTime End { get; set; }

        public override string ToString()
        {
            // Shows both dates only when the span is at least one whole day, so a range from 1 Mar
            // to 1 Mar prints a single date.
            if((End - Start).TotalDays >= 1)
                return Start.ToShortDateString() + " - " + End.ToShortDateString();
            return Start.ToShortDateString();
        }

        public DateRange GetPreviewYear()
        {
            return new DateRange(Start.AddYears(-1), End.AddYears(-1));
        }

        public DateRange GetPreviewPeriod(PeriodType? period = null)
        {
            // An explicit period wins; otherwise the global setting is read, which needs every
            // object from SettingsService.Instance down to IndicatorGlobalSettings to be non-null.
            var p = period ?? SettingsService.Instance.ApplicationSettings.Server.IndicatorGlobalSettings.Period;
            if (p != null)
                switch (p)
                {
                    case Models.PeriodType.CurrentMonth:
                    case Models.PeriodType.LastMonth:
                        // Runs from one month before Start to the day before Start; Start 1 Mar
                        // 2024 gives 1 Feb to 29 Feb.
                        return new DateRange(Start.AddMonths(-1), Start.AddDays(-1));
                    case Models.PeriodType.CurrentWeek:
                    case Models.PeriodType.LastWeek:
                        return new DateRange(Start.AddDays(-7), Start.AddDays(-1));
                    case Models.PeriodType.Today:
                    case Models.PeriodType.Yesterday:
                        return new DateRange(Start.AddDays(-1), Start.AddDays(-1));
                    case Models.PeriodType.CurrentYear:
                    case Models.PeriodType.LastYear:
                        return new DateRange(Start.AddYears(-1), Start.AddDays(-1));
                }
            // The fallback keeps the inclusive length and ends the day before Start: 10–12 Mar
            // spans 2 days, plus 1 gives 3, so the result is 7–9 Mar.
            return new DateRange((Start - (End - Start).Add(TimeSpan.FromDays(1))), Start.AddDays(-1));
        }

        public DateRange GetNextPeriod(PeriodType? period = null)
        {
            var p = period ?? SettingsService.Instance.ApplicationSettings.Server.IndicatorGlobalSettings.Period;
            if (p != null)
                switch (p)
                {
                    case Models.PeriodType.CurrentMonth:
                    case Models.PeriodType.LastMonth:
                        // Starts the day after End and ends one month later less a day; End 31 Jan
                        // 2024 gives 1 Feb to 29 Feb.
                        return new DateRange(End.AddDays(1), End.AddDays(1).AddMonths(1).AddDays(-1));
                    case Models.PeriodType.CurrentWeek:
                    case Models.PeriodType.LastWeek:
                        return new DateRange(End.AddDays(1), End.AddDays(7));
                    case Models.PeriodType.Today:
                    case Models.PeriodType.Yesterday:
                        return new DateRange(End.AddDays(1), End.AddDays(1));
                    case Models.PeriodType.CurrentYear:
                    case Models.PeriodType.LastYear:
                        return new DateRange(End.AddDays(1), End.AddYears(1));
                }
            // The fallback starts the day after End and adds the span plus one day: 10–12 Mar
            // gives 13–15 Mar.
            return new DateRange(End.AddDays(1), (End + (End - Start)).AddDays(1));
        }

        public DateRangePeriodType GetPeriodType()
        {
            var r = End - Start;
            // The thresholds apply to the raw span, so a single-date range has span 0 and counts
            // as Hour; Custom is never returned here.
            if(r.TotalDays <= 0.5)
                return DateRangePeriodType.Hour;
            if(r.TotalDays < 1)
                return DateRangePeriodType.Day;
            if(r.TotalDays <= 7)
                return DateRangePeriodType.Week;
            if(r.TotalDays <= 31)
                return DateRangePeriodType.Month;
            return DateRangePeriodType.Year;
        }

        public static DateRange GetDefaultDateRangeFromPeriod(PeriodType? period)
        {
            DateRange range;
            switch(period)
            {
                case PeriodType.CurrentMonth:
                    var start = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);
                    range = new DateRange(start, start.AddMonths(1).AddDays(-1)); break;
                case PeriodType.LastMonth:
                    var endMonth = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);
                    var start2 = endMonth.AddMonths(-1);
                    var end = endMonth.AddDays(-1);
                    range = new DateRange(start2, end); break;
                case PeriodType.CurrentWeek:
                    DateTime end1;
                    var dayOfWeek = DateTime.Now.DayOfWeek;
                    if(DateTime.Now.DayOfWeek != DayOfWeek.Monday)
                    {
                        // With Sunday as 0, (7 - day) % 7 counts the days up to Sunday: Wednesday
                        // gives 4 and Sunday gives 0, so the week ends on Sunday and starts on the
                        // Monday before it.
                        end1 = DateTime.Now.Date.AddDays((7 - (int)dayOfWeek) % 7);
                    }
                    else end1 = DateTime.Now.Date.AddDays(6);
                    var startWeek = end1.AddDays(-6);
                    range = new DateRange(startWeek, end1);
                    break;
                case PeriodType.LastWeek:
                    // Applies the same Sunday-ending rule to the date one week ago, giving the
                    // previous Monday-to-Sunday week.
                    var lWeek = DateTime.Now.Date.AddDays(-7);
                    var end2 = DateTime.Now.DayOfWeek != DayOfWeek.Monday
                        ? lWeek.AddDays((7 - (int)lWeek.DayOfWeek) % 7)
                        : lWeek.AddDays(6);
                    var start3 = end2.AddDays(-6);
                    range = new DateRange(start3, end2); break;
                case PeriodType.LastYear:
                    range = new DateRange(new DateTime(DateTime.Now.Year - 1, 1, 1),
                        new DateTime(DateTime.Now.Year - 1, 12, 31));
                    break;
                case PeriodType.CurrentYear:
                    range = new DateRange(new DateTime(DateTime.Now.Year, 1, 1),
                        new DateTime(DateTime.Now.Year, 12, 31));
                    break;
                case PeriodType.Yesterday:
                    range = new DateRange(DateTime.Now.Date.AddDays(-1), DateTime.Now.Date.AddDays(-1));
                    break;
                default:
                    // Today, null and any other value give a single-day range for today.
                    range = new DateRange(DateTime.Now.Date, DateTime.Now.Date);
                    break;
            }
            var hour = SettingsService.Instance.ApplicationSettings.Server.CloseHour;
            // Before the close hour, every range, year ranges included, moves one day back; with
            // CloseHour 5 at 03:00 on 10 Mar, Today becomes 9 Mar.
            if(hour != null && DateTime.Now.Hour < hour)
            {
                range.Start = range.Start.AddDays(-1);
                range.End = range.End.AddDays(-1);
            }
            return range;
        }

        public enum DateRangePeriodType
        {
            Hour = 1,
            Day,
            Week,
            Month,
            Year,
            Custom
        }
    }
}

/*
 * Converts between .NET DateTime and Java Date by copying calendar fields one at a time through a
 * Java Calendar in the default time zone.
 */
using System;

using Java.Util;

namespace soldaRo.Droid.Helpers
{
    public static class JavaDateHelper
    {
        public static Date ToJavaDate(this DateTime date)
        {
            Calendar instance = Calendar.GetInstance(Locale.Default);

            // Java Calendar months run from 0 to 11, so December (12) is stored as 11.
            instance.Set(date.Year, date.Month - 1, date.Day, date.Hour, date.Minute, date.Second);

            return instance.Time;
        }

        public static DateTime ToDate(this Date date)
        {
            Calendar instance = Calendar.GetInstance(Locale.Default);
            instance.Time = date;
            int year = instance.Get(CalendarField.Year);
            // Undoes the zero-based month, so Java 0 (January) becomes 1; fractions of a second
            // are not copied.
            int month = instance.Get(CalendarField.Month) + 1;
            int day = instance.Get(CalendarField.DayOfMonth);
            int hour = instance.Get(CalendarField.HourOfDay);
            int minute = instance.Get(CalendarField.Minute);
            int second = instance.Get(CalendarField.Second);

            return new DateTime(year, month, day, hour, minute, second);
        }
    }
}

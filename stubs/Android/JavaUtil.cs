// Stand-in for Mono.Android's Java.Util: Locale, Date and Calendar doing real calendar work on .NET dates.
using System;
using System.Globalization;

namespace Java.Util
{
    public class Locale
    {
        private readonly CultureInfo _culture;

        public Locale(CultureInfo culture)
        {
            _culture = culture;
        }

        public static Locale Default => new Locale(CultureInfo.CurrentCulture);

        public string Language => _culture.TwoLetterISOLanguageName;

        public override string ToString() => _culture.Name.Replace('-', '_');
    }

    public class Date
    {
        public Date(long time)
        {
            Time = time;
        }

        // Milliseconds since 1970-01-01 UTC, as java.util.Date holds them.
        public long Time { get; }
    }

    public enum CalendarField
    {
        Year = 1,
        Month = 2,
        DayOfMonth = 5,
        HourOfDay = 11,
        Minute = 12,
        Second = 13
    }

    public class Calendar
    {
        private DateTime _local = DateTime.Now;

        /// <summary>
        /// The locale is ignored; Java takes settings such as the first day of the week from it.
        /// </summary>
        public static Calendar GetInstance(Locale locale) => new Calendar();

        public Date Time
        {
            get => new Date(new DateTimeOffset(_local).ToUnixTimeMilliseconds());
            set => _local = DateTimeOffset.FromUnixTimeMilliseconds(value.Time).LocalDateTime;
        }

        // Month is 0-based, as in Java.
        public void Set(int year, int month, int date, int hourOfDay, int minute, int second)
        {
            _local = new DateTime(year, 1, 1, 0, 0, 0, DateTimeKind.Local).AddMonths(month).AddDays(date - 1)
                .AddHours(hourOfDay).AddMinutes(minute).AddSeconds(second);
        }

        public int Get(CalendarField field)
        {
            switch (field)
            {
                case CalendarField.Year: return _local.Year;
                case CalendarField.Month: return _local.Month - 1;
                case CalendarField.DayOfMonth: return _local.Day;
                case CalendarField.HourOfDay: return _local.Hour;
                case CalendarField.Minute: return _local.Minute;
                // Any other field gives the second here; Java returns that field's own value.
                default: return _local.Second;
            }
        }
    }
}

/*
 * One row of a rating: order, name, a value with its type, and percent and progress figures;
 * DisplayValue formats the value as text.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace soldaRo.Models
{
    public class RatingDetailItemModel
    {
        public int Order { get; set; }
        public string  Name { get; set; }
        public string ValueType { get; set; }
        public decimal? Value { get; set; }
        public double? Percent { get; set; }
        public double? Progress { get; set; }

        public string DisplayValue
        {
            get
            {
                // Hours are total seconds divided by 3600, so they can exceed 24, and minutes and
                // seconds come from TimeSpan; 3725 seconds gives 01:02:05.
                if (ValueType == "DURATION_IN_SECONDS")
                {
                    return Value.HasValue
                        ? $@"{(int) Value.Value / 3600:D2}:{TimeSpan.FromSeconds((int) Value.Value):mm\:ss}"
                        : "00:00:00";
                }
                // Other types use N2 with the current culture, and a null Value yields null.
                return Value?.ToString("N2");
            }
        }
    }

}

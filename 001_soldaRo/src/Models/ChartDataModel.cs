/*
 * Carries one chart point: a date, label, decimal value and flags. ToString renders it as date and
 * value joined by a colon.
 */
using System;

namespace soldaRo.Models
{
    public class ChartDataModel
    {
        public DateTime Date { get; set; }

        public string Label { get; set; }

        public decimal Value { get; set; }

        public bool IsPercent { get; set; }

        public bool Fake { get; set; }

        public string Type { get; set; }

        public override string ToString()
        {
            return string.Format("{0}:{1}", Date, Value);
        }
    }
}

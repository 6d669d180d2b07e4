/*
 * Wraps an OlapReportType so it can be shown and compared; ToString returns the text that
 * ReportTypeConverter produces for the type.
 */
using soldaRo.Converters;
using soldaRo.Models.OlapReport;

namespace soldaRo.Models.Report
{
    public class ReportTypeSelectWrapper
    {
        public ReportTypeSelectWrapper(OlapReportType reportType)
        {
            ReportType = reportType;
        }

        public OlapReportType ReportType { get; }

        public override string ToString()
        {
            return new ReportTypeConverter().Convert(ReportType, null, null, null).ToString();
        }

        public override bool Equals(object obj)
        {
            // Equality and hash depend only on ReportType, so two wrappers of the same type match.
            return obj is ReportTypeSelectWrapper other && ReportType == other.ReportType;
        }

        public override int GetHashCode()
        {
            return -1380443477 + ReportType.GetHashCode();
        }
    }
}

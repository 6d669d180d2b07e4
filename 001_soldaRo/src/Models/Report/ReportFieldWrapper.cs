/*
 * Wraps an OLAP field with its position and its own Guid inside a report's Groups or Summary list.
 */
using System;
using soldaRo.Models.OlapReport;

namespace soldaRo.Models.Report
{
    public class ReportFieldWrapper
    {
        public OlapFieldModel Field { get; set; }
        public int Order { get; set; }
        public Guid Id { get; set; }
    }
}

/*
 * Holds report rows, each mapping a field id to text.
 */
using System.Collections.Generic;

namespace soldaRo.Models.OlapReport
{
    public class OlapReportResultModel
    {
        public IList<Dictionary<string, string>> Data { get; set; }
    }
}

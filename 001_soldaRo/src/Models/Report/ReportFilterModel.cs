/*
 * Declares an internal class ReportFilterModel that has no members.
 */
namespace soldaRo.Models.Report
{
    internal class ReportFilterModel
    {
    }
}

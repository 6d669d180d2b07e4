/*
 * Three OLAP report kinds; each selects its own column list.
 */
namespace soldaRo.Models.OlapReport
{
    public enum OlapReportType
    {
        SALES,
        TRANSACTIONS,
        DELIVERIES
    }
}

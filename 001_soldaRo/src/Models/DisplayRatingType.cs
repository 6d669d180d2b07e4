/*
 * Lists three display modes for a rating: list, data and chart.
 */
namespace soldaRo.Models
{
    public enum DisplayRatingType
    {
        List,
        Data,
        Chart
    }
}

using soldaRo.Models;

namespace soldaRo.ViewModels
{
    /// <summary>
    /// Pairs a rating entry's Current and Preview data with its Order position in the list.
    /// </summary>
    public class RatingDetailListItemViewModel
    {
        /// <summary>
        /// Порядковый номер позиции
        /// </summary>
        public int Order { get; set; }
        /// <summary>
        /// Текущие данные
        /// </summary>
        public RatingDetailItemModel Current { get; set; }
        /// <summary>
        /// Предыдущие данные
        /// </summary>
        public RatingDetailItemModel Preview { get; set; }
    }
}

namespace soldaRo.Models
{
    public class FilterModel
    {
        /// <summary>
        /// Название колонки
        /// </summary>
        public string Code { get; set; }

        /// <summary>
        /// Ключ фильтра для отправки запросов
        /// </summary>
        public string ParamName { get; set; }

        /// <summary>
        /// Values are compared by Code, so two items with different display text but the same Code
        /// count as equal.
        /// </summary>
        public FilterItemValueModel[] Values { get; set; }

        /// <summary>
        /// Тип фильтра: true - включающий, false - исключающий
        /// </summary>
        public bool IsInclude { get; set; }
    }
}

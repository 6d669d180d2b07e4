/*
 * A filter value whose display text is Value but whose identity is Code: Equals and GetHashCode
 * look only at Code.
 */
namespace soldaRo.Models
{
    public class FilterItemValueModel
    {
        public string Code { get; set; }

        public string Value { get; set; }

        /// <summary>
        /// The argument order is value first, then code, which is the reverse of the property
        /// order.
        /// </summary>
        public FilterItemValueModel(string value, string code)
        {
            Code = code;
            Value = value;
        }

        public override string ToString()
        {
            return Value;
        }


        public override bool Equals(object obj)
        {
            return (obj as FilterItemValueModel)?.Code == Code;
        }

        public override int GetHashCode()
        {
            return Code?.GetHashCode() ?? base.GetHashCode();
        }
    }
}

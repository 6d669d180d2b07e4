/*
 * Pairs an item of any type with the selection flag from BaseSelectedItemViewModel and raises a
 * change notification when Item is replaced by an unequal value.
 */
namespace soldaRo.ViewModels
{
    public class SelectItemViewModel<T> : BaseSelectedItemViewModel
    {
        public SelectItemViewModel(bool isSelect, T item)
        {
            IsSelect = isSelect;
            Item = item;
        }

        private T _item;

        public T Item
        {
            get => _item;
            set
            {
                if (Equals(_item, value))
                    return;

                _item = value;
                FirePropertyChanged();
            }
        }
    }
}

/*
 * Wraps a list of items in per-item selection view models for a pick list that supports single
 * choice, auto close and text filtering. The constructor keeps the full wrapped list in
 * _originItems and shows it through Items. Filter replaces Items with a subset while _originItems
 * stays whole, so SelectedItems, which reads _originItems, still counts selections hidden by the
 * filter. Each item's change handler keeps single selection across both lists and can close the
 * modal.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using soldaRo.Models;
using soldaRo.Services;
using soldaRo.Views;

namespace soldaRo.ViewModels
{
    public class SelectViewModel<T> : BaseViewModel
    {
        public SelectViewModel(IList<T> items, IList<T> selected, bool isMultiple, bool isAutoClose)
        {
            var itemViewModels = new SelectItemViewModel<T>[items.Count];
            for (var i = 0; i < items.Count; i++)
            {
                // An item starts selected when the selected list contains it, using the element
                // type's Equals.
                itemViewModels[i] = new SelectItemViewModel<T>(selected.Contains(items[i]), items[i]);
                itemViewModels[i].PropertyChanged += async (s, e) =>
                {
                    var itemVm = (SelectItemViewModel<T>) s;
                    // Runs on any property change of an item that is selected. In single mode it
                    // clears every other item in both the visible list and the full list. The
                    // cleared items do not cascade, because their IsSelect is false.
                    if (itemVm.IsSelect && !isMultiple)
                    {
                        foreach (var item in Items)
                        {
                            if (!item.Equals(s))
                            {
                                item.IsSelect = false;
                            }
                        }

                        foreach (var originItem in _originItems)
                        {
                            if (!originItem.Equals(s))
                            {
                                originItem.IsSelect = false;
                            }
                        }
                    }

                    // With auto close, selecting an item runs BackModalCommand right after the
                    // other items are cleared.
                    if (itemVm.IsSelect && isAutoClose)
                        BackModalCommand?.Execute(null);
                };
            }

            Items = itemViewModels;
            _originItems = Items;
        }

        private readonly IList<SelectItemViewModel<T>> _originItems;

        private IList<SelectItemViewModel<T>> _items;

        public IList<SelectItemViewModel<T>> Items
        {
            get => _items;
            set
            {
                if (Equals(Items, value))
                {
                    return;
                }

                _items = value;
                FirePropertyChanged(nameof(SelectedItems));
                FirePropertyChanged();
            }
        }

        private string _filterText;

        public string FilterText
        {
            get => _filterText;
            set
            {
                if (string.Equals(_filterText, value, StringComparison.Ordinal))
                {
                    return;
                }

                _filterText = value;
                FirePropertyChanged();
            }
        }

        private string _placeholder;

        public string Placeholder
        {
            get => _placeholder;
            set
            {
                if (string.Equals(_placeholder, value, StringComparison.Ordinal))
                {
                    return;
                }

                _placeholder = value;
                FirePropertyChanged();
            }
        }

        /// <summary>
        /// Returns null only when _originItems is null, and an empty array when nothing is
        /// selected.
        /// </summary>
        public IList<T> SelectedItems => _originItems?.Where(x => x.IsSelect).Select(x => x.Item).ToArray();
        
        public void Filter(string filter)
        {
            // filter must not be null here. Example: "AN" becomes "an", and of the items "Apple"
            // and "Banana" only "Banana" stays. Items whose Item or ToString is null are dropped,
            // and an empty filter keeps all the others.
            filter = filter.ToLowerInvariant();
            Items = _originItems?.Where(x => x.Item?.ToString()?.ToLowerInvariant().Contains(filter) ?? false).ToList();
            FirePropertyChanged(nameof(Items));
        }
    }
}

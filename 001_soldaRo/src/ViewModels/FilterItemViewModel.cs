/*
 * Represents one filter row. It holds a FilterModel, the full list of values the filter can take,
 * and an enabled flag that also drives Opacity. ShowSelectValues opens a modal SelectView
 * preloaded with all the values and the current selection. When that view reports back, the
 * selection is written into Filter.Values and the comma-joined ValuesStr text is refreshed.
 */
using soldaRo.Models;
using soldaRo.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using soldaRo.Helpers;
using Xamarin.Forms;
using soldaRo.Views;

namespace soldaRo.ViewModels
{
    public class FilterItemViewModel : LightBaseViewModel
    {
        private readonly IList<FilterItemValueModel> _allValues;
        private FilterModel _filter;
        private bool _isEnabled = true;

        public FilterModel Filter
        {
            get => _filter;
            set
            {
                if (object.Equals(_filter, value))
                {
                    return;
                }
                _filter = value;
                SendPropertyChanged(nameof(ValuesStr));
                SendPropertyChanged(nameof(Filter));
            }
        }
        public bool IsEnabled
        {
            get
            {
                return _isEnabled;
            }
            set
            {
                if (_isEnabled == value)
                {
                    return;
                }
                _isEnabled = value;
                SendPropertyChanged(nameof(Opacity));
                SendPropertyChanged(nameof(IsEnabled));
            }
        }
        /// <summary>
        /// Disabled rows show at 0.4 opacity and enabled rows at 1.0. The IsEnabled setter raises
        /// Opacity so that bindings follow.
        /// </summary>
        public double Opacity { get
            {
                if (!IsEnabled)
                    return 0.4;
                return 1.0;
            } }

        /// <summary>
        /// A null Filter or null Values gives an empty string; values such as A and B become "A,
        /// B".
        /// </summary>
        public string ValuesStr => string.Join(", ", Filter?.Values?.Select(x => x.Value) ?? new string[0]);

        public Dictionary<string, string> ReplaceImageMap => new Dictionary<string, string>()
        {
            { "icon_color", "#fff" }
        };

        public FilterItemViewModel(FilterModel filter, IList<FilterItemValueModel> allValues, bool isEnabled = true)
        {
            Filter = filter;
            _allValues = allValues;
            IsEnabled = isEnabled;
        }

        public virtual async void ShowSelectValues()
        {
            // The first argument is false only for the filter code "wordDishDelete". The same code
            // is also looked up as a localization key.
            var view = new SelectView(Filter.Code != "wordDishDelete", true, LocalizationService.Instance.GetLocalization(Filter.Code), false);
            view.SetData(_allValues, Filter.Values ?? new FilterItemValueModel[0]);
            view.BackNotification = () =>
            {
                // Filter.Values is replaced inside the existing Filter, so the Filter setter does
                // not fire. The explicit ValuesStr notification refreshes the shown text.
                Filter.Values = view.GetViewModel<FilterItemValueModel>().SelectedItems.ToArray();
                FirePropertyChanged(nameof(ValuesStr));
            };
            await NavigationService.Instance.NavigateModalAsync(view);
        }
    }
}

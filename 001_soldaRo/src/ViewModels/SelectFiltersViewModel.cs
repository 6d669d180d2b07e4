/*
 * Builds the editable list for the filter picker: one FilterItemViewModel per fixed filter code,
 * seeded with values already chosen and with the choices from FilterService. Selected derives the
 * active filters from that list on each read. When nothing is selected at construction, the
 * wordDishDelete, wordOrderDelete and wordOrderStorned filters take their values from the default
 * global filters. ClearFiltersCommand empties every filter and, in the global variant, re-applies
 * defaults built from the server's sale markets.
 */
using soldaRo.Models;
using soldaRo.Services;
using System.Collections.Generic;
using System.Linq;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace soldaRo.ViewModels
{
    public class SelectFiltersViewModel : BaseViewModel
    {
        private readonly bool _isGlobal;
        /// <summary>
        /// A null currentFilters is treated as an empty list. Each code's display name comes from
        /// localization, and a code missing from the FilterService values gets an empty choice
        /// list.
        /// </summary>
        public SelectFiltersViewModel(IList<FilterModel> currentFilters, bool global)
        {
            if (currentFilters == null)
                currentFilters = new List<FilterModel>();

            _isGlobal = global;

            // ListFilters keeps the order of this array.
            string[] filtersCode = new[]
            {
                "wordDepartment", "wordJurName", "wordConception", "wordRoomGroup",
                "wordRestaurantSection","wordCash", "wordCookingPlace", "wordPayType",
                "wordCategory", "wordTypeNomenclature", "wordOfficiant",
                "wordDish", "wordTypeDelivery", "wordTypeOrder",
                "wordDishDelete", "wordOrderDelete", "wordOrderStorned",
                "wordOrderBanquet","dayOfWeek", "hourClose"
            };

            IDictionary<string, IList<FilterItemValueModel>> filterValues = FilterService.GetFilterValues();

            // Takes the major part of the server licence version, so "5.4" gives 5 and oldVersion
            // is true. When the first part is not numeric, oldVersion stays false. On an old
            // server, the wordOrderStorned row is built with its last argument set to false.
            bool oldVersion = int.TryParse(SettingsService.Instance.ApplicationSettings.Server.LicenseInfo.Version.Split('.')[0], out int front_version) && front_version < 6;

            ListFilters = filtersCode.Select(x =>
            {
                FilterModel filter = new FilterModel
                {
                    Code = x,
                    ParamName = LocalizationService.Instance.GetLocalization(x),
                    Values = currentFilters?.FirstOrDefault(f => f.Code == x)?.Values
                };

                var values = filterValues.ContainsKey(x) ? filterValues[x] : new FilterItemValueModel[] { };

                return new FilterItemViewModel(filter, values, !oldVersion || x != "wordOrderStorned");
            }).ToArray();


            // Selected is computed from the list just built, so zero means no incoming filter had
            // a non-empty Values array.
            if (Selected.Count == 0)
            {
                // Defaults are requested with an empty value list, and only the three codes below
                // are read from them. A code absent from the defaults leaves that filter's Values
                // null.
                IList<FilterModel> defaultFilters = SettingsService.Instance.
                    GetDefaultGlobalFilters(new List<FilterItemValueModel>());

                FilterItemViewModel filterDishDelete = ListFilters.FirstOrDefault(x => x.Filter.Code == "wordDishDelete");
                FilterItemViewModel filterOrderDelete = ListFilters.FirstOrDefault(x => x.Filter.Code == "wordOrderDelete");
                FilterItemViewModel filterOrderStorned = ListFilters.FirstOrDefault(x => x.Filter.Code == "wordOrderStorned");

                if (filterDishDelete != null)
                {
                    filterDishDelete.Filter.Values = defaultFilters.FirstOrDefault(x => x.Code == "wordDishDelete")?.Values;
                }
                if (filterOrderDelete != null)
                {
                    filterOrderDelete.Filter.Values = defaultFilters.FirstOrDefault(x => x.Code == "wordOrderDelete")?.Values;
                }
                if (filterOrderStorned != null)
                {
                    filterOrderStorned.Filter.Values = defaultFilters.FirstOrDefault(x => x.Code == "wordOrderStorned")?.Values;
                }
            }
        }

        private ICollection<FilterItemViewModel> _listFilters;

        public ICollection<FilterItemViewModel> ListFilters
        {
            get => _listFilters;
            set
            {
                if (Equals(ListFilters, value))
                    return;

                _listFilters = value;
                FirePropertyChanged(nameof(Selected));
                FirePropertyChanged(nameof(ClearFiltersCommand));
                FirePropertyChanged();
            }
        }

        public IList<FilterModel> Selected
        {
            // Recomputed on every read. A filter counts as selected only when its Values array is
            // non-null and non-empty, and the result is a new array each time.
            get => ListFilters
                .Where(x => x.Filter.Values != null && x.Filter.Values.Length > 0)
                .Select(x => x.Filter).ToArray();
        }

        public Command ClearFiltersCommand => new Command(() =>
        {
            // Every row is emptied and its ValuesStr re-raised before any defaults are applied, so
            // the non-global picker ends fully cleared.
            foreach (var item in ListFilters)
            {
                item.Filter.Values = new FilterItemValueModel[] { };
                item.FirePropertyChanged(nameof(item.ValuesStr));
            }

            if (_isGlobal)
            {
                IList<FilterModel> defaultFilters = SettingsService.Instance.GetDefaultGlobalFilters(SettingsService.Instance.ApplicationSettings.Server.OlapFilterValues.SaleMarkets);

                foreach (var defaultFilter in defaultFilters)
                {
                    // Defaults are matched to rows by ParamName, which is the localized name, not
                    // by Code; a default whose name matches no row is ignored.
                    FilterItemViewModel currentFilter = ListFilters.FirstOrDefault(x => x.Filter.ParamName == defaultFilter.ParamName);

                    if (currentFilter != null)
                    {
                        currentFilter.Filter.Values = defaultFilter.Values;
                        currentFilter.FirePropertyChanged(nameof(currentFilter.ValuesStr));
                    }
                }
            }
        });
    }
}

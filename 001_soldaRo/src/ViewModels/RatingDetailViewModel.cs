/*
 * Backs the rating detail table. It holds the current and previous period items and builds Items,
 * one row per position that pairs both periods. Data is reloaded from RatingsService on a period
 * change, on the refresh command and after filters are picked, and each load rebuilds the rows.
 * OpenChart hands the loaded lists, settings and period to a chart page.
 */
using System.Collections.Generic;
using System.Linq;
using soldaRo.Models;
using soldaRo.Services;
using soldaRo.Views;
using Xamarin.Forms;

namespace soldaRo.ViewModels
{
    public class RatingDetailViewModel : BaseRatingViewModel
    {
        private RatingSettingsModel _settings;
        private IList<RatingDetailItemModel> _currentItems;
        private IList<RatingDetailItemModel> _previewItems;
        private IList<RatingDetailListItemViewModel> _items;
        public RatingSettingsModel Settings
        {
            get => _settings;
            set
            {
                if (Equals(_settings, value)) { return; }
                _settings = value;
                // VisiblePercent is derived from Settings, so it is announced whenever Settings
                // changes.
                FirePropertyChanged("VisiblePercent");
                FirePropertyChanged();
            }
        }
        /// <summary>
        /// True when the rating parameter is not itself a percentage.
        /// </summary>
        public bool VisiblePercent => !Settings.Param.IsPercent;
        public IList<RatingDetailItemModel> CurrentItems
        {
            get => _currentItems;
            set
            {
                if (Equals(CurrentItems, value)) { return; }
                _currentItems = value;
                FirePropertyChanged();
            }
        }
        public IList<RatingDetailItemModel> PreviewItems
        {
            get => _previewItems;
            set
            {
                if (Equals(PreviewItems, value)) { return; }
                _previewItems = value;
                FirePropertyChanged();
            }
        }
        public IList<RatingDetailListItemViewModel> Items
        {
            get => _items;
            set
            {
                if (Equals(Items, value)) { return; }
                _items = value;
                FirePropertyChanged();
            }
        }
        public Command SelectFilterCommand => new Command(async () =>
        {
            var view = new SelectFiltersView(Settings.Filters, false);
            // Runs when the filter page returns: the chosen filters replace the stored ones, are
            // saved, and trigger a reload through OnChangePeriod.
            view.BackNotification = () => {
                Settings.Filters = view.ViewModel.Selected;
                RatingsService.Save(Settings);
                OnChangePeriod();
            };
            await NavigationService.Instance.NavigateModalAsync(view);
        });
        public Command RefreshDataCommand => new Command(() =>
        {
            LoadData();
        });
        public RatingDetailViewModel(RatingDetailContextModel context)
        {
            CurrentItems = context.CurrentItems;
            PreviewItems = context.PreviewItems;
            CurrentPeriod = context.CurrentPeriod;
            Settings = context.Settings;
            UpdateList();
        }
        public void UpdateList()
        {
            var items = new List<RatingDetailListItemViewModel>();
            // With no current items, the table is emptied.
            if(CurrentItems == null)
            {
                Items = items;
                FirePropertyChanged("Items");
                return;
            }
            // The row count is the length of the longer list; e.g. 5 current and 3 previous items
            // give 5 rows, and the last two get a null Preview from ElementAtOrDefault.
            // PreviewItems must be non-null at this point.
            int countPositions = CurrentItems.Count > PreviewItems.Count ? CurrentItems.Count : PreviewItems.Count;
            for (int i = 0; i < countPositions; i++)
            {
                items.Add(new RatingDetailListItemViewModel
                {
                    Order = i + 1,
                    Current = CurrentItems.ElementAtOrDefault(i),
                    Preview = PreviewItems.ElementAtOrDefault(i)
                });
            }
            Items = items;
            FirePropertyChanged("Items");
        }
        public void OpenChart()
        {
            NavigationService.Instance.NavigationTo(new RatingChartView(CurrentItems, PreviewItems, Settings, CurrentPeriod), false);
        }
        protected override void OnChangePeriod()
        {
            LoadData();
        }
        /// <summary>
        /// Async void, so callers do not wait for the reload, and an exception from the fetch does
        /// not return to them.
        /// </summary>
        private async void LoadData()
        {
            IsLoading = true;
            // The service result holds the current period at index 0 and the previous period at
            // index 1.
            var items = await RatingsService.GetRatingDataAsync(Settings, CurrentPeriod);
            CurrentItems = items[0];
            PreviewItems = items[1];
            IsLoading = false;
            UpdateList();
        }
        protected override DisplayRatingType GetDisplayType() => DisplayRatingType.Data;
    }
}

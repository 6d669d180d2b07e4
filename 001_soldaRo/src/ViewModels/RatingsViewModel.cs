/*
 * Shows a scrollable list of ratings, each a RatingViewModel built from a RatingSettingsModel.
 * _ratingSettings holds every setting in display order with a 1-based Order, while Ratings holds
 * view models for only a leading part of it, loaded six at first and two more at a time. Add,
 * Copy, DeleteRating, Move and Edit keep both lists and the Order values in step and persist
 * through RatingsService; CreateRating hands these methods to each rating so its item can act on
 * itself. Changes to the global filters or the period reload every shown rating.
 */
using soldaRo.Models;
using soldaRo.Services;
using soldaRo.Views;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;

namespace soldaRo.ViewModels
{
    public class RatingsViewModel : BaseRatingViewModel
    {
        #region Приватные поля

        /// <summary>
        /// Full list in display order; the item at index i is expected to have Order i + 1, which
        /// the index arithmetic in DeleteRating, Copy and Move relies on.
        /// </summary>
        private IList<RatingSettingsModel> _ratingSettings;
        /// <summary>
        /// View models for the first Count entries of _ratingSettings, in the same order.
        /// </summary>
        ObservableCollection<RatingViewModel> _ratings = new ObservableCollection<RatingViewModel>();

        #endregion

        #region Публичные свойства

        /// <summary>
        /// Set by the view to scroll the list to its start; Add and Copy call it after inserting a
        /// rating.
        /// </summary>
        public Action ToTopCollection
        {
            get => _toTopCollection;
            set
            {
                if (Equals(_toTopCollection, value))  return;
                _toTopCollection = value;

                FirePropertyChanged(nameof(ShowLastCollectionItemCommand));
                FirePropertyChanged(nameof(ToTopCollection));
            }
        }
        private Action _toTopCollection;

        public ObservableCollection<RatingViewModel> Ratings
        {
            get => _ratings;
            set
            {
                if (Equals(Ratings, value)) return;
                _ratings = value;

                FirePropertyChanged(nameof(ShowLastCollectionItemCommand));
                FirePropertyChanged(nameof(RefreshRatingsCommand));
                FirePropertyChanged(nameof(Ratings));
            }
        }

        public bool IsRefreshing
        {
            get => _isRefreshing;
            set
            {
                if (_isRefreshing == value) return;
                _isRefreshing = value;

                FirePropertyChanged(nameof(IsRefreshing));
            }
        }
        private bool _isRefreshing;
        #endregion

        #region Комманды

        public Command FiltersCommand => new Command(async () =>
        {
            var view = new SelectFiltersView(FilterService.GetRatingsGlobalFilters());
            view.BackNotification = () =>
            {
                // Copied into a list so FillIsEmptyDepartment works on this selection.
                var selected = view.ViewModel.Selected.ToList();
                FilterService.FillIsEmptyDepartment(selected);

                var globalFilters = SettingsService.Instance.ApplicationSettings.Server.GlobalRatingsFilters;
                // Returns without saving or reloading when the selection matches the stored global
                // filters: same count, same codes, and each filter has the same number of values,
                // all found in the stored one. Stored A:[1,2] and selected A:[2,1] therefore count
                // as unchanged.
                if (globalFilters != null
                    && selected.Count == globalFilters?.Count
                    && selected.Select(x => x.Code).ToArray() is var selectedFiltersCodes
                    && globalFilters.Select(x => x.Code).ToArray() is var globalFiltersCodes
                    && selectedFiltersCodes.All(globalFiltersCodes.Contains)
                    && selected.All(filter => globalFilters.First(x => x.Code == filter.Code) is var globalFilter
                                              && globalFilter.Values?.Length == filter.Values?.Length
                                              && filter.Values.All(globalFilter.Values.Contains)))
                    return;

                // A changed selection is persisted and every shown rating reloads with it.
                FilterService.SaveRatingsGlobalFilters(selected);
                foreach (var rating in Ratings)
                    rating.LoadData();
            };

            await NavigationService.Instance.NavigateModalAsync(view);
        });

        public Command AddCommand => new Command(Add);

        /// <summary>
        /// Appends the next two ratings, for when the list is scrolled to its end.
        /// </summary>
        public Command ShowLastCollectionItemCommand => new Command(() =>
        {
            AddForShow();
        });
        public Command RefreshRatingsCommand => new Command(() =>
        {
            IsRefreshing = false;
            FirePropertyChanged(nameof(IsRefreshing));
            foreach (var rating in Ratings)
                rating.LoadData();
        });

        #endregion

        #region Конструктор

        public RatingsViewModel()
        {
            // A null result becomes an empty list so the methods below can use it directly.
            _ratingSettings = RatingsService.GetSettings() ??
                              new List<RatingSettingsModel>();

            // Renumbers Order as 1..n from the stored order so that position and Order agree.
            if (_ratingSettings !=null)
                for (int i = 0; i < _ratingSettings.Count; i++)
                    _ratingSettings[i].Order = i + 1;

            RatingDisplaySettings = SettingsService.Instance.GetRatingDisplaySettings();
        }

        #endregion

        #region Публичные методы
        public void OnAppearing()
        {
            LoadRatings();
        }

        public void LoadRatings()
        {
            // With settings, the first six are shown. Without any, and unless the server marks
            // ratings as deleted by hand, demo ratings are created when OLAP columns are known and
            // then shown.
            if (_ratingSettings?.Count > 0)
            {
                AddForShow(true);
            }
            else if (!SettingsService.Instance.ApplicationSettings.Server.DeleteRatingsManual)
            {
                if (SettingsService.Instance.ApplicationSettings?.Server?.OlapColumns != null)
                {
                    //Заполняем демо данными
                    RatingsService.CreateDemoRatings();
                    _ratingSettings = RatingsService.GetSettings();
                    AddForShow(true);
                }
            }
            
            FirePropertyChanged(nameof(Ratings));
        }

       
        public void DeleteRating(Guid id)
        {
            // Removes the rating from both lists, then shifts later items up. With orders 1,2,3,4
            // and 2 deleted, the list becomes [1,3,4], Skip(1) reaches 3 and 4, and they become 2
            // and 3.
            var setting = _ratingSettings.FirstOrDefault(x => x.Id == id);

            _ratingSettings.Remove(setting);
            Ratings.Remove(Ratings.FirstOrDefault(x => x.Settings.Id == id));

            foreach (var ratingSetting in _ratingSettings.Skip(setting.Order - 1))
            {
                ratingSetting.Order--;
            }

            RatingsService.Save(_ratingSettings);
        }

        public async void Edit(Guid id)
        {
            // The settings object is edited in place; on return the shown rating takes the new
            // settings and only that one is saved.
            var view = new RatingSettingsView(_ratingSettings.FirstOrDefault(x => x.Id == id), false);
            view.BackNotification = () =>
            {
                var rating = Ratings.FirstOrDefault(x => x.Settings.Id == id);
                rating?.SetSettings(view.ViewModel.Settings);

                RatingsService.Save(view.ViewModel.Settings);
            };

            await NavigationService.Instance.NavigateModalAsync(view);
        }

        public void Copy(Guid id)
        {
            // The copy goes right after its source. A source with Order 3 gives a copy with Order
            // 4 at index 3, and Skip(4) raises the former 4th item and those after it by one.
            var copySettings = _ratingSettings.FirstOrDefault(x => x.Id == id)?.Copy();
            if (copySettings == null)
                return;

            copySettings.Order++;
            copySettings.Id = Guid.NewGuid();

            _ratingSettings.Insert(copySettings.Order - 1, copySettings);

            foreach (var setting in _ratingSettings.Skip(copySettings.Order))
            {
                setting.Order++;
            }

            // Inserts at the copy's index, which assumes the source rating is already shown in
            // Ratings.
            Ratings.Insert(copySettings.Order - 1, CreateRating(copySettings));

            RatingsService.Save(copySettings);


            ToTopCollection?.Invoke();
        }

        public void Move(Guid id, DirectionType type)
        {
            // With a single rating there is no neighbour to swap with.
            if (_ratingSettings.Count == 1)
                return;

            var rating = Ratings.First(x => x.Settings.Id == id);
            var moveSettings = _ratingSettings.First(x => x.Id == id);

            // Up lowers the target Order and Dowm raises it; leaving the range 1..Count ends the
            // move, so Order 1 moved up gives 0 and returns.
            int newIndex = moveSettings.Order;

            switch (type)
            {
                case DirectionType.Up:
                    if (--newIndex <= 0)
                        return;
                    break;

                case DirectionType.Dowm:
                    if (++newIndex > _ratingSettings.Count)
                        return;
                    break;
            }

            // Swaps Order values with the rating that holds the target position.
            var otherMoveSettings = _ratingSettings.First(x => x.Order == newIndex);

            otherMoveSettings.Order = moveSettings.Order;
            moveSettings.Order = newIndex;

            // If the neighbour below is not shown yet, the next page is loaded so its view model
            // exists.
            if (Ratings.Count < newIndex)
                AddForShow();

            var otherRating = Ratings.First(x => x.Settings.Id == otherMoveSettings.Id);

            // Re-sorted so list position matches the swapped Order values again.
            _ratingSettings = _ratingSettings.OrderBy(x => x.Order).ToList();

            // Places both view models at the indexes given by their new Order.
            Ratings[moveSettings.Order - 1] = rating;
            Ratings[otherMoveSettings.Order - 1] = otherRating;

            RatingsService.Save(_ratingSettings);
        }

        #endregion

        #region Приватные методы

        public async void Add()
        {
            var view = new RatingSettingsView(new RatingSettingsModel
            {
                Id = Guid.NewGuid(),
                Order = 1
            }, true);

            view.BackNotification = () =>
            {
                // Closing without settings or without a chosen Param adds nothing.
                if (view.ViewModel.Settings == null || view.ViewModel.Settings.Param == null)
                    return;

                // The new rating takes Order 1 at the front, so every existing one moves down by
                // one.
                foreach (var ratingSetting in _ratingSettings)
                    ratingSetting.Order++;

                _ratingSettings.Insert(0, view.ViewModel.Settings);
                Ratings.Insert(0, CreateRating(view.ViewModel.Settings));

                RatingsService.Save(view.ViewModel.Settings);

                ToTopCollection?.Invoke();

            };

            await NavigationService.Instance.NavigateModalAsync(view);
        }

        public void AddForShow(bool init = false)
        {
            // Skips what is already shown and takes six on init, otherwise two; with 10 settings
            // and 6 shown, the 7th and 8th are added.
            var settingsToShow = _ratingSettings.Skip(Ratings?.Count ?? 0).Take(init ? 6 : 2);

            if (Ratings != null)
            {
                foreach (var setting in settingsToShow)
                    Ratings.Add(CreateRating(setting));
            }
            else
                Ratings = new ObservableCollection<RatingViewModel>(settingsToShow.Select(CreateRating));
        }

        /// <summary>
        /// Pushes the new period to every shown rating and reloads it.
        /// </summary>
        protected override void OnChangePeriod()
        {
            foreach (var rating in Ratings)
            {
                rating.DatePeriod = CurrentPeriod;
                rating.LoadData();
            }
        }

        protected override DisplayRatingType GetDisplayType()
        {
            return DisplayRatingType.List;
        }

        /// <summary>
        /// Each rating gets the current period, display options and this model's methods as
        /// callbacks.
        /// </summary>
        private RatingViewModel CreateRating(RatingSettingsModel settings)
        {
            return new RatingViewModel(new RatingViewModelContext
            {
                Settings = settings,
                Period = CurrentPeriod,
                UseYesterdayHour = RatingDisplaySettings.YesterdayHour,
                SortByDesc = RatingDisplaySettings.SortByDesc,
                Delete = DeleteRating,
                Edit = Edit,
                Copy = Copy,
                Move = Move
            });
        }

        #endregion
    }
}

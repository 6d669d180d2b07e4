/*
 * Edits the settings of one rating. The header shows whether the rating is new or being edited,
 * and three commands open modal selection views for the aggregated parameter, the grouping subject
 * and the filters. When a view closes, its BackNotification writes the choice into the shared
 * Settings object and raises change notifications so bound controls refresh. Settings is changed
 * in place, so whoever passed the model in sees every edit.
 */
using soldaRo.Models;
using soldaRo.Models.OlapReport;
using soldaRo.Services;
using soldaRo.Views;
using System;
using System.Linq;
using Xamarin.Forms;

namespace soldaRo.ViewModels
{
    public class RatingSettingsViewModel : BaseViewModel
    {
        #region Приватные поля

        /// <summary>
        /// These field ids are offered as subjects even when they are aggregations, through the
        /// filter in SelectSubjectCommand.
        /// </summary>
        private static string[] _exceptionGroupFieldIds = new[] { "OrderNum", "FiscalChequeNumber" };

        private string _header;
        private RatingSettingsModel _settings;

        #endregion

        #region Публичные свойства

        public string Header
        {
            get => _header;
            set
            {
                if (string.Equals(_header, value, StringComparison.Ordinal))
                    return;
                _header = value;
                FirePropertyChanged(nameof(Header));
            }
        }

        public RatingSettingsModel Settings
        {
            get => _settings;
            set
            {
                if (Equals(_settings, value)) return;
                _settings = value;
                // ListOfFilters is computed from Settings, so replacing Settings has to announce
                // it too.
                FirePropertyChanged(nameof(ListOfFilters));
                FirePropertyChanged(nameof(Settings));
            }
        }

        /// <summary>
        /// Joins filter parameter names with ", ", so filters A and B give "A, B"; a null Settings
        /// or Filters gives an empty string.
        /// </summary>
        public string ListOfFilters => string.Join(", ", Settings?.Filters?.Select(x => x.ParamName) ?? new string[0]);

        #endregion

        #region Комманды

        /// <summary>
        /// Offers only aggregation parameters, sorted by name. The current Param is preselected by
        /// Id, or a null item is passed when nothing matches.
        /// </summary>
        public Command SelectParamCommand => new Command(async () =>
        {
            var view = new SelectView(false, true, "", true);

            var itemsSource = RatingsService.GetParams()
                .Where(x => x.IsAggregation)
                .OrderBy(x => x.Name)
                .ToArray();

            view.SetData(itemsSource, new[] { itemsSource.FirstOrDefault(x => x.Id == Settings.Param?.Id) });

            view.BackNotification = () =>
            {
                // Binds the first selected item and leaves the settings unchanged when nothing was
                // selected.
                if (view.GetViewModel<OlapFieldModel>().SelectedItems?.FirstOrDefault() is var param && param == null)
                    return;

                Settings.Param = param;
                // The title falls back to the parameter name only when empty, so a title the user
                // typed survives a parameter change.
                if (string.IsNullOrEmpty(Settings.Title))
                    Settings.Title = param.Name;

                FirePropertyChanged(nameof(Settings));
            };

            await NavigationService.Instance.NavigateModalAsync(view);
        });

        public Command SelectSubjectCommand => new Command(async () =>
        {
            var view = new SelectView(false, true, "", true);

            var itemsSource = RatingsService.GetParams()
                .Where(x => x.IsGrouping && !x.IsAggregation || _exceptionGroupFieldIds.Contains(x.Id))
                .OrderBy(x => x.Name)
                .ToArray();

            view.SetData(itemsSource, new[] { itemsSource.FirstOrDefault(x => x.Id == Settings.Subject?.Id) });

            view.BackNotification = () =>
            {
                if (view.GetViewModel<OlapFieldModel>().SelectedItems?.FirstOrDefault() is var subject && subject == null)
                    return;

                Settings.Subject = subject;
                FirePropertyChanged(nameof(Settings));
            };

            await NavigationService.Instance.NavigateModalAsync(view);
        });

        public Command SelectFilterCommand => new Command(async () =>
        {
            var view = new SelectFiltersView(Settings.Filters, false);
            view.BackNotification = () =>
            {
                // The selection replaces the filter list as a whole; only ListOfFilters is
                // announced because the Settings reference stays the same.
                Settings.Filters = view.ViewModel.Selected;
                FirePropertyChanged(nameof(ListOfFilters));
            };

            await NavigationService.Instance.NavigateModalAsync(view);
        });

        #endregion
        /// <summary>
        /// The settings object is kept as given rather than copied, so edits land in the caller's
        /// model.
        /// </summary>
        public RatingSettingsViewModel(RatingSettingsModel settings, bool isNew)
        {
            Settings = settings;
            Header = isNew ? LocalizationService.Instance.GetLocalization("wordNewRating") : LocalizationService.Instance.GetLocalization("wordEditRating");
        }
    }
}

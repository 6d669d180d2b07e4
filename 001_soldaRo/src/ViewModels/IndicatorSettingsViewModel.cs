/*
 * Edits one indicator's settings in place: its parameter and title through a picker, and its
 * filters through a filter dialog. ListOfFilters gives the filter names as one comma-separated
 * string for display. Assigning Settings raises change notice for both Settings and ListOfFilters.
 * The commands change the same Settings object directly and don't save it here.
 */
using System.Linq;
using soldaRo.Models;
using soldaRo.Models.OlapReport;
using soldaRo.Services;
using soldaRo.Views;
using Xamarin.Forms;

namespace soldaRo.ViewModels
{
    public class IndicatorSettingsViewModel : BaseViewModel
    {
        private IndicatorSettingsModel _settings;

        public IndicatorSettingsModel Settings
        {
            get { return _settings; }
            set
            {
                if (Equals(_settings, value))
                {
                    return;
                }

                _settings = value;
                FirePropertyChanged(nameof(ListOfFilters));
                FirePropertyChanged(nameof(Settings));
            }
        }

        public string ListOfFilters
            => string.Join(", ", Settings?.Filters?.Select(x => x.ParamName) ?? new string[0]);

        public Command SelectParamCommand
        {
            get
            {
                return new Command(async () =>
                {
                    // Offers only aggregation parameters, sorted by name, with the current
                    // parameter preselected; the preselection array holds null when there is no
                    // match.
                    var view = new SelectView(false, true, "", true);
                    var values = IndicatorService.GetIndicatorParams().Where(x => x.IsAggregation)
                        .OrderBy(x => x.Name).ToArray();
                    view.SetData(values, new[]
                    {
                        values.FirstOrDefault(x => x.Id == Settings.Param?.Id)
                    });
                    view.BackNotification = () =>
                    {
                        var item = view.GetViewModel<OlapFieldModel>().SelectedItems?.FirstOrDefault();
                        // Closing without a selection leaves the settings unchanged.
                        if (item == null)
                        {
                            return;
                        }

                        // Choosing a parameter also replaces the title with its name. Change
                        // notice is raised by hand because the object is changed in place.
                        Settings.Title = item.Name;
                        Settings.Param = item;
                        FirePropertyChanged(nameof(Settings));
                    };

                    await NavigationService.Instance.NavigateModalAsync(view);
                });
            }
        }

        public Command SelectFilterCommand
        {
            get
            {
                return new Command(async () =>
                {
                    var view = new SelectFiltersView(Settings.Filters, false);
                    view.BackNotification = () =>
                    {
                        // The Settings setter isn't run here, so ListOfFilters must be raised
                        // explicitly for the displayed list to update.
                        Settings.Filters = view.ViewModel.Selected;
                        FirePropertyChanged(nameof(ListOfFilters));
                    };

                    await NavigationService.Instance.NavigateModalAsync(view);
                });
            }
        }

        public IndicatorSettingsViewModel(IndicatorSettingsModel settings)
        {
            Settings = settings;
        }
    }
}

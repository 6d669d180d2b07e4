/*
 * Lists saved server configurations, marks the one matching the application's current server as
 * selected, and opens ServerSettingsView to add or edit entries. Each item gets OnCheckSettings as
 * its callback, which clears IsSelect on every other item. Results return through the view's
 * BackNotification: a deleted entry is removed, a copied one is cloned under a new Id, and
 * otherwise EndEditSettings saves the edit. CurrentSelectedSettings holds the model being edited
 * between opening the view and that callback.
 */
using soldaRo.Models;
using soldaRo.Services;
using soldaRo.Views;
using Newtonsoft.Json;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;

namespace soldaRo.ViewModels
{
    public class ListServerSettingsViewModel : BaseViewModel
    {
        public ObservableCollection<ServerSettingsListItemViewModel> Settings { get; set; }

        public ServerSettingsModel CurrentSelectedSettings { get; set; }

        public Command AddSettingsCommand => new Command(() =>
                                                         {
                                                             // New entries get a fresh Id and default colors.
                                                             // They are saved and listed only if the view does
                                                             // not report a deletion.
                                                             CurrentSelectedSettings = new ServerSettingsModel { Id = Guid.NewGuid(), PreviewColor = "#2DAA79", CurrentColor = "#81c7f8" };
                                                             ServerSettingsView view = new ServerSettingsView(CurrentSelectedSettings);
                                                             view.BackNotification = () => { if (!view.ViewModel.IsDeleted) EndEditSettings(); };
                                                             NavigationService.Instance.NavigationTo(view, false);
                                                         });

        public Command SetDemoCommand => new Command(() =>
                                                     {
                                                         // The demo entry is created selected, saved, added,
                                                         // and then every other item is deselected.
                                                         var demo = new ServerSettingsListItemViewModel(SettingsService.Instance.CreateDemoServerSettings(), true, OnCheckSettings);
                                                         SettingsService.Instance.SaveServerSettings(demo.Settings);
                                                         Settings.Add(demo);
                                                         OnCheckSettings(demo);
                                                     });
        public ListServerSettingsViewModel()
        {
            ApplicationSettingsModel model = SettingsService.Instance.GetApplicationSettings();
            // An item starts selected when its Id equals the current application server's Id. With
            // no server set, none is selected.
            var items = SettingsService.Instance.GetListServerSettings()
                .Select(x => new ServerSettingsListItemViewModel(x, model.Server?.Id == x.Id, OnCheckSettings));

            Settings = new ObservableCollection<ServerSettingsListItemViewModel>(items);
        }

        public void EditSettings(ServerSettingsModel edit)
        {
            CurrentSelectedSettings = edit;
            ServerSettingsView view = new ServerSettingsView(edit);
            view.BackNotification = () =>
            {
                if (view.ViewModel.IsDeleted)
                {
                    // The deleted entry is removed by Id. If nothing remains selected and items
                    // are left, the first one is selected so the list keeps a selection.
                    Settings.Remove(Settings.FirstOrDefault(x => x.Id == CurrentSelectedSettings.Id));
                    if (!Settings.Any(x => x.IsSelect) && Settings.Count > 0)
                    {
                        ServerSettingsListItemViewModel first = Settings.FirstOrDefault();
                        first.IsSelect = true;
                        OnCheckSettings(first);
                    }
                }
                else if (view.ViewModel.IsCopy)
                {
                    // The JSON round trip yields an independent copy. Its new Id makes it save as
                    // a separate entry, which is listed unselected.
                    ServerSettingsModel settings = JsonConvert.DeserializeObject<ServerSettingsModel>(JsonConvert.SerializeObject(CurrentSelectedSettings));
                    settings.Id = Guid.NewGuid();
                    SettingsService.Instance.SaveServerSettings(settings);

                    Settings.Add(new ServerSettingsListItemViewModel(settings, false, OnCheckSettings));
                }
                else
                {
                    EndEditSettings();
                }
            };

            NavigationService.Instance.NavigationTo(view, false);
        }

        private void EndEditSettings()
        {
            SettingsService.Instance.SaveServerSettings(CurrentSelectedSettings);
            // An unknown Id means a newly added entry, which is listed selected while the others
            // are deselected. A known entry only has its display name refreshed from its own
            // Settings model.
            ServerSettingsListItemViewModel settings = Settings.FirstOrDefault(x => x.Id == CurrentSelectedSettings.Id);
            if (settings == null)
            {
                settings = new ServerSettingsListItemViewModel(CurrentSelectedSettings, true, OnCheckSettings);
                Settings.Add(settings);
                OnCheckSettings(settings);
                return;
            }
            settings.Name = settings.Settings.Name;
        }
        private void OnCheckSettings(ServerSettingsListItemViewModel selected)
        {
            foreach (var settings in Settings)
            {
                // Items are compared by reference, so only the passed instance keeps its
                // selection.
                if (settings != selected)
                    settings.IsSelect = false;
            }
        }
    }
}

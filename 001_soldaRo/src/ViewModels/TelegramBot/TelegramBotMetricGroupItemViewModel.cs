/*
 * Acts as the view model for one row of the Telegram bot settings list. It holds an object's id,
 * name, type and enabled flag, and turns its schedules and enabled triggers into display strings.
 * Three commands write edits back to the persisted settings: each loads them from
 * TelegramBotService, finds the entry with this LinkObjectId in the list chosen by Type (appending
 * a new one if none exists), changes it, saves and raises change notification. A row with
 * CanChangeEnabled false stands for a whole type: toggling is ignored and schedule edits replace
 * that type's shared schedule list instead.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using soldaRo.Models.TelegramBot;
using soldaRo.Models.TelegramBot.Settings;
using soldaRo.Services;
using soldaRo.Views;
using soldaRo.Views.TelegramBot;
using Xamarin.Forms;

namespace soldaRo.ViewModels.TelegramBot
{
    public class TelegramBotMetricGroupItemViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Shared by reference with the settings entry or list passed in, and repointed after each
        /// schedule edit to the list just saved. Schedule reads Count on it, so the constructor
        /// needs a non-null list.
        /// </summary>
        IList<string> _schedules;
        IList<TelegramBotTrigger> _targets;

        public Command ToggleItemCommand { get; }
        public Command ScheduleEditCommand { get; }
        public Command TriggersEditCommand { get; }

        Guid _linkObjectId;
        public Guid LinkObjectId
        {
            get => _linkObjectId;
            set
            {
                if (_linkObjectId == value)
                    return;

                _linkObjectId = value;
                OnPropertyChanged();
            }
        }

        string _name;
        public string Name
        {
            get => _name;
            set
            {
                if (string.Equals(_name, value, StringComparison.Ordinal))
                    return;

                _name = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Computed, so it has no setter and the edit callbacks raise its change event by hand. A
        /// list holding "a" and "b" gives "⏰ a b", and an empty list gives "".
        /// </summary>
        public string Schedule => _schedules.Count > 0 ? "⏰ " + string.Join(" ", _schedules) : "";

        /// <summary>
        /// Only enabled triggers are shown, one per line, each ending in CRLF. Enabled triggers
        /// named A and B give "🎯 A\r\n🎯 B\r\n"; disabled ones are skipped, and no enabled triggers
        /// gives "".
        /// </summary>
        public string Targets => string.Join("",
            _targets.Where(x => x.IsEnabled)
                .Select(x => "🎯 " + x.Name + "\r\n"));

        bool _isEnabled;
        public bool IsEnabled
        {
            get => _isEnabled;
            set
            {
                if (_isEnabled == value)
                    return;

                _isEnabled = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Defaults to true. False marks a row that stands for a whole type rather than one object,
        /// which changes what ToggleItemCommand and ScheduleEditCommand do.
        /// </summary>
        bool _canChangeEnabled = true;
        public bool CanChangeEnabled
        {
            get => _canChangeEnabled;
            set
            {
                if (_canChangeEnabled == value)
                    return;

                _canChangeEnabled = value;
                OnPropertyChanged();
            }
        }

        string _text;
        public string Text
        {
            get => _text;
            set
            {
                if (string.Equals(_text, value, StringComparison.Ordinal))
                    return;

                _text = value;
                OnPropertyChanged();
            }
        }

        TelegramBotObjectType _type;
        public TelegramBotObjectType Type
        {
            get => _type;
            set
            {
                if (_type == value)
                    return;

                _type = value;
                OnPropertyChanged();
            }
        }

        bool _isHelpText;
        public bool IsHelpText
        {
            get => _isHelpText;
            set
            {
                if (_isHelpText == value)
                    return;

                _isHelpText = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Defaults to true and is only stored here; none of the commands read it.
        /// </summary>
        bool _hasTriggers = true;
        public bool HasTriggers
        {
            get => _hasTriggers;
            set
            {
                if (_hasTriggers == value)
                    return;

                _hasTriggers = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The lists are kept as given, not copied. The command lambdas capture this instance, so
        /// they read Type and LinkObjectId when they run, not when the row is built; properties set
        /// in an object initializer are therefore in place.
        /// </summary>
        public TelegramBotMetricGroupItemViewModel(IList<string> schedules, IList<TelegramBotTrigger> targets)
        {
            _schedules = schedules;
            _targets = targets;
            ToggleItemCommand = new Command(() =>
            {
                // Type-wide rows have no enabled state of their own to persist.
                if (!CanChangeEnabled)
                    return;

                // Flipped before the lookup, so CreateSettings copies the new value into an entry
                // it creates.
                IsEnabled = !IsEnabled;
                var settings = TelegramBotService.GetSettings();
                var objectSettings = GetCurrentSettings(settings);
                // A missing entry is appended to the list for this Type before it is changed;
                // otherwise the save would not contain it.
                if (objectSettings == null)
                {
                    var objectSettingsList = GetCurrentListSettings(settings);
                    objectSettingsList.Add(objectSettings = CreateSettings());
                }

                objectSettings.IsEnabled = IsEnabled;
                TelegramBotService.SaveSettings(settings);
            });
            ScheduleEditCommand = new Command(async () =>
            {
                var selectView = new SelectView(true, false, "", false);
                // Passes the full set of schedule times together with this row's current list.
                selectView.SetData(TelegramBotService.ScheduleTimes(), _schedules);
                selectView.SetTitle(LocalizationService.Instance.GetLocalization("telegramNotificationOptions"));
                // Reloads the settings when the callback runs, not when the view opens, so it
                // works on the latest saved state.
                selectView.BackNotification = () =>
                {
                    var settings = TelegramBotService.GetSettings();
                    if (!CanChangeEnabled)
                    {
                        // SaveGlobalSchedules returns the same list it stored, so _schedules and
                        // the saved settings share one reference.
                        _schedules = SaveGlobalSchedules(settings, selectView.GetViewModel<string>().SelectedItems);
                        TelegramBotService.SaveSettings(settings);
                        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Schedule)));
                        return;
                    }
                    var objectSettings = GetCurrentSettings(settings);
                    if (objectSettings == null)
                    {
                        var objectSettingsList = GetCurrentListSettings(settings);
                        objectSettingsList.Add(objectSettings = CreateSettings());
                    }
                    // The entry and _schedules take the same list, so Schedule shows exactly what
                    // was saved.
                    objectSettings.Schedules = selectView.GetViewModel<string>().SelectedItems;
                    _schedules = objectSettings.Schedules;
                    TelegramBotService.SaveSettings(settings);
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Schedule)));
                };
                await NavigationService.Instance.NavigateModalAsync(selectView);
            });
            TriggersEditCommand = new Command(async () =>
            {
                var triggersEditView = new TelegramBotTriggersView(_targets);
                triggersEditView.BackNotification = () =>
                {
                    var settings = TelegramBotService.GetSettings();
                    var objectSettings = GetCurrentSettings(settings);
                    if (objectSettings == null)
                    {
                        var objectSettingsList = GetCurrentListSettings(settings);
                        objectSettingsList.Add(objectSettings = CreateSettings());
                    }
                    // Unwraps each editor item to its Trigger, in editor order; ToList builds a
                    // new list that replaces the entry's triggers completely.
                    objectSettings.Triggers = triggersEditView.ViewModel.Triggers.Select(x => x.Trigger).ToList();
                    _targets = objectSettings.Triggers;
                    TelegramBotService.SaveSettings(settings);
                    // Targets is computed, so its change is raised by hand after the save.
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Targets)));
                };
                await NavigationService.Instance.NavigateModalAsync(triggersEditView);
            });
        }
        /// <summary>
        /// Copies only the enabled flag and id. Every caller then sets the one field it is editing,
        /// and the other fields keep the type's defaults.
        /// </summary>
        TelegramBotObjectSettings CreateSettings()
        {
            return new TelegramBotObjectSettings
            {
                IsEnabled = IsEnabled,
                LinkObjectId = LinkObjectId,
            };
        }
        /// <summary>
        /// Any Type other than Indicator or Rating falls through to Reports. This returns null when
        /// no entry matches, and the first match when ids repeat.
        /// </summary>
        private TelegramBotObjectSettings GetCurrentSettings(TelegramBotSettings settings)
        {
            return Type switch
            {
                TelegramBotObjectType.Indicator => settings.Indicators.FirstOrDefault(x => x.LinkObjectId == LinkObjectId),
                TelegramBotObjectType.Rating => settings.Ratings.FirstOrDefault(x => x.LinkObjectId == LinkObjectId),
                _ => settings.Reports.FirstOrDefault(x => x.LinkObjectId == LinkObjectId),
            };
        }
        /// <summary>
        /// Returns the result of the assignment, which is the same list now stored in settings.
        /// </summary>
        private IList<string> SaveGlobalSchedules(TelegramBotSettings settings, IList<string> schedules)
        {
            return Type switch
            {
                TelegramBotObjectType.Indicator => settings.IndicatorSchedules = schedules,
                TelegramBotObjectType.Rating => settings.RatingSchedules = schedules,
                _ => settings.ReportSchedules = schedules,
            };
        }
        /// <summary>
        /// Uses the same Type mapping as GetCurrentSettings; the two must agree, or a created entry
        /// lands in a list the lookup does not search.
        /// </summary>
        private IList<TelegramBotObjectSettings> GetCurrentListSettings(TelegramBotSettings settings)
        {
            return Type switch
            {
                TelegramBotObjectType.Indicator => settings.Indicators,
                TelegramBotObjectType.Rating => settings.Ratings,
                _ => settings.Reports,
            };
        }
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the calling property's name, so the setters pass no argument.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}

/*
 * Builds and resets the sections of the Telegram bot settings screen. LoadData gets the indicator,
 * rating and report definitions, using demo sets where a list is missing or empty and not flagged
 * as deleted by hand. It makes sure bot settings exist, then pairs each definition with its stored
 * entry by id to build one row per object. It adds a section of three type-wide schedule rows and
 * a header-less help section. ClearSettingsCommand rewrites every stored entry to fixed defaults,
 * saves them, and rebuilds Groups through LoadData.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using soldaRo.Services;
using soldaRo.Views;
using soldaRo.Views.TelegramBot;
using Xamarin.Forms;
using soldaRo.Models.TelegramBot;
using soldaRo.Models.TelegramBot.Settings;

namespace soldaRo.ViewModels.TelegramBot
{
    public class TelegramBotMetricesViewModel : BaseViewModel
    {
        IList<TelegramBotMetricGroupViewModel> _groups;
        /// <summary>
        /// Always replaced as a whole; Equals on arrays compares references, so every new array
        /// from LoadData raises the change.
        /// </summary>
        public IList<TelegramBotMetricGroupViewModel> Groups
        {
            get => _groups;
            set
            {
                if (Equals(Groups, value))
                    return;

                _groups = value;
                OnPropertyChanged();
            }
        }

        public Command ClearSettingsCommand { get; }

        public TelegramBotMetricesViewModel()
        {
            // Runs before the command is built, so Groups is filled by the end of the constructor.
            LoadData();

            ClearSettingsCommand = new Command(() =>
            {
                var indicatorSettings = IndicatorService.GetIndicatorSettings();
                var ratingSettings = RatingsService.GetSettings();
                var reportSettings = ReportService.GetSettings();

                var isCreated = false;

                // A null list is always replaced by demos. An empty list is replaced only when the
                // matching Delete…Manual server flag is false, so with the flag set it stays
                // empty.
                if (indicatorSettings == null || (indicatorSettings.Count == 0 && !SettingsService.Instance.ApplicationSettings.Server.DeleteIndicatorManual))
                {
                    indicatorSettings = IndicatorService.CreateDemoIndicators();
                    isCreated = true;
                }
                if (ratingSettings == null || (ratingSettings.Count == 0 && !SettingsService.Instance.ApplicationSettings.Server.DeleteRatingsManual))
                {
                    ratingSettings = RatingsService.CreateDemoRatings();
                    isCreated = true;
                }
                if (reportSettings == null || (reportSettings.Count == 0 && !SettingsService.Instance.ApplicationSettings.Server.DeleteReportsManual))
                {
                    reportSettings = ReportService.CreateDemoReports();
                    isCreated = true;
                }
                // Defaults are set up only when any demo set was just made.
                if (isCreated)
                {
                    TelegramBotService.InitDefault();
                }

                var settings = TelegramBotService.GetSettings();

                // Each indicator entry is enabled and its schedules cleared, and missing entries
                // are added; triggers are left alone, and entries whose ids match no definition
                // stay as they are.
                foreach (var item in indicatorSettings)
                {
                    var objectSettings = settings.Indicators.FirstOrDefault(x => x.LinkObjectId == item.Id);
                    if (objectSettings == null)
                        settings.Indicators.Add(objectSettings = new TelegramBotObjectSettings { LinkObjectId = item.Id, });

                    objectSettings.IsEnabled = true;
                    objectSettings.Schedules = new List<string>();
                }
                // All rating entries are disabled here, and then only one is enabled below.
                foreach (var item in ratingSettings)
                {
                    var objectSettings = settings.Ratings.FirstOrDefault(x => x.LinkObjectId == item.Id);
                    if (objectSettings == null)
                        settings.Ratings.Add(objectSettings = new TelegramBotObjectSettings { LinkObjectId = item.Id, });

                    objectSettings.IsEnabled = false;
                    objectSettings.Schedules = new List<string>();
                }
                // This enables the first entry in the stored list, not the first definition. With
                // stored [X, Y] and definitions [Y, Z], the list becomes [X, Y, Z] and X is the
                // one enabled.
                if (settings.Ratings.Count > 0)
                    settings.Ratings[0].IsEnabled = true;

                foreach (var item in reportSettings)
                {
                    var objectSettings = settings.Reports.FirstOrDefault(x => x.LinkObjectId == item.Id);
                    if (objectSettings == null)
                        settings.Reports.Add(objectSettings = new TelegramBotObjectSettings { LinkObjectId = item.Id, });

                    objectSettings.IsEnabled = false;
                    objectSettings.Schedules = new List<string>();
                }
                // The same rule as for ratings: only the first stored report entry stays enabled.
                if (settings.Reports.Count > 0)
                    settings.Reports[0].IsEnabled = true;

                //set default empty schedules
                settings.IndicatorSchedules = new List<string>();
                settings.RatingSchedules = new List<string>();
                settings.ReportSchedules = new List<string>();

                // Saved before LoadData, which reads the settings again and builds rows from the
                // reset values.
                TelegramBotService.SaveSettings(settings);

                // Builds new row objects instead of updating the old ones; the Groups setter then
                // tells the view.
                LoadData();
            });
        }
        private void LoadData()
        {
            var indicatorSettings = IndicatorService.GetIndicatorSettings();
            var ratingSettings = RatingsService.GetSettings();
            var reportSettings = ReportService.GetSettings();

            var isCreated = false;

            if (indicatorSettings == null || (indicatorSettings.Count == 0 && !SettingsService.Instance.ApplicationSettings.Server.DeleteIndicatorManual))
            {
                indicatorSettings = IndicatorService.CreateDemoIndicators();
                isCreated = true;
            }
            if (ratingSettings == null || (ratingSettings.Count == 0 && !SettingsService.Instance.ApplicationSettings.Server.DeleteRatingsManual))
            {
                ratingSettings = RatingsService.CreateDemoRatings();
                isCreated = true;
            }
            if (reportSettings == null || (reportSettings.Count == 0 && !SettingsService.Instance.ApplicationSettings.Server.DeleteReportsManual))
            {
                reportSettings = ReportService.CreateDemoReports();
                isCreated = true;
            }
            // Settings are created only when none are stored yet.
            if (TelegramBotService.GetSettings() == null)
            {
                TelegramBotService.InitDefault();
            }

            var settings = TelegramBotService.GetSettings();

            var indicatorGroup = new TelegramBotMetricGroupViewModel
            {
                Name = LocalizationService.Instance.GetLocalization("tabBarIndicatorsName"),
            };
            foreach (var indicator in indicatorSettings)
            {
                // With no stored entry, the row is built from a fresh object that is not added to
                // the settings. The first command run on that row creates and appends a real entry
                // through the row's own lookup. When an entry exists, its lists are shared with
                // the row.
                var itemSettings = settings.Indicators.FirstOrDefault(x => x.LinkObjectId == indicator.Id) ?? new TelegramBotObjectSettings();
                indicatorGroup.Add(new TelegramBotMetricGroupItemViewModel(itemSettings.Schedules, itemSettings.Triggers)
                {
                    LinkObjectId = indicator.Id,
                    Name = indicator.Title,
                    IsEnabled = itemSettings.IsEnabled,
                    Type = TelegramBotObjectType.Indicator,
                });
            }

            var ratingGroup = new TelegramBotMetricGroupViewModel
            {
                Name = LocalizationService.Instance.GetLocalization("tabBarRatingsName"),
            };
            foreach (var rating in ratingSettings)
            {
                var itemSettings = settings.Ratings.FirstOrDefault(x => x.LinkObjectId == rating.Id) ?? new TelegramBotObjectSettings();
                ratingGroup.Add(new TelegramBotMetricGroupItemViewModel(itemSettings.Schedules, itemSettings.Triggers)
                {
                    LinkObjectId = rating.Id,
                    Name = rating.Title,
                    IsEnabled = itemSettings.IsEnabled,
                    Type = TelegramBotObjectType.Rating,
                });
            }

            var reportGroup = new TelegramBotMetricGroupViewModel
            {
                Name = LocalizationService.Instance.GetLocalization("wordOlapReport"),
            };
            foreach (var report in reportSettings)
            {
                var itemSettings = settings.Reports.FirstOrDefault(x => x.LinkObjectId == report.Id) ?? new TelegramBotObjectSettings();
                reportGroup.Add(new TelegramBotMetricGroupItemViewModel(itemSettings.Schedules, itemSettings.Triggers)
                {
                    LinkObjectId = report.Id,
                    Name = report.Title,
                    IsEnabled = itemSettings.IsEnabled,
                    Type = TelegramBotObjectType.Report,
                    HasTriggers = false,
                });
            }

            var timerGroup = new TelegramBotMetricGroupViewModel
            {
                Name = LocalizationService.Instance.GetLocalization("setFireTimeAction"),
            };
            // The three timer rows use the type-wide schedule lists and an empty trigger array.
            // CanChangeEnabled false makes toggling a no-op and sends schedule edits to the shared
            // list for the Type. LinkObjectId is left as Guid.Empty.
            timerGroup.Add(new TelegramBotMetricGroupItemViewModel(settings.IndicatorSchedules, new TelegramBotTrigger[0])
            {
                Type = TelegramBotObjectType.Indicator,
                Name = LocalizationService.Instance.GetLocalization("tabBarIndicatorsName"),
                CanChangeEnabled = false,
            });
            timerGroup.Add(new TelegramBotMetricGroupItemViewModel(settings.RatingSchedules, new TelegramBotTrigger[0])
            {
                Type = TelegramBotObjectType.Rating,
                Name = LocalizationService.Instance.GetLocalization("tabBarRatingsName"),
                CanChangeEnabled = false,
            });
            timerGroup.Add(new TelegramBotMetricGroupItemViewModel(settings.ReportSchedules, new TelegramBotTrigger[0])
            {
                Type = TelegramBotObjectType.Report,
                Name = LocalizationService.Instance.GetLocalization("wordOlapReport"),
                CanChangeEnabled = false,
            });

            // order items
            Groups = new TelegramBotMetricGroupViewModel[]
            {
                indicatorGroup,
                ratingGroup,
                reportGroup,
                timerGroup,
                new TelegramBotMetricGroupViewModel(new TelegramBotMetricGroupItemViewModel[]
                {
                    new TelegramBotMetricGroupItemViewModel(new string[0], new TelegramBotTrigger[0])
                    {
                        // A text-only row: its empty lists make Schedule and Targets empty, and
                        // Text holds the localized description.
                        IsHelpText = true,
                        Text = LocalizationService.Instance.GetLocalization("telegramDescription"),
                    },
                })
                {
                    // The last section and the only one built with DisplayHeader off.
                    DisplayHeader = false,
                },
            };
        }
    }
}

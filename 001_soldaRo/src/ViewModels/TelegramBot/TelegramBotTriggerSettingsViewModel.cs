/*
 * Backs the editing page for a single trigger and writes every choice straight into the
 * TelegramBotTrigger passed in, so the caller sees the edits on that same object. Each command
 * changes one field and then raises a change for Trigger so bindings reread it.
 */
using System;
using System.Linq;
using soldaRo.Models.TelegramBot.Settings;
using soldaRo.Services;
using soldaRo.Views;
using Xamarin.Forms;

namespace soldaRo.ViewModels.TelegramBot
{
    public class TelegramBotTriggerSettingsViewModel : BaseViewModel
    {
        #region Properties

        public TelegramBotTrigger Trigger { get; }

        public Command ResetCommand { get; }

        public Command SelectCheckTimeCommand { get; }

        public Command<string> SelectTypeCommand { get; }

        public Command<string> SelectConditionTypeCommand { get; }

        public Command<string> SelectDayOfWeekCommand { get; }

        #endregion

        #region ctor

        public TelegramBotTriggerSettingsViewModel(TelegramBotTrigger trigger)
        {
            Trigger = trigger;

            ResetCommand = new Command(() =>
            {
                // Restores the same day set and check time that a trigger added from the list
                // starts with, plus fixed Type and ConditionType values.
                trigger.Days = Enumerable.Range(1, 7).ToList();
                trigger.TimeCheck = "22:00";
                trigger.Type = 0;
                trigger.ConditionType = 1;

                FirePropertyChanged(nameof(Trigger));
            });

            SelectCheckTimeCommand = new Command(async () =>
            {
                // The picker is seeded with the schedule times and the current check time as the
                // preselected item.
                var selectView = new SelectView(false, false, "", true);

                selectView.SetData(TelegramBotService.ScheduleTimes(),
                    new[] {trigger.TimeCheck});
                selectView.SetTitle(LocalizationService.Instance.GetLocalization("telegramNotificationOptions"));

                // Runs when the picker closes; with nothing selected, FirstOrDefault yields null
                // and TimeCheck becomes null.
                selectView.BackNotification = () =>
                {
                    Trigger.TimeCheck = selectView.GetViewModel<string>().SelectedItems.FirstOrDefault();
                    FirePropertyChanged(nameof(Trigger));
                };

                await NavigationService.Instance.NavigateModalAsync(selectView);
            });

            SelectTypeCommand = new Command<string>((p) =>
            {
                // The parameter is a numeric string from the view; a non-numeric value makes
                // int.Parse throw.
                Trigger.Type = int.Parse(p);
                FirePropertyChanged(nameof(Trigger));
            });

            SelectConditionTypeCommand = new Command<string>((p) =>
            {
                Trigger.ConditionType = int.Parse(p);
                FirePropertyChanged(nameof(Trigger));
            });

            SelectDayOfWeekCommand = new Command<string>(p =>
            {
                var day = int.Parse(p);
                // Toggles the day: an absent day is added and the list is re-sorted, and a present
                // day is removed. Example: Days [1,3,5] with parameter "2" gives [1,2,3,5];
                // parameter "3" then gives [1,2,5].
                if (!Trigger.Days.Contains(day))
                {
                    Trigger.Days.Add(day);
                    Trigger.Days = Trigger.Days.OrderBy(x => x).ToList();
                }
                else
                {
                    // Remove on a read-only list would fail, so the list is first replaced with a
                    // mutable copy.
                    if (Trigger.Days.IsReadOnly)
                    {
                        Trigger.Days = Trigger.Days.ToList();
                    }

                    Trigger.Days.Remove(day);
                }

                FirePropertyChanged(nameof(Trigger));
            });
        }

        #endregion
    }
}

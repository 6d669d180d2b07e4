/*
 * Manages the ordered list of trigger rows, with commands to edit, add, copy, delete and reorder
 * them. Each row's Move callback points back to this object's Move, so reorder requests from rows
 * run here. The code relies on each trigger's Order being 1-based and matching its position in
 * Triggers: delete, copy and add keep that numbering, and Move finds triggers by Order and writes
 * them back at Order − 1. Edits go through a modal settings view whose BackNotification applies or
 * undoes changes when it closes.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using soldaRo.Models.TelegramBot.Settings;
using soldaRo.Services;
using soldaRo.Views;
using soldaRo.Views.TelegramBot;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace soldaRo.ViewModels.TelegramBot
{
    public class TelegramBotTriggerViewModel : BaseViewModel
    {
        #region Private fields

        private ObservableCollection<TelegramBotTriggerItemViewModel> _triggers;

        #endregion

        #region Properties

        public Command<TelegramBotTriggerItemViewModel> EditCommand { get; }

        public Command<TelegramBotTriggerItemViewModel> DeleteCommand { get; }

        public Command<TelegramBotTriggerItemViewModel> CopyCommand { get; }

        public Command AddTriggerCommand { get; }

        public ObservableCollection<TelegramBotTriggerItemViewModel> Triggers
        {
            get => _triggers;
            set
            {
                if (Equals(Triggers, value))
                {
                    return;
                }

                _triggers = value;
                OnPropertyChanged(nameof(Triggers));
            }
        }

        #endregion

        #region ctor

        public TelegramBotTriggerViewModel(System.Collections.Generic.IList<TelegramBotTrigger> triggers)
        {
            // Rows wrap the caller's trigger objects themselves, so later edits change those
            // objects.
            Triggers = new ObservableCollection<TelegramBotTriggerItemViewModel>(triggers.Select(x =>
                new TelegramBotTriggerItemViewModel(x) {Move = Move}));

            DeleteCommand = new Command<TelegramBotTriggerItemViewModel>(p =>
            {
                // Collected before the removal so that each trigger after the deleted one can
                // shift down by one, keeping Order contiguous; with orders 1–4, deleting 2 turns 3
                // and 4 into 2 and 3.
                var followingTriggers = Triggers.Where(x => x.Trigger.Order > p.Trigger.Order).ToArray();
                Triggers.Remove(p);
                foreach (var item in followingTriggers)
                {
                    item.Trigger.Order--;
                }
            });

            EditCommand = new Command<TelegramBotTriggerItemViewModel>(async p =>
            {
                // Saved so that a name or value cleared in the settings view can be put back.
                var oldName = p.Trigger.Name;
                var oldValue = p.Trigger.Value;

                var view = new TelegramBotTriggerSettingsView(p.Trigger)
                {
                    BackNotification = () =>
                    {
                        // A cleared name or value returns to its pre-edit text, and any other
                        // changes made in the view are kept.
                        if (string.IsNullOrEmpty(p.Trigger.Name))
                        {
                            p.Trigger.Name = oldName;
                        }

                        if (string.IsNullOrEmpty(p.Trigger.Value))
                        {
                            p.Trigger.Value = oldValue;
                        }

                        p.FireUpdateTrigger();
                    }
                };

                await NavigationService.Instance.NavigateModalAsync(view);
            });

            CopyCommand = new Command<TelegramBotTriggerItemViewModel>(p =>
            {
                // A JSON round trip makes a separate copy, so editing the copy leaves the source
                // untouched; the copy then gets a new Id and is placed at the end.
                var newTriggerViewModel =
                    new TelegramBotTriggerItemViewModel(JsonConvert.DeserializeObject<TelegramBotTrigger>(
                        JsonConvert.SerializeObject(p.Trigger))) {Move = Move};
                newTriggerViewModel.Trigger.Id = Guid.NewGuid();
                newTriggerViewModel.Trigger.Order = Triggers.Count + 1;
                Triggers.Add(newTriggerViewModel);
            });

            AddTriggerCommand = new Command(async () =>
            {
                var newTrigger = new TelegramBotTrigger
                {
                    TimeCheck = "22:00",
                    Days = Enumerable.Range(1, 7).ToList(),
                    Id = Guid.NewGuid(),
                    IsEnabled = true
                };

                var view = new TelegramBotTriggerSettingsView(newTrigger)
                {
                    BackNotification = () =>
                    {
                        // A new trigger is kept only if it has both a name and a value; otherwise
                        // it is dropped when the view closes.
                        if (!string.IsNullOrEmpty(newTrigger.Name) && !string.IsNullOrEmpty(newTrigger.Value))
                        {
                            newTrigger.Order = Triggers.Count + 1;
                            Triggers.Add(new TelegramBotTriggerItemViewModel(newTrigger) {Move = Move});
                        }
                    }
                };

                await NavigationService.Instance.NavigateModalAsync(view);
            });
        }

        #endregion

        #region Public methods

        public void Move(Guid id, Models.DirectionType type)
        {
            // A single trigger has nowhere to move.
            if (Triggers.Count == 1)
            {
                return;
            }

            var curTrigger = Triggers.First(x => x.Trigger.Id == id);
            var newIndex = curTrigger.Trigger.Order;

            switch (type)
            {
                case Models.DirectionType.Up:
                    // Moving up from Order 1, or down from the last position, leaves everything as
                    // it is.
                    if (--newIndex <= 0)
                    {
                        return;
                    }

                    break;
                case Models.DirectionType.Dowm:
                    if (++newIndex > Triggers.Count)
                    {
                        return;
                    }

                    break;
            }

            // Swaps orders with the neighbour and writes both rows back into their new slots.
            // Example: moving Order 3 up makes newIndex 2; the neighbour gets 3, the row gets 2,
            // and Triggers[1] and Triggers[2] are reassigned.
            var newIndexTrigger = Triggers.First(x => x.Trigger.Order == newIndex);

            newIndexTrigger.Trigger.Order = curTrigger.Trigger.Order;
            curTrigger.Trigger.Order = newIndex;

            Triggers[curTrigger.Trigger.Order - 1] = curTrigger;
            Triggers[newIndexTrigger.Trigger.Order - 1] = newIndexTrigger;
        }

        #endregion
    }
}

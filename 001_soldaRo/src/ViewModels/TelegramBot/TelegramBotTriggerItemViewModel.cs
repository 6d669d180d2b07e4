/*
 * Wraps one bot trigger as a list row for binding, with commands to flip its enabled flag, to show
 * or hide its reorder controls, and to ask the owning list to move it. Moving is delegated: the
 * row holds only a callback that the list assigns, and it passes the trigger's Id with a
 * direction. The model object is edited in place, so changes are announced by raising
 * PropertyChanged for Trigger directly rather than through the setter.
 */
using System;
using soldaRo.Models.TelegramBot.Settings;
using Xamarin.Forms;

namespace soldaRo.ViewModels.TelegramBot
{
    public class TelegramBotTriggerItemViewModel : System.ComponentModel.INotifyPropertyChanged
    {
        #region Private fields

        /// <summary>
        /// Callback supplied by the owning list; while it is null, MoveCommand does nothing.
        /// </summary>
        private Action<Guid, Models.DirectionType> _move;
        private TelegramBotTrigger _trigger;

        /// <summary>
        /// Only toggled by ToggleMoveCommand; it controls whether the row shows its move buttons.
        /// </summary>
        private bool _displayMove;

        #endregion

        #region Events

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region Properties

        public Action<Guid, Models.DirectionType> Move
        {
            get => _move;

            set
            {
                if (Equals(Move, value))
                {
                    return;
                }

                _move = value;
                OnPropertyChanged(nameof(Move));
            }
        }

        public Command<string> MoveCommand { get; }

        public Command ToggleEnabledCommand { get; }

        public Command ToggleMoveCommand { get; }

        public TelegramBotTrigger Trigger
        {
            get => _trigger;
            set
            {
                if (Equals(_trigger, value))
                {
                    return;
                }

                _trigger = value;
                OnPropertyChanged(nameof(Trigger));
            }
        }

        public bool DisplayMove
        {
            get => _displayMove;
            set
            {
                if (_displayMove == value)
                {
                    return;
                }

                _displayMove = value;
                OnPropertyChanged(nameof(DisplayMove));
            }
        }

        #endregion

        #region ctor

        public TelegramBotTriggerItemViewModel(TelegramBotTrigger trigger)
        {
            Trigger = trigger;

            // The Trigger setter skips an unchanged reference, so after IsEnabled is changed in
            // place the Trigger notification is raised explicitly to make bindings reread it.
            ToggleEnabledCommand = new Command(() =>
            {
                Trigger.IsEnabled = !Trigger.IsEnabled;
                FireUpdateTrigger();
            });

            MoveCommand = new Command<string>(p =>
            {
                // The command parameter is a numeric string cast to DirectionType; a non-numeric
                // value makes int.Parse throw.
                Move?.Invoke(Trigger.Id, (Models.DirectionType) int.Parse(p));
            });

            ToggleMoveCommand = new Command(() => { DisplayMove = !DisplayMove; });
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Lets outside code, such as the list after an edit, refresh bindings on the same Trigger
        /// instance.
        /// </summary>
        public void FireUpdateTrigger()
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(nameof(Trigger)));
        }

        #endregion

        #region Protected methods

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Input;
using Xamarin.Forms;

namespace soldaRo.Models.TelegramBot
{
    /// <summary>
    /// Groups server users under one server for Xamarin.Forms binding. Host and ServerName raise
    /// PropertyChanged through the collection's own event.
    /// </summary>
    public class TelegramBotServer : ObservableCollection<TelegramBotServerUser>
    {
        private string _host, _serverName;

        public string Host
        {
            get => _host;
            set
            {
                // The ordinal comparison accepts nulls: setting null when the value is already
                // null raises nothing, while changing "a" to "A" counts as a change and raises the
                // event.
                if (string.Equals(_host, value, StringComparison.Ordinal))
                    return;
                _host = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Host)));
            }
        }

        public string ServerName
        {
            get => _serverName;
            set
            {
                if (string.Equals(_serverName, value, StringComparison.Ordinal))
                    return;
                _serverName = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(ServerName)));
            }
        }

        /// <summary>
        /// The base constructor copies the given users into the collection. Adding or removing them
        /// later raises collection-change notifications.
        /// </summary>
        public TelegramBotServer(IEnumerable<TelegramBotServerUser> items) : base(items)
        {
            
        }
    }

    /// <summary>
    /// A plain bindable row with no change notification, so views only pick up values set before
    /// binding or refreshed by replacing the item.
    /// </summary>
    public class TelegramBotServerUser
    {

        public bool IsCurrentServer { get; set; }

        public string ServerName { get; set; }

        public string Host { get; set; }

        public string TelegramId { get; set; }

        public bool IsCurrentUser { get; set; }

        public bool CanRemove { get; set; }
        public string UserName { get; set; }

        public Color CurrentColor { get; set; }
        public string Text { get; set; }
    }

    /// <summary>
    /// Pairs a command with its label for display. IsEnabled defaults to true, so an action is
    /// usable unless it is turned off.
    /// </summary>
    public class TelegramBotItemAction
    {
        public ICommand Command { get; set; }
        public string Text { get; set; }
        public bool IsEnabled { get; set; } = true;
    }
}

/*
 * Loads the bot users, shows them grouped by server, and removes a user on request. On creation it
 * starts loading without awaiting and posts a query to the bot users endpoint, taken from the
 * BotUsersServer preference or a built-in default, for every server the current Telegram id
 * belongs to. The rows are grouped into TelegramBotServer collections, flagged and colored against
 * the current server and the license, ordered with the current server first, and followed by a
 * text-only group. Deletion posts to the same endpoint and then removes the user from its local
 * group.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using soldaRo.Models;
using soldaRo.Models.TelegramBot;

using soldaRo.Services;
using soldaRo.Views;
using Newtonsoft.Json;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Forms;

namespace soldaRo.ViewModels.TelegramBot
{
    public class TelegramBotUsersViewModel : BaseViewModel
    {
        #region Private fields

        /// <summary>
        /// Telegram id of this device's user; it filters the query, marks the user's own entries,
        /// and identifies the requester on delete.
        /// </summary>
        private readonly string _telegramBotId;

        private ObservableCollection<TelegramBotServer> _servers;

        #endregion

        #region Properties

        public ObservableCollection<TelegramBotServer> Servers
        {
            get => _servers;
            set
            {
                if (Equals(Servers, value))
                {
                    return;
                }

                _servers = value;
                OnPropertyChanged(nameof(Servers));
            }
        }

        public AsyncCommand<TelegramBotServerUser> RemoveUserCommand { get; }

        public override string Title => LocalizationService.Instance.GetLocalization("telegramUsersHeader");

        #endregion

        #region ctor

        public TelegramBotUsersViewModel()
        {
            _telegramBotId = TelegramBotService.GetTelegramId();
            // Set before loading starts; both return paths of LoadServers clear it.
            IsLoading = true;

            RemoveUserCommand = new AsyncCommand<TelegramBotServerUser>(p => DeleteUserAsync(p));

            // Not awaited, so the constructor returns while loading continues.
            LoadServers();
        }

        #endregion

        #region Private methods

        private async void LoadServers()
        {
            var form = new FormUrlEncodedContent(new[]
            {
                new KeyValuePair<string, string>("ID", _telegramBotId),
                new KeyValuePair<string, string>("SQLTEXT", "select name, braratro_server, tlg_id, braratro_user " +
                                                            $"from users where braratro_server in (select braratro_server from users where tlg_id = '{_telegramBotId?.Replace("'", "''")}' group by braratro_server) " +
                                                            "group by braratro_server, tlg_id, braratro_user")
            });

            var response = await NetworkService.Instance.PostAsync<ListServerResponse>(Xamarin.Essentials.Preferences.Get("BotUsersServer", "https://bot-server.example:8443/BRARATRO/") + "GET_SQL", form);

            // On failure or an empty result, Servers is left unchanged and no description group is
            // added.
            if (!response.IsSuccess || (response.Result?.Data?.Count ?? 0) == 0)
            {
                IsLoading = false;
                return;
            }

            var settings = SettingsService.Instance.ApplicationSettings.Server;
            // The trailing slash is trimmed so the host compares equal to the server values in the
            // rows.
            var currentServerHost = NetworkService.Instance.GetServerHost().TrimEnd('/');

            var servers = new List<TelegramBotServer>();

            foreach (var group in response.Result.Data.GroupBy(x => x.BRARATROServer))
            {
                // The user's own entries are removable, and so is any entry on the server this app
                // is connected to.
                servers.Add(new TelegramBotServer(group.Select(x => new TelegramBotServerUser
                {
                    Host = x.BRARATROServer,
                    ServerName = x.Name,
                    TelegramId = x.TelegramId,
                    UserName = x.BRARATROUser,
                    IsCurrentUser = x.TelegramId == _telegramBotId,
                    CanRemove = x.TelegramId == _telegramBotId || x.BRARATROServer == currentServerHost,
                    IsCurrentServer = x.BRARATROServer == currentServerHost
                }))
                {
                    ServerName = group.First().Name,
                    Host = group.Key
                });

                // Counts only current-server users within this group, so the license limit applies
                // per group.
                var counter = 1;

                foreach (var item in servers.Last())
                {
                    if (!item.IsCurrentServer)
                    {
                        item.CurrentColor =
                            Color.FromHex("#0F121A");
                        continue;
                    }

                    // Current-server users beyond three per TelegramBot license unit get a
                    // different color. Example: TelegramBot 1 allows three, so the fourth such
                    // user is colored differently; users on other servers get a fixed third color.
                    if (counter > settings.LicenseInfo.TelegramBot * 3)
                    {
                        item.CurrentColor = Color.FromHex("#722A27");
                    }
                    else
                    {
                        item.CurrentColor = Color.FromHex("#3B7405");
                    }

                    counter++;
                }
            }

            // The current-server group moves to the front, judged by its first user; the sort is
            // stable, so the other groups keep their order.
            servers = servers.OrderByDescending(x => x.First().IsCurrentServer).ToList();

            // Trailing group that holds a single item carrying only the localized description
            // text.
            servers.Add(new TelegramBotServer(new[]
            {
                new TelegramBotServerUser
                {
                    Text = LocalizationService.Instance.GetLocalization("telegramUsersDescription")
                }
            }));

            Servers = new ObservableCollection<TelegramBotServer>(servers);

            IsLoading = false;
        }

        private async Task DeleteUserAsync(TelegramBotServerUser user)
        {
            // Cleared on both the failure path and the success path.
            IsLoading = true;

            var form = new FormUrlEncodedContent(new[]
            {
                new KeyValuePair<string, string>("ID", user.TelegramId),
                new KeyValuePair<string, string>("TLG_ID", _telegramBotId),
                new KeyValuePair<string, string>("URL", user.Host),
            });

            var result = await NetworkService.Instance.PostAsync<object>(Xamarin.Essentials.Preferences.Get("BotUsersServer", "https://bot-server.example:8443/BRARATRO/") + "DELETE_USER", form);

            if (!result.IsSuccess)
            {
                IsLoading = false;
                await NavigationService.Instance.DisplayAlertAsync("", LocalizationService.Instance.GetLocalization("telegramUserDeleteError"));
                return;
            }

            // Pauses one second after a successful delete before the local list is updated.
            await Task.Delay(1000);

            // Finds the group that holds this user; if no group does, nothing is removed.
            var curItem = Servers.FirstOrDefault(x => x.Contains(user));

            curItem?.Remove(user);

            IsLoading = false;
        }

        #endregion

        #region Private child

        private class ListServerResponse
        {
            #region Properties

            public ICollection<ListServerResponseItem> Data { get; set; }

            #endregion
        }

        private class ListServerResponseItem
        {
            #region Properties

            /// <summary>
            /// The attributes map the server's column names onto these properties; Name has no
            /// attribute and is matched by its own name.
            /// </summary>
            [JsonProperty("BRARATRO_SERVER")] public string BRARATROServer { get; set; }

            [JsonProperty("BRARATRO_USER")] public string BRARATROUser { get; set; }

            public string Name { get; set; }

            [JsonProperty("TLG_ID")] public string TelegramId { get; set; }

            #endregion
        }

        #endregion
    }
}

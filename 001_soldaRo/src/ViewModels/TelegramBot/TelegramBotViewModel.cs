/*
 * Builds the bot's start screen as a fixed list of actions, enabled according to whether a
 * Telegram id is stored and whether the license allows the bot. Constructing it also checks the
 * settings: with an id and a positive license it creates default bot settings if none exist, and
 * when forceSync is set it syncs them, confirms, and opens the bot. Opening the bot tries the
 * Telegram app link and, if that fails and the user agrees, opens the app's store page.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using soldaRo.Models.TelegramBot;
using soldaRo.Services;
using soldaRo.Views.TelegramBot;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace soldaRo.ViewModels.TelegramBot
{
    public class TelegramBotViewModel : BaseViewModel
    {
        #region Private fields

        /// <summary>
        /// Empty or null means no Telegram account is linked; this decides item texts and enabled
        /// states.
        /// </summary>
        private readonly string _telegramBotId;
        private readonly bool _forceSync;

        private ICollection<TelegramBotItemAction> _items;

        #endregion

        #region Properties

        public override string Title => "braratroDasboard Telegram Extension";

        public ICollection<TelegramBotItemAction> Items
        {
            get => _items;
            set
            {
                if (Equals(Items, value))
                {
                    return;
                }

                _items = value;
                OnPropertyChanged(nameof(Items));
            }
        }

        #endregion

        #region ctor

        public TelegramBotViewModel(bool forceSync)
        {
            _telegramBotId = TelegramBotService.GetTelegramId();
            var isTelegramBot = !string.IsNullOrEmpty(_telegramBotId);

            Items = new[]
            {
                new TelegramBotItemAction
                {
                    // The same command either connects to the bot or goes to it; only the label
                    // changes with the link state.
                    Text = !isTelegramBot
                        ? LocalizationService.Instance.GetLocalization("telegramConnect")
                        : LocalizationService.Instance.GetLocalization("telegramGoto"),
                    Command = new Command(OpenTelegramBot)
                },
                new TelegramBotItemAction
                {
                    Text = LocalizationService.Instance.GetLocalization("telegramUpdate"),
                    Command = new Command(async () =>
                    {
                        // Manual sync, enabled only with a linked id and a positive license count:
                        // it shows loading, waits two seconds, syncs, confirms, and clears loading
                        // after the call that opens the bot returns.
                        IsLoading = true;
                        await Task.Delay(2000);
                        await TelegramBotService.SyncAsync();
                        await NavigationService.Instance.DisplayAlertAsync("", LocalizationService.Instance.GetLocalization("telegramBotSyncSuccess"));
                        OpenTelegramBot();
                        IsLoading = false;
                    }),
                    IsEnabled = isTelegramBot && SettingsService.Instance.ApplicationSettings.Server.LicenseInfo.TelegramBot > 0
                },
                new TelegramBotItemAction
                {
                    Text = LocalizationService.Instance.GetLocalization("telegramUsers"),
                    Command = new Command(() => { NavigationService.Instance.NavigationTo(new TelegramBotUsersView()); }),
                    IsEnabled = isTelegramBot
                },
                new TelegramBotItemAction
                {
                    Text = LocalizationService.Instance.GetLocalization("telegramMetrics"),
                    Command = new Command(() => { NavigationService.Instance.NavigationTo(new TelegramBotMetricesView()); }),
                    IsEnabled = isTelegramBot
                },
                new TelegramBotItemAction
                {
                    Text = LocalizationService.Instance.GetLocalization("telegramVideo"),
                    Command = new Command(() =>
                    {
                        Launcher.OpenAsync("https://www.youtube.com/watch?v=BpzxRnZ3Jhw");
                    })
                },
                new TelegramBotItemAction
                {
                    Text = string.IsNullOrEmpty(_telegramBotId)
                        || SettingsService.Instance.ApplicationSettings.Server.LicenseInfo.TelegramBot == 0
                            ? LocalizationService.Instance.GetLocalization("telegramDescriptionNoLicense")
                            : LocalizationService.Instance.GetLocalization("telegramDescriptionLicenseActivated"),
                },
                new TelegramBotItemAction
                {
                    Text = LocalizationService.Instance.GetLocalization("telegramDescription")
                }
            };

            // Assigned after Items but before CheckSettings, which reads it.
            _forceSync = forceSync;

            // Not awaited; any sync it starts runs on after the constructor returns.
            CheckSettings();
        }

        #endregion

        #region Private methods

        private async void OpenTelegramBot()
        {
            // The && short-circuits, so the dialog appears only when the app link fails, and the
            // store page opens only if the user then answers yes.
            if (!await Launcher.TryOpenAsync("tg://resolve?domain=soldaRo_bot") &&
                await NavigationService.Instance.DisplayYesNoDialogBoxAsync("",
                    LocalizationService.Instance.GetLocalization("telegramNotFoundDescription")))
            {
                await Launcher.OpenAsync(
                    "https://play.google.com/store/apps/details?id=org.telegram.messenger");
            }
        }

        private async void CheckSettings()
        {
            // With no linked id, or a license count of zero or less, nothing is set up or synced.
            if (string.IsNullOrEmpty(_telegramBotId) ||
                SettingsService.Instance.ApplicationSettings.Server.LicenseInfo.TelegramBot <= 0)
            {
                return;
            }

            // Default settings are created only when none are stored, and before any sync.
            if (TelegramBotService.GetSettings() == null)
            {
                TelegramBotService.InitDefault();
            }

            if (_forceSync)
            {
                // Unlike the manual update, this path has no two-second wait and clears loading
                // before the success message.
                IsLoading = true;
                await TelegramBotService.SyncAsync();
                IsLoading = false;
                await NavigationService.Instance.DisplayAlertAsync("", LocalizationService.Instance.GetLocalization("telegramBotSyncSuccess"));
                OpenTelegramBot();
            }
        }

        #endregion
    }
}

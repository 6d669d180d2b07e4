/*
 * Drives the startup loading screen. Load connects and logs in to the server, reads license info
 * and, when the stored data version is behind, syncs lists with the server, setting
 * CurrentStepText before each step. A failed connection or login stops the sequence and shows the
 * error state, and RepeatLoadCommand can start Load again. On success the loader goes to the
 * Telegram bot page when created with toTB, otherwise to the indicators page.
 */
using System;
using soldaRo.Models;
using soldaRo.Services;
using soldaRo.Views;
using soldaRo.Views.TelegramBot;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace soldaRo.ViewModels
{
    public class LoaderViewModel : BaseViewModel
    {
        /// <summary>
        /// Shared by all loaders and raised atomically as each one is created; e.g. if loaders 1
        /// and 2 both run, loader 1 finishes seeing 2 here and skips navigation.
        /// </summary>
        private static int _lastNumber;
        private readonly int _number = System.Threading.Interlocked.Increment(ref _lastNumber);
        private readonly bool _toTB;
        private bool _loadContent = true;
        private string _currentStepText;
        private bool _isConnectionError;
        public string CurrentStepText
        {
            get => _currentStepText;
            set
            {
                if (string.Equals(_currentStepText, value)) { return; }
                _currentStepText = value;
                FirePropertyChanged();
            }
        }
        public bool IsConnectionError
        {
            get => _isConnectionError;
            set
            {
                if (_isConnectionError == value) { return; }
                _isConnectionError = value;
                FirePropertyChanged();
            }
        }
        /// <summary>
        /// Загружать контент
        /// </summary>
        public bool LoadContent
        {
            get => _loadContent;
            set
            {
                if (_loadContent == value) { return; }
                _loadContent = value;
                FirePropertyChanged();
            }
        }
        /// <summary>
        /// Clears the error state and turns content loading back on before retrying, so the view
        /// leaves the error layout while Load runs.
        /// </summary>
        public Command RepeatLoadCommand => new Command(() =>
        {
            LoadContent = true;
            IsConnectionError = false;
            Load();
        });
        public Command GoToSettingsCommand => new Command(() =>
        {
            NavigationService.Instance.NavigationWithClear(new SettingsView());
        });
        public LoaderViewModel(bool toTB = false)
        {
            Load();
            _toTB = toTB;
        }
        public async void Load()
        {
            // While an import is running, Load does nothing and leaves the step text and flags as
            // they are.
            if (ImportSettingsService.Instance.ImportInProcess)
            {
                return;
            }
            // Without the first-run preference the loader opens settings instead of loading.
            if (!Preferences.ContainsKey(SettingsViewModel.FirstRunKey))
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    NavigationService.Instance.NavigationTo(new SettingsView(), false);
                });
                return;
            }
            //Шаг 1 Соединение с сервером
            CurrentStepText = LocalizationService.Instance.GetLocalization("loadingStateConnection");
            // Login is attempted only when the server check succeeds; either failure ends in the
            // error branch.
            bool error = !await NetworkService.Instance.CheckServerAsync();
            if (!error)
            {
                error = !await NetworkService.Instance.LoginAsync();
            }
            if (error)
            {
                IsConnectionError = true;
                LoadContent = false;
                return;
            }
            //Шаг 2 Проверка лицензии
            CurrentStepText = LocalizationService.Instance.GetLocalization("loadingStateLicense");
            // The license result is not checked, and loading continues either way.
            await NetworkService.Instance.GetLicenseInfoAsync();

            //Шаг 3 Синхронизация списков с сервером
            if (!Preferences.ContainsKey("Version") || new Version(Preferences.Get("Version", string.Empty)) < App.SyncVersion)
            {
                CurrentStepText = LocalizationService.Instance.GetLocalization("syncData");
                await SettingsService.Instance.SyncDataWithServer();
            }
            // Cleared before the sequence check, so a superseded loader still stops showing as
            // busy.
            IsLoading = false;
            // A loader started meanwhile (by the bot's link or an import) leaves the navigation to the newest one.
            if (_number != _lastNumber)
            {
                return;
            }
            if (_toTB)
            {
                NavigationService.Instance.NavigationWithClear(new TelegramBotView(true));
            }
            else
            {
                NavigationService.Instance.NavigationWithClear(new IndicatorsView());
            }
        }
    }
}

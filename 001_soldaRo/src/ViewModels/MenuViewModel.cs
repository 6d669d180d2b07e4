/*
 * Builds the flyout menu: four page entries in fixed order, plus commands for settings, the
 * website and the store listing. Each command first hides the flyout, which requires
 * Application.Current.MainPage to be a FlyoutPage, then navigates or hands the link to Launcher.
 */
using System.Collections.Generic;
using soldaRo.Services;
using soldaRo.Views;
using soldaRo.Views.TelegramBot;
using Xamarin.Forms;
using Xamarin.Essentials;

namespace soldaRo.ViewModels
{
    public class MenuViewModel
    {
        public ICollection<MenuItemViewModel> Items { get; }
        public Command OpenSettingsCommand => new Command(() =>
        {
            //Закрываем меню
            ((FlyoutPage)Application.Current.MainPage).IsPresented = false;
            //Переходим в настройки
            NavigationService.Instance.NavigationWithClear(new SettingsView());
        });
        /// <summary>
        /// TryOpenAsync reports through its result, which is ignored here, when no app can open the
        /// link.
        /// </summary>
        public Command OpenSiteCommand => new Command(async () =>
        {
            //Закрываем меню
            ((FlyoutPage)Application.Current.MainPage).IsPresented = false;
            //Переходим в сайт
            await Launcher.TryOpenAsync("http://analytics-app.example");
        });
        public Command ReviewCommand => new Command(async () =>
        {
            //Закрываем меню
            ((FlyoutPage)Application.Current.MainPage).IsPresented = false;
            //Переходим в playmarket
            await Launcher.TryOpenAsync("https://play.google.com/store/apps/details?id=YOUR_APP_ID");
        });
        public MenuViewModel()
        {
            var items = new List<MenuItemViewModel>();

            items.Add(new MenuItemViewModel(LocalizationService.Instance.GetLocalization("tabBarIndicatorsName"), typeof(IndicatorsView)));
            items.Add(new MenuItemViewModel(LocalizationService.Instance.GetLocalization("tabBarRatingsName"), typeof(RatingsView)));
            items.Add(new MenuItemViewModel(LocalizationService.Instance.GetLocalization("wordOlapReport"), typeof(ReportsView)));
            // The bot entry passes false to the TelegramBotView constructor and gets a lightning
            // mark while no Telegram id is stored (null or empty).
            items.Add(new MenuItemViewModel("Telegram Bot" + (string.IsNullOrEmpty(TelegramBotService.GetTelegramId()) ? " ⚡" : string.Empty), typeof(TelegramBotView), false));

            Items = items;
        }
    }
}

/*
 * Code-behind for the page that lists Telegram bot triggers. It wraps the given list in a
 * TelegramBotTriggerViewModel with a localized title, exposes it as ViewModel and binds to it, and
 * uses its BackModalCommand as the back command. After the menu is initialised, it adds a plus
 * button that runs AddTriggerCommand. The button shows an embedded SVG whose icon_color
 * placeholder is replaced with light grey.
 */
using System.Collections.Generic;
using FFImageLoading.Svg.Forms;
using soldaRo.Models.TelegramBot.Settings;
using soldaRo.Services;
using soldaRo.ViewModels.TelegramBot;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace soldaRo.Views.TelegramBot
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TelegramBotTriggersView : HasBackNotificationPage
    {
        public TelegramBotTriggerViewModel ViewModel { get; }

        public TelegramBotTriggersView(IList<TelegramBotTrigger> triggers)
        {
            InitializeComponent();
            ViewModel = new TelegramBotTriggerViewModel(triggers)
            {
                Title = LocalizationService.Instance.GetLocalization("setTrigerAction")
            };
            ViewModel.BackCommand = ViewModel.BackModalCommand;
            BindingContext = ViewModel;
            Menu.InitMenu();

            // A full-height cell 40 units wide at the end of the bar gives a tap target larger
            // than the 24-unit icon.
            Menu.ActionButtons.Children.Add(new Grid
            {
                VerticalOptions = LayoutOptions.Fill,
                HorizontalOptions = LayoutOptions.End,
                WidthRequest = 40,
                GestureRecognizers =
                {
                    new TapGestureRecognizer { Command = ViewModel.AddTriggerCommand }
                },
                Children =
                {
                    new SvgCachedImage
                    {
                        ReplaceStringMap = new Dictionary<string, string> { { "icon_color", "#e1e1e1" } },
                        Source = SvgImageSource.FromResource("soldaRo.Resources.Svg.plus.svg"),
                        HorizontalOptions = LayoutOptions.Center,
                        VerticalOptions = LayoutOptions.Center,
                        HeightRequest = 24
                    }
                }
            });
        }
    }
}

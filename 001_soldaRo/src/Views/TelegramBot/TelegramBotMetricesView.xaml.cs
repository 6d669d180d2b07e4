/*
 * Builds a page bound to a new metrics view model and adds a trash-icon button to the menu's
 * action area; tapping it runs the view model's clear-settings command.
 */
using soldaRo.ViewModels.TelegramBot;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace soldaRo.Views.TelegramBot{
    [XamlCompilation (XamlCompilationOptions.Compile)]
    public partial class TelegramBotMetricesView : ContentPage {
        TelegramBotMetricesViewModel _vm;
        public TelegramBotMetricesView() {
            InitializeComponent();
            // The instance is also kept in _vm because the button built below takes its command
            // from it, so this assignment must come first.
            BindingContext = _vm = new TelegramBotMetricesViewModel();
            Menu.InitMenu();

            Grid clearButton = new Grid {
                VerticalOptions = LayoutOptions.Fill,
                HorizontalOptions = LayoutOptions.End,
                WidthRequest = 40,
                GestureRecognizers = {
                     new TapGestureRecognizer {
                        Command = _vm.ClearSettingsCommand
                     },
                },
                Children = {
                     new FFImageLoading.Svg.Forms.SvgCachedImage(){
                        // Before rendering, the SVG text "icon_color" is replaced with this light
                        // grey, so one SVG resource can be recoloured here.
                        ReplaceStringMap = new System.Collections.Generic.Dictionary<string, string> ()
                        {
                            { "icon_color", "#e1e1e1" }
                        },
                        Source = FFImageLoading.Svg.Forms.SvgImageSource
                        .FromResource("soldaRo.Resources.Svg.trash.svg"),
                        HorizontalOptions = LayoutOptions.Center,
                        VerticalOptions = LayoutOptions.Center,
                        HeightRequest = 24
                     }
                }
            };

            // Add appends, so the trash button goes after any children the action area already
            // holds.
            Menu.ActionButtons.Children.Add(clearButton);
        }
    }
}

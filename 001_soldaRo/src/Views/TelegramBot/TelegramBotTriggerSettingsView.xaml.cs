/*
 * Code-behind for the page that edits one Telegram bot trigger. It creates the view model with a
 * localized title, uses the view model's BackModalCommand as its back command, and adds a trash
 * button to the menu bar that runs ResetCommand. The selection in the day, type and condition rows
 * is shown by opacity set in code rather than by bindings. UpdateSelection recomputes it at start
 * and after every property change of the view model.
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
    public partial class TelegramBotTriggerSettingsView : HasBackNotificationPage
    {
        private readonly TelegramBotTriggerSettingsViewModel _vm;

        public TelegramBotTriggerSettingsView(TelegramBotTrigger trigger)
        {
            InitializeComponent();
            _vm = new TelegramBotTriggerSettingsViewModel(trigger)
            {
                Title = LocalizationService.Instance.GetLocalization("setTrigerAction")
            };
            _vm.BackCommand = _vm.BackModalCommand;
            // Any property change, whatever its name, reruns UpdateSelection, because the
            // opacities are not bound.
            _vm.PropertyChanged += (s, e) => UpdateSelection();
            BindingContext = _vm;
            UpdateSelection();
            Menu.InitMenu();

            Menu.ActionButtons.Children.Add(new Grid
            {
                VerticalOptions = LayoutOptions.Fill,
                HorizontalOptions = LayoutOptions.End,
                WidthRequest = 40,
                GestureRecognizers =
                {
                    new TapGestureRecognizer { Command = _vm.ResetCommand }
                },
                Children =
                {
                    new SvgCachedImage
                    {
                        ReplaceStringMap = new Dictionary<string, string> { { "icon_color", "#e1e1e1" } },
                        Source = SvgImageSource.FromResource("soldaRo.Resources.Svg.trash.svg"),
                        HorizontalOptions = LayoutOptions.Center,
                        VerticalOptions = LayoutOptions.Center,
                        HeightRequest = 24
                    }
                }
            });
        }

        private void UpdateSelection()
        {
            for (var i = 0; i < _days.Children.Count; i++)
            {
                // Days are numbered from 1, so the child at index 0 stands for day 1; chosen items
                // are fully opaque and the rest are at 0.5.
                _days.Children[i].Opacity = _vm.Trigger.Days.Contains(i + 1) ? 1 : 0.5;
            }

            // Type and ConditionType are read as 0 or 1 for the first and second child; any other
            // value dims both children.
            _type.Children[0].Opacity = _vm.Trigger.Type == 0 ? 1 : 0.5;
            _type.Children[1].Opacity = _vm.Trigger.Type == 1 ? 1 : 0.5;
            _condition.Children[0].Opacity = _vm.Trigger.ConditionType == 0 ? 1 : 0.5;
            _condition.Children[1].Opacity = _vm.Trigger.ConditionType == 1 ? 1 : 0.5;
        }
    }
}

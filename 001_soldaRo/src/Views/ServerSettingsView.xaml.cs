/*
 * Shows a server settings page whose on-screen actions all run through a view model built from the
 * passed settings model. The constructor creates that view model, makes it the binding context,
 * and then adds copy, delete and share icon buttons to the page menu, each wired to one of the
 * view model's commands. The menu is initialised only after all three buttons are added.
 */
using Xamarin.Essentials;
using soldaRo.Models;
using soldaRo.ViewModels;
using FFImageLoading.Svg.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Newtonsoft.Json;

namespace soldaRo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ServerSettingsView : HasBackNotificationPage
    {
        /// <summary>
        /// Backing field for ViewModel; the constructor assigns it once, before any button reads a
        /// command from it.
        /// </summary>
        private ServerSettingsViewModel vm;

        public ServerSettingsViewModel ViewModel
        {
            get => vm;
            set
            {
                // Uses Equals so that assigning the same or an equal instance, or null over null,
                // raises no PropertyChanged.
                if (Equals(vm, value))
                    return;

                vm = value;
                OnPropertyChanged(nameof(ViewModel));
            }
        }

        public ServerSettingsView(ServerSettingsModel settings)
        {
            InitializeComponent();

            // The view model must be assigned here, before the button initialisers below read
            // ViewModel's commands; moving this later would make those reads throw on a null
            // ViewModel.
            BindingContext = ViewModel = new ServerSettingsViewModel(settings);

            // The tap recognizer sits on a 40-wide Grid that fills the menu's height, so the whole
            // cell responds to a tap, not only the 24-high icon.
            Menu.ActionButtons.Children.Add(new Grid
            {
                GestureRecognizers =
                {
                    new TapGestureRecognizer { Command = ViewModel.CopySettingsCommand }
                },
                VerticalOptions = LayoutOptions.Fill,
                HorizontalOptions = LayoutOptions.End,
                WidthRequest = 40,
                Children =
                {
                    new SvgCachedImage
                    { 
                        // FFImageLoading replaces each key text in the SVG source with its value
                        // before rendering, so the icon_color text in the SVG becomes #e1e1e1.
                        ReplaceStringMap = new System.Collections.Generic.Dictionary<string, string> 
                        { { "icon_color", "#e1e1e1" } }, 
                        Source = SvgImageSource.FromResource("soldaRo.Resources.Svg.copy.svg"), 
                        HorizontalOptions = LayoutOptions.Center,
                        VerticalOptions = LayoutOptions.Center, 
                        HeightRequest = 24 
                    }
                }
            });

            // Built the same way as the copy button, but bound to the delete command and drawn
            // with the trash icon.
            Menu.ActionButtons.Children.Add(new Grid
            {
                GestureRecognizers =
                {
                    new TapGestureRecognizer { Command = ViewModel.DeleteSettingsCommand }
                },
                VerticalOptions = LayoutOptions.Fill,
                HorizontalOptions = LayoutOptions.End,
                WidthRequest = 40,
                Children =
                {
                    new SvgCachedImage
                    {
                        ReplaceStringMap = new System.Collections.Generic.Dictionary<string, string>{{ "icon_color", "#e1e1e1" }}, 
                        Source = SvgImageSource.FromResource("soldaRo.Resources.Svg.trash.svg"), 
                        HorizontalOptions = LayoutOptions.Center, 
                        VerticalOptions = LayoutOptions.Center, 
                        HeightRequest = 24 
                    }
                }
            });

            // Built the same way as the copy button, but bound to the share command and drawn with
            // the share icon.
            Menu.ActionButtons.Children.Add(new Grid
            {
                GestureRecognizers =
                {
                    new TapGestureRecognizer { Command = ViewModel.ShareSettingsCommand }
                },
                VerticalOptions = LayoutOptions.Fill,
                HorizontalOptions = LayoutOptions.End,
                WidthRequest = 40,

                Children =
                {
                    new SvgCachedImage
                    {
                        ReplaceStringMap = new System.Collections.Generic.Dictionary<string, string> { { "icon_color", "#e1e1e1" } }, 
                        Source = SvgImageSource.FromResource("soldaRo.Resources.Svg.share.svg"), 
                        HorizontalOptions = LayoutOptions.Center,
                        VerticalOptions = LayoutOptions.Center, 
                        HeightRequest = 24   
                    }                    
                }
            });
            // Called last, once all three buttons are already in ActionButtons.
            Menu.InitMenu();
        }
    }
}

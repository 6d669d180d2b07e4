/*
 * Sets up a page that shows ratings: the constructor loads the XAML layout, applies the saved
 * background, creates the view model and binds it, then adds three icon buttons to the menu that
 * each run one of the view model's commands. The view model can scroll the list back to the top
 * through a callback handed to it here, and each appearance of the page is passed on to it.
 */
using System.Collections.Generic;
using FFImageLoading.Svg.Forms;
using soldaRo.Controls;
using soldaRo.Services;
using soldaRo.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace soldaRo.Views
{
	[XamlCompilation (XamlCompilationOptions.Compile)]
	public partial class RatingsView : ContentPage
	{
        /// <summary>
        /// Created once in the constructor and kept so the tap commands and OnAppearing reach the
        /// same instance the page is bound to.
        /// </summary>
        private readonly RatingsViewModel _vm;
        public RatingsView ()
		{
			// Must run first: BgImage, RatingsList and Menu come from the XAML load, and the lines
			// below would find them null without it.
			InitializeComponent ();
            BgImage.Opacity = SettingsService.Instance.GetBgOpacity();
            BgImage.Source = SettingsService.Instance.GetBgImage();
            // The view model holds no reference to the list; invoking ToTopCollection makes this
            // page scroll the list to index 0. _vm must exist before the buttons below, since each
            // button reads its command from it when it is built.
            _vm = new RatingsViewModel() { ToTopCollection = () => RatingsList.ScrollTo(0) };
            BindingContext = _vm;

            Menu.ActionButtons.Children.Add(new Grid()
            {
                Children =
                {
                    new SvgCachedImage()
                    {
                        // The SVG text has the token icon_color replaced with this light grey
                        // before drawing, so one icon file can be tinted here; the other two icons
                        // repeat the same map.
                        ReplaceStringMap = new Dictionary<string, string>()
                        {
                            { "icon_color", "#e1e1e1" }
                        },
                        HeightRequest = 20,
                        HorizontalOptions = LayoutOptions.Center,
                        VerticalOptions = LayoutOptions.Center,
                        Source = SvgImageSource.FromResource("soldaRo.Resources.Svg.settings.svg")
                    }
                },
                WidthRequest = 30,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Fill,
                GestureRecognizers =
                {
                    new TapGestureRecognizer()
                    {
                        // The command object is read once, here, so the button keeps whatever
                        // ViewSettingsCommand held at construction.
                        Command = _vm.ViewSettingsCommand
                    }
                }
            });

            // Buttons are added in the order settings, filter, add; where each one appears depends
            // on how ActionButtons lays out its children.
            Menu.ActionButtons.Children.Add(new Grid()
            {
                Children =
                {
                    new SvgCachedImage()
                    {
                        ReplaceStringMap = new Dictionary<string, string>()
                        {
                            { "icon_color", "#e1e1e1" }
                        },
                        HeightRequest = 20,
                        HorizontalOptions = LayoutOptions.Center,
                        VerticalOptions = LayoutOptions.Center,
                        Source = SvgImageSource.FromResource("soldaRo.Resources.Svg.filter.svg")
                    }
                },
                WidthRequest = 30,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Fill,
                GestureRecognizers =
                {
                    new TapGestureRecognizer()
                    {
                        Command = _vm.FiltersCommand
                    }
                }
            });

            Menu.ActionButtons.Children.Add(new Grid()
            {
                Children =
                {
                    new SvgCachedImage()
                    {
                        ReplaceStringMap = new Dictionary<string, string>()
                        {
                            { "icon_color", "#e1e1e1" }
                        },
                        HeightRequest = 20,
                        HorizontalOptions = LayoutOptions.Center,
                        VerticalOptions = LayoutOptions.Center,
                        Source = SvgImageSource.FromResource("soldaRo.Resources.Svg.plus.svg")
                    }
                },
                WidthRequest = 30,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Fill,
                GestureRecognizers =
                {
                    new TapGestureRecognizer()
                    {
                        Command = _vm.AddCommand
                    }
                }
            });
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Runs on every appearance, not only the first, so the view model's appearing work
            // repeats each time the user returns to this page; the base call comes first so the
            // page's own handling runs ahead of it.
            _vm.OnAppearing();
        }
	}
}

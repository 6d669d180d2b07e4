/*
 * Builds a rating chart page. It applies the shared background image and opacity from the settings
 * service, then binds a view model built from the current and preview rating lists, the settings
 * and the date range. Last, it adds a tappable settings icon to the menu's action buttons and
 * initialises the menu.
 */
using System.Collections;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using soldaRo.ViewModels;
using soldaRo.Models;
using soldaRo.Services;

namespace soldaRo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RatingChartView : ContentPage
    {
        public RatingChartView(IList<RatingDetailItemModel> currentValues, IList<RatingDetailItemModel> previewValues, RatingSettingsModel settings, DateRange dateRange)
        {
            // InitializeComponent must run first so that BgImage and Menu exist before they are
            // used below.
            InitializeComponent();

            BgImage.Opacity = SettingsService.Instance.GetBgOpacity();
            BgImage.Source = SettingsService.Instance.GetBgImage();

            var vm = new RatingChartViewModel(currentValues, previewValues, settings, dateRange);
            BindingContext = vm;

            var settingsBtn = new Grid
            {
                VerticalOptions = LayoutOptions.Fill,
                HorizontalOptions = LayoutOptions.End,
                WidthRequest = 40,
                GestureRecognizers =
                    {
                        new TapGestureRecognizer
                        {
                            // The recogniser sits on the grid, so a tap anywhere in the 40-wide,
                            // full-height cell fires the command, not only a tap on the icon.
                            Command = vm.ViewSettingsCommand
                        }
                    },
                Children =
                    {
                        new FFImageLoading.Svg.Forms.SvgCachedImage
                        {
                            // The "icon_color" placeholder in the SVG is swapped for this colour
                            // when the image is drawn.
                            ReplaceStringMap = new Dictionary<string, string>()
                            {
                                {"icon_color", "#e1e1e1"}
                            },
                            Source = FFImageLoading.Svg.Forms.SvgImageSource.FromResource("soldaRo.Resources.Svg.settings.svg"),
                            HeightRequest = 24,
                            HorizontalOptions = LayoutOptions.Center,
                            VerticalOptions = LayoutOptions.Center,
                        },
                    }
            };

            Menu.ActionButtons.Children.Add(settingsBtn);

            Menu.InitMenu();
        }
    }
}

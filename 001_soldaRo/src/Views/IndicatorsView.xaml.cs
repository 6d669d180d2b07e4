/*
 * Builds the indicators page: the background comes from the settings service, and a new
 * IndicatorsViewModel becomes the binding context. Three icon buttons are added to the Menu's
 * action row, and each one fires a view-model command when tapped. The view model also gets a
 * callback that scrolls IndicatorList back to the top. The list's column count is recomputed
 * whenever the page is resized, and page appearance is passed on to the view model.
 */
using soldaRo.Services;
using soldaRo.ViewModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace soldaRo.Views
{    
    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class IndicatorsView : ContentPage
    {
		/// <summary>
		/// Holds the view model that serves as BindingContext and supplies the commands the
		/// constructor's buttons bind to.
		/// </summary>
		public IndicatorsViewModel _vm;

        public IndicatorsView()
        {
            InitializeComponent();

            // BgImage is declared in the XAML and only exists after InitializeComponent has run.
            BgImage.Opacity = SettingsService.Instance.GetBgOpacity();
            BgImage.Source = SettingsService.Instance.GetBgImage();
            // The callback scrolls to item index 0 with group index -1, meaning no group, and
            // animates the scroll.
            _vm = new IndicatorsViewModel() { ToTopCollection = () => { IndicatorList.ScrollTo(0, -1, ScrollToPosition.MakeVisible, true); }};
            BindingContext = _vm;

            Grid settingsButton = new Grid() { VerticalOptions = LayoutOptions.Fill, HorizontalOptions = LayoutOptions.End , WidthRequest = 30};
            settingsButton.GestureRecognizers.Add(new TapGestureRecognizer() { Command = _vm.IndicatorViewSettingsCommand });
            // ReplaceStringMap swaps the "icon_color" text inside the SVG for a light grey before
            // the icon is drawn.
            settingsButton.Children.Add(new FFImageLoading.Svg.Forms.SvgCachedImage()
            {
                ReplaceStringMap = new System.Collections.Generic.Dictionary<string, string> { { "icon_color", "#e1e1e1" } },
                Source = FFImageLoading.Svg.Forms.SvgImageSource.FromResource("soldaRo.Resources.Svg.settings.svg"),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                HeightRequest = 20
            });
            // Every button aligns to the end of the row, and they are added in the order settings,
            // filters, add.
            Menu.ActionButtons.Children.Add(settingsButton);
            
            Grid filtersButton = new Grid() { VerticalOptions = LayoutOptions.Fill, HorizontalOptions = LayoutOptions.End, WidthRequest = 30 };
            filtersButton.GestureRecognizers.Add(new TapGestureRecognizer() { Command = _vm.FiltersCommand });
            filtersButton.Children.Add(new FFImageLoading.Svg.Forms.SvgCachedImage()
            {
                ReplaceStringMap = new System.Collections.Generic.Dictionary<string, string> { { "icon_color", "#e1e1e1" } },
                Source = FFImageLoading.Svg.Forms.SvgImageSource.FromResource("soldaRo.Resources.Svg.filter.svg"),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                HeightRequest = 20
            });
            Menu.ActionButtons.Children.Add(filtersButton);

            Grid AddIndicator = new Grid() { VerticalOptions = LayoutOptions.Fill, HorizontalOptions = LayoutOptions.End, WidthRequest = 30 };
            AddIndicator.GestureRecognizers.Add(new TapGestureRecognizer() { Command = _vm.AddIndicatorCommand });
            AddIndicator.Children.Add(new FFImageLoading.Svg.Forms.SvgCachedImage()
            {
                ReplaceStringMap = new System.Collections.Generic.Dictionary<string, string> { { "icon_color", "#e1e1e1" } },
                Source = FFImageLoading.Svg.Forms.SvgImageSource.FromResource("soldaRo.Resources.Svg.plus.svg"),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                HeightRequest = 20
            });
            Menu.ActionButtons.Children.Add(AddIndicator);
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            // Tablets get 6 columns in landscape and 4 in portrait, while other devices get 4 or
            // 2. For example, a 400x800 phone shows 2 columns and shows 4 once rotated to 800x400,
            // and a square size counts as portrait.
            if (Device.Idiom == TargetIdiom.Tablet)
            {
                IndicatorList.ItemsLayout = new GridItemsLayout(width > height ? 6 : 4, ItemsLayoutOrientation.Vertical);
                return;
            }

            IndicatorList.ItemsLayout = new GridItemsLayout(width > height ? 4 : 2, ItemsLayoutOrientation.Vertical);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Runs after the base page's appearing logic.
            _vm.OnAppearing();
        }
    }
}

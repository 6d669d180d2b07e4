/*
 * Builds the detail page for one indicator by applying the saved background settings, binding a
 * view model made from the given indicator settings and date range, and adding two tappable icons
 * to the Menu control's action buttons. One icon runs the view model's settings command and the
 * other its filter command; Menu.InitMenu is called after both are added.
 */
namespace soldaRo.Views
{
	using System.Collections.Generic;
	using FFImageLoading.Svg.Forms;
	using soldaRo.ViewModels;
	using Xamarin.Forms;
	using Xamarin.Forms.Xaml;
	using Models;
	using Services;


	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class IndicatorDetailView : ContentPage
	{
		public IndicatorDetailView(IndicatorSettingsModel indicatorSettings, DateRange dateRange)
		{
			InitializeComponent();
			BgImage.Opacity = SettingsService.Instance.GetBgOpacity();
			BgImage.Source = SettingsService.Instance.GetBgImage();

			var vm = new IndicatorDetailViewModel(indicatorSettings, dateRange);
			BindingContext = vm;

			// The 40-wide grid fills the height, so the whole strip is tappable while the 24-high
			// icon sits centred inside it.
			var grid = new Grid
			{
				VerticalOptions = LayoutOptions.Fill,				
				HorizontalOptions = LayoutOptions.End,
				WidthRequest = 40
			};

			grid.GestureRecognizers.Add(new TapGestureRecognizer()
			{
				Command = vm.SettingsCommand
			});

			// ReplaceStringMap swaps the icon_color text in the SVG for light grey before
			// rendering.
			grid.Children.Add(new SvgCachedImage
			{
				ReplaceStringMap = new Dictionary<string, string>() { { "icon_color", "#e1e1e1" } },
				Source = SvgImageSource.FromResource("soldaRo.Resources.Svg.settings.svg"),
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.Center,
				HeightRequest = 24,
			});

			Menu.ActionButtons.Children.Add(grid);

			// The variable is reused for the filter button, and the first grid stays in
			// ActionButtons, so the menu ends up with both buttons.
			grid = new Grid
			{
				VerticalOptions = LayoutOptions.Fill,
				HorizontalOptions = LayoutOptions.End,
				WidthRequest = 40
			};

			grid.GestureRecognizers.Add(new TapGestureRecognizer()
			{
				Command = vm.SelectFilterCommand
			});

			grid.Children.Add(new SvgCachedImage
			{
				ReplaceStringMap = new Dictionary<string, string>() { { "icon_color", "#e1e1e1" } },
				Source = SvgImageSource.FromResource("soldaRo.Resources.Svg.filter.svg"),
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.Center,
				HeightRequest = 24,
			});

			Menu.ActionButtons.Children.Add(grid);

			Menu.InitMenu();
		}
	}
}

/*
 * Sets up a report parameter page: it builds a view model from the report settings and group flag,
 * binds the page to it, and puts a plus icon into the menu's action buttons, which runs the view
 * model's add command when tapped, before the menu is set up.
 */
using System.Collections.Generic;
using soldaRo.ViewModels.Reports;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace soldaRo.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ReportParamsView : HasBackNotificationPage
	{
		ReportParamsViewModel _viewModel;
		public ReportParamsViewModel ViewModel {
			get => _viewModel;
			set {
				// Assigning the same instance again raises no property change.
				if (Equals (_viewModel, value))
					return;
				_viewModel = value;
				OnPropertyChanged ();
			}
		}
		public ReportParamsView (Models.Report.ReportSettingsModel settings, bool isGroup)
		{
			InitializeComponent ();
			BindingContext = ViewModel = new ReportParamsViewModel (settings, isGroup);
			var addButton = new Grid{ VerticalOptions = LayoutOptions.Fill, HorizontalOptions = LayoutOptions.End, WidthRequest = 30 };
			// The gesture sits on the whole 30-wide grid, so taps beside the 20-high icon also run
			// the add command.
			addButton.GestureRecognizers.Add (new TapGestureRecognizer () {Command = ViewModel.AddCommand});
			// ReplaceStringMap swaps the SVG's "icon_color" text for the given colour before
			// drawing.
			addButton.Children.Add(new FFImageLoading.Svg.Forms.SvgCachedImage{ ReplaceStringMap = new Dictionary<string, string>{ {"icon_color", "#e1e1e1"}}, Source = FFImageLoading.Svg.Forms.SvgImageSource.FromResource("soldaRo.Resources.Svg.plus.svg"), HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center, HeightRequest = 20});
			Menu.ActionButtons.Children.Add(addButton);
			Menu.InitMenu ();
		}
	}
}

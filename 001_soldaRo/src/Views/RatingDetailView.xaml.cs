/*
 * Sets up a rating detail page: the constructor builds the view model from the passed context,
 * applies the background image and opacity from settings, and adds two icon buttons to the page
 * menu. The settings and filter buttons run the view model's commands. Tapping a list row asks the
 * view model to open a chart, then clears the selection.
 */
using soldaRo.Controls;
using soldaRo.Models;
using soldaRo.Services;
using soldaRo.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace soldaRo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RatingDetailView : HasBackNotificationPage
    {
        private RatingDetailViewModel _viewModel;
        public RatingDetailViewModel ViewModel
        {
            get { return _viewModel; }
            set
            {
                // Skips PropertyChanged when the same instance is assigned again.
                if (Equals(_viewModel, value)) return;
                _viewModel = value;
                OnPropertyChanged();
            }
        }

        public RatingDetailView(RatingDetailContextModel context)
        {
            InitializeComponent();
            CreateItemTemplate();
            
            BgImage.Opacity = SettingsService.Instance.GetBgOpacity();
            BgImage.Source = SettingsService.Instance.GetBgImage();
            // ViewModel must be set before the buttons below are built, because their tap commands
            // are read from it at that point.
            BindingContext = ViewModel = new RatingDetailViewModel(context);
            
            //MENU ADD CONTROLS
            var content = new Grid
            {
                VerticalOptions = LayoutOptions.Fill,
                HorizontalOptions = LayoutOptions.End,
                WidthRequest = 40
            };
            content.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = ViewModel.ViewSettingsCommand
            });
            // ReplaceStringMap swaps the "icon_color" text inside the SVG for the given color, so
            // one SVG resource can be drawn in this color.
            content.Children.Add(new FFImageLoading.Svg.Forms.SvgCachedImage
            {
                ReplaceStringMap = new()
                {
                    {"icon_color", "#e1e1e1"}
                },
                Source = FFImageLoading.Svg.Forms.SvgImageSource.FromResource("soldaRo.Resources.Svg.settings.svg"),
                HeightRequest = 24,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            });
            Menu.ActionButtons.Children.Add(content);

            // Reusing the variable is fine because the first grid has already been added to the
            // menu.
            content = new Grid
            {
                VerticalOptions = LayoutOptions.Fill,
                HorizontalOptions = LayoutOptions.End,
                WidthRequest = 40
            };
            content.GestureRecognizers.Add(new TapGestureRecognizer
                {
                    Command = ViewModel.SelectFilterCommand
                });
            content.Children.Add(new FFImageLoading.Svg.Forms.SvgCachedImage
                {
                    ReplaceStringMap = new()
                    {
                        {"icon_color", "#e1e1e1"}
                    },
                    Source = FFImageLoading.Svg.Forms.SvgImageSource.FromResource("soldaRo.Resources.Svg.filter.svg"),
                    HeightRequest = 24,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center
                });
            Menu.ActionButtons.Children.Add(content);
            // Runs only after both buttons are added to ActionButtons.
            Menu.InitMenu();
        }

        private void OnListTap(object sender, ItemTappedEventArgs e)
        {
            var element = sender as ListView;

            if (element != null)
            {
                // A null selection skips OpenChart, so the chart opens only when a row is actually
                // selected.
                if (element.SelectedItem != null)
                {
                    ViewModel.OpenChart();
                }

                // Clearing the selection leaves no row highlighted, so a later tap on the same row
                // is handled the same way.
                element.SelectedItem = null;
            }
        }
    }
}

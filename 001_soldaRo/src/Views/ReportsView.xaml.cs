/*
 * Shows the reports page. It applies the stored background opacity and image, binds a new
 * ReportsViewModel, and adds a plus-icon button to the menu's action area whose tap runs the view
 * model's AddCommand. Whenever the page gets a new size, it briefly swaps the view model's Reports
 * to null and back, raising a change notification each time, so bound views re-render.
 */
using FFImageLoading.Svg.Forms;
using soldaRo.Services;
using soldaRo.ViewModels.Reports;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace soldaRo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ReportsView : ContentPage
    {
        private readonly ReportsViewModel _vm;

        public ReportsView()
        {
            InitializeComponent();
            BgImage.Opacity = SettingsService.Instance.GetBgOpacity();
            BgImage.Source = SettingsService.Instance.GetBgImage();
            // Assigning _vm and BindingContext in one statement ensures that the tap command below
            // and OnSizeAllocated act on the same view model the page binds to.
            BindingContext = _vm = new ReportsViewModel();

            Menu.ActionButtons.Children.Add(
                new Grid
                {
                    VerticalOptions = LayoutOptions.Fill,
                    HorizontalOptions = LayoutOptions.End,
                    WidthRequest = 30,
                    GestureRecognizers = { new TapGestureRecognizer { Command = _vm.AddCommand } },
                    Children =
                    {
                        new SvgCachedImage
                        {
                            // ReplaceStringMap recolors the embedded SVG by replacing its
                            // icon_color text with the given color before rendering.
                            HeightRequest = 20,
                            ReplaceStringMap = new System.Collections.Generic.Dictionary<string, string>
                            {
                                {"icon_color", "#e1e1e1"}
                            },
                            Source = SvgImageSource.FromResource("soldaRo.Resources.Svg.plus.svg"),
                            HorizontalOptions = LayoutOptions.Center,
                            VerticalOptions = LayoutOptions.Center
                        }
                    }
                }
            );
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            // хак, чтобы обновить циферки в отчетах.
            var tempReports = _vm.Reports;
            // Announcing null first gives bound controls a different value, so the second
            // notification with the same collection makes them rebind rather than see no change.
            _vm.Reports = null;
            _vm.FirePropertyChanged(nameof(_vm.Reports));
            _vm.Reports = tempReports;
            _vm.FirePropertyChanged(nameof(_vm.Reports));
        }
    }
}

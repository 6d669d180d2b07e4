/*
 * Shows a list of items of any type T that the user can select, optionally with a filter box and a
 * trash button that clears every selection. The constructor fixes the flags and whether the header
 * is visible. SetData must be called next, because it creates the SelectViewModel<T> used as
 * BindingContext, which SetTitle, GetViewModel and Filter then cast. Row taps toggle an item's
 * IsSelect, and filter text is passed through Filter<T> to the view model.
 */
using System.Collections.Generic;
using FFImageLoading.Svg.Forms;
using soldaRo.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace soldaRo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SelectView : HasBackNotificationPage
    {
        private readonly bool _isMultiple;
        private readonly string _filterPlaceholder;
        private readonly bool _autoClose;

        public StackLayout ActionButtons
        {
            get => _actionButtons;
        }

        public SelectView(bool multiple = false, bool useFilter = false, string filterPlaceholder = "", bool autoClose = false)
        {
            InitializeComponent();
            _isMultiple = multiple;
            _header.IsVisible = useFilter;
            _filterPlaceholder = filterPlaceholder;
            _autoClose = autoClose;
        }

        public void SetData<T>(IList<T> items, IList<T> selected)
        {
            BindingContext = new SelectViewModel<T>(items, selected, _isMultiple, _autoClose);
            // The handler checks the bound row, not the event args. Clearing SelectedItem lets the
            // same row be tapped again to toggle it back; the ItemSelected this raises finds null,
            // so nothing is toggled.
            _list.ItemSelected += (s, e) => {
                if (_list.SelectedItem is BaseSelectedItemViewModel vm)
                    vm.IsSelect = !vm.IsSelect;
                _list.SelectedItem = null;
            };

            // Without the filter header, the filter handler and the trash button are not set up.
            if (!_header.IsVisible) return;

            // The same map recolours the back icon and the trash icon.
            var replaceMap = new Dictionary<string, string> { ["icon_color"] = "#e1e1e1" };
            _back.ReplaceStringMap = replaceMap;
            _filterText.Placeholder = _filterPlaceholder;
            _filterText.TextChanged += (s, e) =>
            {
                Filter<T>(_filterText.Text);
            };
            var cleanTap = new TapGestureRecognizer();
            // Sets IsSelect to false on every entry of the view model's Items.
            cleanTap.Tapped += (s, e) =>
            {
                var viewModel = GetViewModel<T>();
                foreach (var item in viewModel.Items)
                    item.IsSelect = false;
            };
            var clean = new Grid
            {
                VerticalOptions = LayoutOptions.Fill,
                HorizontalOptions = LayoutOptions.End,
                WidthRequest = 40,
                GestureRecognizers =
                {
                    cleanTap
                },
                Children =
                {
                    new SvgCachedImage
                    {
                        ReplaceStringMap = replaceMap,
                        Source = SvgImageSource.FromResource("soldaRo.Resources.Svg.trash.svg"),
                        HorizontalOptions = LayoutOptions.Center,
                        VerticalOptions = LayoutOptions.Center,
                        HeightRequest = 24
                    }
                }
            };
            _actionButtons.Children.Add(clean);
        }

        public void SetTitle(string title)
        {
            ((BaseViewModel)BindingContext).Title = title;
        }

        public SelectViewModel<T> GetViewModel<T>()
        {
            // T must match the type passed to SetData, or the cast throws. Before SetData, this
            // returns null.
            return (SelectViewModel<T>)BindingContext;
        }

        public void Filter<T>(string filter)
        {
            // With a mismatched T this cast throws. Before SetData, model is null and the next
            // call fails.
            var model = (SelectViewModel<T>)BindingContext;
            model.Filter(filter);
        }
    }
}

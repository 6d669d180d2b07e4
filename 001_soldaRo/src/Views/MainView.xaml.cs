/*
 * Shows a flyout menu beside a detail page wrapped in a NavigationPage. Picking a menu item builds
 * that item's view, titles it, navigates to it through the NavigationService with clearing, closes
 * the flyout and then resets the selection.
 */
using soldaRo.Services;
using soldaRo.ViewModels;
using Syncfusion.XlsIO.Implementation.PropertiesContainer;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace soldaRo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainView : FlyoutPage
    {
        public MasterView MasterPage
        {
            get { return _masterPage; }
            set
            {
                // Reassigning the same page is skipped, so its ItemSelected handler is not
                // attached twice.
                if (_masterPage == value)
                {
                    return;
                }

                Flyout = value;
                _masterPage = value;
                OnPropertyChanged(nameof(MasterPage));
                _masterPage.ListView.ItemSelected += ListView_ItemSelected;
            }
        }

        public MainView(Page page)
        {
            InitializeComponent();
            Detail = new NavigationPage(page);
            // Relies on InitializeComponent having assigned _masterPage; if it is still null, this
            // line throws.
            _masterPage.ListView.ItemSelected += ListView_ItemSelected;
        }

        public void ListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var item = e.SelectedItem as MenuItemViewModel;

            // Resetting SelectedItem to null below raises this event again with no item, and that
            // call ends here.
            if (item == null)
            {
                return;
            }

            var view = item.CreateView();
            view.Title = item.Title;

            DependencyService.Resolve<NavigationService>().NavigationWithClear(view);

            IsPresented = false;
            // Clearing the selection lets the same menu item be picked again.
            _masterPage.ListView.SelectedItem = null;
        }
    }
}

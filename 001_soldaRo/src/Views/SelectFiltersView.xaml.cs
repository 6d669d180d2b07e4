/*
 * A filter selection page that creates its own view model from the given filters and global flag
 * and binds to it. A tap on an enabled row opens that row's value selection, and the selection is
 * then cleared so the same row can be tapped again.
 */
namespace soldaRo.Views
{
    using System.Collections.Generic;
    using Models;
    using ViewModels;
    using Xamarin.CommunityToolkit.Extensions;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;


    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SelectFiltersView : HasBackNotificationPage
    {
        private SelectFiltersViewModel _vm;
        public SelectFiltersViewModel ViewModel
        {
            get => _vm;
            set
            {
                // Setting the same instance again raises no property change.
                if (Equals(_vm, value)) return;
                _vm = value;
                OnPropertyChanged(nameof(ViewModel));
            }
        }

        public SelectFiltersView(IList<FilterModel> filters, bool isGlobal = false)
        {
            InitializeComponent();
            BindingContext = ViewModel = new SelectFiltersViewModel(filters, isGlobal);
        }

        private void OnItemSelect(object sender, SelectedItemChangedEventArgs e)
        {
            // Clearing the selection below raises this handler again with a null item, and this
            // check ends that second call.
            if (ListFilters.SelectedItem != null)
            {
                var item = ListFilters.SelectedItem as FilterItemViewModel;

                if (item != null && item.IsEnabled)
                {
                    item.ShowSelectValues();
                }
                
                // Disabled rows are deselected too, so no row stays highlighted.
                ListFilters.SelectedItem = null;
            }
        }
    }
}

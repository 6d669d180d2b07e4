/*
 * Code-behind page that makes its own view model the binding context and passes each tapped list
 * row, a period type and text pair, to that view model.
 */
using System;
using soldaRo.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace soldaRo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SelectPeriodView : HasBackNotificationPage
    {
        SelectPeriodViewModel _viewModel;
        public SelectPeriodViewModel ViewModel
        {
            get => _viewModel;
            private set
            {
                // Setting the same instance again neither stores it nor raises a notification.
                if (Equals(_viewModel, value)) return;
                _viewModel = value;
                this.OnPropertyChanged(nameof(ViewModel));
            }
        }

        public SelectPeriodView()
        {
            InitializeComponent();
            BindingContext = ViewModel = new SelectPeriodViewModel();
        }

        void PeriodSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Clearing the selection below raises this handler again with a null item, which this
            // check ignores, and it lets the same row be tapped again.
            if (e.SelectedItem != null)
            {
                ViewModel.PeriodSelected((Tuple<Models.PeriodType, string>)e.SelectedItem);
                ((ListView)sender).SelectedItem = null;
            }
        }
    }
}

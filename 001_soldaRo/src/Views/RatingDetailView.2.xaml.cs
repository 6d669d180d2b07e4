using soldaRo.ViewModels;
using Xamarin.Forms;

namespace soldaRo.Views
{
    public partial class RatingDetailView : HasBackNotificationPage
    {
        public RatingDetailView()
        {
            InitializeComponent();
        }

        void OnListTap(object sender, ItemTappedEventArgs args)
        {
            RatingDetailListItemViewModel s = (RatingDetailListItemViewModel)args.Item;
            (BindingContext as RatingDetailViewModel)?.ShowConnectedChart.Execute(s);
        }
    }
}

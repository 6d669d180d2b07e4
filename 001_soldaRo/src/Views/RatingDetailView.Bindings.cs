/*
 * Binds the header title and list view to view-model paths, so the items, refresh spinner and
 * pull-to-refresh follow the page's binding context.
 */
using Xamarin.Forms;

using soldaRo.Controls;

namespace soldaRo.Views
{
	public partial class RatingDetailView : HasBackNotificationPage
	{
		private void ApplyBindings()
		{
			Menu.SetBinding(HeaderControl.TitleProperty, "Settings.Title");
			ListItems.SetBinding(ListView.ItemsSourceProperty, "Items");
			ListItems.SetBinding(ListView.IsRefreshingProperty, "IsLoading");
			ListItems.SetBinding(ListView.RefreshCommandProperty, "RefreshDataCommand");
		}
	}
}

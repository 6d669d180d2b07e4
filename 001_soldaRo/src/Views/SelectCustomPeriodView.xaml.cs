/*
 * Creates a view model from an optional date range and uses that one instance as both the page's
 * ViewModel property and its binding source.
 */
using soldaRo.Models;
using soldaRo.ViewModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace soldaRo.Views
{ 
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class SelectCustomPeriodView : HasBackNotificationPage
	{
		SelectCustomPeriodViewModel viewModel;
		public SelectCustomPeriodViewModel ViewModel
		{
			get => viewModel;
			set
			{
				// Equal values return early, so no change notification is raised.
				if (object.Equals(viewModel, value))
					return;

				viewModel = value;
				OnPropertyChanged();
			}
		}

		public SelectCustomPeriodView(DateRange? dateRange)
		{
			InitializeComponent();
			// The date range may be null.
			BindingContext = ViewModel = new SelectCustomPeriodViewModel(dateRange);
		}
	}
}

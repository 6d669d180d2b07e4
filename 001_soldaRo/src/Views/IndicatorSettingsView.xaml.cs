/*
 * Code-behind for an indicator settings page: the constructor loads the XAML, wraps the given
 * settings in a view model, and makes it the page's binding context.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using soldaRo.ViewModels;
using soldaRo.Models;

namespace soldaRo.Views {
	[XamlFilePath("Views/IndicatorSettingsView.xaml")]
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class IndicatorSettingsView:HasBackNotificationPage {
		IndicatorSettingsViewModel viewModel;
		public IndicatorSettingsViewModel ViewModel {
			get => viewModel;
			set {
				// Assigning the same instance again returns early, so no PropertyChanged event is
				// raised for it.
				if (Equals (viewModel, value))
					return;
				viewModel = value;
				OnPropertyChanged (nameof (ViewModel));
			}
		}
		public IndicatorSettingsView(IndicatorSettingsModel settings) {
			InitializeComponent ();
			ViewModel = new IndicatorSettingsViewModel (settings);
			this.BindingContext = ViewModel;
		}
	}
}

/*
 * A page that lists server settings. The constructor builds a view model with a localized title,
 * makes it both the ViewModel property and the binding context, and adds a plus-icon tap area to
 * the menu's action buttons. Choosing a list item hands its settings to the view model for editing
 * and then clears the selection.
 */
using soldaRo.ViewModels;
using soldaRo.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace soldaRo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ListServerSettingsView : HasBackNotificationPage
    {
        private ListServerSettingsViewModel _viewModel;
        public ListServerSettingsViewModel ViewModel
        {
            get => _viewModel;
            set
            {
                // Equal values return early, so OnPropertyChanged is raised only when the view
                // model actually changes.
                if (Equals(_viewModel, value))
                    return;
                _viewModel = value;
                OnPropertyChanged(nameof(ViewModel));
            }
        }

        public ListServerSettingsView()
        {
            InitializeComponent();

            var viewModel = new ListServerSettingsViewModel
            {
                Title = LocalizationService.Instance.GetLocalization("wordTitleServerList")
            };

            ViewModel = viewModel;

            BindingContext = viewModel;

            // add button
            var button = new Grid()
            {
                VerticalOptions = LayoutOptions.Fill,
                HorizontalOptions = LayoutOptions.End,
                WidthRequest = 40
            };
            // The command is read from ViewModel, so ViewModel must already be assigned above or
            // this throws a NullReferenceException.
            button.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = ViewModel.AddSettingsCommand,
            });
            button.Children.Add(new FFImageLoading.Svg.Forms.SvgCachedImage
            {
                Source = FFImageLoading.Svg.Forms.SvgImageSource.FromResource("soldaRo.Resources.Svg.plus.svg"),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                HeightRequest = 24,
                ReplaceStringMap = new System.Collections.Generic.Dictionary<string, string>()
                {
                    {  "icon_color", "#e1e1e1" },
                }
            });
            Menu.ActionButtons.Children.Add(button);

            Menu.InitMenu();
        }

        private void OnSelectItem(object sender, SelectedItemChangedEventArgs e)
        {
            // After the selection is cleared below, SelectedItem can come through here as null,
            // and this check keeps that from opening an edit.
            if (e.SelectedItem != null)
            {
                // The cast requires every list item to be a ServerSettingsListItemViewModel,
                // otherwise an InvalidCastException is thrown.
                ViewModel.EditSettings(((ServerSettingsListItemViewModel)e.SelectedItem).Settings);
            }

            ((ListView)sender).SelectedItem = null;  //сброс выделения элемента
        }
    }
}

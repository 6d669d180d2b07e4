/*
 * Code-behind for a compiled XAML page that binds a new view model, passing it the optional sync
 * flag, and clears list selection after each tap.
 */
namespace soldaRo.Views.TelegramBot
{
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    using ViewModels.TelegramBot;
    using Models.TelegramBot;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TelegramBotView : ContentPage
    {
        public TelegramBotView(bool forceSync = false)
        {
            InitializeComponent();
            BindingContext = new TelegramBotViewModel(forceSync);
        }

        /// <summary>
        /// Setting SelectedItem back to null removes the row highlight, so the same row can be
        /// selected again.
        /// </summary>
        void OnItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            ((ListView)sender).SelectedItem = null;
        }
    }
}

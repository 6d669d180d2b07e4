/*
 * Builds the page from XAML, binds a new TelegramBotUsersViewModel and calls Menu.InitMenu.
 */
using soldaRo.ViewModels.TelegramBot;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace soldaRo.Views.TelegramBot
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TelegramBotUsersView : ContentPage
    {
        public TelegramBotUsersView()
        {
            InitializeComponent();
            BindingContext = new TelegramBotUsersViewModel();
            Menu.InitMenu();
        }

        /// <summary>
        /// Clearing the selection lets the same row raise a selection event again on its next tap.
        /// </summary>
        void OnItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            ((ListView)sender).SelectedItem = null;
        }
    }
}

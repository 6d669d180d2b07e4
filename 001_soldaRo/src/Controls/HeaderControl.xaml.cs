using soldaRo.Enums;
using soldaRo.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace soldaRo.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HeaderControl : ContentView
    {
        public HeaderControl()
        {
            InitializeComponent();
        }
    }
}

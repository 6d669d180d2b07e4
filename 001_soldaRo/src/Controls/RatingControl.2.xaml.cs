using soldaRo.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace soldaRo.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RatingControl : ContentView
    {
        private void SetSumInformationHeight(double h) => SumInformation.HeightRequest = h;
    }
}

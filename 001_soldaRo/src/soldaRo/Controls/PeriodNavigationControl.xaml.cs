using soldaRo.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace soldaRo.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PeriodNavigationControl : ContentView
    {

        public bool NotDisplayPreviewPeriod
        {
            get => (bool)GetValue(NotDisplayPreviewPeriodProperty);
            set
            {
                if (NotDisplayPreviewPeriod == value)
                    return;

                SetValue(NotDisplayPreviewPeriodProperty, value);
                OnPropertyChanged(nameof(NotDisplayPreviewPeriod));
            }
        }
        public static BindableProperty NotDisplayPreviewPeriodProperty =
           BindableProperty.Create(nameof(NotDisplayPreviewPeriod), typeof(bool), typeof(PeriodNavigationControl), default(bool), propertyChanged: (b, o, n) => ((PeriodNavigationControl)b).PreviewPeriodText.IsVisible = !(bool)n);

        public PeriodNavigationControl()
        {
            InitializeComponent();
        }
    }
}

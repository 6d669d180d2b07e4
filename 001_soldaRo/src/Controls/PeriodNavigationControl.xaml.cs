/*
 * A content view that hides its preview-period text when a bindable flag is true, keeping the
 * text's visibility the inverse of the flag.
 */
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
            get => (bool)GetValue(DisplayPreviewPeriodProperty);
            set
            {
                // Returns early on an unchanged value, so no extra change notice is raised.
                if (NotDisplayPreviewPeriod == value)
                    return;

                SetValue(DisplayPreviewPeriodProperty, value);
                PreviewPeriodText.IsVisible = !value;
                OnPropertyChanged(nameof(NotDisplayPreviewPeriod));
            }
        }
        /// <summary>
        /// The change callback keeps the text's visibility in step when the value arrives through a
        /// binding or SetValue rather than this setter.
        /// </summary>
        public static BindableProperty DisplayPreviewPeriodProperty =
           BindableProperty.Create(nameof(NotDisplayPreviewPeriod), typeof(bool), typeof(PeriodNavigationControl), default(bool),
               propertyChanged: (bindable, oldValue, newValue) => ((PeriodNavigationControl)bindable).PreviewPeriodText.IsVisible = !(bool)newValue);

        public PeriodNavigationControl()
        {
            InitializeComponent();
        }
    }
}

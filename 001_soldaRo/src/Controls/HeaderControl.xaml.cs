/*
 * A header view that shows its bindable Title in an inner label, exposes its action-button layout
 * to callers, and can swap its menu button for a back button.
 */
using System.Collections.Generic;
using soldaRo.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace soldaRo.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HeaderControl : ContentView
    {
        public static readonly BindableProperty TitleProperty = BindableProperty.Create(nameof(Title), typeof(string), typeof(HeaderControl), null);

        public string Title
        {
            get => (string)GetValue(TitleProperty);
            set => SetValue(TitleProperty, value);
        }

        public StackLayout ActionButtons
        {
            get => _actionButtons;
        }

        public HeaderControl()
        {
            InitializeComponent();
            _backIcon.ReplaceStringMap = new Dictionary<string, string> { ["icon_color"] = "#e1e1e1" };
            // The label reads Title from this control rather than from the BindingContext, so any
            // Title set in XAML or code shows up in the label.
            _title.SetBinding(Label.TextProperty, new Binding(nameof(Title), source: this));
            // Title is also bound to a "Title" path on the inherited BindingContext, so a context
            // with a Title property supplies the header text without setting it directly.
            this.SetBinding(TitleProperty, nameof(Title));
        }

        /// <summary>
        /// Nothing shown here switches back, so once called, the header keeps the back button and
        /// hides the menu.
        /// </summary>
        public void InitMenu()
        {
            _menu.IsVisible = false;
            _back.IsVisible = true;
        }
    }
}

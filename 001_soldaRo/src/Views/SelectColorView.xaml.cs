/*
 * A modal color picker: tapping any view copies that view's background color into SelectedColor,
 * which raises a change notification, then closes the modal and invokes BackNotification so the
 * opener can read the choice.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace soldaRo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SelectColorView : HasBackNotificationPage
    {
        private Color selectedColor;
        public Color SelectedColor
        {
            get => selectedColor;
            set
            {
                if (selectedColor != value)
                {
                    selectedColor = value;
                    OnPropertyChanged();
                }
            }
        }
        
        public SelectColorView()
        {
            InitializeComponent();
        }

        private async void OnColorTap(object sender, EventArgs e)
        {
            SelectedColor = ((View)sender).BackgroundColor;
            await Services.NavigationService.Instance.BackModalAsync();
            // Runs only after the modal has closed, and is skipped when no listener is attached.
            BackNotification?.Invoke();
        }
    }
}

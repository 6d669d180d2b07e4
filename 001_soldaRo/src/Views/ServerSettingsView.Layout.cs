/*
 * Builds the server settings page in code: a header row above a scrolling stack of connection,
 * property and design sections. Entries, switches, the slider and buttons bind by path to
 * `Settings.*` properties, colors and commands of the page's `BindingContext`. Static helpers
 * translate keys and build titles, separators and two-column rows.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.CommunityToolkit.Extensions;
using soldaRo.Controls;
using soldaRo.MarkupExtensions;

namespace soldaRo.Views
{
    public partial class ServerSettingsView : HasBackNotificationPage
    {
        /// <summary>
        /// Assigned only at the end of `InitializeComponent`, so both stay null until it runs.
        /// </summary>
        private Grid Root;
        private HeaderControl Menu;

        private static readonly Color RowBackgroundColor = Color.FromRgb(18, 18, 18);
        private static readonly Color SeparatorColor = Color.FromRgb(225, 225, 225);

        private void InitializeComponent()
        {
            var entryStyle = new Style(typeof(Entry));
            entryStyle.Setters.Add(new Setter { Property = Entry.FontSizeProperty, Value = Device.GetNamedSize(NamedSize.Small, typeof(Entry)) });
            entryStyle.Setters.Add(new Setter { Property = View.MarginProperty, Value = new Thickness(0) });

            var labelStyle = new Style(typeof(Label));
            labelStyle.Setters.Add(new Setter { Property = Label.VerticalTextAlignmentProperty, Value = TextAlignment.Center });

            var resources = new ResourceDictionary();
            resources.Add(entryStyle);
            resources.Add(labelStyle);

            var menu = new HeaderControl();
            var root = new Grid();
            root.Resources = resources;
            root.Style = (Style)Application.Current.Resources["BgColoredGridStyle"];
            root.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            root.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            root.Children.Add(menu);

            var stack = new StackLayout();

            // Connection
            stack.Children.Add(CreateSectionTitle("wordOptionsConnectionTitle", NamedSize.Medium));
            stack.Children.Add(CreateSeparator());

            var nameEntry = new Entry();
            nameEntry.SetBinding(Entry.TextProperty, "Settings.Name");
            stack.Children.Add(CreateEntryRow("wordNameOfServer", nameEntry));

            var hostEntry = new Entry { Keyboard = Keyboard.Url };
            hostEntry.SetBinding(Entry.TextProperty, "Settings.Host");
            stack.Children.Add(CreateEntryRow("wordHost", hostEntry));

            var portEntry = new Entry { Keyboard = Keyboard.Numeric };
            portEntry.SetBinding(Entry.TextProperty, "Settings.Port");
            stack.Children.Add(CreateEntryRow("wordPort", portEntry));

            var loginEntry = new Entry();
            loginEntry.SetBinding(Entry.TextProperty, "Settings.Login");
            stack.Children.Add(CreateEntryRow("wordLogin", loginEntry));

            var passwordEntry = new Entry { IsPassword = true };
            passwordEntry.SetBinding(Entry.TextProperty, "Settings.Pwd");
            stack.Children.Add(CreateEntryRow("wordPassword", passwordEntry));

            var httpsGrid = CreateSettingsGrid(new GridLength(50, GridUnitType.Star), new GridLength(60, GridUnitType.Star));
            httpsGrid.Children.Add(new Label { Text = "HTTPS" });
            var httpsSwitch = new Switch();
            httpsSwitch.SetBinding(Switch.IsToggledProperty, "Settings.UseHttps");
            Grid.SetColumn(httpsSwitch, 1);
            httpsGrid.Children.Add(httpsSwitch);
            stack.Children.Add(httpsGrid);

            // Properties
            stack.Children.Add(CreateSectionTitle("wordProperties", NamedSize.Large));
            stack.Children.Add(CreateSeparator());

            var dayCountEntry = new Entry { Keyboard = Keyboard.Numeric, Placeholder = "7" };
            dayCountEntry.SetBinding(Entry.TextProperty, "Settings.DayCount");
            stack.Children.Add(CreateEntryRow("wordNumMonths", dayCountEntry));

            var closeHourEntry = new Entry();
            closeHourEntry.SetBinding(Entry.TextProperty, "Settings.CloseHour");
            closeHourEntry.Placeholder = Translate("wordNightModePlaceholder");
            closeHourEntry.Keyboard = Keyboard.Numeric;
            closeHourEntry.MaxLength = 1;
            stack.Children.Add(CreateEntryRow("wordNightMode", closeHourEntry));

            var roundGrid = CreateSettingsGrid(new GridLength(40, GridUnitType.Star), new GridLength(60, GridUnitType.Star));
            roundGrid.Children.Add(new Label { Text = Translate("wordROUND") });
            var roundSwitch = new Switch();
            roundSwitch.SetBinding(Switch.IsToggledProperty, "Settings.RoundToCell");
            Grid.SetColumn(roundSwitch, 1);
            roundGrid.Children.Add(roundSwitch);
            stack.Children.Add(roundGrid);

            // Design
            stack.Children.Add(CreateSectionTitle("wordDesignProperties", NamedSize.Large));
            stack.Children.Add(CreateSeparator());

            var selectBackgroundButton = new Button { Text = Translate("сhooseBackGround") };
            selectBackgroundButton.SetBinding(Button.CommandProperty, "SelectBackgroundCommand");
            stack.Children.Add(selectBackgroundButton);

            var resetBackgroundButton = new Button { Text = Translate("restoreBackGround") };
            resetBackgroundButton.SetBinding(Button.CommandProperty, "ResetColorToDefaultCommand");
            stack.Children.Add(resetBackgroundButton);

            var alphaGrid = new Grid();
            alphaGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            alphaGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            alphaGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            alphaGrid.Children.Add(new Label { Text = Translate("alphaBackGround") });

            var alphaSlider = new Slider();
            alphaSlider.Maximum = 100;
            alphaSlider.Minimum = 0;
            Grid.SetColumn(alphaSlider, 1);
            alphaSlider.SetBinding(Slider.ValueProperty, "BgAlphaValue");
            alphaGrid.Children.Add(alphaSlider);

            var alphaLabel = new Label();
            alphaLabel.SetBinding(Label.TextProperty, "BgAlphaText");
            Grid.SetColumn(alphaLabel, 2);
            alphaLabel.FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label));
            alphaGrid.Children.Add(alphaLabel);
            stack.Children.Add(alphaGrid);

            var currentColorButton = new Button { Text = Translate("wordDesignColorCurrentValues") };
            currentColorButton.SetBinding(VisualElement.BackgroundColorProperty, "CurrentColor");
            currentColorButton.SetBinding(Button.CommandProperty, "SelectCurrentColorCommand");
            stack.Children.Add(currentColorButton);

            var previewColorButton = new Button { Text = Translate("wordDesignColorPastValues") };
            previewColorButton.SetBinding(VisualElement.BackgroundColorProperty, "PreviewColor");
            previewColorButton.SetBinding(Button.CommandProperty, "SelectPreviewColorCommand");
            stack.Children.Add(previewColorButton);

            var scroll = new ScrollView { Padding = new Thickness(10), Content = stack };
            Grid.SetRow(scroll, 1);
            root.Children.Add(scroll);

            Root = root;
            Menu = menu;
            Content = root;
        }

        private static string Translate(string key)
        {
            // Calls the translation extension directly with no service provider and casts its
            // result to string.
            return (string)new TranslateExtension { Text = key }.ProvideValue(null);
        }

        private static Label CreateSectionTitle(string key, NamedSize size)
        {
            return new Label
            {
                Text = Translate(key),
                FontSize = Device.GetNamedSize(size, typeof(Label)),
                HorizontalTextAlignment = TextAlignment.Center
            };
        }

        private static BoxView CreateSeparator()
        {
            return new BoxView { HeightRequest = 0.2, BackgroundColor = SeparatorColor };
        }

        private static Grid CreateSettingsGrid(GridLength firstWidth, GridLength secondWidth)
        {
            var grid = new Grid { BackgroundColor = RowBackgroundColor, Padding = new Thickness(10) };
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = firstWidth });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = secondWidth });
            return grid;
        }

        private static Grid CreateEntryRow(string titleKey, Entry entry)
        {
            // Equal star weights split the row evenly, unlike the HTTPS row's 50:60 and the ROUND
            // row's 40:60 splits.
            var grid = CreateSettingsGrid(new GridLength(50, GridUnitType.Star), new GridLength(50, GridUnitType.Star));
            grid.Children.Add(new Label { Text = Translate(titleKey) });
            Grid.SetColumn(entry, 1);
            grid.Children.Add(entry);
            return grid;
        }
    }
}

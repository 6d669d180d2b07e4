/*
 * Builds the rating card's view tree in code. The card has a rating grid with a title, a menu
 * icon, a toggle icon that is swapped for a spinner while loading, and a collapsible two-column
 * period summary. An overlay with up and down arrows and an OK button shows instead of the rating
 * grid in move mode. Every element binds to paths on the inherited BindingContext, so the view
 * model supplies text, colors, visibility and commands. The static helpers build the repeated
 * pieces.
 */
using FFImageLoading.Svg.Forms;
using soldaRo.Converters;
using soldaRo.MarkupExtensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace soldaRo.Controls
{
    public partial class RatingControl : ContentView
    {
        /// <summary>
        /// Kept as a field so other members of the class can reach the toggle icon after
        /// construction.
        /// </summary>
        private SvgCachedImage downIco;
        /// <summary>
        /// Starts with HeightRequest 0 and only shows while IsOpenSum is true.
        /// </summary>
        private Grid SumInformation;

        /// <summary>
        /// ratingGrid and moveGrid share the single cell of rootGrid. They bind IsVisible to
        /// DisplayMove and its negation, so exactly one of them shows.
        /// </summary>
        private void InitializeComponent()
        {
            var notConverter = new NotConverter();
            var emptyTextConverter = new EmptyTextConverter();
            Resources.Add("Not", notConverter);
            Resources.Add("EmptyText", emptyTextConverter);

            var ratingGrid = new Grid
            {
                Padding = new Thickness(10),
                Margin = new Thickness(0, 2.5),
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto }
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(80, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(10, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(10, GridUnitType.Star) }
                }
            };
            ratingGrid.SetBinding(VisualElement.BackgroundColorProperty, "BgColor");
            ratingGrid.SetBinding(VisualElement.IsVisibleProperty, new Binding("DisplayMove", converter: notConverter));

            var titleLabel = new Label { FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)) };
            titleLabel.SetBinding(Label.TextProperty, "Title");
            var titleTap = new TapGestureRecognizer();
            titleTap.SetBinding(TapGestureRecognizer.CommandProperty, "OpenDetailViewCommand");
            titleLabel.GestureRecognizers.Add(titleTap);
            ratingGrid.Children.Add(titleLabel);

            var menuGrid = new Grid();
            Grid.SetColumn(menuGrid, 1);
            var menuTap = new TapGestureRecognizer();
            menuTap.Tapped += ShowHideMenu;
            menuGrid.GestureRecognizers.Add(menuTap);
            menuGrid.Children.Add(CreateIcon("resource://soldaRo.Resources.Svg.dots.svg", 20, true));
            ratingGrid.Children.Add(menuGrid);

            var toggleGrid = new Grid();
            Grid.SetColumn(toggleGrid, 2);
            toggleGrid.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsLoading", converter: notConverter));
            var toggleTap = new TapGestureRecognizer();
            toggleTap.SetBinding(TapGestureRecognizer.CommandProperty, "ToggleSumInformationCommand");
            toggleTap.Tapped += IconTapped;
            toggleGrid.GestureRecognizers.Add(toggleTap);
            downIco = CreateIcon("resource://soldaRo.Resources.Svg.angle-down.svg", 20, true);
            toggleGrid.Children.Add(downIco);
            ratingGrid.Children.Add(toggleGrid);

            var loadingGrid = new Grid();
            Grid.SetColumn(loadingGrid, 2);
            loadingGrid.SetBinding(VisualElement.IsVisibleProperty, "IsLoading");
            loadingGrid.Children.Add(new ActivityIndicator
            {
                IsRunning = true,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                HeightRequest = 20
            });
            ratingGrid.Children.Add(loadingGrid);

            SumInformation = new Grid
            {
                HeightRequest = 0,
                RowSpacing = 0,
                ColumnSpacing = 0,
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Star }
                }
            };
            Grid.SetRow(SumInformation, 1);
            Grid.SetColumnSpan(SumInformation, 3);
            SumInformation.SetBinding(VisualElement.IsVisibleProperty, "IsOpenSum");
            var sumTap = new TapGestureRecognizer();
            sumTap.SetBinding(TapGestureRecognizer.CommandProperty, "OpenDetailViewCommand");
            SumInformation.GestureRecognizers.Add(sumTap);
            SumInformation.Children.Add(CreatePeriodGrid(0, "wordCurrentPeriod", "IndicatorCurrentPeriod", "CurrentName",
                "CurrentPeriodPercent", "DisplayCurrentValue", "CurrentPeriodProgress", "ProgressCurrentPeriod", emptyTextConverter));
            SumInformation.Children.Add(CreatePeriodGrid(1, "wordPastPeriod", "IndicatorPreviewPeriod", "PreviewName",
                "PreviewPeriodPercent", "DisplayPreviewValue", "PreviewPeriodProgress", "ProgressPreviewPeriod", emptyTextConverter));
            ratingGrid.Children.Add(SumInformation);

            var moveGrid = new Grid
            {
                Padding = new Thickness(10, 5),
                Margin = new Thickness(0, 2.5),
                BackgroundColor = Color.FromHex("#22000000"),
                RowDefinitions =
                {
                    new RowDefinition { Height = new GridLength(25, GridUnitType.Star) },
                    new RowDefinition { Height = new GridLength(50, GridUnitType.Star) },
                    new RowDefinition { Height = new GridLength(25, GridUnitType.Star) }
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(25, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(50, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(25, GridUnitType.Star) }
                }
            };
            moveGrid.SetBinding(VisualElement.IsVisibleProperty, "DisplayMove");
            moveGrid.Children.Add(CreateMoveGrid(0, "resource://soldaRo.Resources.Svg.arrow-up.svg", "2"));
            moveGrid.Children.Add(CreateMoveGrid(2, "resource://soldaRo.Resources.Svg.arrow-down.svg", "3"));

            var okGrid = new Grid();
            Grid.SetRow(okGrid, 1);
            Grid.SetColumn(okGrid, 1);
            var okButton = new Button { Text = "OK" };
            okButton.SetBinding(Button.CommandProperty, "StopMoveCommand");
            okGrid.Children.Add(okButton);
            moveGrid.Children.Add(okGrid);

            var rootGrid = new Grid();
            rootGrid.Children.Add(ratingGrid);
            rootGrid.Children.Add(moveGrid);
            Content = rootGrid;
        }

        private static SvgCachedImage CreateIcon(string source, double height, bool replaceColors)
        {
            var icon = new SvgCachedImage
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                HeightRequest = height
            };
            // The move arrows pass false, so they keep their own SVG colors, while the other icons
            // follow ReplaceImageMap.
            if (replaceColors)
            {
                icon.SetBinding(SvgCachedImage.ReplaceStringMapProperty, "ReplaceImageMap");
            }
            // The URI string goes through FFImageLoading's source converter, the same conversion
            // XAML applies to a Source attribute.
            icon.SetValue(SvgCachedImage.SourceProperty, new FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString(source));
            return icon;
        }

        private static Grid CreateMoveGrid(int row, string source, string direction)
        {
            var grid = new Grid();
            Grid.SetRow(grid, row);
            Grid.SetColumn(grid, 1);
            // The fixed strings "2" and "3" from the arrows reach MoveCommand unchanged as its
            // parameter.
            var tap = new TapGestureRecognizer { CommandParameter = direction };
            tap.SetBinding(TapGestureRecognizer.CommandProperty, "MoveCommand");
            grid.GestureRecognizers.Add(tap);
            grid.Children.Add(CreateIcon(source, 24, false));
            return grid;
        }

        /// <summary>
        /// Layout: row 0 holds the title, row 1 the name at a fixed 40 units, row 2 the percent on
        /// the left and the value on the right, and row 3 the progress bar.
        /// </summary>
        private static Grid CreatePeriodGrid(int column, string titleKey, string styleKey, string namePath,
            string percentPath, string valuePath, string progressPath, string progressStyleKey, IValueConverter emptyTextConverter)
        {
            var grid = new Grid
            {
                Padding = new Thickness(5),
                RowSpacing = 0,
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = new GridLength(40) },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto }
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(50, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(50, GridUnitType.Star) }
                }
            };
            Grid.SetColumn(grid, column);

            var titleLabel = CreatePeriodLabel(styleKey);
            // The translation is assigned once as a plain string, not bound.
            titleLabel.Text = (string)new TranslateExtension { Text = titleKey }.ProvideValue(null);
            Grid.SetColumnSpan(titleLabel, 2);
            grid.Children.Add(titleLabel);

            var nameLabel = CreatePeriodLabel(styleKey);
            nameLabel.SetBinding(Label.TextProperty, new Binding(namePath, converter: emptyTextConverter, converterParameter: "wordNoData"));
            Grid.SetRow(nameLabel, 1);
            Grid.SetColumnSpan(nameLabel, 2);
            grid.Children.Add(nameLabel);

            var percentLabel = CreatePeriodLabel(styleKey);
            // If the converter passes a number through, 7.5 displays as "7.50%".
            percentLabel.SetBinding(Label.TextProperty, new Binding(percentPath, converter: emptyTextConverter, converterParameter: "wordNoData", stringFormat: "{0:N2}%"));
            percentLabel.LineBreakMode = LineBreakMode.NoWrap;
            // The percent label and the progress bar both bind VisiblePercent, so they hide
            // together while the name and value stay visible.
            percentLabel.SetBinding(VisualElement.IsVisibleProperty, "VisiblePercent");
            Grid.SetRow(percentLabel, 2);
            grid.Children.Add(percentLabel);

            var valueLabel = CreatePeriodLabel(styleKey);
            valueLabel.SetBinding(Label.TextProperty, new Binding(valuePath, converter: emptyTextConverter, converterParameter: "wordNoData"));
            valueLabel.LineBreakMode = LineBreakMode.NoWrap;
            valueLabel.HorizontalTextAlignment = TextAlignment.End;
            Grid.SetColumn(valueLabel, 1);
            Grid.SetRow(valueLabel, 2);
            grid.Children.Add(valueLabel);

            var progressBar = new ProgressBar();
            progressBar.SetBinding(ProgressBar.ProgressProperty, progressPath);
            // A dynamic resource lets the style follow later changes to that resource key.
            progressBar.SetDynamicResource(VisualElement.StyleProperty, progressStyleKey);
            progressBar.SetBinding(VisualElement.IsVisibleProperty, "VisiblePercent");
            Grid.SetColumnSpan(progressBar, 2);
            Grid.SetRow(progressBar, 3);
            grid.Children.Add(progressBar);

            return grid;
        }

        private static Label CreatePeriodLabel(string styleKey)
        {
            var label = new Label();
            label.SetDynamicResource(VisualElement.StyleProperty, styleKey);
            // This local font size overrides any FontSize setter in the style.
            label.FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label));
            return label;
        }
    }
}

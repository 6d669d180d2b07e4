/*
 * Builds, in code, the row template for the ListItems list on the rating detail page. Each row is
 * a three-column grid: an order number, a block for the Current period and a block for the Preview
 * period. Each period block puts a name label above a two-by-two grid that holds a percent label,
 * a display value label and a progress bar spanning both columns. Every text binding shares one
 * empty-text converter with the parameter "wordNoData". Most percent and progress controls take
 * their visibility from VisiblePercent on the list's own binding context, so one page-level flag
 * switches them on every row at once.
 */
using System;
using soldaRo.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace soldaRo.Views
{
    public partial class RatingDetailView : HasBackNotificationPage
    {
        /// <summary>
        /// Assigns a factory rather than a finished view, so the lambda runs each time the list
        /// needs a new cell and every row gets its own controls.
        /// </summary>
        private void CreateItemTemplate()
        {
            ListItems.ItemTemplate = new DataTemplate(() =>
            {
                // Page resources are searched first and application resources second, so a page
                // can override the shared converter. The application indexer throws if neither
                // dictionary has the key, and `as` yields null when the resource is not an
                // IValueConverter.
                var emptyTextConverter = (Resources.TryGetValue("EmptyText", out var pageConverter)
                    ? pageConverter
                    : Application.Current.Resources["EmptyText"]) as IValueConverter;

                var grid = new Grid
                { RowSpacing = 0, Padding = new Thickness(5, 0) };
                // Star widths split the row 10:45:45 after the 5-unit side padding; a 410-wide row
                // leaves 400, giving 40, 180 and 180.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(45, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(45, GridUnitType.Star) });

                var orderLabel = new Label()
                {
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center,
                };
                // The path is only a string, so the row item must expose Order; nameof keeps it in
                // step with the view model's member name.
                orderLabel.SetBinding(Label.TextProperty, nameof(RatingDetailListItemViewModel.Order));
                grid.Children.Add(orderLabel);

                //name cells
                var namesGrid = new Grid();
                namesGrid.SetValue(Grid.ColumnProperty, 1);
                // Row 0 is a fixed 40 units in both period blocks, so the two name rows stay level
                // and the indicators below them start at the same height.
                namesGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(40) });
                namesGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0, GridUnitType.Auto) });

                var currentNameLabel = new Label();
                // Dotted paths like this are plain strings and are not checked at build time; a
                // renamed property leaves the label on whatever the converter makes of a missing
                // value.
                currentNameLabel.SetBinding(Label.TextProperty,
                new Binding("Current.Name",
                converter: emptyTextConverter,
                converterParameter: "wordNoData"));
                // The named size is read once when the cell is built.
                currentNameLabel.FontSize = Device.GetNamedSize(NamedSize.Small, currentNameLabel);
                // A dynamic resource is used so the label picks up a replaced
                // IndicatorCurrentPeriod style without rebuilding the cell.
                currentNameLabel.SetDynamicResource(VisualElement.StyleProperty, "IndicatorCurrentPeriod");

                namesGrid.Children.Add(currentNameLabel);

                //indicator cells
                var indicatorGrid = new Grid { RowSpacing = 0 };
                // Puts the indicator block in namesGrid's auto-sized second row, below the name.
                indicatorGrid.SetValue(Grid.RowProperty, 1);
                indicatorGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0, GridUnitType.Auto) });
                indicatorGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0, GridUnitType.Auto) });
                indicatorGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50, GridUnitType.Star) });
                indicatorGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50, GridUnitType.Star) });

                var currentPercentIndicatorValueLabel = new Label();
                // In Xamarin.Forms the converter runs before StringFormat; when a number reaches
                // the format, 12.345 shows as 12.35%, with separators taken from the current
                // culture.
                currentPercentIndicatorValueLabel.SetBinding(Label.TextProperty,
                new Binding("Current.Percent",
                stringFormat: "{0:N2}%",
                converter: emptyTextConverter,
                converterParameter: "wordNoData"));
                currentPercentIndicatorValueLabel.LineBreakMode = LineBreakMode.NoWrap;
                // Source is the list itself, so the path reads the list's binding context rather
                // than the row item; the row item never needs a VisiblePercent member.
                currentPercentIndicatorValueLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("BindingContext.VisiblePercent", source: ListItems));
                currentPercentIndicatorValueLabel.FontSize = Device.GetNamedSize(NamedSize.Small, currentPercentIndicatorValueLabel);
                currentPercentIndicatorValueLabel.SetDynamicResource(VisualElement.StyleProperty, "IndicatorCurrentPeriod");
                indicatorGrid.Children.Add(currentPercentIndicatorValueLabel);

                var currentIndicatorValueLabel = new Label();
                currentIndicatorValueLabel.SetBinding(Label.TextProperty,
                new Binding("Current.DisplayValue",
                converter: emptyTextConverter,
                converterParameter: "wordNoData"));
                currentIndicatorValueLabel.LineBreakMode = LineBreakMode.NoWrap;
                currentIndicatorValueLabel.FontSize = Device.GetNamedSize(NamedSize.Small, currentIndicatorValueLabel);
                // End alignment keeps the value flush right in the second column, opposite the
                // percent in the first.
                currentIndicatorValueLabel.HorizontalTextAlignment = TextAlignment.End;
                currentIndicatorValueLabel.SetDynamicResource(VisualElement.StyleProperty, "IndicatorCurrentPeriod");
                currentIndicatorValueLabel.SetValue(Grid.ColumnProperty, 1);
                indicatorGrid.Children.Add(currentIndicatorValueLabel);

                //progress cells
                var progressIndicator = new ProgressBar();
                // The bar sits in row 1 and spans both columns, under the two labels.
                progressIndicator.SetValue(Grid.ColumnSpanProperty, 2);
                progressIndicator.SetValue(Grid.RowProperty, 1);
                // ProgressBar clamps Progress to the range 0 to 1, so the bound value must already
                // be a fraction.
                progressIndicator.SetBinding(ProgressBar.ProgressProperty,
                new Binding("Current.Progress"));
                progressIndicator.SetDynamicResource(VisualElement.StyleProperty, "ProgressCurrentPeriod");
                progressIndicator.SetBinding(VisualElement.IsVisibleProperty, new Binding("BindingContext.VisiblePercent", source: ListItems));

                indicatorGrid.Children.Add(progressIndicator);


                // Nesting is indicator grid into namesGrid row 1, then namesGrid into column 1 of
                // the row grid.
                namesGrid.Children.Add(indicatorGrid);
                grid.Children.Add(namesGrid);
                // Mirrors the Current block for the Preview period in column 2, with the same
                // fixed 40-unit name row.
                var columnIndicatorGrid = new Grid();
                columnIndicatorGrid.SetValue(Grid.ColumnProperty, 2);
                columnIndicatorGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(40) });
                columnIndicatorGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0, GridUnitType.Auto) });

                var previewNameLabel = new Label();
                previewNameLabel.SetBinding(Label.TextProperty,
                new Binding("Preview.Name",
                converter: emptyTextConverter,
                converterParameter: "wordNoData"));
                previewNameLabel.FontSize = Device.GetNamedSize(NamedSize.Small, previewNameLabel);
                // Preview controls use their own IndicatorPreviewPeriod and ProgressPreviewPeriod
                // styles so the two periods can be told apart.
                previewNameLabel.SetDynamicResource(VisualElement.StyleProperty, "IndicatorPreviewPeriod");
                columnIndicatorGrid.Children.Add(previewNameLabel);

                // With no row or column set, this label lands in cell 0,0 of columnGrid once it is
                // added below.
                var previewPercentIndicatorValueLabel = new Label();
                previewPercentIndicatorValueLabel.SetBinding(Label.TextProperty,
                new Binding("Preview.Percent",
                stringFormat: "{0:N2}%",
                converter: emptyTextConverter,
                converterParameter: "wordNoData"));
                previewPercentIndicatorValueLabel.LineBreakMode = LineBreakMode.NoWrap;
                previewPercentIndicatorValueLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("BindingContext.VisiblePercent", source: ListItems));
                previewPercentIndicatorValueLabel.FontSize = Device.GetNamedSize(NamedSize.Small, previewPercentIndicatorValueLabel);
                previewPercentIndicatorValueLabel.SetDynamicResource(VisualElement.StyleProperty, "IndicatorPreviewPeriod");

                var previewIndicatorValueLabel = new Label();
                previewIndicatorValueLabel.SetBinding(Label.TextProperty,
                new Binding("Preview.DisplayValue", converter: emptyTextConverter, converterParameter: "wordNoData"));
                previewIndicatorValueLabel.HorizontalTextAlignment = TextAlignment.End;
                previewIndicatorValueLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("BindingContext.VisiblePercent", source: ListItems));
                previewIndicatorValueLabel.FontSize = Device.GetNamedSize(NamedSize.Small, previewIndicatorValueLabel);
                previewIndicatorValueLabel.SetDynamicResource(VisualElement.StyleProperty, "IndicatorPreviewPeriod");
                previewIndicatorValueLabel.SetValue(Grid.ColumnProperty, 1);

                var previewProgressIndicator = new ProgressBar();
                previewProgressIndicator.SetValue(Grid.ColumnSpanProperty, 2);
                previewProgressIndicator.SetValue(Grid.RowProperty, 1);
                previewProgressIndicator.SetBinding(ProgressBar.ProgressProperty,
                new Binding("Preview.Progress"));
                previewProgressIndicator.SetDynamicResource(VisualElement.StyleProperty, "ProgressPreviewPeriod");
                previewProgressIndicator.SetBinding(VisualElement.IsVisibleProperty, new Binding("BindingContext.VisiblePercent", source: ListItems));

                // Same two-by-two layout as indicatorGrid; the preview controls are only added
                // here, after their grid positions were set.
                var columnGrid = new Grid { RowSpacing = 0 };
                columnGrid.SetValue(Grid.RowProperty, 1);
                columnGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0, GridUnitType.Auto) });
                columnGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0, GridUnitType.Auto) });
                columnGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50, GridUnitType.Star) });
                columnGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50, GridUnitType.Star) });
                columnGrid.Children.Add(previewPercentIndicatorValueLabel);
                columnGrid.Children.Add(previewIndicatorValueLabel);
                columnGrid.Children.Add(previewProgressIndicator);
                columnIndicatorGrid.Children.Add(columnGrid);
                grid.Children.Add(columnIndicatorGrid);

                // The grid is wrapped in a ViewCell because the list's template must produce
                // cells, not bare views.
                return new ViewCell { View = grid };
            });
        }
    }
}

// Stands in for Syncfusion's SfDataGrid for Xamarin.Forms (not served here): a View that holds its columns, rows
// (ItemsSource), grouping and style. Nothing is drawn; CollapseAllGroup/ExpandAllGroup set AutoExpandGroups.
using System;
using System.Collections.ObjectModel;
using Syncfusion.DataSource;
using Xamarin.Forms;

namespace Syncfusion.SfDataGrid.XForms
{
    /// <summary>
    /// Keeps a grid's settings without drawing anything, where Syncfusion's grid renders its rows.
    /// ItemsSource is the only bindable property here. Columns and GroupColumnDescriptions are
    /// collections created with the grid for callers to fill. Every DataGridStyle getter returns a
    /// default Color unless a subclass overrides it.
    /// </summary>
    public enum GroupingMode
    {
        Single,
        Multiple
    }

    public enum ColumnSizer
    {
        None,
        SizeToHeader
    }

    public enum ScrollingMode
    {
        Pixel,
        PixelLine
    }

    public enum ScrollState
    {
        Idle,
        Dragging,
        Fling
    }

    public class ScrollStateChangedEventArgs : EventArgs
    {
        public ScrollStateChangedEventArgs(ScrollState scrollState)
        {
            ScrollState = scrollState;
        }

        public ScrollState ScrollState { get; }
    }

    public class GridColumn
    {
        public string MappingName { get; set; }
        public string HeaderText { get; set; }
        public string Format { get; set; }
        public double Width { get; set; } = double.NaN;
    }

    public class GridTextColumn : GridColumn
    {
    }

    public class GridNumericColumn : GridColumn
    {
    }

    public class Columns : ObservableCollection<GridColumn>
    {
    }

    public class GroupColumnDescription
    {
        public string ColumnName { get; set; }
    }

    public class GroupColumnDescriptionCollection : ObservableCollection<GroupColumnDescription>
    {
    }

    public class DataGridStyle
    {
        public virtual Color GetHeaderBackgroundColor() => default;
        public virtual Color GetHeaderForegroundColor() => default;
        public virtual Color GetRecordBackgroundColor() => default;
        public virtual Color GetAlternatingRowBackgroundColor() => default;
        public virtual Color GetRecordForegroundColor() => default;
        public virtual Color GetSelectionBackgroundColor() => default;
        public virtual Color GetSelectionForegroundColor() => default;
        public virtual Color GetCaptionSummaryRowBackgroundColor() => default;
        public virtual Color GetCaptionSummaryRowForegroundColor() => default;
        public virtual Color GetBorderColor() => default;
        public virtual Color GetLoadMoreViewBackgroundColor() => default;
        public virtual Color GetLoadMoreViewForegroundColor() => default;
        public virtual Color GetTableSummaryBackgroundColor() => default;
        public virtual Color GetTableSummaryForegroundColor() => default;
    }

    public class DefaultStyle : DataGridStyle
    {
    }

    public class SfDataGrid : View
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(object), typeof(SfDataGrid), null);

        public object ItemsSource
        {
            get => GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public Columns Columns { get; } = new Columns();
        public GroupColumnDescriptionCollection GroupColumnDescriptions { get; } = new GroupColumnDescriptionCollection();
        public bool AutoGenerateColumns { get; set; } = true;
        public bool AllowResizingColumn { get; set; }
        public bool AllowGroupExpandCollapse { get; set; }
        public bool AutoExpandGroups { get; set; } = true;
        public GroupingMode GroupingMode { get; set; }
        public double RowHeight { get; set; } = 48;
        public ColumnSizer ColumnSizer { get; set; }
        public LiveDataUpdateMode LiveDataUpdateMode { get; set; }
        public ScrollingMode ScrollingMode { get; set; }
        public DataGridStyle GridStyle { get; set; } = new DefaultStyle();

#pragma warning disable CS0067 // nothing scrolls without a renderer
        public event EventHandler<ScrollStateChangedEventArgs> ScrollStateChanged;
#pragma warning restore CS0067

        public void CollapseAllGroup() => AutoExpandGroups = false;

        public void ExpandAllGroup() => AutoExpandGroups = true;
    }
}

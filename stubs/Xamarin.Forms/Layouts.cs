// Part of the Xamarin.Forms stand-in: layouts as property holders (no layout engine).
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Xamarin.Forms
{
    public abstract class Layout : View
    {
        public static readonly BindableProperty PaddingProperty = BindableProperty.Create(nameof(Padding), typeof(Thickness), typeof(Layout), default(Thickness));

        public Thickness Padding
        {
            get => (Thickness)GetValue(PaddingProperty);
            set => SetValue(PaddingProperty, value);
        }
    }

    [ContentProperty(nameof(Children))]
    public abstract class Layout<T> : Layout where T : View
    {
        IList<T> _children;

        public IList<T> Children => _children ?? (_children = ChildList<T>());
    }

    /// <summary>
    /// Has no Spacing property in this stub, unlike Xamarin.Forms, whose StackLayout spaces its
    /// children 6 units apart by default.
    /// </summary>
    public class StackLayout : Layout<View>
    {
        public static readonly BindableProperty OrientationProperty = BindableProperty.Create(nameof(Orientation), typeof(StackOrientation), typeof(StackLayout), StackOrientation.Vertical);

        public StackOrientation Orientation
        {
            get => (StackOrientation)GetValue(OrientationProperty);
            set => SetValue(OrientationProperty, value);
        }
    }

    public class Grid : Layout<View>
    {
        public static readonly BindableProperty RowProperty = BindableProperty.CreateAttached("Row", typeof(int), typeof(Grid), 0);
        public static readonly BindableProperty ColumnProperty = BindableProperty.CreateAttached("Column", typeof(int), typeof(Grid), 0);
        public static readonly BindableProperty RowSpanProperty = BindableProperty.CreateAttached("RowSpan", typeof(int), typeof(Grid), 1);
        public static readonly BindableProperty ColumnSpanProperty = BindableProperty.CreateAttached("ColumnSpan", typeof(int), typeof(Grid), 1);
        public static readonly BindableProperty RowSpacingProperty = BindableProperty.Create(nameof(RowSpacing), typeof(double), typeof(Grid), 6d);
        public static readonly BindableProperty ColumnSpacingProperty = BindableProperty.Create(nameof(ColumnSpacing), typeof(double), typeof(Grid), 6d);
        public static readonly BindableProperty RowDefinitionsProperty = BindableProperty.Create(nameof(RowDefinitions), typeof(RowDefinitionCollection), typeof(Grid),
            defaultValueCreator: b => new RowDefinitionCollection());
        public static readonly BindableProperty ColumnDefinitionsProperty = BindableProperty.Create(nameof(ColumnDefinitions), typeof(ColumnDefinitionCollection), typeof(Grid),
            defaultValueCreator: b => new ColumnDefinitionCollection());

        public static int GetRow(BindableObject bindable) => (int)bindable.GetValue(RowProperty);

        public static void SetRow(BindableObject bindable, int value) => bindable.SetValue(RowProperty, value);

        public static int GetColumn(BindableObject bindable) => (int)bindable.GetValue(ColumnProperty);

        public static void SetColumn(BindableObject bindable, int value) => bindable.SetValue(ColumnProperty, value);

        public static int GetRowSpan(BindableObject bindable) => (int)bindable.GetValue(RowSpanProperty);

        public static void SetRowSpan(BindableObject bindable, int value) => bindable.SetValue(RowSpanProperty, value);

        public static int GetColumnSpan(BindableObject bindable) => (int)bindable.GetValue(ColumnSpanProperty);

        public static void SetColumnSpan(BindableObject bindable, int value) => bindable.SetValue(ColumnSpanProperty, value);

        public double RowSpacing
        {
            get => (double)GetValue(RowSpacingProperty);
            set => SetValue(RowSpacingProperty, value);
        }

        public double ColumnSpacing
        {
            get => (double)GetValue(ColumnSpacingProperty);
            set => SetValue(ColumnSpacingProperty, value);
        }

        public RowDefinitionCollection RowDefinitions
        {
            get => (RowDefinitionCollection)GetValue(RowDefinitionsProperty);
            set => SetValue(RowDefinitionsProperty, value);
        }

        public ColumnDefinitionCollection ColumnDefinitions
        {
            get => (ColumnDefinitionCollection)GetValue(ColumnDefinitionsProperty);
            set => SetValue(ColumnDefinitionsProperty, value);
        }
    }

    public sealed class RowDefinition : BindableObject
    {
        public static readonly BindableProperty HeightProperty = BindableProperty.Create(nameof(Height), typeof(GridLength), typeof(RowDefinition), GridLength.Star);

        public RowDefinition()
        {
        }

        public RowDefinition(GridLength height)
        {
            Height = height;
        }

        public GridLength Height
        {
            get => (GridLength)GetValue(HeightProperty);
            set => SetValue(HeightProperty, value);
        }
    }

    public sealed class ColumnDefinition : BindableObject
    {
        public static readonly BindableProperty WidthProperty = BindableProperty.Create(nameof(Width), typeof(GridLength), typeof(ColumnDefinition), GridLength.Star);

        public ColumnDefinition()
        {
        }

        public ColumnDefinition(GridLength width)
        {
            Width = width;
        }

        public GridLength Width
        {
            get => (GridLength)GetValue(WidthProperty);
            set => SetValue(WidthProperty, value);
        }
    }

    [TypeConverter(typeof(RowDefinitionCollectionTypeConverter))]
    public sealed class RowDefinitionCollection : Collection<RowDefinition>
    {
    }

    [TypeConverter(typeof(ColumnDefinitionCollectionTypeConverter))]
    public sealed class ColumnDefinitionCollection : Collection<ColumnDefinition>
    {
    }

    public sealed class RowDefinitionCollectionTypeConverter : TypeConverter
    {
        public override object ConvertFromInvariantString(string value)
        {
            var c = new RowDefinitionCollection();
            // A null string throws NullReferenceException from Split in this stub, whereas
            // Xamarin.Forms throws InvalidOperationException for a string it cannot convert.
            foreach (var s in value.Split(','))
            {
                c.Add(new RowDefinition((GridLength)new GridLengthTypeConverter().ConvertFromInvariantString(s)));
            }
            return c;
        }
    }

    public sealed class ColumnDefinitionCollectionTypeConverter : TypeConverter
    {
        public override object ConvertFromInvariantString(string value)
        {
            var c = new ColumnDefinitionCollection();
            // As with rows, a null string fails in Split with NullReferenceException here instead
            // of the InvalidOperationException Xamarin.Forms gives.
            foreach (var s in value.Split(','))
            {
                c.Add(new ColumnDefinition((GridLength)new GridLengthTypeConverter().ConvertFromInvariantString(s)));
            }
            return c;
        }
    }

    /// <summary>
    /// Derives straight from Layout in this stub, whereas Xamarin.Forms places TemplatedView
    /// between them, so ControlTemplate is not available on this ContentView.
    /// </summary>
    [ContentProperty(nameof(Content))]
    public class ContentView : Layout
    {
        public static readonly BindableProperty ContentProperty = ChildProperty("Content", typeof(View), typeof(ContentView));

        public View Content
        {
            get => (View)GetValue(ContentProperty);
            set => SetValue(ContentProperty, value);
        }
    }

    [ContentProperty(nameof(Content))]
    public class ScrollView : Layout
    {
        public static readonly BindableProperty ContentProperty = ChildProperty("Content", typeof(View), typeof(ScrollView));

        public View Content
        {
            get => (View)GetValue(ContentProperty);
            set => SetValue(ContentProperty, value);
        }
    }
}

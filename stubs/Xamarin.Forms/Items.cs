// Part of the Xamarin.Forms stand-in: templates, cells, ListView and CollectionView (item views created from ItemTemplate per item).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Input;

namespace Xamarin.Forms
{
    public class DataTemplate
    {
        public DataTemplate()
        {
        }

        public DataTemplate(Func<object> loadTemplate)
        {
            LoadTemplate = loadTemplate;
        }

        public Func<object> LoadTemplate { get; set; }

        public object CreateContent() => LoadTemplate?.Invoke() ?? throw new InvalidOperationException("LoadTemplate should not be null");
    }

    public abstract class DataTemplateSelector : DataTemplate
    {
        public DataTemplate SelectTemplate(object item, BindableObject container) => OnSelectTemplate(item, container);

        protected abstract DataTemplate OnSelectTemplate(object item, BindableObject container);
    }

    // The views (or cells) an items control made from its template: rebuilt when the source, a group or the template changes.
    sealed class ItemViewList
    {
        readonly Element _owner;
        readonly Action _rebuild;
        readonly List<Element> _views = new List<Element>();
        readonly List<INotifyCollectionChanged> _watched = new List<INotifyCollectionChanged>();

        public ItemViewList(Element owner, Action rebuild)
        {
            _owner = owner;
            _rebuild = rebuild;
        }

        public IReadOnlyList<Element> Views => _views;

        void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e) => _rebuild();

        public void Clear()
        {
            _watched.ForEach(c => c.CollectionChanged -= OnCollectionChanged);
            _watched.Clear();
            _views.ForEach(_owner.RemoveLogical);
            _views.Clear();
        }

        public void Watch(object collection)
        {
            if (collection is INotifyCollectionChanged c)
            {
                c.CollectionChanged += OnCollectionChanged;
                _watched.Add(c);
            }
        }

        public void Add(object item, DataTemplate template, Func<object, Element> fallback)
        {
            if (template is DataTemplateSelector selector)
            {
                template = selector.SelectTemplate(item, _owner);
            }
            var view = template != null ? (Element)template.CreateContent() : fallback(item);
            view.BindingContext = item;
            _views.Add(view);
            _owner.AddLogical(view);
        }
    }

    public abstract class Cell : Element
    {
    }

    [ContentProperty(nameof(View))]
    public class ViewCell : Cell
    {
        public static readonly BindableProperty ViewProperty = ChildProperty(nameof(View), typeof(View), typeof(ViewCell));

        public View View
        {
            get => (View)GetValue(ViewProperty);
            set => SetValue(ViewProperty, value);
        }
    }

    public class TextCell : Cell
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(TextCell));

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }
    }

    public class SwitchCell : Cell
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(SwitchCell));
        public static readonly BindableProperty OnProperty = BindableProperty.Create(nameof(On), typeof(bool), typeof(SwitchCell), false, BindingMode.TwoWay);

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        public bool On
        {
            get => (bool)GetValue(OnProperty);
            set => SetValue(OnProperty, value);
        }

    }

    public class ListView : View
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(ListView),
            propertyChanged: (b, o, n) => ((ListView)b).Rebuild());
        public static readonly BindableProperty ItemTemplateProperty = BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(ListView),
            propertyChanged: (b, o, n) => ((ListView)b).Rebuild());
        public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(ListView), null,
            BindingMode.OneWayToSource, (b, o, n) => ((ListView)b).OnSelected(n));
        public static readonly BindableProperty HeaderProperty = ChildProperty(nameof(Header), typeof(object), typeof(ListView));
        public static readonly BindableProperty HasUnevenRowsProperty = BindableProperty.Create(nameof(HasUnevenRows), typeof(bool), typeof(ListView), false);
        public static readonly BindableProperty RowHeightProperty = BindableProperty.Create(nameof(RowHeight), typeof(int), typeof(ListView), -1);
        public static readonly BindableProperty SeparatorVisibilityProperty = BindableProperty.Create(nameof(SeparatorVisibility), typeof(SeparatorVisibility), typeof(ListView), SeparatorVisibility.Default);
        public static readonly BindableProperty IsPullToRefreshEnabledProperty = BindableProperty.Create(nameof(IsPullToRefreshEnabled), typeof(bool), typeof(ListView), false);
        public static readonly BindableProperty IsRefreshingProperty = BindableProperty.Create(nameof(IsRefreshing), typeof(bool), typeof(ListView), false, BindingMode.TwoWay);
        public static readonly BindableProperty RefreshCommandProperty = BindableProperty.Create(nameof(RefreshCommand), typeof(ICommand), typeof(ListView));

        readonly ItemViewList _items;

        public ListView()
        {
            _items = new ItemViewList(this, Rebuild);
        }

        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public DataTemplate ItemTemplate
        {
            get => (DataTemplate)GetValue(ItemTemplateProperty);
            set => SetValue(ItemTemplateProperty, value);
        }

        // Setting it (what a tap on a row does) raises ItemSelected, then ItemTapped when the item is not null.
        public object SelectedItem
        {
            get => GetValue(SelectedItemProperty);
            set => SetValue(SelectedItemProperty, value);
        }

        public object Header
        {
            get => GetValue(HeaderProperty);
            set => SetValue(HeaderProperty, value);
        }

        public bool HasUnevenRows
        {
            get => (bool)GetValue(HasUnevenRowsProperty);
            set => SetValue(HasUnevenRowsProperty, value);
        }

        public int RowHeight
        {
            get => (int)GetValue(RowHeightProperty);
            set => SetValue(RowHeightProperty, value);
        }

        public SeparatorVisibility SeparatorVisibility
        {
            get => (SeparatorVisibility)GetValue(SeparatorVisibilityProperty);
            set => SetValue(SeparatorVisibilityProperty, value);
        }

        public bool IsPullToRefreshEnabled
        {
            get => (bool)GetValue(IsPullToRefreshEnabledProperty);
            set => SetValue(IsPullToRefreshEnabledProperty, value);
        }

        public bool IsRefreshing
        {
            get => (bool)GetValue(IsRefreshingProperty);
            set => SetValue(IsRefreshingProperty, value);
        }

        public ICommand RefreshCommand
        {
            get => (ICommand)GetValue(RefreshCommandProperty);
            set => SetValue(RefreshCommandProperty, value);
        }

        // The cells made from ItemTemplate, one per item, each with its item as BindingContext.
        public IReadOnlyList<Element> ItemViews => _items.Views;

        public event EventHandler<SelectedItemChangedEventArgs> ItemSelected;
        public event EventHandler<ItemTappedEventArgs> ItemTapped;

        void OnSelected(object item)
        {
            ItemSelected?.Invoke(this, new SelectedItemChangedEventArgs(item));
            if (item != null)
            {
                // Unlike Xamarin.Forms, which raises ItemTapped only when a row is tapped, this
                // stub raises it whenever SelectedItem becomes non-null, including when code sets
                // it.
                ItemTapped?.Invoke(this, new ItemTappedEventArgs());
            }
        }

        void Rebuild()
        {
            _items.Clear();
            if (ItemsSource == null)
            {
                return;
            }
            _items.Watch(ItemsSource);
            foreach (var item in ItemsSource.Cast<object>().ToList())
            {
                _items.Add(item, ItemTemplate, i => new TextCell { Text = i?.ToString() });
            }
        }
    }

    public class SelectedItemChangedEventArgs : EventArgs
    {
        public SelectedItemChangedEventArgs(object selectedItem)
        {
            SelectedItem = selectedItem;
        }

        public object SelectedItem { get; }
    }

    /// <summary>
    /// The args carry nothing in this stub, unlike Xamarin.Forms, whose ItemTappedEventArgs give
    /// the tapped item and its group.
    /// </summary>
    public class ItemTappedEventArgs : EventArgs
    {
    }

    public interface IItemsLayout
    {
    }

    public abstract class ItemsLayout : IItemsLayout
    {
        protected ItemsLayout(ItemsLayoutOrientation orientation)
        {
            Orientation = orientation;
        }

        public ItemsLayoutOrientation Orientation { get; }
    }

    public class LinearItemsLayout : ItemsLayout
    {
        public static readonly IItemsLayout Vertical = new LinearItemsLayout(ItemsLayoutOrientation.Vertical);

        public LinearItemsLayout(ItemsLayoutOrientation orientation) : base(orientation)
        {
        }
    }

    public class GridItemsLayout : ItemsLayout
    {
        /// <summary>
        /// This stub takes the span as given. Xamarin.Forms rejects a span below 1 with an
        /// ArgumentException.
        /// </summary>
        public GridItemsLayout(int span, ItemsLayoutOrientation orientation) : base(orientation)
        {
            Span = span;
        }

        public int Span { get; set; }
    }

    public abstract class ItemsView : View
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(ItemsView),
            propertyChanged: (b, o, n) => ((ItemsView)b).Rebuild());
        public static readonly BindableProperty ItemTemplateProperty = BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(ItemsView),
            propertyChanged: (b, o, n) => ((ItemsView)b).Rebuild());
        public static readonly BindableProperty EmptyViewProperty = ChildProperty(nameof(EmptyView), typeof(object), typeof(ItemsView));
        public static readonly BindableProperty RemainingItemsThresholdProperty = BindableProperty.Create(nameof(RemainingItemsThreshold), typeof(int), typeof(ItemsView), -1);
        public static readonly BindableProperty RemainingItemsThresholdReachedCommandProperty = BindableProperty.Create(nameof(RemainingItemsThresholdReachedCommand), typeof(ICommand), typeof(ItemsView));
        public static readonly BindableProperty ItemsUpdatingScrollModeProperty = BindableProperty.Create(nameof(ItemsUpdatingScrollMode), typeof(ItemsUpdatingScrollMode), typeof(ItemsView), ItemsUpdatingScrollMode.KeepItemsInView);
        public static readonly BindableProperty VerticalScrollBarVisibilityProperty = BindableProperty.Create(nameof(VerticalScrollBarVisibility), typeof(ScrollBarVisibility), typeof(ItemsView), ScrollBarVisibility.Default);

        readonly ItemViewList _items;

        protected ItemsView()
        {
            _items = new ItemViewList(this, Rebuild);
        }

        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public DataTemplate ItemTemplate
        {
            get => (DataTemplate)GetValue(ItemTemplateProperty);
            set => SetValue(ItemTemplateProperty, value);
        }

        public object EmptyView
        {
            get => GetValue(EmptyViewProperty);
            set => SetValue(EmptyViewProperty, value);
        }

        public int RemainingItemsThreshold
        {
            get => (int)GetValue(RemainingItemsThresholdProperty);
            set => SetValue(RemainingItemsThresholdProperty, value);
        }

        public ICommand RemainingItemsThresholdReachedCommand
        {
            get => (ICommand)GetValue(RemainingItemsThresholdReachedCommandProperty);
            set => SetValue(RemainingItemsThresholdReachedCommandProperty, value);
        }

        public ItemsUpdatingScrollMode ItemsUpdatingScrollMode
        {
            get => (ItemsUpdatingScrollMode)GetValue(ItemsUpdatingScrollModeProperty);
            set => SetValue(ItemsUpdatingScrollModeProperty, value);
        }

        public ScrollBarVisibility VerticalScrollBarVisibility
        {
            get => (ScrollBarVisibility)GetValue(VerticalScrollBarVisibilityProperty);
            set => SetValue(VerticalScrollBarVisibilityProperty, value);
        }

        // The views made from the templates: per group its header (when grouped), then one view per item with the item as BindingContext.
        public IReadOnlyList<Element> ItemViews => _items.Views;

        // What scrolling near the end does: runs RemainingItemsThresholdReachedCommand.
        public void SendRemainingItemsThresholdReached() => Cmd.Run(RemainingItemsThresholdReachedCommand, null);

        /// <summary>
        /// This stub does nothing here. In Xamarin.Forms, the call asks the platform view to scroll
        /// the given item to the chosen position.
        /// </summary>
        public void ScrollTo(int index, int groupIndex = -1, ScrollToPosition position = ScrollToPosition.MakeVisible, bool animate = true)
        {
        }

        internal virtual bool Grouped => false;

        internal virtual DataTemplate HeaderTemplate => null;

        internal void Rebuild()
        {
            _items.Clear();
            if (ItemsSource == null)
            {
                UpdateEmptyView();
                return;
            }
            _items.Watch(ItemsSource);
            foreach (var item in ItemsSource.Cast<object>().ToList())
            {
                if (!Grouped)
                {
                    _items.Add(item, ItemTemplate, DefaultView);
                    continue;
                }
                if (HeaderTemplate != null)
                {
                    _items.Add(item, HeaderTemplate, DefaultView);
                }
                _items.Watch(item);
                foreach (var child in (item as IEnumerable)?.Cast<object>().ToList() ?? new List<object>())
                {
                    _items.Add(child, ItemTemplate, DefaultView);
                }
            }
            UpdateEmptyView();
        }

        // As in Xamarin.Forms, the EmptyView shows only while there are no items.
        void UpdateEmptyView()
        {
            if (EmptyView is VisualElement empty)
            {
                empty.IsVisible = _items.Views.Count == 0;
            }
        }

        static Element DefaultView(object item) => new Label { Text = item?.ToString() };
    }

    public abstract class StructuredItemsView : ItemsView
    {
        public static readonly BindableProperty ItemsLayoutProperty = BindableProperty.Create(nameof(ItemsLayout), typeof(IItemsLayout), typeof(StructuredItemsView), LinearItemsLayout.Vertical);
        public static readonly BindableProperty ItemSizingStrategyProperty = BindableProperty.Create(nameof(ItemSizingStrategy), typeof(ItemSizingStrategy), typeof(StructuredItemsView), ItemSizingStrategy.MeasureAllItems);

        public IItemsLayout ItemsLayout
        {
            get => (IItemsLayout)GetValue(ItemsLayoutProperty);
            set => SetValue(ItemsLayoutProperty, value);
        }

        public ItemSizingStrategy ItemSizingStrategy
        {
            get => (ItemSizingStrategy)GetValue(ItemSizingStrategyProperty);
            set => SetValue(ItemSizingStrategyProperty, value);
        }
    }

    public abstract class GroupableItemsView : StructuredItemsView
    {
        public static readonly BindableProperty IsGroupedProperty = BindableProperty.Create(nameof(IsGrouped), typeof(bool), typeof(GroupableItemsView), false,
            propertyChanged: (b, o, n) => ((ItemsView)b).Rebuild());
        public static readonly BindableProperty GroupHeaderTemplateProperty = BindableProperty.Create(nameof(GroupHeaderTemplate), typeof(DataTemplate), typeof(GroupableItemsView),
            propertyChanged: (b, o, n) => ((ItemsView)b).Rebuild());

        public bool IsGrouped
        {
            get => (bool)GetValue(IsGroupedProperty);
            set => SetValue(IsGroupedProperty, value);
        }

        public DataTemplate GroupHeaderTemplate
        {
            get => (DataTemplate)GetValue(GroupHeaderTemplateProperty);
            set => SetValue(GroupHeaderTemplateProperty, value);
        }

        internal override bool Grouped => IsGrouped;

        internal override DataTemplate HeaderTemplate => GroupHeaderTemplate;
    }

    public class CollectionView : GroupableItemsView
    {
    }
}

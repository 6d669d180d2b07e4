// Part of the Xamarin.Forms stand-in: the element tree, visual elements, resources, styles, triggers and visual states.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Xamarin.Forms
{
    // A list that tells its owner about added and removed items.
    sealed class OwnedList<T> : Collection<T>
    {
        readonly Action<T> _added;
        readonly Action<T> _removed;

        public OwnedList(Action<T> added, Action<T> removed)
        {
            _added = added;
            _removed = removed;
        }

        protected override void InsertItem(int index, T item)
        {
            base.InsertItem(index, item);
            _added(item);
        }

        protected override void SetItem(int index, T item)
        {
            _removed(this[index]);
            base.SetItem(index, item);
            _added(item);
        }

        protected override void RemoveItem(int index)
        {
            var old = this[index];
            base.RemoveItem(index);
            _removed(old);
        }

        protected override void ClearItems()
        {
            var old = this.ToList();
            base.ClearItems();
            old.ForEach(_removed);
        }
    }

    public abstract class Element : BindableObject
    {
        Element _parent;
        readonly List<Element> _logicalChildren = new List<Element>();

        public Element Parent
        {
            get => _parent;
            set
            {
                if (_parent == value)
                {
                    return;
                }
                _parent = value;
                SetInheritedBindingContext(this, value?.BindingContext);
                OnParentSet();
                OnPropertyChanged();
            }
        }

        // The children in the element tree (content, children, cells, gesture recognizers, spans...), for a host to walk.
        public IReadOnlyList<Element> LogicalChildren => _logicalChildren;

        internal void AddLogical(Element child)
        {
            if (child == null)
            {
                return;
            }
            child._parent?._logicalChildren.Remove(child);
            _logicalChildren.Add(child);
            child.Parent = this;
        }

        internal void RemoveLogical(Element child)
        {
            if (child != null && _logicalChildren.Remove(child) && child.Parent == this)
            {
                child.Parent = null;
            }
        }

        // A property whose value (when an element) becomes a logical child.
        internal static BindableProperty ChildProperty(string name, Type type, Type owner)
            => BindableProperty.Create(name, type, owner, propertyChanged: (b, o, n) =>
            {
                ((Element)b).RemoveLogical(o as Element);
                ((Element)b).AddLogical(n as Element);
            });

        internal OwnedList<T> ChildList<T>() => new OwnedList<T>(c => AddLogical(c as Element), c => RemoveLogical(c as Element));

        protected virtual void OnParentSet() => RefreshResources();

        protected override void OnBindingContextChanged()
        {
            foreach (var c in _logicalChildren.ToList())
            {
                SetInheritedBindingContext(c, BindingContext);
            }
            base.OnBindingContextChanged();
        }

        public void SetDynamicResource(BindableProperty property, string key)
        {
            (DynamicResources ?? (DynamicResources = new Dictionary<BindableProperty, string>()))[property] = key;
            if (TryFindResource(key, out var value))
            {
                SetValueCore(property, value, Local, null);
            }
        }

        ResourceDictionary _resources;

        // The element's own resources (VisualElement and Application show them as Resources): made on first use;
        // a change to the dictionary or a new one refreshes the resources of the tree below.
        internal ResourceDictionary OwnResources => _resources;

        internal ResourceDictionary GetResources()
        {
            if (_resources == null)
            {
                _resources = new ResourceDictionary();
                _resources.Changed += RefreshResources;
            }
            return _resources;
        }

        internal void SetResources(ResourceDictionary value)
        {
            if (_resources != null)
            {
                _resources.Changed -= RefreshResources;
            }
            _resources = value;
            if (value != null)
            {
                value.Changed += RefreshResources;
            }
            RefreshResources();
        }

        internal bool TryFindResource(string key, out object value)
        {
            for (var e = this; e != null; e = e.Parent)
            {
                if (e.OwnResources != null && e.OwnResources.TryGetValue(key, out value))
                {
                    return true;
                }
            }
            value = null;
            return Application.Current?.OwnResources?.TryGetValue(key, out value) == true;
        }

        // Re-resolves dynamic resources and implicit styles here and below, after the tree or a dictionary changed.
        internal void RefreshResources()
        {
            RefreshResourcesSelf();
            if (DynamicResources != null)
            {
                foreach (var kv in DynamicResources.ToList())
                {
                    if (TryFindResource(kv.Value, out var value))
                    {
                        SetValueCore(kv.Key, value, Local, null);
                    }
                }
            }
            foreach (var c in _logicalChildren.ToList())
            {
                c.RefreshResources();
            }
        }

        internal virtual void RefreshResourcesSelf()
        {
        }
    }

    public interface IGestureRecognizer
    {
    }

    public class GestureRecognizer : Element, IGestureRecognizer
    {
    }

    public class VisualElement : Element
    {
        public static readonly BindableProperty IsVisibleProperty = BindableProperty.Create(nameof(IsVisible), typeof(bool), typeof(VisualElement), true);
        public static readonly BindableProperty IsEnabledProperty = BindableProperty.Create(nameof(IsEnabled), typeof(bool), typeof(VisualElement), true);
        /// <summary>
        /// Opacity is not clamped here. The public OpacityProperty coerces its value into the range
        /// 0 to 1, but this stub stores 1.5 or -0.2 as given.
        /// </summary>
        public static readonly BindableProperty OpacityProperty = BindableProperty.Create(nameof(Opacity), typeof(double), typeof(VisualElement), 1d);
        public static readonly BindableProperty BackgroundColorProperty = BindableProperty.Create(nameof(BackgroundColor), typeof(Color), typeof(VisualElement), Color.Default);
        public static readonly BindableProperty BackgroundProperty = BindableProperty.Create(nameof(Background), typeof(Brush), typeof(VisualElement));
        public static readonly BindableProperty WidthRequestProperty = BindableProperty.Create(nameof(WidthRequest), typeof(double), typeof(VisualElement), -1d);
        public static readonly BindableProperty HeightRequestProperty = BindableProperty.Create(nameof(HeightRequest), typeof(double), typeof(VisualElement), -1d);
        public static readonly BindableProperty MinimumHeightRequestProperty = BindableProperty.Create(nameof(MinimumHeightRequest), typeof(double), typeof(VisualElement), -1d);
        public static readonly BindableProperty RotationProperty = BindableProperty.Create(nameof(Rotation), typeof(double), typeof(VisualElement), 0d);
        public static readonly BindableProperty StyleProperty = BindableProperty.Create(nameof(Style), typeof(Style), typeof(VisualElement),
            propertyChanged: (b, o, n) =>
            {
                ((Style)o)?.Unapply(b, StyleLayer);
                ((VisualElement)b).RefreshResourcesSelf();
                ((Style)n)?.Apply(b, StyleLayer);
            });

        Style _implicitStyle;
        IList<TriggerBase> _triggers;

        public bool IsVisible
        {
            get => (bool)GetValue(IsVisibleProperty);
            set => SetValue(IsVisibleProperty, value);
        }

        public bool IsEnabled
        {
            get => (bool)GetValue(IsEnabledProperty);
            set => SetValue(IsEnabledProperty, value);
        }

        public double Opacity
        {
            get => (double)GetValue(OpacityProperty);
            set => SetValue(OpacityProperty, value);
        }

        public Color BackgroundColor
        {
            get => (Color)GetValue(BackgroundColorProperty);
            set => SetValue(BackgroundColorProperty, value);
        }

        public Brush Background
        {
            get => (Brush)GetValue(BackgroundProperty);
            set => SetValue(BackgroundProperty, value);
        }

        public double WidthRequest
        {
            get => (double)GetValue(WidthRequestProperty);
            set => SetValue(WidthRequestProperty, value);
        }

        public double HeightRequest
        {
            get => (double)GetValue(HeightRequestProperty);
            set => SetValue(HeightRequestProperty, value);
        }

        public double MinimumHeightRequest
        {
            get => (double)GetValue(MinimumHeightRequestProperty);
            set => SetValue(MinimumHeightRequestProperty, value);
        }

        public double Rotation
        {
            get => (double)GetValue(RotationProperty);
            set => SetValue(RotationProperty, value);
        }

        public Style Style
        {
            get => (Style)GetValue(StyleProperty);
            set => SetValue(StyleProperty, value);
        }

        public ResourceDictionary Resources
        {
            get => GetResources();
            set
            {
                SetResources(value);
                OnPropertyChanged();
            }
        }

        public IList<TriggerBase> Triggers => _triggers ?? (_triggers = new OwnedList<TriggerBase>(t => t.Attach(this), t => t.Detach(this)));

        public double X { get; private set; }
        public double Y { get; private set; }
        public double Width { get; private set; } = -1;
        public double Height { get; private set; } = -1;
        public Rectangle Bounds => new Rectangle(X, Y, Width, Height);

        public event EventHandler SizeChanged;

        public void Layout(Rectangle bounds)
        {
            var resized = bounds.Width != Width || bounds.Height != Height;
            X = bounds.X;
            Y = bounds.Y;
            Width = bounds.Width;
            Height = bounds.Height;
            OnPropertyChanged(nameof(X));
            OnPropertyChanged(nameof(Y));
            if (resized)
            {
                OnPropertyChanged(nameof(Width));
                OnPropertyChanged(nameof(Height));
                OnSizeAllocated(Width, Height);
                SizeChanged?.Invoke(this, EventArgs.Empty);
            }
            LayoutChildrenCore();
        }

        internal virtual void LayoutChildrenCore()
        {
        }

        protected virtual void OnSizeAllocated(double width, double height)
        {
        }

        internal override void RefreshResourcesSelf()
        {
            // An explicit Style replaces the implicit one.
            Style found = null;
            var type = GetType();
            for (var t = type; t != typeof(Element) && found == null && Style == null; t = t.BaseType)
            {
                found = TryFindResource(t.FullName, out var o) && o is Style s && (t == type || s.ApplyToDerivedTypes) ? s : null;
            }
            if (found != _implicitStyle)
            {
                _implicitStyle?.Unapply(this, ImplicitStyle);
                _implicitStyle = found;
                found?.Apply(this, ImplicitStyle);
            }
        }
    }

    public class View : VisualElement
    {
        public static readonly BindableProperty MarginProperty = BindableProperty.Create(nameof(Margin), typeof(Thickness), typeof(View), default(Thickness));
        public static readonly BindableProperty HorizontalOptionsProperty = BindableProperty.Create(nameof(HorizontalOptions), typeof(LayoutOptions), typeof(View), LayoutOptions.Fill);
        public static readonly BindableProperty VerticalOptionsProperty = BindableProperty.Create(nameof(VerticalOptions), typeof(LayoutOptions), typeof(View), LayoutOptions.Fill);

        IList<IGestureRecognizer> _gestureRecognizers;

        public Thickness Margin
        {
            get => (Thickness)GetValue(MarginProperty);
            set => SetValue(MarginProperty, value);
        }

        public LayoutOptions HorizontalOptions
        {
            get => (LayoutOptions)GetValue(HorizontalOptionsProperty);
            set => SetValue(HorizontalOptionsProperty, value);
        }

        public LayoutOptions VerticalOptions
        {
            get => (LayoutOptions)GetValue(VerticalOptionsProperty);
            set => SetValue(VerticalOptionsProperty, value);
        }

        public IList<IGestureRecognizer> GestureRecognizers => _gestureRecognizers ?? (_gestureRecognizers = ChildList<IGestureRecognizer>());
    }

    /// <summary>
    /// Holds one flat dictionary. Unlike the public ResourceDictionary, it has no
    /// MergedDictionaries, Source, Remove or ContainsKey, so a lookup sees only the entries added
    /// to this instance.
    /// </summary>
    public class ResourceDictionary : IEnumerable<KeyValuePair<string, object>>
    {
        readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        internal event Action Changed;

        public object this[string key]
        {
            get => _values.TryGetValue(key, out var v) ? v : throw new KeyNotFoundException($"The resource '{key}' is not present in the dictionary.");
            set
            {
                _values[key] = value;
                Changed?.Invoke();
            }
        }

        public void Add(string key, object value)
        {
            _values.Add(key, value);
            Changed?.Invoke();
        }

        public void Add(Style implicitStyle) => Add(implicitStyle.TargetType.FullName, implicitStyle);

        public bool TryGetValue(string key, out object value) => _values.TryGetValue(key, out value);

        public IEnumerator<KeyValuePair<string, object>> GetEnumerator() => _values.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    [ContentProperty(nameof(Value))]
    public sealed class Setter
    {
        public BindableProperty Property { get; set; }
        public object Value { get; set; }

        internal void Apply(BindableObject target, int layer)
        {
            try
            {
                target.SetValueCore(Property, Value, layer, null);
            }
            catch (ArgumentException)
            {
            }
        }
    }

    /// <summary>
    /// Has no BasedOn, BaseResourceKey or Class, which the public Style has, so a style here cannot
    /// take over another style's setters.
    /// </summary>
    [ContentProperty(nameof(Setters))]
    public sealed class Style
    {
        public Style()
        {
        }

        public Style(Type targetType)
        {
            TargetType = targetType;
        }

        public Type TargetType { get; set; }
        public bool ApplyToDerivedTypes { get; set; }
        public IList<Setter> Setters { get; } = new List<Setter>();
        public IList<TriggerBase> Triggers { get; } = new List<TriggerBase>();

        internal void Apply(BindableObject target, int layer)
        {
            foreach (var s in Setters)
            {
                s.Apply(target, layer);
            }
            foreach (var t in Triggers)
            {
                t.Attach(target);
            }
        }

        internal void Unapply(BindableObject target, int layer)
        {
            foreach (var t in Triggers)
            {
                t.Detach(target);
            }
            foreach (var s in Setters)
            {
                target.UnsetValue(s.Property, layer);
            }
        }
    }

    /// <summary>
    /// The public TriggerBase also carries EnterActions and ExitActions. This stub has neither, so
    /// the triggers here only apply and unset their setters.
    /// </summary>
    public abstract class TriggerBase
    {
        protected TriggerBase(Type targetType)
        {
            TargetType = targetType;
        }

        public Type TargetType { get; set; }

        internal abstract void Attach(BindableObject target);

        internal abstract void Detach(BindableObject target);
    }

    // Applies its setters while the bound value equals Value (strings compared loosely, so "True" matches true).
    [ContentProperty(nameof(Setters))]
    public sealed class DataTrigger : TriggerBase
    {
        readonly BindableProperty _valueProperty;

        public DataTrigger() : this(null)
        {
        }

        public DataTrigger(Type targetType) : base(targetType)
        {
            _valueProperty = BindableProperty.CreateAttached("DataTriggerValue", typeof(object), typeof(DataTrigger), propertyChanged: OnValueChanged);
        }

        public BindingBase Binding { get; set; }
        public object Value { get; set; }
        public IList<Setter> Setters { get; } = new List<Setter>();

        bool Matches(object v) => Equals(v, Value) || v != null && Value != null && string.Equals(v.ToString(), Value.ToString(), StringComparison.OrdinalIgnoreCase);

        void OnValueChanged(BindableObject target, object oldValue, object newValue)
        {
            var was = Matches(oldValue);
            var now = Matches(newValue);
            if (was == now)
            {
                return;
            }
            foreach (var s in Setters)
            {
                if (now)
                {
                    s.Apply(target, BindableObject.TriggerLayer);
                }
                else
                {
                    target.UnsetValue(s.Property, BindableObject.TriggerLayer);
                }
            }
        }

        internal override void Attach(BindableObject target)
        {
            if (Binding != null)
            {
                target.SetBinding(_valueProperty, Binding);
            }
        }

        internal override void Detach(BindableObject target)
        {
            target.RemoveBinding(_valueProperty);
            target.UnsetValue(_valueProperty, BindableObject.Local);
        }
    }

    /// <summary>
    /// Only stores the groups. There is no GoToState here, unlike Xamarin.Forms, which switches an
    /// element between states such as Normal and Disabled and applies the chosen state's setters.
    /// </summary>
    public static class VisualStateManager
    {
        public static readonly BindableProperty VisualStateGroupsProperty = BindableProperty.CreateAttached("VisualStateGroups", typeof(VisualStateGroupList),
            typeof(VisualElement), defaultValueCreator: b => new VisualStateGroupList());

        public static VisualStateGroupList GetVisualStateGroups(VisualElement visualElement) => (VisualStateGroupList)visualElement.GetValue(VisualStateGroupsProperty);

        public static void SetVisualStateGroups(VisualElement visualElement, VisualStateGroupList value) => visualElement.SetValue(VisualStateGroupsProperty, value);
    }

    public sealed class VisualStateGroupList : Collection<VisualStateGroup>
    {
    }

    [ContentProperty(nameof(States))]
    public sealed class VisualStateGroup
    {
        public string Name { get; set; }
        public Type TargetType { get; set; }
        public IList<VisualState> States { get; } = new List<VisualState>();
    }

    [ContentProperty(nameof(Setters))]
    public sealed class VisualState
    {
        public string Name { get; set; }
        public Type TargetType { get; set; }
        public IList<Setter> Setters { get; } = new List<Setter>();
    }
}

// Part of the Xamarin.Forms stand-in: bindable properties and objects (layered values: inherited, styles, local, triggers).
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Xamarin.Forms
{
    public sealed class BindableProperty
    {
        public delegate void BindingPropertyChangedDelegate(BindableObject bindable, object oldValue, object newValue);

        public delegate object CreateDefaultValueDelegate(BindableObject bindable);

        BindableProperty(string propertyName, Type returnType, Type declaringType, object defaultValue, BindingMode defaultBindingMode,
            BindingPropertyChangedDelegate propertyChanged, CreateDefaultValueDelegate defaultValueCreator, bool attached)
        {
            PropertyName = propertyName;
            ReturnType = returnType;
            DeclaringType = declaringType;
            DefaultValue = defaultValue ?? Conv.Default(returnType);
            DefaultBindingMode = defaultBindingMode == BindingMode.Default ? BindingMode.OneWay : defaultBindingMode;
            PropertyChanged = propertyChanged;
            DefaultValueCreator = defaultValueCreator;
            IsAttached = attached;
        }

        public string PropertyName { get; }
        public Type ReturnType { get; }
        public Type DeclaringType { get; }
        public object DefaultValue { get; }
        public BindingMode DefaultBindingMode { get; }
        internal bool IsAttached { get; }
        internal BindingPropertyChangedDelegate PropertyChanged { get; }
        internal CreateDefaultValueDelegate DefaultValueCreator { get; }

        /// <summary>
        /// Takes no validateValue, propertyChanging or coerceValue delegates and does no null check
        /// on the name or types; Xamarin.Forms Create accepts those delegates and throws
        /// ArgumentNullException for a null name or type.
        /// </summary>
        public static BindableProperty Create(string propertyName, Type returnType, Type declaringType, object defaultValue = null,
            BindingMode defaultBindingMode = BindingMode.OneWay, BindingPropertyChangedDelegate propertyChanged = null,
            CreateDefaultValueDelegate defaultValueCreator = null)
            => new BindableProperty(propertyName, returnType, declaringType, defaultValue, defaultBindingMode, propertyChanged, defaultValueCreator, false);

        public static BindableProperty CreateAttached(string propertyName, Type returnType, Type declaringType, object defaultValue = null,
            BindingMode defaultBindingMode = BindingMode.OneWay, BindingPropertyChangedDelegate propertyChanged = null,
            CreateDefaultValueDelegate defaultValueCreator = null)
            => new BindableProperty(propertyName, returnType, declaringType, defaultValue, defaultBindingMode, propertyChanged, defaultValueCreator, true);

        public override string ToString() => DeclaringType?.Name + "." + PropertyName;
    }

    public abstract class BindableObject : INotifyPropertyChanged
    {
        // Value layers, lowest first; the highest set layer gives the value.
        internal const int Inherited = 0, ImplicitStyle = 1, StyleLayer = 2, Local = 3, TriggerLayer = 4;

        public static readonly BindableProperty BindingContextProperty = BindableProperty.Create(nameof(BindingContext), typeof(object), typeof(BindableObject),
            propertyChanged: (b, o, n) => b.BindingContextChangedCore());

        sealed class Slot
        {
            public readonly object[] Values = new object[5];
            public int Mask;
            public object Default;
            public object Value;
            public BindingExpression Binding;
        }

        readonly Dictionary<BindableProperty, Slot> _slots = new Dictionary<BindableProperty, Slot>();
        internal Dictionary<BindableProperty, string> DynamicResources;

        /// <summary>
        /// This stub has no PropertyChanging event, so Update raises only PropertyChanged; the
        /// Xamarin.Forms BindableObject also raises PropertyChanging before each change.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        public object BindingContext
        {
            get => GetValue(BindingContextProperty);
            set => SetValue(BindingContextProperty, value);
        }

        Slot GetSlot(BindableProperty p)
        {
            if (!_slots.TryGetValue(p, out var s))
            {
                s = new Slot();
                s.Default = s.Value = p.DefaultValueCreator != null ? p.DefaultValueCreator(this) : p.DefaultValue;
                _slots[p] = s;
            }
            return s;
        }

        public object GetValue(BindableProperty property)
        {
            if (property == null)
            {
                throw new ArgumentNullException(nameof(property));
            }
            return _slots.TryGetValue(property, out var s) ? s.Value : property.DefaultValueCreator != null ? GetSlot(property).Value : property.DefaultValue;
        }

        public void SetValue(BindableProperty property, object value)
        {
            if (property == null)
            {
                throw new ArgumentNullException(nameof(property));
            }
            var b = _slots.TryGetValue(property, out var s) ? s.Binding : null;
            if (b != null && (b.Mode == BindingMode.OneWay || b.Mode == BindingMode.OneTime))
            {
                RemoveBinding(property);
            }
            DynamicResources?.Remove(property);
            SetValueCore(property, value, Local, null);
        }

        internal void SetValueCore(BindableProperty p, object value, int layer, BindingExpression from)
        {
            if (!Conv.TryConvert(ref value, p.ReturnType))
            {
                throw new ArgumentException($"Value \"{value}\" is an invalid value for {p.PropertyName}", nameof(value));
            }
            var s = GetSlot(p);
            s.Values[layer] = value;
            s.Mask |= 1 << layer;
            Update(p, s, from);
        }

        internal void UnsetValue(BindableProperty p, int layer)
        {
            if (_slots.TryGetValue(p, out var s) && (s.Mask & (1 << layer)) != 0)
            {
                s.Values[layer] = null;
                s.Mask &= ~(1 << layer);
                Update(p, s, null);
            }
        }

        void Update(BindableProperty p, Slot s, BindingExpression from)
        {
            var top = -1;
            for (var i = 4; i >= 0 && top < 0; i--)
            {
                top = (s.Mask & (1 << i)) != 0 ? i : -1;
            }
            var value = top < 0 ? s.Default : s.Values[top];
            var old = s.Value;
            if (Equals(old, value))
            {
                return;
            }
            s.Value = value;
            if (s.Binding != null && s.Binding != from)
            {
                s.Binding.UpdateSource();
            }
            OnPropertyChanged(p.PropertyName);
            p.PropertyChanged?.Invoke(this, old, value);
        }

        public void SetBinding(BindableProperty targetProperty, BindingBase binding)
        {
            if (binding == null)
            {
                throw new ArgumentNullException(nameof(binding));
            }
            RemoveBinding(targetProperty);
            // Only Binding is accepted here, so any other BindingBase fails this cast;
            // Xamarin.Forms also applies other kinds such as MultiBinding.
            var e = new BindingExpression(this, targetProperty, (Binding)binding);
            GetSlot(targetProperty).Binding = e;
            e.Apply();
        }

        public void RemoveBinding(BindableProperty property)
        {
            if (_slots.TryGetValue(property, out var s) && s.Binding != null)
            {
                s.Binding.Detach();
                s.Binding = null;
            }
        }

        public static void SetInheritedBindingContext(BindableObject bindable, object value) => bindable.SetValueCore(BindingContextProperty, value, Inherited, null);

        void BindingContextChangedCore()
        {
            foreach (var s in _slots.Where(kv => kv.Value.Binding != null && kv.Key != BindingContextProperty).Select(kv => kv.Value.Binding).ToList())
            {
                s.ContextChanged();
            }
            OnBindingContextChanged();
        }

        /// <summary>
        /// The empty base raises nothing because this stub has no BindingContextChanged event; the
        /// Xamarin.Forms method raises that event.
        /// </summary>
        protected virtual void OnBindingContextChanged()
        {
        }

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
            => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    public static class BindableObjectExtensions
    {
        public static void SetBinding(this BindableObject self, BindableProperty targetProperty, string path, BindingMode mode = BindingMode.Default,
            IValueConverter converter = null, string stringFormat = null)
            => self.SetBinding(targetProperty, new Binding(path, mode, converter, stringFormat: stringFormat));
    }
}

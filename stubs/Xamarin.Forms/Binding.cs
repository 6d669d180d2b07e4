// Part of the Xamarin.Forms stand-in: bindings (dotted/indexed paths, converters, string formats, modes, sources).
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace Xamarin.Forms
{
    public interface IValueConverter
    {
        object Convert(object value, Type targetType, object parameter, CultureInfo culture);

        object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture);
    }

    /// <summary>
    /// Carries only Mode and StringFormat. The public BindingBase also has FallbackValue and
    /// TargetNullValue, so here an unresolved path always gives the property's default value.
    /// </summary>
    public abstract class BindingBase
    {
        public BindingMode Mode { get; set; }
        public string StringFormat { get; set; }
    }

    /// <summary>
    /// Has no RelativeSource or UpdateSourceEventName, which the public Binding has, so Source is
    /// the only way to bind to something other than the BindingContext.
    /// </summary>
    public sealed class Binding : BindingBase
    {
        public Binding()
        {
        }

        /// <summary>
        /// Takes a null or blank path without complaint, where Xamarin.Forms throws
        /// ArgumentNullException or ArgumentException. Either one binds the context itself, as "."
        /// does, because the expression falls back to "." and drops empty segments.
        /// </summary>
        public Binding(string path, BindingMode mode = BindingMode.Default, IValueConverter converter = null, object converterParameter = null,
            string stringFormat = null, object source = null)
        {
            Path = path;
            Mode = mode;
            Converter = converter;
            ConverterParameter = converterParameter;
            StringFormat = stringFormat;
            Source = source;
        }

        public string Path { get; set; } = ".";
        public IValueConverter Converter { get; set; }
        public object ConverterParameter { get; set; }
        public object Source { get; set; }
    }

    // One binding applied to one target property; re-evaluates when any object along the path notifies.
    sealed class BindingExpression
    {
        readonly BindableObject _target;
        readonly BindableProperty _property;
        readonly Binding _binding;
        readonly (string Name, string Index)[] _parts;
        // A queue: view models change their properties from pool threads (no main thread here), so two applies can meet.
        readonly ConcurrentQueue<Action> _unsubscribe = new ConcurrentQueue<Action>();
        object _leaf;
        PropertyInfo _leafProperty;
        object[] _leafIndex;

        public BindingExpression(BindableObject target, BindableProperty property, Binding binding)
        {
            _target = target;
            _property = property;
            _binding = binding;
            _parts = (binding.Path ?? ".").Split('.').Select(p => p.Trim()).Where(p => p.Length > 0).Select(p =>
            {
                var i = p.IndexOf('[');
                return i < 0 ? (p, null) : (i == 0 ? null : p.Substring(0, i).Trim(), p.Substring(i + 1).TrimEnd(']').Trim());
            }).ToArray();
        }

        public BindingMode Mode => _binding.Mode == BindingMode.Default ? _property.DefaultBindingMode : _binding.Mode;

        public void ContextChanged()
        {
            if (_binding.Source == null)
            {
                Apply();
            }
        }

        public void Detach() => Unsubscribe();

        void Unsubscribe()
        {
            while (_unsubscribe.TryDequeue(out var unsubscribe))
            {
                unsubscribe();
            }
        }

        public void Apply()
        {
            Unsubscribe();
            var mode = Mode;
            var ok = Resolve(_binding.Source ?? _target.BindingContext, mode != BindingMode.OneTime, out var value);
            if (mode == BindingMode.OneWayToSource)
            {
                UpdateSource();
                return;
            }
            if (ok)
            {
                if (_binding.Converter != null)
                {
                    value = _binding.Converter.Convert(value, _property.ReturnType, _binding.ConverterParameter, CultureInfo.CurrentUICulture);
                }
                if (_binding.StringFormat != null)
                {
                    value = string.Format(_binding.StringFormat, value);
                }
            }
            else
            {
                value = _property.DefaultValue;
            }
            if (Conv.TryConvert(ref value, _property.ReturnType))
            {
                _target.SetValueCore(_property, value, BindableObject.Local, this);
            }
        }

        public void UpdateSource()
        {
            var mode = Mode;
            if (mode != BindingMode.TwoWay && mode != BindingMode.OneWayToSource || _leaf == null)
            {
                return;
            }
            try
            {
                var value = _target.GetValue(_property);
                var type = _leafProperty?.PropertyType ?? typeof(object);
                if (_binding.Converter != null)
                {
                    value = _binding.Converter.ConvertBack(value, type, _binding.ConverterParameter, CultureInfo.CurrentUICulture);
                }
                if (!Conv.TryConvert(ref value, type))
                {
                    return;
                }
                if (_leafProperty == null && _leaf is IList list)
                {
                    list[(int)_leafIndex[0]] = value;
                }
                else if (_leafProperty != null && _leafProperty.CanWrite && _leafProperty.GetSetMethod() != null)
                {
                    _leafProperty.SetValue(_leaf, value, _leafIndex);
                }
            }
            catch (Exception)
            {
            }
        }

        bool Resolve(object current, bool subscribe, out object value)
        {
            _leaf = null;
            value = current;
            for (var i = 0; i < _parts.Length; i++)
            {
                var (name, index) = _parts[i];
                var last = i == _parts.Length - 1;
                if (name != null)
                {
                    if (value == null)
                    {
                        return false;
                    }
                    if (subscribe)
                    {
                        Subscribe(value, n => n == name);
                    }
                    var p = FindProperty(value.GetType(), name);
                    if (last && index == null)
                    {
                        (_leaf, _leafProperty, _leafIndex) = (value, p, null);
                    }
                    if (p == null || p.GetGetMethod() == null)
                    {
                        return false;
                    }
                    value = p.GetValue(value);
                }
                if (index != null)
                {
                    if (value == null)
                    {
                        return false;
                    }
                    if (subscribe)
                    {
                        Subscribe(value, n => n == "Item" || n.StartsWith("Item["));
                    }
                    var obj = value;
                    value = null;
                    if (obj is IList list && int.TryParse(index, NumberStyles.Integer, CultureInfo.InvariantCulture, out var n1))
                    {
                        if (last)
                        {
                            (_leaf, _leafProperty, _leafIndex) = (obj, null, new object[] { n1 });
                        }
                        if (n1 < 0 || n1 >= list.Count)
                        {
                            return false;
                        }
                        value = list[n1];
                        continue;
                    }
                    var found = false;
                    foreach (var ip in obj.GetType().GetProperties().Where(x => x.GetIndexParameters().Length == 1))
                    {
                        object key = index;
                        if (!Conv.TryConvert(ref key, ip.GetIndexParameters()[0].ParameterType))
                        {
                            continue;
                        }
                        if (last)
                        {
                            (_leaf, _leafProperty, _leafIndex) = (obj, ip, new[] { key });
                        }
                        try
                        {
                            value = ip.GetValue(obj, new[] { key });
                            found = true;
                        }
                        catch (Exception)
                        {
                        }
                        break;
                    }
                    if (!found)
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        void Subscribe(object source, Func<string, bool> matches)
        {
            if (source is INotifyPropertyChanged npc)
            {
                PropertyChangedEventHandler h = (s, e) =>
                {
                    if (string.IsNullOrEmpty(e.PropertyName) || matches(e.PropertyName))
                    {
                        Apply();
                    }
                };
                npc.PropertyChanged += h;
                _unsubscribe.Enqueue(() => npc.PropertyChanged -= h);
            }
            if (source is INotifyCollectionChanged ncc && matches("Item"))
            {
                NotifyCollectionChangedEventHandler h = (s, e) => Apply();
                ncc.CollectionChanged += h;
                _unsubscribe.Enqueue(() => ncc.CollectionChanged -= h);
            }
        }

        static PropertyInfo FindProperty(Type type, string name)
        {
            for (var t = type; t != null; t = t.BaseType)
            {
                var p = t.GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                if (p != null && p.GetIndexParameters().Length == 0)
                {
                    return p;
                }
            }
            return type.GetInterfaces().Select(i => i.GetProperty(name)).FirstOrDefault(p => p != null);
        }
    }
}

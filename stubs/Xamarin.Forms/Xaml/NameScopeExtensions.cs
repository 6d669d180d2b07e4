// Part of the Xamarin.Forms stand-in (XAML): x:Name lookup in the name scope a XAML file (or a DataTemplate instance) created.
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Xamarin.Forms
{
    public static class NameScopeExtensions
    {
        // Name scope per object that roots one: the x:Class object of a XAML file, the content of a template instance.
        internal static readonly ConditionalWeakTable<object, Dictionary<string, object>> Scopes = new ConditionalWeakTable<object, Dictionary<string, object>>();

        // The name in the scope of the nearest element (itself or a parent) that holds one.
        public static T FindByName<T>(this Element element, string name)
        {
            for (var e = element; e != null; e = e.Parent)
            {
                if (Scopes.TryGetValue(e, out var names))
                {
                    return names.TryGetValue(name, out var found) ? (T)found : default(T);
                }
            }
            return default(T);
        }
    }
}

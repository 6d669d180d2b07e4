// Part of the Xamarin.Forms stand-in: commands, DependencyService, Device and view animations (which finish at once).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Xamarin.Forms
{
    public class Command : ICommand
    {
        readonly Action<object> _execute;

        public Command(Action<object> execute)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
        }

        public Command(Action execute) : this(o => execute())
        {
            if (execute == null)
            {
                throw new ArgumentNullException(nameof(execute));
            }
        }

        /// <summary>
        /// Handlers passed here are dropped and the event is never raised. Xamarin.Forms keeps them
        /// and raises the event from ChangeCanExecute, which this stub has no counterpart for.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add
            {
            }
            remove
            {
            }
        }

        public bool CanExecute(object parameter) => true;

        public void Execute(object parameter) => _execute(parameter);
    }

    public sealed class Command<T> : Command
    {
        /// <summary>
        /// A parameter that is null, or that Conv.TryConvert cannot convert, reaches execute as
        /// default(T). Xamarin.Forms instead skips execute when the parameter is not a T.
        /// </summary>
        public Command(Action<T> execute) : base(o => execute(Cast(o)))
        {
        }

        static T Cast(object o) => Conv.TryConvert(ref o, typeof(T)) && o != null ? (T)o : default(T);
    }

    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public class DependencyAttribute : Attribute
    {
        public DependencyAttribute(Type implementorType)
        {
            Implementor = implementorType;
        }

        internal Type Implementor { get; }
    }

    // Register<T> appends T to a list; Resolve/Get use the first registered class assignable to T, one global instance per type.
    public static class DependencyService
    {
        static readonly object s_lock = new object();
        static readonly List<Type> s_types = new List<Type>();
        static readonly Dictionary<Type, object> s_instances = new Dictionary<Type, object>();
        static bool s_initialized;

        public static void Register<T>() where T : class => Add(typeof(T));

        public static T Resolve<T>(DependencyFetchTarget fallbackFetchTarget = DependencyFetchTarget.GlobalInstance) where T : class => Get<T>(fallbackFetchTarget);

        public static T Get<T>(DependencyFetchTarget fetchTarget = DependencyFetchTarget.GlobalInstance) where T : class
        {
            if (!s_initialized)
            {
                Initialize(AppDomain.CurrentDomain.GetAssemblies());
            }
            Type impl;
            lock (s_lock)
            {
                impl = s_types.FirstOrDefault(t => typeof(T).IsAssignableFrom(t) && !t.IsAbstract);
            }
            if (impl == null)
            {
                return null;
            }
            if (fetchTarget == DependencyFetchTarget.NewInstance)
            {
                return (T)Activator.CreateInstance(impl);
            }
            lock (s_lock)
            {
                if (!s_instances.TryGetValue(impl, out var instance))
                {
                    s_instances[impl] = instance = Activator.CreateInstance(impl);
                }
                return (T)instance;
            }
        }

        // Reads [assembly: Dependency(typeof(X))] from the given assemblies (Forms.Init calls it).
        public static void Initialize(params Assembly[] assemblies)
        {
            s_initialized = true;
            foreach (var a in assemblies)
            {
                try
                {
                    foreach (var d in a.GetCustomAttributes<DependencyAttribute>())
                    {
                        Add(d.Implementor);
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        static void Add(Type type)
        {
            lock (s_lock)
            {
                if (!s_types.Contains(type))
                {
                    s_types.Add(type);
                }
            }
        }
    }

    public static class Device
    {
        static readonly HashSet<Timer> s_timers = new HashSet<Timer>();
        static readonly List<Action> s_pending = new List<Action>();

        public static TargetIdiom Idiom { get; set; } = TargetIdiom.Phone;

        // Runs the action at once; while the current application has no MainPage yet (its start, before the
        // main loop would run posted work) the action waits until a MainPage is set.
        public static void BeginInvokeOnMainThread(Action action)
        {
            var app = Application.Current;
            if (app != null && app.MainPage == null)
            {
                lock (s_pending)
                {
                    s_pending.Add(action);
                }
                return;
            }
            action();
        }

        internal static void RunPending(bool discard = false)
        {
            List<Action> actions;
            lock (s_pending)
            {
                actions = s_pending.ToList();
                s_pending.Clear();
            }
            if (!discard)
            {
                actions.ForEach(a => a());
            }
        }

        // Calls back on a thread-pool timer every interval until the callback returns false.
        public static void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ =>
            {
                bool again;
                try
                {
                    // An exception thrown by the callback is swallowed here and ends the timer. In
                    // Xamarin.Forms the callback runs on the UI thread and its exception
                    // propagates.
                    again = callback();
                }
                catch (Exception)
                {
                    again = false;
                }
                if (again)
                {
                    timer.Change(interval, Timeout.InfiniteTimeSpan);
                }
                else
                {
                    lock (s_timers)
                    {
                        s_timers.Remove(timer);
                    }
                    timer.Dispose();
                }
            });
            lock (s_timers)
            {
                s_timers.Add(timer);
            }
            timer.Change(interval, Timeout.InfiniteTimeSpan);
        }

        public static double GetNamedSize(NamedSize size, Element targetElement) => GetNamedSize(size, targetElement?.GetType());

        /// <summary>
        /// Returns fixed sizes and ignores the element type. Xamarin.Forms asks the platform, so
        /// its sizes differ by platform and can depend on the element.
        /// </summary>
        public static double GetNamedSize(NamedSize size, Type targetElementType)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Medium: return 17;
                case NamedSize.Large: return 22;
                case NamedSize.Body: return 16;
                case NamedSize.Header: return 96;
                case NamedSize.Title: return 24;
                case NamedSize.Subtitle: return 16;
                case NamedSize.Caption: return 12;
                default: return 14;
            }
        }
    }

    public static class ViewExtensions
    {
        static Task<bool> Set(VisualElement view, BindableProperty property, double value)
        {
            view.SetValue(property, value);
            return Task.FromResult(true);
        }

        public static Task<bool> RotateTo(this VisualElement view, double rotation, uint length = 250, Easing easing = null) => Set(view, VisualElement.RotationProperty, rotation);
    }
}

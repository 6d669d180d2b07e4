// Part of the Xamarin.Forms stand-in: application, pages, navigation and alerts (answered by the host through MessagingCenter).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    public class Application : Element
    {
        readonly List<Page> _modalStack = new List<Page>();
        Page _mainPage;

        public Application()
        {
            Current = this;
            Device.RunPending(true);
        }

        public static Application Current { get; set; }

        public Page MainPage
        {
            get => _mainPage;
            // Setting null is accepted here and clears the main page, whereas Xamarin.Forms throws
            // ArgumentNullException for a null MainPage.
            set
            {
                var old = _mainPage;
                if (old == value)
                {
                    return;
                }
                var shown = _modalStack.Count == 0;
                if (old != null)
                {
                    if (shown)
                    {
                        old.SendDisappearing();
                    }
                    RemoveLogical(old);
                }
                _mainPage = value;
                if (value != null)
                {
                    AddLogical(value);
                    Page.CopyBounds(old, value);
                    if (shown)
                    {
                        value.SendAppearing();
                    }
                }
                OnPropertyChanged();
                if (value != null)
                {
                    Device.RunPending();
                }
            }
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

        internal IReadOnlyList<Page> ModalStack => _modalStack;

        Page ShownPage => _modalStack.Count > 0 ? _modalStack[_modalStack.Count - 1] : _mainPage;

        internal Task PushModal(Page page)
        {
            var previous = ShownPage;
            _modalStack.Add(page);
            AddLogical(page);
            Page.CopyBounds(previous, page);
            previous?.SendDisappearing();
            page.SendAppearing();
            return Task.CompletedTask;
        }

        internal Task<Page> PopModal()
        {
            if (_modalStack.Count == 0)
            {
                return Task.FromResult<Page>(null);
            }
            var top = _modalStack[_modalStack.Count - 1];
            _modalStack.RemoveAt(_modalStack.Count - 1);
            top.SendDisappearing();
            RemoveLogical(top);
            var now = ShownPage;
            if (now != null)
            {
                Page.CopyBounds(top, now);
                now.SendAppearing();
            }
            return Task.FromResult(top);
        }

        protected virtual void OnStart()
        {
        }

        protected virtual void OnSleep()
        {
        }

        protected virtual void OnResume()
        {
        }

        public void SendStart() => OnStart();

        public void SendSleep() => OnSleep();

        public void SendResume() => OnResume();
    }

    public class Page : VisualElement
    {
        public const string AlertSignalName = "Xamarin.SendAlert";
        public const string ActionSheetSignalName = "Xamarin.ShowActionSheet";

        public static readonly BindableProperty TitleProperty = BindableProperty.Create(nameof(Title), typeof(string), typeof(Page));

        INavigation _navigation;

        public string Title
        {
            get => (string)GetValue(TitleProperty);
            set => SetValue(TitleProperty, value);
        }

        public INavigation Navigation => _navigation ?? (_navigation = new NavigationImpl(this));

        internal bool HasAppeared { get; private set; }

        internal virtual IEnumerable<Page> ShownChildren => Enumerable.Empty<Page>();

        internal static void CopyBounds(VisualElement from, VisualElement to)
        {
            if (from != null && to != null && from.Width > 0)
            {
                to.Layout(from.Bounds);
            }
        }

        internal override void LayoutChildrenCore()
        {
            foreach (var p in ShownChildren)
            {
                CopyBounds(this, p);
            }
        }

        public Task DisplayAlert(string title, string message, string cancel) => DisplayAlert(title, message, null, cancel);

        public Task<bool> DisplayAlert(string title, string message, string accept, string cancel)
        {
            var args = new AlertArguments(title, message, accept, cancel);
            MessagingCenter.Send(this, AlertSignalName, args);
            return args.Result.Task;
        }

        public Task<string> DisplayActionSheet(string title, string cancel, string destruction, params string[] buttons)
        {
            var args = new ActionSheetArguments(title, cancel, destruction, buttons);
            MessagingCenter.Send(this, ActionSheetSignalName, args);
            return args.Result.Task;
        }

        /// <summary>
        /// Raises no Appearing event in this stub, unlike Xamarin.Forms, which raises it right
        /// after OnAppearing.
        /// </summary>
        public void SendAppearing()
        {
            if (HasAppeared)
            {
                return;
            }
            HasAppeared = true;
            OnAppearing();
            foreach (var p in ShownChildren.ToList())
            {
                p.SendAppearing();
            }
        }

        /// <summary>
        /// Only clears the flag and cascades to shown children: there is no OnDisappearing override
        /// point or Disappearing event here, unlike Xamarin.Forms, which calls both.
        /// </summary>
        public void SendDisappearing()
        {
            if (!HasAppeared)
            {
                return;
            }
            HasAppeared = false;
            foreach (var p in ShownChildren.ToList())
            {
                p.SendDisappearing();
            }
        }

        protected virtual void OnAppearing()
        {
        }

        public bool SendBackButtonPressed() => OnBackButtonPressed();

        // A modal page pops itself; anything else leaves the back press to the system.
        protected virtual bool OnBackButtonPressed()
        {
            if (!(Parent is Application app) || app.MainPage == this)
            {
                return false;
            }
            app.PopModal();
            return true;
        }
    }

    [ContentProperty(nameof(Content))]
    public class ContentPage : Page
    {
        public static readonly BindableProperty ContentProperty = ChildProperty(nameof(Content), typeof(View), typeof(ContentPage));

        public View Content
        {
            get => (View)GetValue(ContentProperty);
            set => SetValue(ContentProperty, value);
        }
    }

    public class NavigationPage : Page
    {
        public static readonly BindableProperty HasBackButtonProperty = BindableProperty.CreateAttached("HasBackButton", typeof(bool), typeof(Page), true);
        public static readonly BindableProperty HasNavigationBarProperty = BindableProperty.CreateAttached("HasNavigationBar", typeof(bool), typeof(Page), true);
        public static readonly BindableProperty BarBackgroundColorProperty = BindableProperty.Create(nameof(BarBackgroundColor), typeof(Color), typeof(NavigationPage), Color.Default);
        public static readonly BindableProperty BarTextColorProperty = BindableProperty.Create(nameof(BarTextColor), typeof(Color), typeof(NavigationPage), Color.Default);

        readonly List<Page> _stack = new List<Page>();

        public NavigationPage(Page root)
        {
            PushAsync(root);
        }

        public Color BarBackgroundColor
        {
            get => (Color)GetValue(BarBackgroundColorProperty);
            set => SetValue(BarBackgroundColorProperty, value);
        }

        public Color BarTextColor
        {
            get => (Color)GetValue(BarTextColorProperty);
            set => SetValue(BarTextColorProperty, value);
        }

        public Page CurrentPage => _stack.LastOrDefault();
        internal IReadOnlyList<Page> Stack => _stack;
        internal override IEnumerable<Page> ShownChildren => _stack.Skip(_stack.Count - 1);

        public static void SetHasBackButton(Page page, bool value) => page.SetValue(HasBackButtonProperty, value);

        public static void SetHasNavigationBar(BindableObject page, bool value) => page.SetValue(HasNavigationBarProperty, value);

        public Task PushAsync(Page page) => PushAsync(page, true);

        public Task PushAsync(Page page, bool animated)
        {
            var old = CurrentPage;
            _stack.Add(page);
            AddLogical(page);
            CopyBounds(this, page);
            if (HasAppeared)
            {
                old?.SendDisappearing();
                page.SendAppearing();
            }
            OnPropertyChanged(nameof(CurrentPage));
            return Task.CompletedTask;
        }

        public Task<Page> PopAsync() => PopAsync(true);

        public Task<Page> PopAsync(bool animated)
        {
            if (_stack.Count <= 1)
            {
                return Task.FromResult<Page>(null);
            }
            var top = CurrentPage;
            _stack.RemoveAt(_stack.Count - 1);
            Reveal(top);
            return Task.FromResult(top);
        }

        void Reveal(Page removedTop)
        {
            if (HasAppeared)
            {
                removedTop.SendDisappearing();
            }
            RemoveLogical(removedTop);
            CopyBounds(this, CurrentPage);
            if (HasAppeared)
            {
                CurrentPage.SendAppearing();
            }
            OnPropertyChanged(nameof(CurrentPage));
        }

        protected override bool OnBackButtonPressed()
        {
            if (CurrentPage?.SendBackButtonPressed() == true)
            {
                return true;
            }
            if (_stack.Count > 1)
            {
                PopAsync();
                return true;
            }
            return base.OnBackButtonPressed();
        }
    }

    public class FlyoutPage : Page
    {
        public static readonly BindableProperty IsPresentedProperty = BindableProperty.Create(nameof(IsPresented), typeof(bool), typeof(FlyoutPage), false);

        Page _flyout;
        Page _detail;

        public bool IsPresented
        {
            get => (bool)GetValue(IsPresentedProperty);
            set => SetValue(IsPresentedProperty, value);
        }

        public Page Flyout
        {
            get => _flyout;
            // Any page is accepted here, whereas Xamarin.Forms throws InvalidOperationException
            // when the flyout page has no Title, and ArgumentNullException when a set flyout is
            // replaced with null.
            set => Replace(ref _flyout, value, nameof(Flyout));
        }

        public Page Detail
        {
            get => _detail;
            set => Replace(ref _detail, value, nameof(Detail));
        }

        internal override IEnumerable<Page> ShownChildren => new[] { _flyout, _detail }.Where(p => p != null);

        void Replace(ref Page field, Page value, string name)
        {
            var old = field;
            if (old == value)
            {
                return;
            }
            if (old != null)
            {
                if (HasAppeared)
                {
                    old.SendDisappearing();
                }
                RemoveLogical(old);
            }
            field = value;
            if (value != null)
            {
                AddLogical(value);
                CopyBounds(this, value);
                if (HasAppeared)
                {
                    value.SendAppearing();
                }
            }
            OnPropertyChanged(name);
        }

        protected override bool OnBackButtonPressed()
        {
            if (IsPresented)
            {
                IsPresented = false;
                return true;
            }
            return _detail?.SendBackButtonPressed() == true || base.OnBackButtonPressed();
        }
    }

    /// <summary>
    /// Carries only the two stacks and the modal calls in this stub, unlike Xamarin.Forms, whose
    /// INavigation also has PushAsync, PopAsync, PopToRootAsync, InsertPageBefore and RemovePage.
    /// </summary>
    public interface INavigation
    {
        IReadOnlyList<Page> ModalStack { get; }
        IReadOnlyList<Page> NavigationStack { get; }

        Task PushModalAsync(Page page, bool animated);

        Task<Page> PopModalAsync(bool animated);
    }

    // A page's navigation: the stack of the NavigationPage it sits in, and the application's modal stack.
    sealed class NavigationImpl : INavigation
    {
        readonly Page _page;

        public NavigationImpl(Page page)
        {
            _page = page;
        }

        NavigationPage Nav
        {
            get
            {
                for (Element e = _page; e != null; e = e.Parent)
                {
                    if (e is NavigationPage n)
                    {
                        return n;
                    }
                }
                return null;
            }
        }

        Application App => Application.Current ?? throw new InvalidOperationException("No application");

        public IReadOnlyList<Page> ModalStack => Application.Current?.ModalStack ?? new Page[0];
        public IReadOnlyList<Page> NavigationStack => Nav?.Stack ?? new Page[0];

        public Task PushModalAsync(Page page, bool animated) => App.PushModal(page);

        public Task<Page> PopModalAsync(bool animated) => App.PopModal();
    }

    public class MessagingCenter
    {
        sealed class Subscription
        {
            public string Message;
            public Type Sender;
            public Type Args;
            public object Subscriber;
            public object Source;
            public Action<object, object> Callback;
        }

        /// <summary>
        /// Subscriptions hold the subscriber by a strong reference here, whereas Xamarin.Forms
        /// keeps it in a weak reference, so in this stub a subscriber that never unsubscribes stays
        /// reachable.
        /// </summary>
        static readonly List<Subscription> s_subscriptions = new List<Subscription>();

        public static void Send<TSender, TArgs>(TSender sender, string message, TArgs args) where TSender : class
            => Deliver(message, typeof(TSender), typeof(TArgs), sender, args);

        public static void Subscribe<TSender, TArgs>(object subscriber, string message, Action<TSender, TArgs> callback, TSender source = null) where TSender : class
            => Add(subscriber, message, typeof(TSender), typeof(TArgs), source, (s, a) => callback((TSender)s, (TArgs)a));

        public static void Unsubscribe<TSender, TArgs>(object subscriber, string message) where TSender : class
            => Remove(subscriber, message, typeof(TSender), typeof(TArgs));

        /// <summary>
        /// No argument checks are made here, unlike Xamarin.Forms, which throws
        /// ArgumentNullException for a null subscriber or callback.
        /// </summary>
        static void Add(object subscriber, string message, Type sender, Type args, object source, Action<object, object> callback)
        {
            lock (s_subscriptions)
            {
                s_subscriptions.Add(new Subscription { Subscriber = subscriber, Message = message, Sender = sender, Args = args, Source = source, Callback = callback });
            }
        }

        static void Remove(object subscriber, string message, Type sender, Type args)
        {
            lock (s_subscriptions)
            {
                s_subscriptions.RemoveAll(s => s.Subscriber == subscriber && s.Message == message && s.Sender == sender && s.Args == args);
            }
        }

        static void Deliver(string message, Type sender, Type args, object senderObject, object argsObject)
        {
            List<Subscription> targets;
            lock (s_subscriptions)
            {
                targets = s_subscriptions.Where(s => s.Message == message && s.Sender == sender && s.Args == args && (s.Source == null || s.Source == senderObject)).ToList();
            }
            targets.ForEach(s => s.Callback(senderObject, argsObject));
        }
    }
}

namespace Xamarin.Forms.Internals
{
    public class AlertArguments
    {
        public AlertArguments(string title, string message, string accept, string cancel)
        {
            Title = title;
            Message = message;
            Accept = accept;
            Cancel = cancel;
        }

        public string Title { get; }
        public string Message { get; }
        public string Accept { get; }
        public string Cancel { get; }
        public TaskCompletionSource<bool> Result { get; } = new TaskCompletionSource<bool>();

        public void SetResult(bool result) => Result.TrySetResult(result);
    }

    public class ActionSheetArguments
    {
        public ActionSheetArguments(string title, string cancel, string destruction, IEnumerable<string> buttons)
        {
            Title = title;
            Cancel = cancel;
            Destruction = destruction;
            Buttons = buttons?.Where(b => b != null).ToList() ?? new List<string>();
        }

        public string Title { get; }
        public string Cancel { get; }
        public string Destruction { get; }
        public IEnumerable<string> Buttons { get; }
        public TaskCompletionSource<string> Result { get; } = new TaskCompletionSource<string>();

        public void SetResult(string result) => Result.TrySetResult(result);
    }
}

// Plays the phone for soldaRo: starts MainActivity with an Intent, gives the shown page a phone's size,
// answers alerts and action sheets, hands on share and launch requests, and tells what the app shows.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using soldaRo.Droid;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace soldaRo.Example
{
    public class Phone : IDisposable
    {
        public static readonly Rectangle Screen = new Rectangle(0, 0, 411, 823);

        public Phone(string dataFolder)
        {
            Environment.SetEnvironmentVariable(FileSystem.DataFolderVariable, dataFolder);
            MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, OnAlert);
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName, OnActionSheet);
            Share.Requested += OnShare;
            Launcher.Opened += OnLaunch;
        }

        // Where the phone writes what happens (alerts, shares, launches); the console by default.
        public Action<string> Output { get; set; } = Console.WriteLine;

        // The user's answer to an alert (true = its accept button) and to an action sheet (null = cancel).
        public Func<AlertArguments, bool> AnswerAlert { get; set; } = a => true;

        public Func<ActionSheetArguments, string> AnswerActionSheet { get; set; } = a => a.Cancel;

        public List<string> Events { get; } = new List<string>();

        public MainActivity Activity { get; private set; }

        // Builds the Intent from a file to open or a link to follow (or none), and starts the app as Android does.
        public MainActivity Start(string fileOrLink = null)
        {
            var data = string.IsNullOrEmpty(fileOrLink) ? null
                : Android.Net.Uri.Parse(fileOrLink.Contains("://") ? fileOrLink : new Uri(System.IO.Path.GetFullPath(fileOrLink)).AbsoluteUri);
            Activity = new MainActivity
            {
                Intent = new Android.Content.Intent(data == null ? Android.Content.Intent.ActionMain : Android.Content.Intent.ActionView, data)
            };
            Activity.PerformCreate(null);
            Application.Current.MainPage?.Layout(Screen);
            return Activity;
        }

        // The page the user sees: the top modal page, else the current page inside the flyout's navigation.
        public static Page ShownPage
        {
            get
            {
                var main = Application.Current?.MainPage;
                var modal = main?.Navigation.ModalStack.LastOrDefault();
                var page = modal ?? main;
                if (page is FlyoutPage flyout)
                {
                    page = flyout.IsPresented ? flyout.Flyout : flyout.Detail;
                }
                return page is NavigationPage navigation ? navigation.CurrentPage : page;
            }
        }

        // Waits until what the shown page tells has not changed for a while, and returns it.
        public async Task<string> SettleAsync(int quietMilliseconds = 1500, int timeoutMilliseconds = 30000)
        {
            var last = Describe(ShownPage);
            var quiet = 0;
            for (var waited = 0; waited < timeoutMilliseconds && quiet < quietMilliseconds; waited += 100)
            {
                await Task.Delay(100);
                var now = Describe(ShownPage);
                quiet = now == last ? quiet + 100 : 0;
                last = now;
            }
            return last;
        }

        // The page's title and the texts, entries, buttons and switches on it that are visible.
        public static string Describe(Page page)
        {
            if (page == null)
            {
                return "(no page)";
            }

            var lines = new List<string> { $"== {page.GetType().Name}: {page.Title}" };
            Walk(page, lines);
            return string.Join(Environment.NewLine, lines);
        }

        private static void Walk(Element element, List<string> lines)
        {
            if (element is VisualElement visual && !visual.IsVisible)
            {
                return;
            }

            switch (element)
            {
                case Label label:
                    var text = label.FormattedText != null ? string.Concat(label.FormattedText.Spans.Select(s => s.Text)) : label.Text;
                    if (!string.IsNullOrWhiteSpace(text))
                    {
                        lines.Add(text.Trim());
                    }
                    break;
                case Entry entry:
                    lines.Add($"[{entry.Placeholder}: {(entry.IsPassword && !string.IsNullOrEmpty(entry.Text) ? "***" : entry.Text)}]");
                    break;
                case Button button:
                    lines.Add($"<{button.Text}>");
                    break;
                case Switch toggle:
                    lines.Add(toggle.IsToggled ? "(on)" : "(off)");
                    break;
            }

            foreach (var child in element.LogicalChildren.ToList())
            {
                Walk(child, lines);
            }
        }

        private void Write(string line)
        {
            Events.Add(line);
            Output?.Invoke(line);
        }

        private void OnAlert(Page page, AlertArguments args)
        {
            var accept = AnswerAlert(args);
            Write($"ALERT {args.Title}: {args.Message} -> {(accept && args.Accept != null ? args.Accept : args.Cancel)}");
            args.SetResult(accept);
        }

        private void OnActionSheet(Page page, ActionSheetArguments args)
        {
            var answer = AnswerActionSheet(args);
            Write($"ACTION SHEET {args.Title}: {string.Join(" | ", args.Buttons)} -> {answer ?? args.Cancel}");
            args.SetResult(answer ?? args.Cancel);
        }

        private void OnShare(ShareFileRequest request) => Write($"SHARE {request.Title}: {request.File.FullPath}");

        private void OnLaunch(string uri) => Write($"LAUNCH {uri}");

        public void Dispose()
        {
            MessagingCenter.Unsubscribe<Page, AlertArguments>(this, Page.AlertSignalName);
            MessagingCenter.Unsubscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName);
            Share.Requested -= OnShare;
            Launcher.Opened -= OnLaunch;
        }
    }
}

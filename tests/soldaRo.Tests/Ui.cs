using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using soldaRo.Controls;
using soldaRo.ViewModels;
using soldaRo.Views;
using Xamarin.Forms;

namespace soldaRo.Tests
{
    // What a finger does on the phone, through the stand-in's input members.
    public static class Ui
    {
        /// <summary>
        /// Depth-first, with each parent before its children. Each level's children are copied with
        /// ToList, so a tap that changes the tree during the walk does not break it.
        /// </summary>
        public static IEnumerable<T> All<T>(Element root) where T : Element
        {
            foreach (var child in root.LogicalChildren.ToList())
            {
                if (child is T match)
                {
                    yield return match;
                }
                foreach (var inner in All<T>(child))
                {
                    yield return inner;
                }
            }
        }

        // The visible label, button or entry placeholder with that text.
        public static View Text(Element root, string text)
        {
            // Hidden matches are skipped, and a missing text throws with the text and root instead
            // of returning null.
            return All<View>(root).FirstOrDefault(v => IsShown(v) && (v is Label l && l.Text == text || v is Button b && b.Text == text))
                ?? throw new InvalidOperationException($"'{text}' not shown on {root}");
        }

        public static bool IsShown(Element element)
        {
            // A view counts as shown only if it and every ancestor are visible; IsVisible alone
            // would miss a hidden parent.
            for (var e = element; e != null; e = e.Parent)
            {
                if (e is VisualElement v && !v.IsVisible)
                {
                    return false;
                }
            }
            return true;
        }

        // Taps a view: its button, or the first tap recognizer on it or on its nearest parent that has one.
        public static void Tap(View view)
        {
            if (view is Button button)
            {
                button.SendClicked();
                return;
            }
            // Walks up so that a label inside a tappable container reaches the container's
            // recognizer.
            for (Element e = view; e != null; e = e.Parent)
            {
                var tap = (e as View)?.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault();
                if (tap != null)
                {
                    tap.SendTapped((View)e);
                    return;
                }
            }
            throw new InvalidOperationException($"nothing to tap on {view}");
        }

        public static void Tap(Element root, string text) => Tap(Text(root, text));

        // Taps the visible SVG icon of that name (back, plus, dots, filter, settings, angle-left, ...) as a finger does.
        public static void TapIcon(Element root, string icon) => Tap(Icon(root, icon));

        public static View Icon(Element root, string icon) =>
            All<FFImageLoading.Svg.Forms.SvgCachedImage>(root).First(i => IsShown(i) && i.Source?.ToString() == $"resource://soldaRo.Resources.Svg.{icon}.svg");

        // The header's action buttons of a page, left to right.
        public static IList<View> HeaderButtons(Page page) => All<HeaderControl>(page).First().ActionButtons.Children;

        // Opens a menu item of the flyout, as a tap on it in the menu does.
        public static void OpenMenu(string title)
        {
            var main = (MainView)Application.Current.MainPage;
            main.IsPresented = true;
            // Matched by prefix, and the first match wins.
            main.MasterPage.ListView.SelectedItem = ((IEnumerable<MenuItemViewModel>)main.MasterPage.ListView.ItemsSource).First(i => i.Title.StartsWith(title));
        }

        public static async Task UntilAsync(Func<bool> condition, int timeoutMilliseconds = 20000)
        {
            // The condition is checked before any delay, so one that already holds returns at
            // once. The timeout counts 50 ms steps, so the real wait runs somewhat longer.
            for (var waited = 0; !condition(); waited += 50)
            {
                if (waited > timeoutMilliseconds)
                {
                    throw new TimeoutException("condition not met; shown: " + Example.Phone.Describe(AppSession.Shown));
                }
                await Task.Delay(50);
            }
        }
    }
}

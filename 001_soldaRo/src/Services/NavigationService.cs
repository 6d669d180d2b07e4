/*
 * Wraps Xamarin.Forms page navigation for an app whose main page is either a FlyoutPage with a
 * NavigationPage as its Detail, or a plain NavigationPage. One shared instance is obtained lazily
 * through DependencyService. Pushes, pops and resets target the flyout's Detail when there is one
 * and the main page otherwise, and the pages they show get their back button and navigation bar
 * hidden. Modal navigation and alert dialogs go through the current main page, with button
 * captions taken from LocalizationService.
 */
using System.Threading.Tasks;
using soldaRo.Views;
using Xamarin.Forms;

namespace soldaRo.Services
{
    public class NavigationService
    {
        private static NavigationService _instance;

        /// <summary>
        /// Resolved once on first access and cached, so later reads return the same object.
        /// </summary>
        public static NavigationService Instance =>
            _instance ?? (_instance = DependencyService.Resolve<NavigationService>());

        /// <summary>
        /// When the main page is not yet a flyout, a MainView is built around the requested page
        /// and installed as the main page. By default, navigationTo is then swapped for the
        /// Detail's current page, so the type check below finds the same type and nothing is
        /// pushed. With notOverrideDefaultPage, the Detail's page only gets its bars hidden, and
        /// the requested page is pushed on top if its type differs.
        /// </summary>
        public async void NavigationTo(Page navigationTo, bool notOverrideDefaultPage = false)
        {
            if (!(Application.Current.MainPage is FlyoutPage masterDetail))
            {
                Application.Current.MainPage = masterDetail = new MainView(navigationTo);

                if (notOverrideDefaultPage == false)
                {
                    navigationTo = ((NavigationPage)masterDetail.Detail).CurrentPage;
                }
                else
                {
                    var page = ((NavigationPage)masterDetail.Detail).CurrentPage;
                    NavigationPage.SetHasBackButton(page, false);
                    NavigationPage.SetHasNavigationBar(page, false);
                }
            }

            NavigationPage.SetHasBackButton(navigationTo, false);
            NavigationPage.SetHasNavigationBar(navigationTo, false);

            if (!(masterDetail.Detail is NavigationPage navigationPage))
            {
                masterDetail.Detail = new NavigationPage(navigationTo);
            }
            else
            {
                // Pushing only when the page type differs stops repeated navigation to the same
                // screen from stacking duplicates. Because the method is async void, callers
                // cannot await the push.
                if (navigationPage.CurrentPage.GetType() != navigationTo.GetType())
                {
                    await navigationPage.PushAsync(navigationTo, true);
                }
            }
        }

        /// <summary>
        /// Pops one page, with animation, from the flyout's Detail stack, or from the main page
        /// when there is no flyout; both are cast directly to NavigationPage.
        /// </summary>
        public async void Back()
        {
            NavigationPage navigationPage;

            if (Application.Current.MainPage is FlyoutPage master)
            {
                navigationPage = (NavigationPage)master.Detail;
            }
            else
            {
                navigationPage = (NavigationPage)Application.Current.MainPage;
            }

            await navigationPage.PopAsync(true);
        }

        /// <summary>
        /// Drops the existing history by installing a new NavigationPage rooted at the given page,
        /// either as the main page or as the flyout's Detail.
        /// </summary>
        public void NavigationWithClear(Page navigationTo)
        {
            NavigationPage.SetHasBackButton(navigationTo, false);
            NavigationPage.SetHasNavigationBar(navigationTo, false);

            if (!(Application.Current.MainPage is FlyoutPage masterDetail))
            {
                Application.Current.MainPage = new NavigationPage(navigationTo);
            }
            else
            {
                masterDetail.Detail = new NavigationPage(navigationTo);
            }
        }

        public async Task NavigateModalAsync(Page page)
        {
            await Application.Current.MainPage.Navigation.PushModalAsync(page, true);
        }

        /// <summary>
        /// Does nothing when no modal page is open, so it can be called without checking first.
        /// </summary>
        public async Task BackModalAsync()
        {
            if (Application.Current.MainPage.Navigation.ModalStack.Count > 0)
            {
                await Application.Current.MainPage.Navigation.PopModalAsync(true);
            }
        }

        /// <summary>
        /// Resolves to true when the localized yes button is pressed and to false for no.
        /// </summary>
        public Task<bool> DisplayYesNoDialogBoxAsync(string title, string message)
        {
            return Application.Current.MainPage.DisplayAlert(title, message, LocalizationService.Instance.GetLocalization("yes"),
                LocalizationService.Instance.GetLocalization("no"));
        }

        /// <summary>
        /// Shows a single-button alert whose button reuses the localized yes caption.
        /// </summary>
        public Task DisplayAlertAsync(string title, string message)
        {
            return Application.Current.MainPage.DisplayAlert(title, message, LocalizationService.Instance.GetLocalization("yes"));
        }

        /// <summary>
        /// True only when the active NavigationPage holds more than its root page. A main page that
        /// is neither a flyout with a NavigationPage Detail nor a NavigationPage gives false.
        /// </summary>
        public bool HasBack()
        {
            NavigationPage currentPage = null;

            if (Application.Current.MainPage is FlyoutPage master)
            {
                currentPage = master.Detail as NavigationPage;
            }
            else if (Application.Current.MainPage is NavigationPage navigationPage)
            {
                currentPage = navigationPage;
            }

            return currentPage != null && currentPage.Navigation.NavigationStack.Count > 1;
        }
    }
}

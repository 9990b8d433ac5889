/*
 * Navigates within a single NavigationPage. Pushes and pops go to its stack, modals are wrapped in
 * their own NavigationPage, and setting the main page replaces the whole stack with the given
 * page.
 */
using System.Threading.Tasks;
using Xamarin.Forms;

namespace DALSAFEN.Shared.Mobile.Framework.StateMachines
{
    public class NavigationPageNavigator : INavigator
    {
        protected readonly NavigationPage NavigationPage;

        public INavigation Navigation => NavigationPage?.Navigation;

        public NavigationPageNavigator(NavigationPage navigation)
        {
            NavigationPage = navigation;
        }

        public virtual Task Back(bool animate = true)
        {
            return NavigationPage.PopAsync(animate);
        }

        public virtual Task PopModal(bool animate = true)
        {
            return NavigationPage.Navigation.PopModalAsync(animate);
        }

        public virtual Task PushModal(Page page)
        {
            return NavigationPage.Navigation.PushModalAsync(new NavigationPage(page));
        }

        public virtual Task PushPage(Page page)
        {
            return NavigationPage.PushAsync(page);
        }

        public virtual Task SetMainPage(Page page)
        {
            // Inserts the page below the current root, then pops to root so it becomes the only
            // page. Example: a stack of A, B gives P, A, B after the insert, then just P.
            if (NavigationPage.Navigation.NavigationStack.Count > 0)
            {
                var currentRoot = NavigationPage.Navigation.NavigationStack[0];
                NavigationPage.Navigation.InsertPageBefore(page, currentRoot);
                return NavigationPage.PopToRootAsync();
            }
            else
            {
                // An empty stack has no root to insert before, so the page is simply pushed.
                return NavigationPage.PushAsync(page);
            }
        }
    }
}

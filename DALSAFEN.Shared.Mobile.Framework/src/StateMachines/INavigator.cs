/*
 * Declares the page-level operations that IStateMachine receives through SetNavigator: pushing and
 * popping normal and modal pages, replacing the main page, and the underlying INavigation.
 */
using System.Threading.Tasks;
using Xamarin.Forms;

namespace DALSAFEN.Shared.Mobile.Framework.StateMachines
{
    public interface INavigator
    {
        INavigation Navigation { get; }

        Task PushPage(Page page);
        Task Back(bool animate = true);
        Task PushModal(Page page);
        Task PopModal(bool animate = true);
        Task SetMainPage(Page page);
    }
}

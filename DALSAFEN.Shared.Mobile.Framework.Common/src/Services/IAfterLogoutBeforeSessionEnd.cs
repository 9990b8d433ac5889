using System.Threading.Tasks;
using DALSAFEN.Shared.Mobile.Framework.Common.DependencyInjector;

namespace DALSAFEN.Shared.Mobile.Framework.Common.Services
{
    /// <summary>
    /// Interface for classes that register with DalsafenDependencyRegistration to cleanup
    /// tables or resources within a module AFTER that module is logged out.
    /// Services registered here with this interface are call in the same order they
    /// are registered. This should be the reverse order of being logged in.
    /// </summary>
    public interface IAfterLogoutBeforeSessionEnd : IRegisterInCollection
    {
        /// <summary>
        /// Called after logout finishes and before the session ends.
        /// </summary>
        Task OnLogoutAsync();
    }
}

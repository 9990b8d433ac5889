using System.Threading.Tasks;
using DALSAFEN.Shared.Mobile.Framework.Common.DependencyInjector;

namespace DALSAFEN.Shared.Mobile.Framework.Common.Services
{
    /// <summary>
    /// Interface for DALSAFEN Mobile modules that need to block logout when certain criteria is met. 
    /// This is necessary for operations that may take multiple sessions, such as an Inspection.
    /// </summary>
    public interface IBlockLogoutWhenService : IRegisterInCollection
    {
        /// <summary>
        /// Return false to block logout, for example during a task spanning sessions.
        /// </summary>
        Task<bool> AllowLogoutAsync();
    }
}

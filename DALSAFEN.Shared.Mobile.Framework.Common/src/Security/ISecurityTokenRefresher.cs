/*
 * Refreshes the security token when a refresh is needed.
 */
using System.Threading.Tasks;

namespace DALSAFEN.Shared.Mobile.Framework.Common.Security
{
    public interface ISecurityTokenRefresher
    {
        Task RefreshTokenIfNeeded();
    }
}

/*
 * Gives a friendly version string and fetches installation info asynchronously.
 */
using System.Threading.Tasks;
using DALSAFEN.Shared.Mobile.Framework.Common.Models;

namespace DALSAFEN.Shared.Mobile.Framework.Common.Services
{
    public interface IAppInfoService
    {
        string FriendlyVersionString { get; }

        Task<IInstallationInfo> GetInstallationInfo();
    }
}

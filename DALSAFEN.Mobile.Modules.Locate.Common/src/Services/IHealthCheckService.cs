using DALSAFEN.Mobile.Modules.Locate.Common.Models;
using DALSAFEN.Shared.Mobile.Framework.Common.Services;

namespace DALSAFEN.Mobile.Modules.Locate.Common.Services
{
    /// <summary>
    /// Uploads the periodic health check, with sync behaviour taken from IDataSyncService.
    /// </summary>
    public interface IHealthCheckService : IDataSyncService<IHealthCheck>
    {
    }
}

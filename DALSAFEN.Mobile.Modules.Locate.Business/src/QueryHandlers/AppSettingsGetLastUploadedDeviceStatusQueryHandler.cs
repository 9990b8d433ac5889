using System.Threading.Tasks;
using DALSAFEN.Mobile.Modules.Locate.Business.Models;
using DALSAFEN.Mobile.Modules.Locate.Common.Models;
using DALSAFEN.Shared.Mobile.Framework.Common.Queries;

namespace DALSAFEN.Mobile.Modules.Locate.Business.QueryHandlers
{
    /// <summary>
    /// Returns the last non-moving status the server accepted, or null; the query carries nothing.
    /// </summary>
    internal class AppSettingsGetLastUploadedDeviceStatusQueryHandler : ILocalQueryHandler<IQuery, IDeviceStatus>
    {
        public Task<IDeviceStatus> HandleAsync(IQuery query)
        {
            return Task.FromResult(LastUploadedDeviceStatus.GetValue());
        }
    }
}

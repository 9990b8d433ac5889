using DALSAFEN.Mobile.Modules.Locate.Common.Models;
using DALSAFEN.Shared.Mobile.Framework.Common.Services;

namespace DALSAFEN.Mobile.Modules.Locate.Common.Services
{
    /// <summary>
    /// Uploads a summary of the recorded MQTT and HTTP messages, then purges them locally.
    /// </summary>
    public interface IMqttMessageStatsSyncService : IDataSyncService<IMqttMessageStats>
    {
    }
}

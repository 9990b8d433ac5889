/*
 * Fetches MQTT credentials asynchronously and can clear the locally stored ones.
 */
using System.Threading.Tasks;

namespace DALSAFEN.Shared.Mobile.Framework.Common.Mqtt
{
    public interface IMqttCredentialsManager
    {
        Task<IMqttCredentials> GetMqttCredentials();

        Task ClearLocalCredentials();
    }
}

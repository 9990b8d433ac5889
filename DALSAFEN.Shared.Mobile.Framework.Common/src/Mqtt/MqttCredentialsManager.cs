/*
 * Supplies MQTT credentials from secure storage. When either stored value is missing, it fetches
 * them online and writes them back to storage. ClearLocalCredentials removes both stored entries,
 * so the next GetMqttCredentials call goes online again.
 */
using System.Threading.Tasks;
using DALSAFEN.Shared.Mobile.Framework.Common.Queries;
using DALSAFEN.Shared.Mobile.Framework.Common.Security;

namespace DALSAFEN.Shared.Mobile.Framework.Common.Mqtt
{
    public class MqttCredentialsManager : IMqttCredentialsManager
    {
        /// <summary>
        /// Fixed storage keys. Both methods must use the same pair for clearing to affect later
        /// reads.
        /// </summary>
        private const string _userNameKey = "DALSAFEN.Shared.Mobile.Framework.Common.Mqtt.Username";
        private const string _passwordKey = "DALSAFEN.Shared.Mobile.Framework.Common.Mqtt.Password";
        private readonly ISecureStorage _secureStorage;
        private readonly IOnlineQueryHandler<IMqttCredentialsQuery, IMqttCredentials> _onlineCredentialsQueryHandler;

        public MqttCredentialsManager(
            ISecureStorage secureStorage,
            IOnlineQueryHandler<IMqttCredentialsQuery, IMqttCredentials> onlineCredentialsQueryHandler)
        {
            _secureStorage = secureStorage;
            _onlineCredentialsQueryHandler = onlineCredentialsQueryHandler;
        }

        public Task ClearLocalCredentials()
        {
            _secureStorage.Remove(_userNameKey);
            _secureStorage.Remove(_passwordKey);
            return Task.CompletedTask;
        }

        public async Task<IMqttCredentials> GetMqttCredentials()
        {
            var credentials = new MqttCredentials
            {
                Username = await _secureStorage.GetAsync(_userNameKey),
                Password = await _secureStorage.GetAsync(_passwordKey),
            };

            // Both values must be non-empty, so a stored username without a password still
            // triggers an online fetch.
            if (!string.IsNullOrEmpty(credentials.Username) &&
                    !string.IsNullOrEmpty(credentials.Password))
            {
                return credentials;
            }

            // If the online result or its Result is null, null is handed to SetAsync for both keys
            // and the method returns null.
            var onlineResult = await _onlineCredentialsQueryHandler.HandleAsync(new CredentialsQuery());
            await _secureStorage.SetAsync(_userNameKey, onlineResult?.Result?.Username);
            await _secureStorage.SetAsync(_passwordKey, onlineResult?.Result?.Password);

            return onlineResult?.Result;
        }

        /// <summary>
        /// Empty query type, since the credentials request takes no parameters.
        /// </summary>
        private class CredentialsQuery: IMqttCredentialsQuery
        {
        }
    }
}

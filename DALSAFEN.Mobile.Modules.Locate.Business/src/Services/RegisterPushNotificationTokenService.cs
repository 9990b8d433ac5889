using System;
using System.Threading.Tasks;
using DALSAFEN.Mobile.Modules.Locate.Business.Models;
using DALSAFEN.Mobile.Modules.Locate.Common.Commands;
using DALSAFEN.Mobile.Modules.Locate.Common.Services;
using DALSAFEN.Shared.Mobile.Framework.Common.Commands;
using DALSAFEN.Shared.Mobile.Framework.Common.MessageHandler;
using DALSAFEN.Shared.Mobile.Framework.Common.Services;
using DALSAFEN.Shared.Mobile.Framework.Services;

namespace DALSAFEN.Mobile.Modules.Locate.Business.Services
{
    /// <summary>
    /// Links this device's push token to the device on the server, so the server can ask the device
    /// for its position. The registration sent last is kept, and the same one is not sent again.
    /// </summary>
    internal class RegisterPushNotificationTokenService : IRegisterPushNotificationTokenService
    {
        private static readonly string RegistryKey = typeof(PushRegistryInfo).FullName;

        private readonly ITokenAccessor _tokenAccessor;
        private readonly IDeviceInfoAccessor _deviceInfoAccessor;
        private readonly IApplicationPropertiesManager<PushRegistryInfo> _registry;
        private readonly IOnlineCommandHandler<IRegisterPushNotificationTokenCommand> _onlineRegisterHandler;
        private bool _listeningForTokenUpdates;

        public RegisterPushNotificationTokenService(ITokenAccessor tokenAccessor,
            IDeviceInfoAccessor deviceInfoAccessor,
            IApplicationPropertiesManager<PushRegistryInfo> registry,
            IOnlineCommandHandler<IRegisterPushNotificationTokenCommand> onlineRegisterHandler)
        {
            _tokenAccessor = tokenAccessor;
            _deviceInfoAccessor = deviceInfoAccessor;
            _registry = registry;
            _onlineRegisterHandler = onlineRegisterHandler;
        }

        /// <summary>
        /// False when there is no token yet or the server did not take it; true when it did, now or
        /// before.
        /// </summary>
        public async Task<bool> RegisterPushNotificationToken()
        {
            var token = await _tokenAccessor.GetPushMessageToken();
            if (string.IsNullOrEmpty(token))
            {
                return false;
            }

            var deviceId = await _deviceInfoAccessor.GetDeviceId();
            var registered = await _registry.LoadAsync(RegistryKey);
            if (registered?.DeviceId == deviceId && registered?.PushToken == token)
            {
                return true;
            }

            var result = await _onlineRegisterHandler.HandleAsync(new RegisterCommand { DeviceId = deviceId, PushToken = token });
            if (result.IsSuccessful)
            {
                await _registry.SaveAsync(RegistryKey, new PushRegistryInfo { DeviceId = deviceId, PushToken = token, RegisteredOn = DateTimeOffset.UtcNow });
            }
            else
            {
                Log.Info("Push token not registered for Locate, trying again at the next change");
            }

            return result.IsSuccessful;
        }

        /// <summary>
        /// Subscribes once per instance; a new token is registered when it arrives.
        /// </summary>
        public void ListenForTokenUpdates()
        {
            if (_listeningForTokenUpdates)
                return;

            _listeningForTokenUpdates = true;
            _tokenAccessor.TokenUpdated += async (newToken) => await RegisterPushNotificationToken();
        }

        private class RegisterCommand : IRegisterPushNotificationTokenCommand
        {
            public string DeviceId { get; set; }
            public string PushToken { get; set; }
        }
    }
}

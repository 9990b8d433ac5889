/*
 * Sends a device status to the "raw/device-status/v1/in-the-field" topic through the base class's
 * SendData, wrapped in a StatusMessageDto that carries the location readings, movement state and
 * battery level. The base adds the platform suffix, chooses between MQTT and the HTTP fallback,
 * and records stats. This handler only adds the network check and turns the base's true or false
 * into an online result.
 */
using System.Threading.Tasks;
using Newtonsoft.Json;
using Xamarin.Essentials;
using DALSAFEN.Mobile.Modules.Locate.Common.Commands;
using DALSAFEN.Mobile.Modules.Locate.Common.Models;
using DALSAFEN.Mobile.Modules.Locate.Common.Services;
using DALSAFEN.Mobile.Modules.Locate.Data.Api.DTOs;
using DALSAFEN.Shared.Mobile.Framework.Common.Commands;
using DALSAFEN.Shared.Mobile.Framework.Common.RestClient;
using DALSAFEN.Shared.Mobile.Framework.Common.Services;
using DALSAFEN.Shared.Mobile.Framework.Common.Mqtt;
using DALSAFEN.Shared.Mobile.Framework.Services;
using DALSAFEN.Mobile.Modules.Locate.Common.Queries;
using DALSAFEN.Shared.Mobile.Framework.Security;
using DALSAFEN.Shared.Mobile.Framework.Common.Models;

namespace DALSAFEN.Mobile.Modules.Locate.Data.Api.CommandHandlers
{
    public class OnlineSaveDeviceStatusCommandHandler : BaseOnlineSaveCommandHandler, IOnlineCommandHandler<ISaveDeviceStatusCommand>
    {
        /// <summary>
        /// Setting this on any instance changes the uploader for every handler built on the base
        /// class. An instance only attaches it to its HTTP fallback if it is set before that
        /// instance's first send.
        /// </summary>
        public IBackgroundDeviceStatusUploader Uploader { get => _uploader; set => _uploader = value; }

        public OnlineSaveDeviceStatusCommandHandler(
                    IServiceUriProvider uriProvider,
                    IMqttClientFactory mqttClientFactory,
                    IMqttConfigProvider mqttConfigProvider,
                    IMqttMessageBuilder mqttMessageBuilder,
                    IMqttMessageStatsService mqttMessageStatsService,
                    INetworkAccessAccessor networkAccessAccessor)
                : base(uriProvider, mqttClientFactory, mqttConfigProvider, mqttMessageBuilder, mqttMessageStatsService, networkAccessAccessor)
        {
        }

        /// <summary>
        /// Publishes the status with its movement state as the event code; anything short of full
        /// internet access reports offline without sending.
        /// </summary>
        public async Task<IOnlineResult> HandleAsync(ISaveDeviceStatusCommand command)
        {
            // A false return from SendData, including the base's own offline outcome, becomes
            // Failed below. So Offline is returned only by this check.
            if (NetworkAccessAccessor.NetworkAccess != NetworkAccess.Internet)
            {
                return OnlineResult.Offline;
            }

            // The status's own timestamp is passed so the message carries when the position was taken.
            return await SendData("raw/device-status/v1/in-the-field", new StatusMessageDto(command.DeviceStatus), command.DeviceStatus.Timestamp)
                ? OnlineResult.Success()
                : OnlineResult.Failed;
        }
    }
}

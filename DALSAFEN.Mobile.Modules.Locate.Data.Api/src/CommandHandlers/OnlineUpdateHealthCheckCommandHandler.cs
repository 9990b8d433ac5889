/*
 * Sends a health-check snapshot through the base class's SendData under
 * "raw/health-check/v1/in-the-field", and returns Offline without sending unless the device has
 * full internet access.
 */
using System.Threading.Tasks;
using DALSAFEN.Mobile.Modules.Locate.Common.Commands;
using DALSAFEN.Mobile.Modules.Locate.Data.Api.DTOs;
using DALSAFEN.Shared.Mobile.Framework.Common.Commands;
using DALSAFEN.Shared.Mobile.Framework.Common.Mqtt;
using DALSAFEN.Shared.Mobile.Framework.Common.Services;
using DALSAFEN.Shared.Mobile.Framework.Services;

namespace DALSAFEN.Mobile.Modules.Locate.Data.Api.CommandHandlers
{
  class OnlineUpdateHealthCheckCommandHandler : BaseOnlineSaveCommandHandler, IOnlineCommandHandler<IUpdateHealthCheckCommand>
  {
    public OnlineUpdateHealthCheckCommandHandler(
      IServiceUriProvider uriProvider,
      IMqttClientFactory mqttClientFactory,
      IMqttConfigProvider mqttConfigProvider,
      IMqttMessageBuilder mqttMessageBuilder,
      Locate.Common.Services.IMqttMessageStatsService mqttMessageStatsService,
      INetworkAccessAccessor networkAccessAccessor
    ) :
          base(
            uriProvider,
            mqttClientFactory,
            mqttConfigProvider,
            mqttMessageBuilder,
            mqttMessageStatsService,
            networkAccessAccessor)
    { }

    public async Task<IOnlineResult> HandleAsync(IUpdateHealthCheckCommand command)
    {
      // Any access level other than Internet, such as local-only or constrained, skips sending.
      if (NetworkAccessAccessor.NetworkAccess != Xamarin.Essentials.NetworkAccess.Internet)
      {
        return OnlineResult.Offline;
      }

      // The Health object both builds the location message and supplies its battery level from
      // BatteryPercent, so command.Health must be non-null here.
      var messageDto = new BaseLocationMessageDto(command.Health)
      {
        BatteryLevel = command.Health.BatteryPercent
      };

      // The timestamp is taken from Health rather than from the command; a false result from
      // SendData becomes Failed.
      return await SendData(
        "raw/health-check/v1/in-the-field",
        messageDto,
        command.Health.Timestamp)

        ? OnlineResult.Success()
        : OnlineResult.Failed;
    }
  }
}

/*
 * Sends a settings-change event through the base class's SendData under
 * "raw/settings-change/v1/in-the-field", and returns Offline without sending unless the device has
 * full internet access.
 */
using System.Threading.Tasks;
using DALSAFEN.Mobile.Modules.Locate.Common.Commands;
using DALSAFEN.Shared.Mobile.Framework.Common.Commands;
using DALSAFEN.Shared.Mobile.Framework.Common.Mqtt;
using DALSAFEN.Shared.Mobile.Framework.Common.Services;
using DALSAFEN.Shared.Mobile.Framework.Services;

namespace DALSAFEN.Mobile.Modules.Locate.Data.Api.CommandHandlers
{
  class OnlineSaveSettingChangeCommandHandler : BaseOnlineSaveCommandHandler, IOnlineCommandHandler<ISaveSettingChangeCommand>
  {
    public OnlineSaveSettingChangeCommandHandler(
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

    public async Task<IOnlineResult> HandleAsync(ISaveSettingChangeCommand command)
    {
      // Every access level other than Internet counts as offline, including local-only and
      // constrained access.
      if (NetworkAccessAccessor.NetworkAccess != Xamarin.Essentials.NetworkAccess.Internet)
      {
        return OnlineResult.Offline;
      }

      // The setting name, value and location go through the constructor, and the battery level is
      // set afterwards.
      var messageDto = new DTOs.SettingChangeMessageDto(command.SettingName, command.Value, command.Location)
      {
        BatteryLevel = command.BatteryLevel
      };

      // The command's own timestamp is passed separately; SendData reports success as a bool, and
      // false maps to Failed.
      var result = await SendData("raw/settings-change/v1/in-the-field", messageDto, command.Timestamp);

      return result
        ? OnlineResult.Success()
        : OnlineResult.Failed;
    }
  }
}

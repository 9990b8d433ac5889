/*
 * Posts a summary of this device's MQTT and HTTP message activity as JSON to the API server's
 * mqtt-stats endpoint and maps the outcome to an online result. HandleAsync skips the request when
 * neither message list has any items. Otherwise it builds a private DTO holding both lists'
 * message IDs, the earliest and latest Created time across them and the device ID, and sends it
 * with an authorized REST client. A response with no connection becomes Offline, and any other
 * unsuccessful response becomes Failed.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using DALSAFEN.Mobile.Modules.Locate.Common.Commands;
using DALSAFEN.Shared.Mobile.Framework.Common.Commands;
using DALSAFEN.Shared.Mobile.Framework.Common.Mqtt;
using DALSAFEN.Shared.Mobile.Framework.Common.RestClient;
using DALSAFEN.Shared.Mobile.Framework.Common.Services;

namespace DALSAFEN.Mobile.Modules.Locate.Data.Api.CommandHandlers
{
  class OnlineSaveMqttMessageSummaryCommandHandler : IOnlineCommandHandler<SaveMqttMessageSummaryCommand>
  {
    readonly IRestClientFactory _restClientFactory;
    readonly IServiceUriProvider _uriProvider;
    readonly IDeviceInfoAccessor _deviceInfoAccessor;

    /// <summary>
    /// Request body shape: Json.NET writes these property names as the JSON keys, so renaming a
    /// property changes what the server receives.
    /// </summary>
    class OnlineSaveMqttMessageSummary
    {
      public string DeviceId { get; set; }
      public DateTimeOffset StartTime { get; set; }
      public DateTimeOffset EndTime { get; set; }
      public string[] MqttMessages { get; set; }
      public string[] HttpMessages { get; set; }
    }

    public OnlineSaveMqttMessageSummaryCommandHandler(
      IRestClientFactory restClientFactory,
      IServiceUriProvider uriProvider,
      IDeviceInfoAccessor deviceInfoAccessor
    )
    {
      _restClientFactory = restClientFactory;
      _uriProvider = uriProvider;
      _deviceInfoAccessor = deviceInfoAccessor;
    }

    public async Task<IOnlineResult> HandleAsync(SaveMqttMessageSummaryCommand command)
    {
      // If there are no messages in the summary, just pretend this worked.
      if (command?.MqttMessages?.Any() != true && command?.HttpMessages?.Any() != true)
      {
        // A null command also reaches here, because each null-conditional yields null, which is
        // not equal to true.
        return OnlineResult.Success();
      }

      var restClient = _restClientFactory.GetAuthorizedClient(nameof(OnlineSaveMqttMessageSummaryCommandHandler));
      // The guard leaves at least one non-empty list, so Min and Max below have values to work
      // with; Created times 10:00 and 10:05 give StartTime 10:00 and EndTime 10:05.
      var times = (command.HttpMessages ?? Enumerable.Empty<IMqttMessage>()).Concat(command.MqttMessages ?? Enumerable.Empty<IMqttMessage>()).Select(message => message.Created);

      var summary = new OnlineSaveMqttMessageSummary
      {
        StartTime = times.Min(),
        EndTime = times.Max(),
        MqttMessages = (command.MqttMessages ?? Enumerable.Empty<IMqttMessage>()).Select(message => message.MessageID).ToArray(),
        HttpMessages = (command.HttpMessages ?? Enumerable.Empty<IMqttMessage>()).Select(message => message.MessageID).ToArray(),
        DeviceId = await _deviceInfoAccessor.GetDeviceId()
      };

      var request = new RestRequest
      {
        Uri = new Uri(_uriProvider.ApiServer + "/core/mqtt-stats"),
        RequestMethod = "POST",
        Body = JsonConvert.SerializeObject(summary)
      };

      var response = await restClient.SendRequestAsync(request);

      // This is checked before IsSuccessful so that a missing connection is kept apart from a
      // server rejection.
      if (response.IsOffine)
      {
        return OnlineResult.Offline;
      }

      return response.IsSuccessful ? OnlineResult.Success() : OnlineResult.Failed;
    }
  }
}

/*
 * Sends installation information to the auth server as an unauthorized POST and maps the outcome
 * to an online result: offline, success with no payload, or failed. The body is a JSON object
 * built from selected Info fields plus a device id, which is awaited before serialization.
 */
using System;
using System.Threading.Tasks;
using DALSAFEN.Shared.Mobile.Framework.Common.Commands;
using DALSAFEN.Shared.Mobile.Framework.Common.RestClient;
using DALSAFEN.Shared.Mobile.Framework.Common.Services;
using DALSAFEN.Shared.Mobile.Framework.Services;
using Newtonsoft.Json;

namespace DALSAFEN.Shared.Mobile.Framework.CommandHandlers
{
    public class OnlineSaveInstallationInformationCommandHandler :
        IOnlineCommandHandler<ISaveInstallationInformationCommand>
    {
        private readonly IRestClientFactory _restClientFactory;
        private readonly IServiceUriProvider _uriProvider;
        public OnlineSaveInstallationInformationCommandHandler(
            IRestClientFactory restClientFactory,
            IServiceUriProvider uriProvider)
        {
            _restClientFactory = restClientFactory;
            _uriProvider = uriProvider;
        }

        public async Task<IOnlineResult> HandleAsync(ISaveInstallationInformationCommand command)
        {
            // The client is requested without authorization and named after this handler.
            var restClient = _restClientFactory.GetUnauthorizedClient(nameof(OnlineSaveInstallationInformationCommandHandler));
            // The JSON property names are taken from the Info member names, and the device id goes
            // under DeviceId.
            var request = new RestRequest
            {
                RequestMethod = "POST",
                Uri = new Uri(_uriProvider.AuthServer + "/check-version/installation-information"),
                Timeout = TimeSpan.FromSeconds(10),
                Body = JsonConvert.SerializeObject(new
                {
                    command.Info.AppCenterId,
                    command.Info.AnalyticId,
                    command.Info.ApplicationVersion,
                    command.Info.DeviceManufacturer,
                    command.Info.DeviceModel,
                    command.Info.DeviceOsVersion,
                    command.Info.DevicePlatform,
                    command.Info.InstallationDate,
                    command.Info.ProductName,
                    DeviceId = await command.Info.GetDeviceIdAsync()
                })
            };
            var response = await restClient.SendRequestAsync(request);

            // Offline is tested first, so an offline response counts as offline whatever
            // IsSuccessful holds.
            if (response.IsOffine)
            {
                return OnlineResult.Offline;
            }

            // A successful response yields Success with a null payload, since this command returns
            // no data.
            return response.IsSuccessful
                    ? OnlineResult.Success(null)
                    : OnlineResult.Failed;
        }
    }
}

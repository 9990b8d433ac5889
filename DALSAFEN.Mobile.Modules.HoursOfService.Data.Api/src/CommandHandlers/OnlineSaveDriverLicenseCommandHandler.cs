/*
 * Checks a save-driver-license command, turns its license fields into JSON and POSTs them,
 * authorized with the driver's token, to the licenses endpoint on the API server. The response
 * maps to Offline when it reports offline, Success when successful, and Failed otherwise. Input
 * that fails the checks is logged as an error and also returns Failed, with no request sent. The
 * nested SaveLicenseData sets the JSON property names of the body.
 */
using System;
using System.Threading.Tasks;
using Newtonsoft.Json;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Commands;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Models;
using DALSAFEN.Shared.Mobile.Framework.Common.Commands;
using DALSAFEN.Shared.Mobile.Framework.Common.RestClient;
using DALSAFEN.Shared.Mobile.Framework.Common.Services;
using DALSAFEN.Shared.Mobile.Framework.Services;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Data.Api.CommandHandlers
{
    internal class OnlineSaveDriverLicenseCommandHandler : IOnlineCommandHandler<SaveDriverLicenseCommand>
    {
        private readonly IRestClientFactory _restClientFactory;
        private readonly IServiceUriProvider _uriProvider;

        public OnlineSaveDriverLicenseCommandHandler(IRestClientFactory restClientFactory,
            IServiceUriProvider uriProvider)
        {
            _restClientFactory = restClientFactory;
            _uriProvider = uriProvider;
        }

        public async Task<IOnlineResult> HandleAsync(SaveDriverLicenseCommand command)
        {
            // The license type Id must be non-empty and parse as an int; for example "3" gives
            // typeId 3, while "A" fails and goes to the error branch. The license number and the
            // issuing state Id must be non-empty. Expiration is not checked here.
            if (command?.Driver != null && !string.IsNullOrEmpty(command?.DriverLicenseType?.Id) &&
                int.TryParse(command?.DriverLicenseType?.Id, out var driverLicenseTypeId) &&
                !string.IsNullOrEmpty(command?.DriversLicenseNumber) &&
                !string.IsNullOrEmpty(command?.IssuingState?.Id))
            {
                var body = JsonConvert.SerializeObject(new SaveLicenseData
                {
                    TypeId = driverLicenseTypeId,
                    DriverLicenseNumber = command.DriversLicenseNumber,
                    ExpirationDate = (DateTimeOffset)command.Expiration,
                    IssuingState = command.IssuingState.Id,
                    IsCurrent = true
                });
            
                // The client is requested under this handler's name and authorized with the
                // driver's own token.
                var client = _restClientFactory.GetAuthorizedClient(nameof(OnlineSaveDriverLicenseCommandHandler), command.Driver.Token);

                var request = new RestRequest
                {
                    RequestMethod = "POST",
                    Uri = new Uri($"{_uriProvider.ApiServer}/core/licenses"),
                    Body = body
                };

                var response = await client.SendRequestAsync(request);

                // Offline is checked before success, so an offline response returns Offline
                // instead of Failed.
                if (response.IsOffine)
                {
                    return OnlineResult.Offline;
                }

                if (response.IsSuccessful)
                {
                    return OnlineResult.Success();
                }
            }
            else
            {
                Log.Error($"Missing or invalid data in attempted driver license save");
            }

            // Reached both after invalid input and when the response is neither offline nor
            // successful.
            return OnlineResult.Failed;
        }

        /// <summary>
        /// The JsonProperty strings, not the C# property names, decide the payload keys. IsCurrent
        /// is always sent as true.
        /// </summary>
        private class SaveLicenseData
        {
            [JsonProperty("typeId")]
            public int TypeId { get; set; }

            [JsonProperty("number")]
            public string DriverLicenseNumber { get; set; }

            [JsonProperty("state")]
            public string IssuingState { get; set; }

            [JsonProperty("expirationDate")]
            public DateTimeOffset ExpirationDate { get; set; }

            [JsonProperty("isCurrent")]
            public bool IsCurrent { get; set; }
        }
    }
}

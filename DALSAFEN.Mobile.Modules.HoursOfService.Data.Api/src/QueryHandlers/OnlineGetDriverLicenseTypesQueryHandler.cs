/*
 * Fetches the list of driver license types from the core REST API and exposes each one as a
 * display name and id pair. HandleAsync sends an authorized GET request and maps the outcome: an
 * offline result reports Offline, and any other result reports Success.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Newtonsoft.Json;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Models;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Queries;
using DALSAFEN.Shared.Mobile.Framework.Common.Queries;
using DALSAFEN.Shared.Mobile.Framework.Common.RestClient;
using DALSAFEN.Shared.Mobile.Framework.Common.Services;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Data.Api.QueryHandlers
{
    internal class OnlineGetDriverLicenseTypesQueryHandler : IOnlineQueryHandler<GetDriverLicenseTypesQuery, IEnumerable<IHasDisplayNameAndId>>
    {
        private readonly IRestClientFactory _restClientFactory;
        private readonly IServiceUriProvider _uriProvider;

        public OnlineGetDriverLicenseTypesQueryHandler(IRestClientFactory restClientFactory,
            IServiceUriProvider uriProvider)
        {
            _restClientFactory = restClientFactory;
            _uriProvider = uriProvider;
        }

        public async Task<IOnlineResult<IEnumerable<IHasDisplayNameAndId>>> HandleAsync(
            GetDriverLicenseTypesQuery query)
        {
            var client = _restClientFactory.GetAuthorizedClient();
            var request = new RestRequest
            {
                RequestMethod = "GET",
                Uri = new Uri($"{_uriProvider.ApiServer}/core/driver-license-types")
            };

            var result = await client.SendRequestAsync<List<DriverLicenseType>>(request);
            if (result.IsOffine)
            {
                return OnlineResult<IEnumerable<IHasDisplayNameAndId>>.Offline;
            }

            if (result.IsSuccessful)
            {
                return OnlineResult<IEnumerable<IHasDisplayNameAndId>>.Success(result.Result);
            }

            // An unsuccessful response that is not offline is also reported as Success, carrying
            // null instead of the list, so callers can tell it apart only by the null value.
            return OnlineResult<IEnumerable<IHasDisplayNameAndId>>.Success(null);
        }

        private class DriverLicenseType : IHasDisplayNameAndId
        {
            /// <summary>
            /// The JSON name field becomes DisplayName, and id is read into a string property.
            /// </summary>
            [JsonProperty("name")] public string DisplayName { get; set; }

            [JsonProperty("id")] public string Id { get; set; }
        }
    }
}

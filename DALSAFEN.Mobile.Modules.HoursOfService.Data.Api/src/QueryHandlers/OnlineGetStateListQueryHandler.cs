/*
 * Retrieves the list of states from the REST API server and exposes each as a display name and id.
 * HandleAsync builds an authorized GET to the states path under ApiServer and deserializes the
 * body into StateNameAndAbbreviation items. It then turns the response into an Offline, Success or
 * Failed OnlineResult. Exceptions thrown by the client are not caught here and reach the caller.
 */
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
    internal class OnlineGetStateListQueryHandler
        : IOnlineQueryHandler<IGetStateListQuery, IEnumerable<IHasDisplayNameAndId>>
    {
        private readonly IRestClientFactory _restClientFactory;
        private readonly IServiceUriProvider _uriProvider;

        public OnlineGetStateListQueryHandler(IRestClientFactory restClientFactory, IServiceUriProvider uriProvider)
        {
            _restClientFactory = restClientFactory;
            _uriProvider = uriProvider;
        }

        public async Task<IOnlineResult<IEnumerable<IHasDisplayNameAndId>>> HandleAsync(IGetStateListQuery query)
        {
            var client = _restClientFactory.GetAuthorizedClient();
            // ApiServer must form an absolute URI together with the appended path, or the
            // System.Uri constructor throws before any request is sent.
            var request = new RestRequest
            {
                RequestMethod = "GET",
                Uri = new System.Uri($"{_uriProvider.ApiServer}/core/states")
            };

            var response = await client.SendRequestAsync<List<StateNameAndAbbreviation>>(request);

            // Offline is checked first, so an offline response reports Offline whatever its
            // success flag says.
            if (response.IsOffine)
            {
                return OnlineResult<IEnumerable<IHasDisplayNameAndId>>.Offline;
            }
            else if (response.IsSuccessful)
            {
                // The deserialized list is passed through directly, so an empty list from the
                // server is a successful empty result.
                return OnlineResult<IEnumerable<IHasDisplayNameAndId>>.Success(response.Result);
            }
            else
            {
                // A response that is neither offline nor successful is reported as Failed.
                return OnlineResult<IEnumerable<IHasDisplayNameAndId>>.Failed;
            }
        }

        /// <summary>
        /// The API's name becomes DisplayName and its abbreviation becomes Id, so callers key
        /// states by abbreviation.
        /// </summary>
        private class StateNameAndAbbreviation : IHasDisplayNameAndId
        {
            [JsonProperty("name")]
            public string DisplayName { get; set; }
            [JsonProperty("abbreviation")]
            public string Id { get; set; }
        }
    }
}

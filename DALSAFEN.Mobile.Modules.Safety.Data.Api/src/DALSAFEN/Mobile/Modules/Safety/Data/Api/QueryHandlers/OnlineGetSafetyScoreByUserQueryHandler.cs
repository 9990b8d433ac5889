/*
 * Fetches the operator safety scorecard for a date range from the API server. It posts the query's
 * start and end dates as JSON to an authorized REST client, then maps the response onto an online
 * result: Offline, Success carrying the DTO, or Failed with a logged warning.
 */
using System;
using System.Net;
using System.Threading.Tasks;

using DALSAFEN.Mobile.Modules.Safety.Common.Models;
using DALSAFEN.Mobile.Modules.Safety.Common.Queries;
using DALSAFEN.Mobile.Modules.Safety.Data.Api.Dtos;
using DALSAFEN.Shared.Mobile.Framework.Common.Queries;
using DALSAFEN.Shared.Mobile.Framework.Common.RestClient;
using DALSAFEN.Shared.Mobile.Framework.Common.Services;
using DALSAFEN.Shared.Mobile.Framework.Services;

using Newtonsoft.Json;

namespace DALSAFEN.Mobile.Modules.Safety.Data.Api.QueryHandlers
{
    internal class OnlineGetSafetyScoreByUserQueryHandler : IOnlineQueryHandler<IGetSafetyScoreByUserQuery, ICombinedScoreCard>
    {
        private readonly IRestClientFactory _restClientFactory;
        private readonly IServiceUriProvider _uriProvider;

        public OnlineGetSafetyScoreByUserQueryHandler(IRestClientFactory restClientFactory, IServiceUriProvider uriProvider)
        {
            _restClientFactory = restClientFactory;
            _uriProvider = uriProvider;
        }

        public async Task<IOnlineResult<ICombinedScoreCard>> HandleAsync(IGetSafetyScoreByUserQuery query)
        {
            // A new client is taken for each call, so the singleton handler keeps no connection
            // state between calls.
            var restClient = _restClientFactory.GetAuthorizedClient();
            var restRequest = new RestRequest
            {
                RequestMethod = "POST",
                Uri = new Uri($"{_uriProvider.ApiServer}/scorecard/operator-safety-score-card"),
                Body = JsonConvert.SerializeObject(
                        new
                        {
                            startDate = query.StartingOn,
                            endDate = query.EndingOn
                        }
                    )
            };
            var result = await restClient.SendRequestAsync<CombinedScoreDto>(restRequest);

            // Offline is checked first, so a request that never reached the server is not logged
            // as a failure.
            if (result.IsOffine)
                return OnlineResult<ICombinedScoreCard>.Offline;

            // A success status with an empty body still falls through to the Failed path below.
            if (result.IsSuccessful && result.Result != null)
            {
                // Overwrites any deserialized value with the current UTC time, so the timestamp
                // marks when this fetch finished.
                result.Result.LastUpdated_UTC = DateTimeOffset.UtcNow;
                return OnlineResult<ICombinedScoreCard>.Success(result.Result);
            }

            // If the status code is null, GetValueOrDefault logs 0. A 400 response, for example,
            // logs as "400 BadRequest".
            Log.Warning(
                $"Tried to get Score card for {query?.StartingOn} - {query?.EndingOn} from {restRequest.Uri} "
            +   $"but got {(int)(result?.HttpStatusCode).GetValueOrDefault()} {result?.HttpStatusCode}"
            );
            // A 400 gets an extra explanatory warning but still returns Failed like any other
            // error status.
            if (result?.HttpStatusCode == HttpStatusCode.BadRequest)
            {
                Log.Warning("Which indicates no score card is configured for this operator");
            }

            return OnlineResult<ICombinedScoreCard>.Failed;
        }
    }
}

/*
 * Asks the auth server whether the running app version is still allowed. The query's platform,
 * product and version are copied into GetCheckVersionApiRequest and serialized to JSON. That body
 * is POSTed to the check-version endpoint through the client without a bearer token, and the Level
 * in the CheckVersion reply is mapped to an AppVersionStatus. Having no network counts as
 * Supported, and a non-success HTTP response gives a failed result. Any level other than 1, 2 or 3
 * gives NotSupported.
 */
using System;
using System.Threading.Tasks;
using Newtonsoft.Json;
using DALSAFEN.Shared.Mobile.Framework.Common.Models;
using DALSAFEN.Shared.Mobile.Framework.Common.Queries;
using DALSAFEN.Shared.Mobile.Framework.Common.RestClient;
using DALSAFEN.Shared.Mobile.Framework.Common.Security;
using DALSAFEN.Shared.Mobile.Framework.Common.Services;
using DALSAFEN.Shared.Mobile.Framework.Services;

namespace DALSAFEN.Shared.Mobile.Framework.QueryHandlers
{
    internal class OnlineAppVersionStatusQueryHandler : IOnlineQueryHandler<IAppVersionStatusQuery, AppVersionStatus>
    {
        private readonly IRestClientFactory _restClientFactory;
        private readonly IServiceUriProvider _uriProvider;

        public OnlineAppVersionStatusQueryHandler(IRestClientFactory restClientFactory, IServiceUriProvider uriProvider)
        {
            _restClientFactory = restClientFactory;
            _uriProvider = uriProvider;
        }

        public async Task<IOnlineResult<AppVersionStatus>> HandleAsync(IAppVersionStatusQuery query)
        {
            // The unauthorized client is not wrapped in AccessTokenHandler, so no Authorization
            // header is added and no token refresh is triggered.
            var unauthenticated = _restClientFactory.GetUnauthorizedClient();
            var requestData = JsonConvert.SerializeObject(GetCheckVersionApiRequest.FromQuery(query));

            var request = new RestRequest()
            {
                RequestMethod = "POST",
                Uri = new Uri($"{_uriProvider.AuthServer}/check-version"),
                Body = requestData
            };
            Log.Info($"request[{requestData}] uri:[{request.Uri}]");
            var response = await unauthenticated.SendRequestAsync<CheckVersion>(request);

            // With no internet the client returns an offline result without sending anything, and
            // reporting Supported keeps an offline device from being treated as blocked.
            if (response.IsOffine)
            {
                return Common.Queries.OnlineResult<AppVersionStatus>.Success(AppVersionStatus.Supported);
            }

            if (response.IsSuccessful)
            {
                switch (response.Result.Level)
                {
                    case 1: // LevelGreen
                        return OnlineResult<AppVersionStatus>.Success(AppVersionStatus.Supported);
                    case 2: // LevelYellow
                        return OnlineResult<AppVersionStatus>.Success(AppVersionStatus.OutOfDate);
                    case 3: // LevelRed
                        return OnlineResult<AppVersionStatus>.Success(AppVersionStatus.NotSupported);
                    // An unrecognised level such as 0 or 4 breaks out of the switch and reaches
                    // the NotSupported return at the end.
                    default:
                        break;
                }
            }
            else
            {
                // A server that answers with an error status, or a timeout or exception, yields
                // Failed instead of any version status, leaving the decision to the caller.
                return OnlineResult<AppVersionStatus>.Failed;
            }

            return Common.Queries.OnlineResult<AppVersionStatus>.Success(AppVersionStatus.NotSupported);
        }

        /// <summary>
        /// Defines the request body shape. Json.NET writes the public getters, so the private
        /// setters only limit who can change the values after FromQuery.
        /// </summary>
        public class GetCheckVersionApiRequest
        {
            public string Platform { get; private set; }
            public string Product { get; private set; }
            public string VersionNumber { get; private set; }

            public static GetCheckVersionApiRequest FromQuery(IAppVersionStatusQuery query)
            {
                return new GetCheckVersionApiRequest()
                {
                    Platform = query.Platform,
                    Product = query.Product,
                    VersionNumber = query.VersionNumber
                };
            }
        }

        /// <summary>
        /// Holds the reply body. Only Level is read by this handler; Name and Description are
        /// deserialized but not used here.
        /// </summary>
        public class CheckVersion
        {
            public int Level { get; set; }

            public string Name { get; set; }

            public string Description { get; set; }
        }
    }
}

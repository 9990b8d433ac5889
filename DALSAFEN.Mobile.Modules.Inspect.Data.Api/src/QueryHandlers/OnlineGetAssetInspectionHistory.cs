/*
 * Requests all inspections of one asset from a given start date onward and returns the inspections
 * unwrapped from their collection payload. An offline response gives Offline, and any other
 * unsuccessful response gives a success carrying null. The inspections are returned as they came
 * back, with no URL rewriting.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using DALSAFEN.Mobile.Modules.Inspect.Common.Models.Inspections;
using DALSAFEN.Mobile.Modules.Inspect.Common.Queries;
using DALSAFEN.Mobile.Modules.Inspect.Data.Api.DomainModels;
using DALSAFEN.Shared.Mobile.Framework.Common.Queries;
using DALSAFEN.Shared.Mobile.Framework.Common.RestClient;
using DALSAFEN.Shared.Mobile.Framework.Common.Services;

namespace DALSAFEN.Mobile.Modules.Inspect.Data.Api.QueryHandlers
{
    class OnlineGetAssetInspectionHistory : IOnlineQueryHandler<IGetAssetInspectionHistoryQuery, IEnumerable<IInspection>>
    {
        private readonly IRestClientFactory _restClientFactory;
        private readonly IServiceUriProvider _uriProvider;

        public OnlineGetAssetInspectionHistory(IRestClientFactory restClientFactory, IServiceUriProvider uriProvider)
        {
            _restClientFactory = restClientFactory;
            _uriProvider = uriProvider;
        }

        public async Task<IOnlineResult<IEnumerable<IInspection>>> HandleAsync(IGetAssetInspectionHistoryQuery query)
        {
            var restClient = _restClientFactory.GetAuthorizedClient(nameof(OnlineGetAssetInspectionHistory));
            // StartingOn is sent as date only in yyyy-MM-dd form, so any time of day on the query
            // is dropped. PageSize asks for up to 10,000,000 items, so the whole history comes
            // back in a single response with no further page requests.
            var restRequest = new RestRequest { RequestMethod = "GET", Uri = new Uri($"{_uriProvider.ApiServer}" + $"/inspect/inspections?assetId={query.AssetId}&StartingOn={query.StartingOn:yyyy-MM-dd}&PageSize=10000000") };
            var restResult = await restClient.SendRequestAsync<CollectionPayload<DomainInspection>>(restRequest);
            if (restResult.IsOffine)
            {
                return OnlineResult<IEnumerable<IInspection>>.Offline;
            }

            if (!restResult.IsSuccessful)
            {
                return OnlineResult<IEnumerable<IInspection>>.Success(null);
            }

            // Only the payload's Collection is passed on. A successful response with no body would
            // throw here, because Result is used without a null check.
            return OnlineResult<IEnumerable<IInspection>>.Success(restResult.Result.Collection);
        }
    }
}

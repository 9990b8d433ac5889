/*
 * Fetches one asset by id from the in-the-field assets endpoint. An offline response gives
 * Offline, and any other failure gives a success carrying null. On success, the asset's image path
 * is prefixed with the image server address and the asset is stamped with the time it was fetched.
 */
using System;
using System.Threading.Tasks;
using DALSAFEN.Mobile.Modules.Inspect.Common.Queries;
using DALSAFEN.Mobile.Modules.Inspect.Common.Models.Assets;
using DALSAFEN.Shared.Mobile.Framework.Common.Queries;
using DALSAFEN.Shared.Mobile.Framework.Common.RestClient;
using DALSAFEN.Shared.Mobile.Framework.Common.Services;
using DALSAFEN.Shared.Mobile.Framework.Services;
using DALSAFEN.Mobile.Modules.Inspect.Data.Api.DomainModels;

namespace DALSAFEN.Mobile.Modules.Inspect.Data.Api.QueryHandlers
{
    class OnlineGetAssetByIdQueryHandler : IOnlineQueryHandler<IGetAssetByIdQuery, IAsset>
    {
        private readonly IRestClientFactory _restClientFactory;
        private readonly IServiceUriProvider _uriProvider;

        public OnlineGetAssetByIdQueryHandler(IRestClientFactory restClientFactory, IServiceUriProvider uriProvider)
        {
            _restClientFactory = restClientFactory;
            _uriProvider = uriProvider;
        }

        public async Task<IOnlineResult<IAsset>> HandleAsync(IGetAssetByIdQuery query)
        {
            var restClient = _restClientFactory.GetAuthorizedClient(nameof(OnlineGetAssetByIdQueryHandler));
            var restRequest = new RestRequest { RequestMethod = "GET", Uri = new Uri($"{_uriProvider.ApiServer}/inspect/in-the-field/assets/{query.AssetId}") };

            // The response is read as DomainAsset because the properties set below (ImageUrl and
            // Retrieved) are written on that concrete type.
            var restResult = await restClient.SendRequestAsync<DomainAsset>(restRequest);
            if (restResult.IsOffine)
            {
                return OnlineResult<IAsset>.Offline;
            }

            if (restResult.IsSuccessful)
            {
                var result = restResult.Result;
                // A successful response is expected to carry a body, since Result is used here
                // without a null check. An ImageUrl of "/img/7.png" becomes ImageServer followed
                // by "/img/7.png", and a null ImageUrl stays null.
                result.ImageUrl = (result.ImageUrl == null) ? null : $"{_uriProvider.ImageServer}{result.ImageUrl}";
                // DateTimeOffset.Now records the device's local time with its offset.
                result.Retrieved = DateTimeOffset.Now;
                return OnlineResult<IAsset>.Success(result);
            }

            return OnlineResult<IAsset>.Success(null);
        }
    }
}

/*
 * Posts a list of asset ids to the API server and returns the removed asset ids and the new assets
 * from the reply. HandleAsync builds an authorized POST whose body is the JSON-serialized
 * query.AssetIds and reads the reply into SyncAssetsDTO. It then prefixes each new asset's image
 * path with the image server and passes the lists on in a SyncAssets. It reports Offline when the
 * client sees no connection, and Success with data on a good reply. A non-success HTTP reply gives
 * Success(null), and any exception caught on the way gives Failed.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DALSAFEN.Mobile.Modules.Inspect.Common.Models.Assets;
using DALSAFEN.Mobile.Modules.Inspect.Common.Queries;
using DALSAFEN.Shared.Mobile.Framework.Common;
using DALSAFEN.Shared.Mobile.Framework.Common.Queries;
using DALSAFEN.Shared.Mobile.Framework.Common.RestClient;
using DALSAFEN.Shared.Mobile.Framework.Common.Services;
using DALSAFEN.Shared.Mobile.Framework.Services;

namespace DALSAFEN.Mobile.Modules.Inspect.Data.Api.QueryHandlers
{
    internal class OnlineGetSyncAssetsQueryHandler : IOnlineQueryHandler<IGetSyncAssetsQuery, ISyncAssets<IAsset>>
    {
        private readonly IRestClientFactory _restClientFactory;
        private readonly IServiceUriProvider _uriProvider;

        /// <summary>
        /// Result given to callers. It reuses the DTO's sequences as they are, so NewAssets yields
        /// the nested DomainAsset objects typed as IAsset.
        /// </summary>
        internal class SyncAssets : ISyncAssets<IAsset>
        {
            public IEnumerable<int> RemovedAssets { get; set; }
            public IEnumerable<IAsset> NewAssets { get; set; }
        }

        /// <summary>
        /// Shape of the reply body. NewAssets uses the concrete nested DomainAsset rather than
        /// IAsset, which gives the reply a class type to fill.
        /// </summary>
        internal class SyncAssetsDTO
        {
            public IEnumerable<int> RemovedAssets { get; set; }
            public IEnumerable<DomainAsset> NewAssets { get; set; }
        }

        /// <summary>
        /// SyncAssetsDTO's DomainAsset resolves to this nested class, and its properties match
        /// IAsset one for one.
        /// </summary>
        internal class DomainAsset : IAsset
        {
            public int Id { get; set; }
            public Guid CoreAssetId { get; set; }
            public string Name { get; set; }
            public string Description { get; set; }
            public string ImageUrl { get; set; }
            public string BranchText { get; set; }
            public string VIN { get; set; }
            public string Plate { get; set; }
            public DateTimeOffset Retrieved { get; set; }
            public double? Odometer { get; set; }
            public double? EngineHours { get; set; }
            public string SerialNumber { get; set; }
        }

        public OnlineGetSyncAssetsQueryHandler(IRestClientFactory restClientFactory, IServiceUriProvider uriProvider)
        {
            _restClientFactory = restClientFactory;
            _uriProvider = uriProvider;
        }

        public async Task<IOnlineResult<ISyncAssets<IAsset>>> HandleAsync(IGetSyncAssetsQuery query)
        {
            try
            {
                Log.Verbose("OnlineGetSyncAssetsQueryHandler.HandleAsync() starting");

                var client = _restClientFactory.GetAuthorizedClient(nameof(OnlineGetSyncAssetsQueryHandler));

                var request = new RestRequest
                {
                    RequestMethod = "POST",
                    Uri = new Uri(_uriProvider.ApiServer + "/inspect/in-the-field/assets/confirm-asset-list"),
                    Body = JsonConvert.SerializeObject(query.AssetIds)
                };

                var result = await client.SendRequestAsync<SyncAssetsDTO>(request);

                // Checked before IsSuccessful, so a missing connection is reported as Offline
                // rather than as an unsuccessful reply.
                if (result.IsOffine)
                {
                    Log.Verbose("OnlineGetSyncAssetsQueryHandler.HandleAsync() ending, offline");
                    return OnlineResult<ISyncAssets<IAsset>>.Offline;
                }

                if (result.IsSuccessful)
                {
                    Log.Verbose("OnlineGetSyncAssetsQueryHandler.HandleAsync() successful");

                    // We need to tack the ImageServer onto the ImageUrl, if any
                    result.Result?.NewAssets
                        .ToList()
                        .ForEach(asset => asset.ImageUrl = asset.ImageUrl == null ? null : _uriProvider.ImageServer + asset.ImageUrl);

                    // ToList above copies only references, so ForEach changed the asset objects
                    // that NewAssets yields. For example, an ImageUrl of "/a/1.png" now reads as
                    // the ImageServer value followed by "/a/1.png", while a null ImageUrl stays
                    // null.
                    var syncAssets = new SyncAssets
                    {
                        RemovedAssets = result.Result.RemovedAssets,
                        NewAssets = result.Result.NewAssets
                    };

                    // The null-conditional counts log as blank when either list is null.
                    Log.Verbose($"OnlineGetSyncAssetsQueryHandler.HandleAsync() ending, successful: {syncAssets.RemovedAssets?.Count()} assets removed, {syncAssets.NewAssets?.Count()} added");
                    return OnlineResult<ISyncAssets<IAsset>>.Success(syncAssets);
                }
                else
                {
                    // A non-success status is logged at Info and then falls through to the
                    // unsuccessful return below.
                    Log.Info($"OnlineGetSyncAssetsQueryHandler.HandleAsync() result: HTTP {result.HttpStatusCode}, {result}");
                }

                Log.Verbose("OnlineGetSyncAssetsQueryHandler.HandleAsync() ending, unsuccessful");
                // A non-success reply still returns Success, with null data. This keeps it apart
                // from Failed, which comes only from a caught exception, and from Offline.
                return OnlineResult<ISyncAssets<IAsset>>.Success(null);
            }
            catch (Exception x)
            {
                // Any exception from building, sending or reading the request is logged here and
                // turned into Failed below.
                Log.Error(x, "While downloading asset list");
            }

            Log.Verbose("OnlineGetSyncAssetsQueryHandler.HandleAsync() ending with error");
            return OnlineResult<ISyncAssets<IAsset>>.Failed;
        }
    }
}

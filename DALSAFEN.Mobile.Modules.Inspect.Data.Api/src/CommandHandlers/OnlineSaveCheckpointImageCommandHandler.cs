/*
 * Uploads the image attached to one checkpoint to the API server and turns the outcome into an
 * online result. HandleAsync first checks that there is a local image filename. It builds the
 * upload URI from the inspection and component server IDs and the file's bare name, then reads the
 * bytes through the image storage service. Empty bytes are skipped but still count as success.
 * Otherwise the bytes are posted: offline ends as Offline, success logs the throughput, a 404 ends
 * as a success that carries the status, and anything else ends as Failed.
 */
using System;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using Newtonsoft.Json;
using DALSAFEN.Mobile.Modules.Inspect.Data.Api.DomainModels;
using DALSAFEN.Mobile.Modules.Inspect.Common.Commands;
using DALSAFEN.Mobile.Modules.Inspect.Common.Services.Images;
using DALSAFEN.Shared.Mobile.Framework.Common.Commands;
using DALSAFEN.Shared.Mobile.Framework.Common.RestClient;
using DALSAFEN.Shared.Mobile.Framework.Common.Services;
using DALSAFEN.Shared.Mobile.Framework.Services;

namespace DALSAFEN.Mobile.Modules.Inspect.Data.Api.CommandHandlers
{
    internal class OnlineSaveCheckpointImageCommandHandler : IOnlineCommandHandler<ISaveCheckpointImageCommand>
    {
        private readonly IRestClientFactory _restClientFactory;
        private readonly IServiceUriProvider _uriProvider;
        private readonly IImageStorageService _imageStorageService;
        public OnlineSaveCheckpointImageCommandHandler(IRestClientFactory restClientFactory, IServiceUriProvider uriProvider
            , IImageStorageService imageStorageService)
        {
            _restClientFactory = restClientFactory;
            _uriProvider = uriProvider;
            _imageStorageService = imageStorageService;
        }

        public async Task<IOnlineResult> HandleAsync(ISaveCheckpointImageCommand command)
        {
            // A checkpoint with no image has nothing to upload, so it succeeds at once with no
            // payload.
            if (command.LocalImageFilename == null)
                return OnlineResult.Success(null);

            var restClient = _restClientFactory.GetAuthorizedClient("OnlineSaveCheckpointImageCommandHandler");

            // Only the name part of the path is sent, e.g. "/images/x.jpg" becomes "x.jpg"; the
            // inspection upload sends the same bare name as the checkpoint value.
            var filename = Path.GetFileName(command.LocalImageFilename);
            var uri = new Uri($"{_uriProvider.ApiServer}/inspect/inspections/{command.InspectionServerId}/components/{command.ComponentServerId}/uploads/{filename}");
            Log.Info($"uri=[{uri}]");

            var imageBytes = _imageStorageService.GetImageBytes(command.LocalImageFilename);
            // Set to 1 only when the image is empty, so the final return gives Success(1) for that
            // case.
            int forceEarlyReturn = 0;
            if (imageBytes == null || imageBytes.Length == 0)
            {
                Log.Info(filename + " was empty, skipping upload");
                forceEarlyReturn = 1;
            }
            else
            {
              var uploadStart = DateTime.UtcNow;
              var postResult = await restClient.PostNewItemAsBytesWithResultAsync(uri, imageBytes);
              var uploadEnd = DateTime.UtcNow;
              
              // A null post result is handled the same as being offline.
              if (postResult == null || postResult.IsOffine)
                return OnlineResult.Offline;
            
              if (postResult.IsSuccessful)
              {
                var uploadDuration = uploadEnd - uploadStart;
                // Bits sent divided by seconds, then by a million: 2,000,000 bytes in 4 s gives
                // 16,000,000 / 4 / 1,000,000 = 4.0 Mbps.
                double megaBitsPerSecond = (imageBytes.Length * 8) / uploadDuration.TotalSeconds / 1000000;
                string sizeString = $"{imageBytes.Length / 1000.0:0.0} KB";
                // Sizes use decimal units, e.g. 2,500,000 bytes prints as "2.5 MB" and 500,000
                // bytes as "500.0 KB".
                if (imageBytes.Length > 1000000)
                {
                  sizeString = $"{imageBytes.Length / 1000000.0:0.0} MB";
                }
                string durationString = $"{uploadDuration.TotalSeconds:0.0} seconds";
                if (uploadDuration > TimeSpan.FromMinutes(1))
                {
                  durationString = $"{uploadDuration.TotalMinutes:0.0} minutes";
                }

                Log.Info($"Uploading {filename} took {durationString} to upload {sizeString} at {megaBitsPerSecond:0.0} Mbps");
                return OnlineResult.Success(null);
              }

              if (postResult.HttpStatusCode == HttpStatusCode.NotFound)
              {
                Log.Warning($"OnlineSaveCheckpointImageCommandHandler - Failed to upload {command.LocalImageFilename} for "
                            + $"inspection {command.InspectionServerId} and component {command.ComponentServerId}");
                // A 404 is returned as a success that carries HttpStatusCode.NotFound, not as a
                // failure.
                return OnlineResult.Success(HttpStatusCode.NotFound);
              }
              
              return OnlineResult.Failed;
            }
            // Only the empty-image path reaches here, because the upload branch returns on every
            // path.
            return
              forceEarlyReturn == 1
                ? OnlineResult.Success(forceEarlyReturn)
                : OnlineResult.Failed;
        }
    }
}

/*
 * Fetches the unverified inspection for one asset and form template and turns the relative image
 * paths in it into full image-server URLs. HandleAsync sends an authorized GET with NotFound
 * listed as an allowed status and reads the body into DomainInspection. It returns Offline,
 * Success(null) for a non-success reply, or Success with the inspection after rewriting the URLs
 * on each DomainComponent and its checkpoints. It has no try/catch, so exceptions reach the
 * caller.
 */
using System;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using DALSAFEN.Mobile.Modules.Inspect.Common.Models.Inspections;
using DALSAFEN.Mobile.Modules.Inspect.Common.Queries;
using DALSAFEN.Mobile.Modules.Inspect.Data.Api.DomainModels;
using DALSAFEN.Shared.Mobile.Framework.Common;
using DALSAFEN.Shared.Mobile.Framework.Common.Queries;
using DALSAFEN.Shared.Mobile.Framework.Common.RestClient;
using DALSAFEN.Shared.Mobile.Framework.Common.Services;

namespace DALSAFEN.Mobile.Modules.Inspect.Data.Api.QueryHandlers
{
    internal class OnlineGetUnverifiedInspectionQueryHandler : IOnlineQueryHandler<IGetUnverifiedInspectionQuery, IInspection>
    {
        private readonly IRestClientFactory _restClientFactory;
        private readonly IServiceUriProvider _uriProvider;

        public OnlineGetUnverifiedInspectionQueryHandler(IRestClientFactory restClientFactory, IServiceUriProvider uriProvider)
        {
            _restClientFactory = restClientFactory;
            _uriProvider = uriProvider;
        }

        public async Task<IOnlineResult<IInspection>> HandleAsync(IGetUnverifiedInspectionQuery query)
        {
            var client = _restClientFactory.GetAuthorizedClient(nameof(OnlineGetUnverifiedInspectionQueryHandler));

            var request = new RestRequest
            {
                RequestMethod = "GET",
                Uri = new Uri($"{_uriProvider.ApiServer}/inspect/assets/{query.AssetId}/inspections/unverified?formTemplateId={query.FormTemplateId}"),
                AllowedStatusCodes = new[] { HttpStatusCode.NotFound }
            };

            var result = await client.SendRequestAsync<DomainInspection>(request);

            if (result.IsOffine)
            {
                return OnlineResult<IInspection>.Offline;
            }

            // A non-success reply returns Success(null), the same result as a successful reply
            // with no body.
            if (!result.IsSuccessful)
            {
                return OnlineResult<IInspection>.Success(null);
            }

            // We need to tack the ImageServer onto the various image URLs, if any
            foreach (var component in result.Result?.Components ?? Enumerable.Empty<IInspectionComponent>())
            {
                // Components that are not DomainComponent keep their URLs unchanged.
                if (component is DomainComponent x)
                {
                    x.MechanicSignatureUrl = x.MechanicSignatureUrl == null ? null : _uriProvider.ImageServer + x.MechanicSignatureUrl;
                    x.IconUrl = x.IconUrl == null ? null : _uriProvider.ImageServer + x.IconUrl;

                    // Each checkpoint is cast to DomainCheckpoint, which matches the converter on
                    // DomainComponent.Checkpoints. ServerImageUrl is ImageServer plus Value only
                    // for image-type checkpoints with a non-null Value. Any other checkpoint gets
                    // null, so a text checkpoint with Value "ok" ends with a null ServerImageUrl.
                    x.Checkpoints
                        .Cast<DomainCheckpoint>()
                        .ToList()
                        .ForEach(chkpt => chkpt.ServerImageUrl = chkpt.Type.IsImageType ? (chkpt.Value == null ? null : _uriProvider.ImageServer + chkpt.Value) : null);
                }
            }

            return OnlineResult<IInspection>.Success(result.Result);
        }
    }
}

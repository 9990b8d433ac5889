/*
 * Fetches one inspection by id from the API server with an authorized REST client and returns it
 * inside an online result. An offline response gives the Offline result. Any other unsuccessful
 * response gives a success that carries null, so callers see the same thing as when no inspection
 * exists. On success, each component's icon path and each image-type checkpoint's value are
 * prefixed with the image server address. The inspection object that came back is changed in place
 * and then returned.
 */
using System;
using System.Linq;
using System.Threading.Tasks;

using DALSAFEN.Mobile.Modules.Inspect.Common.Models.Inspections;
using DALSAFEN.Mobile.Modules.Inspect.Common.Queries;
using DALSAFEN.Mobile.Modules.Inspect.Data.Api.DomainModels;
using DALSAFEN.Shared.Mobile.Framework.Common.Queries;
using DALSAFEN.Shared.Mobile.Framework.Common.RestClient;
using DALSAFEN.Shared.Mobile.Framework.Common.Services;

namespace DALSAFEN.Mobile.Modules.Inspect.Data.Api
{
    public class OnlineGetInspectionDetailsQueryHandler : IOnlineQueryHandler<IGetInspectionDetailsQuery, Common.Models.Inspections.IInspection>
    {
        private readonly IRestClientFactory _restClientFactory;
        private readonly IServiceUriProvider _uriProvider;

        public OnlineGetInspectionDetailsQueryHandler(IRestClientFactory restClientFactory, IServiceUriProvider uriProvider)
        {
            _restClientFactory = restClientFactory;
            _uriProvider = uriProvider;
        }

        public async Task<IOnlineResult<Common.Models.Inspections.IInspection>> HandleAsync(IGetInspectionDetailsQuery query)
        {
            var restClient = _restClientFactory.GetAuthorizedClient(nameof(OnlineGetInspectionDetailsQueryHandler));
            // The URL is the ApiServer value followed by /inspect/inspections/ and the inspection
            // id as the last path segment.
            var restRequest = new RestRequest { RequestMethod = "GET", Uri = new Uri($"{_uriProvider.ApiServer}/inspect/inspections/{query.InspectionId}") };
            var restResult = await restClient.SendRequestAsync<DomainInspection>(restRequest);
            if (restResult.IsOffine)
            {
                return OnlineResult<Common.Models.Inspections.IInspection>.Offline;
            }

            if (!restResult.IsSuccessful)
            {
                return OnlineResult<Common.Models.Inspections.IInspection>.Success(null);
            }

            // Need to add on server portion to  URL that served results need
            // cast reauired to access .Checkpoints.
            foreach (var compo in restResult.Result?.Components ?? Enumerable.Empty<IInspectionComponent>())
            {
                // Only DomainComponent instances get their URLs rewritten; any other
                // IInspectionComponent is returned unchanged.
                if (compo is DomainComponent component)
                {
                    component.IconUrl = (component.IconUrl == null) ? null : $"{_uriProvider.ImageServer}{component.IconUrl}";
                    // Cast throws InvalidCastException as soon as it meets a checkpoint that is
                    // not a DomainCheckpoint. ToList is needed here because ForEach is defined on
                    // List, not on IEnumerable.
                    component.Checkpoints.Cast<DomainCheckpoint>().ToList().ForEach((chkpt) =>
                    {
                        // ServerImageUrl is filled only for image-type checkpoints with a value: a
                        // Value of "/a.png" becomes ImageServer + "/a.png". Every other checkpoint
                        // gets null, overwriting anything set before, and Value itself is left as
                        // it was.
                        chkpt.ServerImageUrl = (chkpt.Type.IsImageType) ? ((chkpt.Value == null) ? null : $"{_uriProvider.ImageServer}{chkpt.Value}") : null;
                    });
                }
            }

            return OnlineResult<Common.Models.Inspections.IInspection>.Success(restResult.Result);
        }
    }
}

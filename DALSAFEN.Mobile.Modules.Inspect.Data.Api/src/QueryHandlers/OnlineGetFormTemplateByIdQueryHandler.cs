/*
 * Fetches one form template by id and prefixes each component's icon path with the image server
 * address. Unlike the asset and inspection handlers, a non-offline failure returns Failed rather
 * than a success carrying null. OnlineGetFormTemplatesQueryHandler calls this handler once for
 * every template in an asset's list.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using DALSAFEN.Mobile.Modules.Inspect.Common.Models.FormTemplates;
using DALSAFEN.Mobile.Modules.Inspect.Common.Queries;
using DALSAFEN.Mobile.Modules.Inspect.Data.Api.Dtos;
using DALSAFEN.Shared.Mobile.Framework.Common.Queries;
using DALSAFEN.Shared.Mobile.Framework.Common.RestClient;
using DALSAFEN.Shared.Mobile.Framework.Common.Services;
using DALSAFEN.Shared.Mobile.Framework.Services;

namespace DALSAFEN.Mobile.Modules.Inspect.Data.Api.QueryHandlers
{
    class OnlineGetFormTemplateByIdQueryHandler : IOnlineQueryHandler<GetFormTemplateByIdQuery, IFormTemplate>
    {
        private readonly IRestClientFactory _restClientFactory;
        private readonly IServiceUriProvider _uriProvider;

        public OnlineGetFormTemplateByIdQueryHandler(IRestClientFactory restClientFactory, IServiceUriProvider uriProvider)
        {
            _restClientFactory = restClientFactory;
            _uriProvider = uriProvider;
        }

        public async Task<IOnlineResult<IFormTemplate>> HandleAsync(GetFormTemplateByIdQuery query)
        {
            // The client is requested under the list handler's name, the same key
            // OnlineGetFormTemplatesQueryHandler passes to the factory.
            var restClient = _restClientFactory.GetAuthorizedClient(nameof(OnlineGetFormTemplatesQueryHandler));
            var restRequest = new RestRequest { RequestMethod = "GET", Uri = new Uri($"{_uriProvider.ApiServer}/inspect/form-templates/{query.FormTemplateId}") };
            var restResult = await restClient.SendRequestAsync<DomainFormTemplateDto>(restRequest);
            if (restResult.IsOffine)
            {
                return OnlineResult<IFormTemplate>.Offline;
            }

            if (!restResult.IsSuccessful)
            {
                return OnlineResult<IFormTemplate>.Failed;
            }
            if (restResult.IsSuccessful)
            {
                var formDto = restResult.Result;
                // The null-conditional chain skips the rewrite when the template or its Components
                // is null. Cast throws if any component is not a DomainFormComponentDto.
                formDto?.Components?.Cast<DomainFormComponentDto>()?.ToList()?.ForEach(comp =>
                {
                    // An IconUrl of "/icons/x.png" becomes ImageServer followed by "/icons/x.png",
                    // and a null IconUrl stays null.
                    comp.IconUrl = (comp.IconUrl == null) ? null : $"{_uriProvider.ImageServer}{comp.IconUrl}";
                });
            }

            // The same DTO, changed in place, is returned. It can be null if the successful
            // response had no body.
            return OnlineResult<IFormTemplate>.Success(restResult.Result);
        }
    }
}

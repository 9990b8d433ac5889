/*
 * Builds the list of form templates for one asset in two stages. First it requests the asset's
 * template dictionary. Unless SkipComponents is set, it then fetches each template again by id
 * through the injected single-template handler to get its components. Going offline at either
 * stage turns the whole result into Offline. A failed dictionary request returns Failed.
 * Individual templates that fail are left out of the list.
 */
using System;
using System.Collections.Generic;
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
    internal class OnlineGetFormTemplatesQueryHandler : IOnlineQueryHandler<IGetFormTemplatesQuery, IEnumerable<IFormTemplate>>
    {
        private readonly IRestClientFactory _restClientFactory;
        private readonly IServiceUriProvider _uriProvider;
        /// <summary>
        /// This handler is called once per dictionary entry, so it must be able to handle several
        /// calls in a row.
        /// </summary>
        private readonly IOnlineQueryHandler<GetFormTemplateByIdQuery, IFormTemplate> _templateQueryHandler;

        public OnlineGetFormTemplatesQueryHandler(IRestClientFactory restClientFactory, IServiceUriProvider uriProvider, IOnlineQueryHandler<GetFormTemplateByIdQuery, IFormTemplate> templateQueryHandler)
        {
            _restClientFactory = restClientFactory;
            _uriProvider = uriProvider;
            _templateQueryHandler = templateQueryHandler;
        }

        public async Task<IOnlineResult<IEnumerable<IFormTemplate>>> HandleAsync(IGetFormTemplatesQuery query)
        {
            // Download simple set - forms only
            var templatesList = new List<IFormTemplate>();
            var restClient = _restClientFactory.GetAuthorizedClient(nameof(OnlineGetFormTemplatesQueryHandler));
            // Only the dictionary endpoint is called here. The full templates come from the by-id
            // handler below.
            var restRequest = new RestRequest { RequestMethod = "GET", Uri = new Uri($"{_uriProvider.ApiServer}/inspect/assets/{query.AssetId}/form-templates/dictionary") };
            var restResult = await restClient.SendRequestAsync<List<DomainFormTemplateDto>>(restRequest);
            if (restResult.IsOffine)
            {
                return OnlineResult<IEnumerable<IFormTemplate>>.Offline;
            }

            if (!restResult.IsSuccessful)
            {
                return OnlineResult<IEnumerable<IFormTemplate>>.Failed;
            }

            // A successful response with no body becomes an empty sequence, which leads to a
            // successful empty result.
            var dtoResults = restResult.Result ?? Enumerable.Empty<DomainFormTemplateDto>();
            if (query.SkipComponents)
            {
                // With SkipComponents set, the dictionary DTOs are returned as they came back,
                // without the icon URL rewriting that the by-id handler does.
                return OnlineResult<IEnumerable<IFormTemplate>>.Success(dtoResults);
            }

            // Download components for each form type
            foreach (var formTemplate in dtoResults)
            {
                // A null entry or a missing Id becomes 0 through the null-coalescing operator, and
                // 0 is treated as "no id".
                var getFormTemplateByIdQuery = new GetFormTemplateByIdQuery { FormTemplateId = formTemplate?.Id ?? 0 };
                if (getFormTemplateByIdQuery.FormTemplateId != 0)
                {
                    // The requests run one after another, so N templates cost 1 + N requests.
                    var templateResult = await _templateQueryHandler.HandleAsync(getFormTemplateByIdQuery);
                    if (templateResult.IsOffine)
                    {
                        // Going offline partway through discards the templates already fetched,
                        // because Offline is returned instead of a partial list.
                        return OnlineResult<IEnumerable<IFormTemplate>>.Offline;
                    }
                    // A failed fetch is left out, so one template that fails does not stop the
                    // others from being saved.
                    if (templateResult.Result != null)
                        templatesList.Add(templateResult.Result);
                }
                else
                {
                    Log.Warning($"Inspection Form Template for asset {query.AssetId} had ID 0, skipped download");
                }
            }

            // The list keeps dictionary order without the skipped or failed entries. For example,
            // dictionary ids 3, 0 and 5, where 5 fails, give a list holding only template 3.
            return OnlineResult<IEnumerable<IFormTemplate>>.Success(templatesList);
        }
    }
}

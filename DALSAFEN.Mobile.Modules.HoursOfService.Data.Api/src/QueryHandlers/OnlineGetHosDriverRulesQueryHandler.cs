/*
 * Loads the operator's current hours-of-service rule set from the GraphQL endpoint and maps it
 * into the module's rule-set model. HandleAsync sends an embedded query with no variables and
 * checks the response for GraphQL errors. It then maps the returned HosRuleSetDto to
 * HosRuleSetBase with AutoMapper and stamps the result with the driver's id. Any exception, for
 * example from a missing response body or a null Driver, is logged and reported as Failed.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using AutoMapper;
using GraphQL;
using Newtonsoft.Json;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Models;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Queries;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Services;
using DALSAFEN.Mobile.Modules.HoursOfService.Data.Api.Dtos;
using DALSAFEN.Shared.Mobile.Framework.Common.Queries;
using DALSAFEN.Shared.Mobile.Framework.GraphQL;
using DALSAFEN.Shared.Mobile.Framework.Services;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Data.Api.QueryHandlers
{
    internal class OnlineGetHosDriverRulesQueryHandler : IOnlineQueryHandler<GetHosRuleByDriverQuery, IHosRuleSetWithInspectionTemplateIds>
    {
        private readonly IGraphQLClientFactory _graphClientFactory;
        private readonly IHosGraphQLEndpointProvider endpointProvider;
        private readonly IMapper _mapper;

        public OnlineGetHosDriverRulesQueryHandler(IGraphQLClientFactory graphClientFactory, IHosGraphQLEndpointProvider uriProvider, IMapper mapper)
        {
            _graphClientFactory = graphClientFactory;
            endpointProvider = uriProvider;
            _mapper = mapper;
        }

        public async Task<IOnlineResult<IHosRuleSetWithInspectionTemplateIds>> HandleAsync(GetHosRuleByDriverQuery query)
        {
            try
            {
                var client = _graphClientFactory.GetClient(endpointProvider.HosOperatorEndpoint);

                // No Variables are set, so the request carries no driver id; the driver only
                // enters the result through OperatorId below.
                var request = new GraphQLRequest
                {
                    Query = GraphQLFileHelper.GetQueryFromEmbeddedResource("GetCurrentOperationRuleForOperator")
                };

                var response = await client.SendQueryAsync<ResponseDto>(request);

                if (response.Errors?.Any() ?? false)
                {
                    response.LogGraphErrors();
                    return OnlineResult<IHosRuleSetWithInspectionTemplateIds>.Failed;
                }

                var mappedRuleSet = _mapper.Map<HosRuleSetDto, HosRuleSetBase>(response.Data.RuleSet);

                // A null mapping result skips the OperatorId step and is still returned as
                // Success, not Failed.
                if (mappedRuleSet != null)
                {
                    // OperatorId comes from the requesting query's driver, not from the response,
                    // so it always reflects who asked.
                    mappedRuleSet.OperatorId = query.Driver.Id;
                }

                return OnlineResult<IHosRuleSetWithInspectionTemplateIds>.Success(mappedRuleSet);

            }
            catch (Exception e)
            {
                Log.Error(e, "Error when retrieving ruleset");
                return OnlineResult<IHosRuleSetWithInspectionTemplateIds>.Failed;
            }
        }

        private class ResponseDto
        {
            [JsonProperty("GetCurrentOperationRuleForOperator")]
            public HosRuleSetDto RuleSet { get; set; }
        }
    }
}

/*
 * Fetches one page of motor carriers, with their vehicles, from the GraphQL endpoint for
 * OnlineBaseGetPaginatedQueryHandler. GetPage sends an embedded query whose only variables are
 * paging values. It then walks each carrier's vehicles, linking them back to their carrier and
 * mapping any per-vehicle rule-set override into the module's rule model. The page is returned
 * afterwards. GraphQL errors and exceptions are logged and returned as Failed.
 */
using System;
using System.Collections.Generic;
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
    internal class OnlineGetMotorCarrierListQueryHandler
        : OnlineBaseGetPaginatedQueryHandler<PagedResponseDto<MotorCarrierDto>, MotorCarrierDto, IGetMotorCarrierListQuery, IMotorCarrierWithAssets>,
            IOnlineQueryHandler<IGetMotorCarrierListQuery, IEnumerable<IMotorCarrierWithAssets>>
    {
        private readonly IGraphQLClientFactory _graphQLClientFactory;
        private readonly IHosGraphQLEndpointProvider _endpointProvider;
        private readonly IMapper _mapper;

        public OnlineGetMotorCarrierListQueryHandler(IGraphQLClientFactory graphQLClientFactory, IHosGraphQLEndpointProvider endpointProvider, IMapper mapper) : base(mapper)
        {
            _graphQLClientFactory = graphQLClientFactory;
            _endpointProvider = endpointProvider;
            _mapper = mapper;
        }

        public override async Task<IOnlineResult<IPaginatedQueryResponseDto<MotorCarrierDto>>> GetPage(IGetMotorCarrierListQuery query, int pageIndex)
        {
            try
            {
                var client = _graphQLClientFactory.GetClient(_endpointProvider.HosOperatorEndpoint);

                // None of the query object's fields are sent; for example, pageIndex 2 sends only
                // PageNumber 2 and PageSize 100.
                var request = new GraphQLRequest
                {
                    Query = GraphQLFileHelper.GetQueryFromEmbeddedResource("GetMotorCarriersPage"),
                    Variables = new PageInfoInputDto { PageNumber = pageIndex, PageSize = 100 }
                };

                var graphQLResult = await client.SendQueryAsync<Response>(request);

                if (graphQLResult.Errors?.Any() ?? false)
                {
                    graphQLResult.LogGraphErrors();
                    return OnlineResult<IPaginatedQueryResponseDto<MotorCarrierDto>>.Failed;
                }

                // Missing data, page or collection becomes an empty sequence so the loops do
                // nothing, while the page object below is returned as is, possibly null.
                var carriers = graphQLResult?.Data?.MotorCarriersPage?.Collection ?? Enumerable.Empty<MotorCarrierDto>();

                // The DTOs are changed in place, so the page returned below already carries the
                // carrier ids and mapped rules.
                foreach (var carrier in carriers)
                {
                    // Null carriers and carriers without assets contribute nothing, thanks to the
                    // null-conditional and the empty fallback.
                    foreach (var item in carrier?.DtoAssets ?? Enumerable.Empty<MotorCarrierVehicleDto>())
                    {
                        // Example: a carrier with Id 7 and two assets ends with both assets'
                        // MotorCarrierId set to 7.
                        item.MotorCarrierId = carrier.Id;

                        // Vehicles without an override keep whatever AssetRules they were
                        // deserialized with.
                        if (item.CurrentAssetRulesetOverride != null)
                        {
                            item.AssetRules = _mapper.Map<HosRuleSetDto, HosRuleSetBase>(item.CurrentAssetRulesetOverride?.OperationRule);
                        }
                    }
                }

                return OnlineResult<IPaginatedQueryResponseDto<MotorCarrierDto>>.Success(graphQLResult?.Data?.MotorCarriersPage);
            }
            catch (Exception e)
            {
                Log.Error(e, "Error when retrieving motor carriers");
                return OnlineResult<IPaginatedQueryResponseDto<MotorCarrierDto>>.Failed;
            }
        }

        internal class Response
        {
            [JsonProperty("motorCarriersPage")]
            public PagedResponseDto<MotorCarrierDto> MotorCarriersPage { get; set; }
        }
    }
}

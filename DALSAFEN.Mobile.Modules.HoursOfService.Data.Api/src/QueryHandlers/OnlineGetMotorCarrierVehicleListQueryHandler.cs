/*
 * Fetches every vehicle of one motor carrier in a single, unpaged GraphQL call. HandleAsync sends
 * the query object itself as the variables and reads the carrier's assets from the response. It
 * tags each vehicle with the requested carrier id and maps any rule-set override into AssetRules.
 * The same DTO instances are then returned as the result. GraphQL errors and exceptions are logged
 * and reported as Failed.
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
    internal class OnlineGetMotorCarrierVehicleListQueryHandler
        : IOnlineQueryHandler<IGetMotorCarrierVehiclesQuery, IEnumerable<IMotorCarrierVehicleWithRules>>
    {
        private readonly IGraphQLClientFactory _graphQLClientFactory;
        private readonly IHosGraphQLEndpointProvider _endpointProvider;
        private readonly IMapper _mapper;

        public OnlineGetMotorCarrierVehicleListQueryHandler(IGraphQLClientFactory graphQLClientFactory, IHosGraphQLEndpointProvider endpointProvider, IMapper mapper)
        {
            _graphQLClientFactory = graphQLClientFactory;
            _endpointProvider = endpointProvider;
            _mapper = mapper;
        }

        public async Task<IOnlineResult<IEnumerable<IMotorCarrierVehicleWithRules>>> HandleAsync(IGetMotorCarrierVehiclesQuery query)
        {
            try
            {
                var client = _graphQLClientFactory.GetClient(_endpointProvider.HosOperatorEndpoint);

                // The whole query object is serialized as the variables, so its property names
                // must match what the embedded GetMotorCarrierVehicles query expects.
                var request = new GraphQLRequest
                {
                    Query = GraphQLFileHelper.GetQueryFromEmbeddedResource("GetMotorCarrierVehicles"),
                    Variables = query
                };

                var graphQLResult = await client.SendQueryAsync<Response>(request);

                if (graphQLResult.Errors?.Any() ?? false)
                {
                    graphQLResult.LogGraphErrors();
                    return OnlineResult<IEnumerable<IMotorCarrierVehicleWithRules>>.Failed;
                }

                // A missing carrier or asset list becomes an empty sequence, so the result is
                // Success with no vehicles rather than Failed.
                var vehicles = graphQLResult?.Data?.MotorCarrier?.Assets ?? Enumerable.Empty<MotorCarrierVehicleDto>();

                foreach (var item in vehicles)
                {
                    // The id comes from the request, not from the response: a query for carrier 12
                    // tags every returned vehicle with 12.
                    item.MotorCarrierId = query.MotorCarrierId;

                    // Only vehicles with an override get AssetRules replaced by the mapped
                    // OperationRule; the others keep their deserialized value.
                    if (item.CurrentAssetRulesetOverride != null)
                    {
                        item.AssetRules = _mapper.Map<HosRuleSetDto, HosRuleSetBase>(item.CurrentAssetRulesetOverride?.OperationRule);
                    }
                }

                // vehicles is the deserialized sequence itself, so the changes made in the loop
                // are what the caller receives.
                return OnlineResult<IEnumerable<IMotorCarrierVehicleWithRules>>.Success(vehicles);
            }
            catch (Exception e)
            {
                Log.Error(e, "Error when retrieving motor carrier vehicles");
                return OnlineResult<IEnumerable<IMotorCarrierVehicleWithRules>>.Failed;
            }
        }

        /// <summary>
        /// Response and MotorCarrier mirror the JSON shape motorCarrier.assets so Newtonsoft can
        /// bind the nested asset list.
        /// </summary>
        internal class Response
        {
            [JsonProperty("motorCarrier")]
            public MotorCarrier MotorCarrier { get; set; }
        }

        internal class MotorCarrier
        {
            [JsonProperty("assets")]
            public IEnumerable<MotorCarrierVehicleDto> Assets { get; set; }
        }
    }
}

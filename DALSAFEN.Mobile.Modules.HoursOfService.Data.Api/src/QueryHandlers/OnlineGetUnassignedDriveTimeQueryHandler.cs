/*
 * Fetches one page of unassigned drive time for a single asset from the hours-of-service operator
 * GraphQL endpoint. GetPage builds a request from an embedded query resource and a time window,
 * sends it, and wraps the returned page in an OnlineResult. GraphQL errors and thrown exceptions
 * are both logged and turned into Failed, so GetPage itself never throws. The base class receives
 * the mapper, and the generic arguments tie the page DTO, the entry DTO, the query and
 * IUnassignedOperationRecord together.
 */
using AutoMapper;
using GraphQL;
using GraphQL.Client.Abstractions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Enums;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Models;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Queries;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Services;
using DALSAFEN.Mobile.Modules.HoursOfService.Data.Api.Dtos;
using DALSAFEN.Shared.Mobile.Framework.Common.Queries;
using DALSAFEN.Shared.Mobile.Framework.GraphQL;
using DALSAFEN.Shared.Mobile.Framework.Services;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Data.Api.QueryHandlers
{
    internal class OnlineGetUnassignedDriveTimeQueryHandler : OnlineBaseGetPaginatedQueryHandler<GetUnassignedAssetOperationTimesPageDto, UnassignedDriveTimeEntryDto, GetUnassignedDriveTimeQuery, IUnassignedOperationRecord>,
        IOnlineQueryHandler<GetUnassignedDriveTimeQuery, IEnumerable<IUnassignedOperationRecord>>
    {
        /// <summary>
        /// A client is obtained per call from this factory for the endpoint the provider gives,
        /// instead of being stored.
        /// </summary>
        private readonly IGraphQLClientFactory _graphQLClientFactory;
        private readonly IHosGraphQLEndpointProvider _endpointProvider;

        public OnlineGetUnassignedDriveTimeQueryHandler(IGraphQLClientFactory graphQLClientFactory, IHosGraphQLEndpointProvider endpointProvider, IMapper mapper) : base(mapper)
        {
            _graphQLClientFactory = graphQLClientFactory;
            _endpointProvider = endpointProvider;
        }

        /// <summary>
        /// Page numbers default to 1, and each page requests at most 100 entries.
        /// </summary>
        public override async Task<IOnlineResult<IPaginatedQueryResponseDto<UnassignedDriveTimeEntryDto>>> GetPage(GetUnassignedDriveTimeQuery query, int page = 1)
        {
            try
            {
                var graphClient = _graphQLClientFactory.GetClient(_endpointProvider.HosOperatorEndpoint);

                GraphQLResponse<UnassignedAssetOperationTimesResponseParentDto> graphResponse;

                // The window runs from query.StartTime to seven days after the current time; for
                // example, a StartTime two days ago covers nine days. Only query.AssetId is sent,
                // and AssignmentStatuses is never set here. PageInfo is added afterward through a
                // cast back to QueryVariables, because Variables is typed object.
                var request = new GraphQLRequest
                {
                    Query = GraphQLFileHelper.GetQueryFromEmbeddedResource("GetUnassignedAssetOperationTimesPage"),                    
                    Variables = new QueryVariables
                    {
                        OccurredOnStartingOn = query.StartTime,
                        OccurredOnEndingOn = DateTimeOffset.Now.AddDays(7),
                        AssetIds = new[] { query.AssetId }
                    }
                };

                ((QueryVariables)request.Variables).PageInfo = new PageInfoInputDto() { PageNumber = page, PageSize = 100 };

                graphResponse = await graphClient.SendQueryAsync<UnassignedAssetOperationTimesResponseParentDto>(request);

                // A null Errors collection counts as success, while any error fails the whole page
                // even if data came back.
                if (graphResponse.Errors?.Any() == true)
                {
                    graphResponse.LogGraphErrors();
                    return OnlineResult<IPaginatedQueryResponseDto<UnassignedDriveTimeEntryDto>>.Failed;
                }

                // Data.Response is passed on as is; if Data is null, the resulting
                // NullReferenceException is caught below and turned into Failed.
                return OnlineResult<IPaginatedQueryResponseDto<UnassignedDriveTimeEntryDto>>.Success(graphResponse.Data.Response);
            }
            catch (Exception e)
            {
                Log.Error(e, "Error when retrieving unassigned drive time");
                return OnlineResult<IPaginatedQueryResponseDto<UnassignedDriveTimeEntryDto>>.Failed;
            }
        }

        /// <summary>
        /// These properties are sent as the request variables, so renaming one changes which
        /// variable the embedded query receives.
        /// </summary>
        internal class QueryVariables
        {
            public DateTimeOffset OccurredOnStartingOn { get; set; }
            public DateTimeOffset OccurredOnEndingOn { get; set; }
            public AssetOperationTimeAssignmentStatus[] AssignmentStatuses { get; set; }
            public int[] AssetIds { get; set; }
            public PageInfoInputDto PageInfo { get; set; }
        }
    }
}

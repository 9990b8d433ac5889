/*
 * Fetches one page of drive time assignments from the hours-of-service GraphQL operator endpoint
 * and turns it into domain models. GetPage sends an embedded query whose variables come from
 * PaginatedDriveTimeQuery, reads the reply through AssignmentPageDto, fills each assignment's
 * derived fields, then maps the page with AutoMapper. A GraphQL error list or any thrown exception
 * gives a Failed result rather than a partial page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AutoMapper;
using GraphQL;
using GraphQL.Client.Abstractions;
using Newtonsoft.Json;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Enums;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Models;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Queries;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Services;
using DALSAFEN.Mobile.Modules.HoursOfService.Data.Api.Dtos;
using DALSAFEN.Mobile.Modules.HoursOfService.Data.Api.DomainModels;
using DALSAFEN.Shared.Mobile.Framework.Common.Queries;
using DALSAFEN.Shared.Mobile.Framework.GraphQL;
using DALSAFEN.Shared.Mobile.Framework.Services;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Data.Api.QueryHandlers
{
    /// <summary>
    /// Implements the per-page hook of the paginated base handler; the same mapper instance is
    /// handed to the base and kept here for mapping each page.
    /// </summary>
    internal class OnlineGetDriveTimeAssignmentsQueryHandler
        : OnlineBaseGetPaginatedQueryHandler<PagedResponseDto<DomainDriveTimeAssignment>,
            DomainDriveTimeAssignment,
            TimeRangeWithOperatorQuery,
            IDriveTimeAssignment>, IOnlineQueryHandler<TimeRangeWithOperatorQuery, IEnumerable<IDriveTimeAssignment>>
    {
        private readonly IGraphQLClientFactory _graphQLClientFactory;
        private readonly IHosGraphQLEndpointProvider _endpointProvider;
        private readonly IMapper _mapper;
        
        public OnlineGetDriveTimeAssignmentsQueryHandler(
            IGraphQLClientFactory graphQLClientFactory,
            IHosGraphQLEndpointProvider endpointProvider,
            IMapper mapper
        ) : base(mapper)
        {
            _graphQLClientFactory = graphQLClientFactory;
            _endpointProvider = endpointProvider;
            _mapper = mapper;
        }

        public override async Task<IOnlineResult<IPaginatedQueryResponseDto<DomainDriveTimeAssignment>>> GetPage(
            TimeRangeWithOperatorQuery query,
            int pageIndex)
        {
            // The client is requested on every call for the operator endpoint, so the endpoint is
            // read at query time rather than at construction.
            var client = _graphQLClientFactory.GetClient(_endpointProvider.HosOperatorEndpoint);
            // Page size is fixed at 20, and the caller's page index becomes PageInfo.PageNumber in
            // the serialized variables.
            var request = new GraphQLRequest
            {
                Query = GraphQLFileHelper.GetQueryFromEmbeddedResource(
                    "GetUnassignedAssetOperationTimeClaimRequestsPage"),
                Variables = new PaginatedDriveTimeQuery(query, pageIndex, pageSize: 20)
            };

            try
            {
                var results = await client.SendQueryAsync<AssignmentPageDto>(request);
                // A reply can carry errors alongside data, so the error list is checked before the
                // data is used; a null list counts as no errors.
                if (results.Errors?.Any() ?? false)
                {
                    // The whole request, query text and variables, is serialized into the log so a
                    // failed page can be reproduced.
                    Log.Info($"{nameof(OnlineGetDriveTimeAssignmentsQueryHandler)} failed\r\n{JsonConvert.SerializeObject(request)}");
                    results.LogGraphErrors();
                    return OnlineResult<IPaginatedQueryResponseDto<DomainDriveTimeAssignment>>.Failed;
                }

                // A null reply, page or collection leaves the loop with nothing to do.
                foreach (var assignment in results?.Data?.AssignmentPage?.Collection ?? Enumerable.Empty<AssignmentDto>())
                {
                    // EndTime is the latest EventEndedOn across the times to assign, e.g. ends at
                    // 08:00 and 10:30 give 10:30; with no times, an empty list or only null end
                    // times, it becomes DateTimeOffset.MaxValue.
                    assignment.EndTime = assignment.TimesToAssign?.Select(times => times?.AssetOperationTimes?.EventEndedOn).Max() ?? DateTimeOffset.MaxValue;
                    // Create and Copy entries count as added; Modify and Remove entries go to
                    // DeletedEntries, so each entry lands in at most one list.
                    assignment.AddedEntries = assignment.Entries?.Where(entry => entry.ChangeType == DriverLogEditEntryChangeType.Create || entry.ChangeType == DriverLogEditEntryChangeType.Copy).ToArray();
                    assignment.DeletedEntries = assignment.Entries?.Where(entry => entry.ChangeType == DriverLogEditEntryChangeType.Modify || entry.ChangeType == DriverLogEditEntryChangeType.Remove).ToArray();
                }

                var dataDrivenDtos = _mapper.Map<IEnumerable<DomainDriveTimeAssignment>>(results?.Data?.AssignmentPage?.Collection);
                return OnlineResult<IPaginatedQueryResponseDto<DomainDriveTimeAssignment>>.Success(
                    new PagedResponseDto<DomainDriveTimeAssignment> { Collection = dataDrivenDtos, PageInfo = results?.Data?.AssignmentPage?.PageInfo }
                );
            }
            catch (Exception e)
            {
                // Exceptions from sending, the derivation loop or mapping all end here, logged
                // with the exception and reported as Failed.
                Log.Error(e, "Error when retrieving drive time assignments");
                return OnlineResult<IPaginatedQueryResponseDto<DomainDriveTimeAssignment>>.Failed;
            }
        }

        /// <summary> Utility class to accept API's name preference </summary>
        internal class AssignmentPageDto
        {
            /// <summary>
            /// Maps the API's response field name onto AssignmentPage.
            /// </summary>
            [JsonProperty("getUnassignedAssetOperationTimeClaimRequestsPage")]
            public PagedResponseDto<AssignmentDto> AssignmentPage { get; set; }
        }

        internal class PaginatedDriveTimeQuery
        {
            private readonly TimeRangeWithOperatorQuery _query;
            /// <summary>
            /// The start falls back to 180 days before now when no query is given; being
            /// expression-bodied, it is evaluated when the variables are serialized.
            /// </summary>
            public DateTimeOffset LogStartedOn => _query?.Start ?? DateTimeOffset.Now.AddDays(-180);
            /// <summary>
            /// The end is always the current time; the query's own end isn't sent.
            /// </summary>
            public DateTimeOffset LogEndedOn => DateTimeOffset.Now;
            public PageInfoInputDto PageInfo { get; set; }

            public PaginatedDriveTimeQuery(TimeRangeWithOperatorQuery query, int pageNumber, int pageSize)
            {
                _query = query;
                PageInfo = new PageInfoInputDto { PageNumber = pageNumber, PageSize = pageSize };
            }
        }
    }
}

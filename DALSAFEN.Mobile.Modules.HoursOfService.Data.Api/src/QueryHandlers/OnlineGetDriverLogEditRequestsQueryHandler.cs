/*
 * Fetches one page of driver log edit requests for a time window from the operator GraphQL
 * endpoint, and leaves paging across pages to the paginated base handler. GetPage sends the
 * embedded "GetDriverLogRequestsPage" query with the window and a fixed page size. It returns a
 * failed result on GraphQL errors or on any exception. Otherwise it copies each entry's delete
 * reason into that entry's annotation and then returns the page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AutoMapper;
using GraphQL;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Queries;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Services;
using DALSAFEN.Mobile.Modules.HoursOfService.Data.Api.Dtos;
using DALSAFEN.Mobile.Modules.HoursOfService.Data.Api.DomainModels;
using DALSAFEN.Shared.HoursOfService.Common.Models;
using DALSAFEN.Shared.Mobile.Framework.Common.Queries;
using DALSAFEN.Shared.Mobile.Framework.GraphQL;
using DALSAFEN.Shared.Mobile.Framework.Services;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Models;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Data.Api.QueryHandlers;

internal class OnlineGetDriverLogEditRequestsQueryHandler : OnlineBaseGetPaginatedQueryHandler<DriverLogEditRequestListResponseDto,
    DriverLogEditRequestDto, TimeRangeWithOperatorQuery, IDriverLogEditRequestGroup>,
    IOnlineQueryHandler<TimeRangeWithOperatorQuery, IEnumerable<IDriverLogEditRequestGroup>>
{
    private readonly IGraphQLClientFactory _graphQLClientFactory;
    private readonly IHosGraphQLEndpointProvider _endpointProvider;

    public OnlineGetDriverLogEditRequestsQueryHandler(
        IGraphQLClientFactory graphQLClientFactory,
        IHosGraphQLEndpointProvider endpointProvider,
        IMapper mapper) : base(mapper)
    {
        _graphQLClientFactory = graphQLClientFactory;
        _endpointProvider = endpointProvider;
    }
    /// <summary>
    /// page is passed straight through as PageNumber, and each page holds up to 100 requests, as
    /// set in PageSize below.
    /// </summary>
    public override async Task<IOnlineResult<IPaginatedQueryResponseDto<DriverLogEditRequestDto>>> GetPage(TimeRangeWithOperatorQuery query, int page = 1)
    {
        try
        {
            var response = await _graphQLClientFactory.GetClient(_endpointProvider.HosOperatorEndpoint).SendQueryAsync<DriverLogEditRequestListResponseParentDto>(
                new GraphQLRequest
                {
                    Query = GraphQLFileHelper.GetQueryFromEmbeddedResource("GetDriverLogRequestsPage", null),
                    Variables = new QueryVariables
                    {
                        LogStartingOn = query.Start,
                        LogEndingOn = query.Stop,
                        PageInfo =  new PageInfoInputDto
                        {
                            PageNumber = page,
                            PageSize = 100
                        }
                        
                    }
                });

            // Any GraphQL error fails the whole page, even when partial data came back with it.
            if (response?.Errors?.Any() == true)
            {
                response.LogGraphErrors();
                return OnlineResult<IPaginatedQueryResponseDto<DriverLogEditRequestDto>>.Failed;
            }
            
            // Flattens the entries of all requests, skipping requests that have no entry list and
            // entries that have no delete reason; ToArray runs the query once, so the loop below
            // edits a fixed set.
            var entries = response?.Data?.Response?.Collection?
                .Where(editRequest => editRequest?.DtoEntries != null)
                .SelectMany(editRequest => editRequest?.DtoEntries)
                .Where(entry => !string.IsNullOrEmpty(entry?.DeleteReason))
                .ToArray() ?? Array.Empty<DriverLogEditRequestEntryDto>();

            // These entries are the same objects held inside response.Data.Response, so setting
            // Annotation here changes what Success returns; entries without a delete reason keep
            // their existing annotation.
            foreach (var entry in entries)
                entry.Annotation = entry.DeleteReason;

            // If the response or its data is null, this still reports success and carries a null
            // page.
            return OnlineResult<IPaginatedQueryResponseDto<DriverLogEditRequestDto>>.Success(response?.Data?.Response);
        }
        catch (Exception e)
        {
            Log.Error(e, "Error when retrieving operator duty days");
            return OnlineResult<IPaginatedQueryResponseDto<DriverLogEditRequestDto>>.Failed;
        }
    }

    /// <summary>
    /// Serialized as the request's variables, so the property names have to match the variables
    /// that the embedded query declares.
    /// </summary>
    internal class QueryVariables
    {
        public DateTimeOffset? LogStartingOn { get; set; }
        public DateTimeOffset? LogEndingOn { get; set; }
        public PageInfoInputDto PageInfo { get; set; }
    }
}

/*
 * Loads a driver's log entries for a time window from the operator GraphQL endpoint in a single
 * request and maps them to domain entries. HandleAsync sends the embedded
 * "SearchOperatorDriverLogEntries" query with the operator id and the window. It returns a failed
 * result on GraphQL errors or on any exception. Otherwise it maps the returned entries through
 * AutoMapper to DomainDriverLogEntry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AutoMapper;
using GraphQL;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Queries;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Services;
using DALSAFEN.Mobile.Modules.HoursOfService.Data.Api.DomainModels;
using DALSAFEN.Mobile.Modules.HoursOfService.Data.Api.Dtos;
using DALSAFEN.Shared.HoursOfService.Common.Models;
using DALSAFEN.Shared.Mobile.Framework.Common.Queries;
using DALSAFEN.Shared.Mobile.Framework.GraphQL;
using DALSAFEN.Shared.Mobile.Framework.Services;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Data.Api.QueryHandlers;

internal class OnlineGetDriverLogEntriesQueryHandler : IOnlineQueryHandler<TimeRangeWithOperatorQuery, IEnumerable<IDriverLogEntry>>
{
    private readonly IGraphQLClientFactory _graphQLClientFactory;
    private readonly IHosGraphQLEndpointProvider _endpointProvider;
    private readonly IMapper _mapper;

    public OnlineGetDriverLogEntriesQueryHandler(IGraphQLClientFactory graphQLClientFactory, IHosGraphQLEndpointProvider endpointProvider, IMapper mapper)
    {
        _graphQLClientFactory = graphQLClientFactory;
        _endpointProvider = endpointProvider;
        _mapper = mapper;
    }

    /// <summary>
    /// No page info is sent, so the result is whatever the one response holds for the window.
    /// </summary>
    public async Task<IOnlineResult<IEnumerable<IDriverLogEntry>>> HandleAsync(TimeRangeWithOperatorQuery query)
    {
        try
        {
            var response = await _graphQLClientFactory.GetClient(_endpointProvider.HosOperatorEndpoint).SendQueryAsync<DriverLogEntryResponse>(
                new GraphQLRequest
                {
                    Query = GraphQLFileHelper.GetQueryFromEmbeddedResource("SearchOperatorDriverLogEntries", null),
                    Variables = new QueryVariables
                    {
                        StartingOn = query.Start,
                        EndingOn = query.Stop,
                        OperatorId = query.OperatorId
                    }
                });

            // Errors in the GraphQL response make the whole call fail, and any data returned
            // alongside them is discarded.
            if (response?.Errors?.Any() == true)
            {
                response.LogGraphErrors();
                return OnlineResult<IEnumerable<IDriverLogEntry>>.Failed;
            }

            // The mapping target is the concrete DomainDriverLogEntry collection, which is
            // returned as IEnumerable<IDriverLogEntry>. This means the mapper needs a configured
            // map from the entry DTO type to DomainDriverLogEntry.
            return OnlineResult<IEnumerable<IDriverLogEntry>>.Success(_mapper.Map<IEnumerable<DomainDriverLogEntry>>(response?.Data?.Entries));
        }
        catch (Exception e)
        {
            Log.Error(e, "Error when retrieving operator duty days");
            return OnlineResult<IEnumerable<IDriverLogEntry>>.Failed;
        }
    }

    /// <summary>
    /// Serialized as the request's variables. Unlike the edit-request variables, these are
    /// non-nullable, and the property names have to match the variables that the query declares.
    /// </summary>
    internal class QueryVariables
    {
        public int OperatorId { get; set; }
        public DateTimeOffset StartingOn { get; set; }
        public DateTimeOffset EndingOn { get; set; }
    }
}

/*
 * Fetches one page of an operator's duty days from the hours-of-service GraphQL endpoint. The
 * handler plugs into OnlineBaseGetPaginatedQueryHandler by overriding GetPage. GetPage wraps the
 * incoming GetDutyDaysQuery and a page number in PagedGetDutyDaysQuery and sends it as the
 * variables of an embedded GraphQL query. The deserialized page comes back wrapped in an
 * OnlineResult. GraphQL errors and thrown exceptions are both logged and turned into a Failed
 * result, so GetPage itself does not throw.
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
    internal class OnlineGetDutyDaysQueryHandler
        : OnlineBaseGetPaginatedQueryHandler<PagedResponseDto<DutyDayDto>, DutyDayDto, GetDutyDaysQuery, IDutyDay>,
            IOnlineQueryHandler<GetDutyDaysQuery, IEnumerable<IDutyDay>>
    {
        private readonly IGraphQLClientFactory _graphQLClientFactory;
        private readonly IHosGraphQLEndpointProvider _endpointProvider;
        private readonly IMapper _mapper;

        public OnlineGetDutyDaysQueryHandler(IGraphQLClientFactory graphQLClientFactory, IHosGraphQLEndpointProvider endpointProvider, IMapper mapper) : base(mapper)
        {
            _graphQLClientFactory = graphQLClientFactory;
            _endpointProvider = endpointProvider;
            _mapper = mapper;
        }

        /// <summary>
        /// The page size is fixed at 100 here, while pageNumber is passed through unchanged, so the
        /// numbering base is whatever the caller uses.
        /// </summary>
        public override async Task<IOnlineResult<IPaginatedQueryResponseDto<DutyDayDto>>> GetPage(GetDutyDaysQuery query, int pageNumber)
        {
            try
            {
                var client = _graphQLClientFactory.GetClient(_endpointProvider.HosOperatorEndpoint);

                // Example: pageNumber 3 yields variables carrying OperatorId, LogDateStartingOn,
                // LogDateEndingOn and PageInfo with PageNumber 3 and PageSize 100.
                var getDutyDaysQuery = new PagedGetDutyDaysQuery(query, pageNumber, 100);

                var request = new GraphQLRequest
                {
                    Query = GraphQLFileHelper.GetQueryFromEmbeddedResource("GetDriverLogsPageForAnOperator"),
                    Variables = getDutyDaysQuery,
                };

                var graphQLResult = await client.SendQueryAsync<DriverLogPages>(request);

                // A null Errors list counts as no errors; any error entry fails the whole page,
                // even if Data was partly filled.
                if (graphQLResult.Errors?.Any() ?? false)
                {
                    graphQLResult.LogGraphErrors();
                    return OnlineResult<IPaginatedQueryResponseDto<DutyDayDto>>.Failed;
                }

                // If Data or the collection is null, the result is still Success, carrying a null
                // page rather than Failed.
                return OnlineResult<IPaginatedQueryResponseDto<DutyDayDto>>.Success(graphQLResult?.Data?.DutyDayCollection);
            }
            catch (Exception e)
            {
                Log.Error(e, "Error when retrieving operator duty days");
                return OnlineResult<IPaginatedQueryResponseDto<DutyDayDto>>.Failed;
            }
        }

        /// <summary>
        /// Binds the response field getDriverLogsPageForAnOperator to the page DTO; the name has to
        /// match the root field of the embedded query for Newtonsoft to fill it.
        /// </summary>
        internal class DriverLogPages
        {
            [JsonProperty("getDriverLogsPageForAnOperator")]
            public PagedResponseDto<DutyDayDto> DutyDayCollection { get; set; }
        }

        /// <summary>
        /// The query fields are read-through properties over _source, so they are read when the
        /// variables are serialized. A null source makes those getters throw, which GetPage's catch
        /// turns into Failed.
        /// </summary>
        internal class PagedGetDutyDaysQuery
        {
            private GetDutyDaysQuery _source;

            public int OperatorId => _source.OperatorId;

            public DateTimeOffset LogDateStartingOn => _source.LogDateStartingOn;

            public DateTimeOffset LogDateEndingOn => _source.LogDateEndingOn;
            
            public PageInfoInputDto PageInfo { get; set; }

            public PagedGetDutyDaysQuery(GetDutyDaysQuery source, int pageNumber, int pageSize)
            {
                _source = source;
                PageInfo = new PageInfoInputDto { PageNumber = pageNumber, PageSize = pageSize };
            }
        }
    }
}

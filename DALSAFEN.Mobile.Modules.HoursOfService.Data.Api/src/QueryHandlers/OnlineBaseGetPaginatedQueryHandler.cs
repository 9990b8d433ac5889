/*
 * Fetches all pages of a paginated online query and maps the merged items. HandleAsync calls the
 * subclass's GetPage with page numbers from 1 upward and collects each page's Collection until a
 * page fails or the reported total is reached. When nothing was collected, the last page's status
 * chooses between offline, empty success and failure.
 */
using AutoMapper;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DALSAFEN.Mobile.Modules.HoursOfService.Data.Api.Dtos;
using DALSAFEN.Shared.Mobile.Framework.Common.Queries;
using DALSAFEN.Shared.Mobile.Framework.Services;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Data.Api.QueryHandlers
{
    internal abstract class OnlineBaseGetPaginatedQueryHandler<ResponseDto, ItemDto, QueryType, ResponseItemType>
        where ResponseDto : class, IPaginatedQueryResponseDto<ItemDto>
        where QueryType :  IQuery
    {
        private readonly IMapper _mapper;

        public OnlineBaseGetPaginatedQueryHandler(IMapper mapper)
        {
            _mapper = mapper;
        }

        public abstract Task<IOnlineResult<IPaginatedQueryResponseDto<ItemDto>>> GetPage(QueryType query, int pageIndex);


        public async Task<IOnlineResult<IEnumerable<ResponseItemType>>> HandleAsync(QueryType query)
        {
            IOnlineResult<IPaginatedQueryResponseDto<ItemDto>> resultDto = null;
            var requestList = new List<ItemDto>();
            var pageCount = 0;
            do
            {
                // The counter goes up before the call, so pages start at 1; with TotalPages 3 the
                // loop asks for pages 1, 2 and 3.
                pageCount++;
                resultDto = await GetPage(query, pageCount);
                if (resultDto?.Result?.Collection != null)
                {
                    requestList.AddRange(resultDto?.Result?.Collection);
                }

                // Items from a failing page were already added above, and breaking here keeps
                // resultDto as the failing page for the status checks below.
                if (resultDto == null || !resultDto.IsSuccessful)
                {
                    break;
                }
            } while (resultDto?.Result?.PageInfo?.TotalPages > pageCount);

            // Any collected items win, even if a later page failed or was offline.
            if (requestList.Any())
            {
                try
                {
                    return OnlineResult<IEnumerable<ResponseItemType>>.Success(_mapper.Map<IEnumerable<ResponseItemType>>(requestList));
                }
                catch (Exception e)
                {
                    // A mapping failure is logged and reported as an empty success, not as a
                    // failure.
                    Log.Error(e, "While converting ItemDto to ResponseItemType");
                    return OnlineResult<IEnumerable<ResponseItemType>>.Success(
                        Enumerable.Empty<ResponseItemType>());
                }
            }

            if (resultDto != null && resultDto.IsOffine)
            {
                return OnlineResult<IEnumerable<ResponseItemType>>.Offline;
            }

            if (resultDto != null && resultDto.IsSuccessful)
            {
                return OnlineResult<IEnumerable<ResponseItemType>>.Success(
                    Enumerable.Empty<ResponseItemType>());
            }

            return OnlineResult<IEnumerable<ResponseItemType>>.Failed;
        }
    }
}

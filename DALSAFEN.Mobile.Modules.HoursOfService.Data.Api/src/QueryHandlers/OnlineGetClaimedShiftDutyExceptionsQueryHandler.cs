/*
 * Fetches the driver's claimed shift duty exceptions from the REST API and keeps only those that
 * belong to the current driver. HandleAsync builds a GET request with a UTC start-date parameter
 * and sends it through an authorized client. It then maps the outcome to Offline, Success or
 * Failed, checking for offline first so that a lost connection is never reported as a failure.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Queries;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Services;
using DALSAFEN.Mobile.Modules.HoursOfService.Data.Api.Dtos;
using DALSAFEN.Shared.HoursOfService.Common.Models;
using DALSAFEN.Shared.Mobile.Framework.Common.Queries;
using DALSAFEN.Shared.Mobile.Framework.Common.RestClient;
using DALSAFEN.Shared.Mobile.Framework.Common.Services;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Data.Api.QueryHandlers
{
    internal class OnlineGetClaimedShiftDutyExceptionsQueryHandler : IOnlineQueryHandler<GetClaimedShiftDutyExceptionsQuery, IEnumerable<IClaimedShiftDutyException>>
    {
        private readonly IRestClientFactory _restClientFactory;
        private readonly IServiceUriProvider _uriProvider;
        private readonly IDriverContextService _driverContextService;

        public OnlineGetClaimedShiftDutyExceptionsQueryHandler(IRestClientFactory restClientFactory,
                                                               IServiceUriProvider uriProvider,
                                                               IDriverContextService driverContextService)
        {
            _restClientFactory = restClientFactory;
            _uriProvider = uriProvider;
            _driverContextService = driverContextService;
        }

        public async Task<IOnlineResult<IEnumerable<IClaimedShiftDutyException>>> HandleAsync(GetClaimedShiftDutyExceptionsQuery query)
        {
            var client = _restClientFactory.GetAuthorizedClient();
            // Converting to UTC before taking the date means a local start just after midnight, in
            // a zone ahead of UTC, is sent as the previous calendar day; only the date part
            // reaches the server.
            var startingOn = query.Start.ToUniversalTime().ToString("yyyy-MM-dd");
            var request = new RestRequest
            {
                RequestMethod = "GET",
                Uri = new Uri($"{_uriProvider.ApiServer}/hoursofservice/driver-log-exceptions?StartingOn={startingOn}")
            };

            var result = await client.SendRequestAsync<List<ClaimedShiftDutyExceptionDto>>(request);

            if (result.IsOffine)
            {
                return OnlineResult<IEnumerable<IClaimedShiftDutyException>>.Offline;
            }

            if (result.IsSuccessful && result.Result != null)
            {
                // The filter is deferred, so the current driver id is read when the caller
                // enumerates the result, not here; with no current driver, each operator id is
                // compared to the default value of the id type.
                var exceptions = result.Result
                                 ?.Where(ex => ex.OperatorId == (_driverContextService?.CurrentDriver?.Id).GetValueOrDefault());

                return OnlineResult<IEnumerable<IClaimedShiftDutyException>>.Success(exceptions);
            }

            // A successful call that has no body yields Success carrying null rather than an empty
            // sequence, so callers must handle null.
            if (result.IsSuccessful)
            {
                return OnlineResult<IEnumerable<IClaimedShiftDutyException>>.Success(null);
            }

            return OnlineResult<IEnumerable<IClaimedShiftDutyException>>.Failed;
        }
    }
}

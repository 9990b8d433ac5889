/*
 * Loads the driver's licences from the REST API and stamps each with the driver's operator id.
 * HandleAsync sends an authorized GET to the core licences path with the driver's token, then
 * tells apart offline, successful and failed replies; only a successful reply carries data back to
 * the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Models;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Queries;
using DALSAFEN.Mobile.Modules.HoursOfService.Data.Api.Dtos;
using DALSAFEN.Shared.Mobile.Framework.Common.Queries;
using DALSAFEN.Shared.Mobile.Framework.Common.RestClient;
using DALSAFEN.Shared.Mobile.Framework.Common.Services;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Data.Api.QueryHandlers
{
    internal class OnlineGetDriversLicensesQueryHandler : IOnlineQueryHandler<GetDriversLicensesQuery, IEnumerable<IDriversLicense>>
    {
        private readonly IRestClientFactory _restClientFactory;
        private readonly IServiceUriProvider _uriProvider;

        public OnlineGetDriversLicensesQueryHandler(
            IRestClientFactory restClientFactory,
            IServiceUriProvider uriProvider)
        {
            _restClientFactory = restClientFactory;
            _uriProvider = uriProvider;
        }

        public async Task<IOnlineResult<IEnumerable<IDriversLicense>>> HandleAsync(
            GetDriversLicensesQuery query
        )
        {
            // The client is named after this handler and authorized with the driver's token from
            // the query.
            var client = _restClientFactory.GetAuthorizedClient(
                nameof(OnlineGetDriversLicensesQueryHandler), query?.Driver?.Token);
            var request = new RestRequest
            {
                RequestMethod = "GET",
                Uri = new Uri($"{_uriProvider.ApiServer}/core/licenses")
            };
            var results = await client.SendRequestAsync<List<DriversLicenseDto>>(request);
            // Offline is checked first, so an offline reply is reported as Offline rather than as
            // Failed.
            if (results.IsOffine) return OnlineResult<IEnumerable<IDriversLicense>>.Offline;
            if (results.IsSuccessful)
            {
                foreach (var license in results.Result ?? Enumerable.Empty<DriversLicenseDto>())
                {
                    // Each licence is tied to the requesting driver here; when the query has no
                    // driver the id is 0.
                    license.OperatorId = query.Driver?.Id ?? 0;
                }
                // The DTO list is returned as the result; a null Result still yields Success with
                // a null collection.
                return OnlineResult<IEnumerable<IDriversLicense>>.Success(results.Result);
            }

            return OnlineResult<IEnumerable<IDriversLicense>>.Failed;
        }
    }
}

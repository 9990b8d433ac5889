/*
 * Posts a claimed shift duty exception to the REST API's driver-log-exceptions resource. The
 * command is mapped to ClaimedShiftDutyExceptionDto and serialized to JSON with Json.NET. It is
 * sent as a POST body through an authorized client named after this handler, and the response
 * flags then pick Offline, Success or Failed.
 */
using AutoMapper;
using Newtonsoft.Json;
using System;
using System.Threading.Tasks;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Commands;
using DALSAFEN.Mobile.Modules.HoursOfService.Data.Api.Dtos;
using DALSAFEN.Shared.Mobile.Framework.Common.Commands;
using DALSAFEN.Shared.Mobile.Framework.Common.RestClient;
using DALSAFEN.Shared.Mobile.Framework.Common.Services;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Data.Api.CommandHandlers
{
    internal class OnlineSaveClaimedShiftDutyExceptionCommandHandler : IOnlineCommandHandler<SaveClaimedShiftDutyExceptionCommand>
    {
        private readonly IRestClientFactory _restClientFactory;
        private readonly IServiceUriProvider _uriProvider;
        private readonly IMapper _mapper;

        public OnlineSaveClaimedShiftDutyExceptionCommandHandler(IRestClientFactory restClientFactory, IServiceUriProvider uriProvider, IMapper mapper)
        {
            _restClientFactory = restClientFactory;
            _uriProvider = uriProvider;
            _mapper = mapper;
        }

        public async Task<IOnlineResult> HandleAsync(SaveClaimedShiftDutyExceptionCommand command)
        {
            // No try/catch surrounds these steps, so exceptions from mapping, serializing or
            // sending reach the caller instead of becoming Failed.
            var client = _restClientFactory.GetAuthorizedClient(nameof(OnlineSaveClaimedShiftDutyExceptionCommandHandler));

            var dto = _mapper.Map<ClaimedShiftDutyExceptionDto>(command);

            string data = JsonConvert.SerializeObject(dto);

            var request = new RestRequest
            {
                RequestMethod = "POST",
                Uri = new Uri(_uriProvider.ApiServer + "/hoursofservice/driver-log-exceptions"),
                Body = data
            };

            var response = await client.SendRequestAsync(request);

            // The offline check comes first, so a request that never reached the server is
            // reported as Offline rather than Failed.
            if (response.IsOffine)
                return OnlineResult.Offline;
            else if (response.IsSuccessful)
                return OnlineResult.Success();

            return OnlineResult.Failed;
        }
    }
}

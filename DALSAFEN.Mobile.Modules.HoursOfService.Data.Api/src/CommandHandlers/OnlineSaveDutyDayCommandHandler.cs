/*
 * Sends a duty day update to the hours-of-service operator endpoint as the GraphQL "UpdateDutyDay"
 * mutation. The command's duty day is mapped to an update DTO and wrapped with its Id as
 * driverLogId, and the variables are logged before sending. GraphQL errors give Failed. So does a
 * response without an updateDriverLog, or one whose Id is 0, in which case the full request and
 * response are written to the error log. Any exception is logged and returns Success. Nested
 * classes set the JSON names for the variables and the response.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using AutoMapper;
using GraphQL;
using GraphQL.Client.Http;
using Newtonsoft.Json;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Commands;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Models;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Services;
using DALSAFEN.Mobile.Modules.HoursOfService.Data.Api.Dtos;
using DALSAFEN.Shared.Mobile.Framework.Common.Commands;
using DALSAFEN.Shared.Mobile.Framework.GraphQL;
using DALSAFEN.Shared.Mobile.Framework.Services;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Data.Api.CommandHandlers
{
    internal class OnlineSaveDutyDayCommandHandler : IOnlineCommandHandler<SaveDutyDayCommand>
    {
        private readonly IGraphQLClientFactory _graphQLClientFactory;
        private readonly IHosGraphQLEndpointProvider _endpointProvider;
        private readonly IMapper _mapper;

        public OnlineSaveDutyDayCommandHandler(IGraphQLClientFactory graphQLClientFactory,
            IHosGraphQLEndpointProvider endpointProvider, IMapper mapper)
        {
            _graphQLClientFactory = graphQLClientFactory;
            _endpointProvider = endpointProvider;
            _mapper = mapper;
        }

        public async Task<IOnlineResult> HandleAsync(SaveDutyDayCommand command)
        {
            try
            {
                var client = _graphQLClientFactory.GetClient(_endpointProvider.HosOperatorEndpoint);

                var dutyDayDto = _mapper.Map<UpdateDutyDayDto>(command.DutyDay);

                var request = new GraphQLHttpRequest
                {
                    Query = GraphQLFileHelper.GetQueryFromEmbeddedResource("UpdateDutyDay"),
                    Variables = new UploadData
                    {
                        DriverLogId = command?.DutyDay?.Id ?? 0,
                        DutyDayDto = dutyDayDto
                    }
                };

                // The serialized variables are logged at info level before the request, so the
                // payload is recorded even if sending fails.
                Log.Info($"OnlineSaveDutyDayCommandHandler | Uploading duty day {command?.DutyDay?.DayStart} : {JsonConvert.SerializeObject(request.Variables)}");

                var response = await client.SendMutationAsync<UploadDutyDayResponse>(request);

                if (response.Errors?.Any() ?? false)
                {
                    response.LogGraphErrors();
                    return OnlineResult.Failed;
                }

                // Success needs a returned driver log with a non-zero Id. For example, a response
                // whose data holds updateDriverLog with Id 0 is treated as a failure, though it
                // has no GraphQL errors.
                if (response?.Data?.UpdateDriverLog == null || response.Data?.UpdateDriverLog?.Id == 0)
                {
                    Log.Error("Failed to parse response from updateDriverLog");
                    var callString = JsonConvert.SerializeObject(request);
                    Log.Error($"updateDriverLog request:\r\n" + callString);
                    if (response != null)
                    {
                        // Serializing the response has its own try block, so a serialization
                        // failure is logged and the method still returns Failed.
                        try
                        {
                            string responseString = JsonConvert.SerializeObject(response);
                            Log.Error($"updateDriverLog response:\r\n" + responseString);
                        }
                        catch (Exception e)
                        {
                            Log.Error(e);
                        }
                    }
                    else
                    {
                        Log.Error($"updateDriverLog response:\r\nNULL");
                    }
                    return OnlineResult.Failed;
                }

                return OnlineResult.Success();
            }
            catch (Exception e)
            {
                // Exceptions from client creation, mapping, query loading, sending or logging all
                // land here.
                Log.Error(e, "Error updating duty day");
                return OnlineResult.Success(); // Success to dequeue this action. Retrying anymore will also fail.
            }
        }

        /// <summary>
        /// Supplies the mutation's "driverLogId" and "requestModel" variables.
        /// </summary>
        internal class UploadData
        {
            [JsonProperty("driverLogId")]
            public int DriverLogId { get; set; }

            [JsonProperty("requestModel")]
            public UpdateDutyDayDto DutyDayDto { get; set; }
        }

        /// <summary>
        /// Matches the "updateDriverLog" field of the mutation result. The Id check above reads it.
        /// </summary>
        internal class UploadDutyDayResponse
        {
            [JsonProperty("updateDriverLog")]
            public DutyDayDto UpdateDriverLog { get; set; }
        }
    }
}

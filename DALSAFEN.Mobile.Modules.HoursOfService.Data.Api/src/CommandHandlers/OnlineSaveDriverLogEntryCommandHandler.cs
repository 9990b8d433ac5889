/*
 * Uploads one driver log entry to the hours-of-service operator endpoint as a GraphQL mutation.
 * Before sending, it checks the entry and corrects it in place. Entries that are not session
 * status changes and have no motor carrier are skipped but still reported as Success. Asset IDs
 * that are not positive become null, and negative distances become 0. The entry is then mapped to
 * an upsert DTO, given the command's checksum and sent with the embedded "UpsertDriverLogEntry"
 * query. GraphQL errors, exceptions and a null command or entry all give Failed. FormatEvent
 * builds the text used in log messages.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using AutoMapper;
using GraphQL;
using GraphQL.Client.Http;
using Newtonsoft.Json;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Commands;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Services;
using DALSAFEN.Mobile.Modules.HoursOfService.Data.Api.Dtos;
using DALSAFEN.Shared.Mobile.Framework.Common.Commands;
using DALSAFEN.Shared.Mobile.Framework.GraphQL;
using DALSAFEN.Shared.Mobile.Framework.Services;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Data.Api.CommandHandlers
{
    internal class OnlineSaveDriverLogEntryCommandHandler : IOnlineCommandHandler<SaveDriverLogEntryCommand>
    {
        private readonly IGraphQLClientFactory _graphQLClientFactory;
        private readonly IHosGraphQLEndpointProvider _endpointProvider;
        private readonly IMapper _mapper;

        public OnlineSaveDriverLogEntryCommandHandler(IGraphQLClientFactory graphQLClientFactory,
            IHosGraphQLEndpointProvider endpointProvider, IMapper mapper)
        {
            _graphQLClientFactory = graphQLClientFactory;
            _endpointProvider = endpointProvider;
            _mapper = mapper;
        }

        public async Task<IOnlineResult> HandleAsync(SaveDriverLogEntryCommand command)
        {
            try
            {
                // A null command or a null entry skips everything and ends at the final Failed.
                if (command?.DriverLogEntry != null)
                {
                    // Only session status changes may lack a motor carrier. An
                    // OperatorDutyStatusChange with MotorCarrierId 0 or null is bypassed, while a
                    // SessionStatusChange with a null carrier goes on to upload.
                    if (command.DriverLogEntry.EventType != Shared.HoursOfService.Common.Enums.HosEventType.SessionStatusChange && 
                        (command.DriverLogEntry.MotorCarrierId == null || command.DriverLogEntry.MotorCarrierId == 0))
                    {
                        Log.Error($"Tried to upload driver log entry with invalid data. Bypassing upload for {FormatEvent(command.DriverLogEntry)}");
                        // Returns Success without sending anything, so the caller cannot tell this
                        // apart from a real upload.
                        return OnlineResult.Success();
                    }

                    if (command.DriverLogEntry.AssetId <= 0)
                    {
                        Log.Warning($"Asset ID is invalid. Setting to null. {FormatEvent(command.DriverLogEntry)}");
                        // These corrections are written onto the command's entry before mapping,
                        // so the DTO carries the corrected values.
                        command.DriverLogEntry.AssetId = null;
                    }

                    if (command.DriverLogEntry.DistanceSinceLastCoordinate < 0)
                    {
                        Log.Error(nameof(OnlineSaveDriverLogEntryCommandHandler) + " | " +
                             $"{command.DriverLogEntry.EntryId} Had negative DistanceSinceLastCoordinate, replaced with 0");
                        command.DriverLogEntry.DistanceSinceLastCoordinate = 0;
                    }

                    var client = _graphQLClientFactory.GetClient(_endpointProvider.HosOperatorEndpoint);

                    var entry = _mapper.Map<UpsertDriverLogEntryDto>(command.DriverLogEntry);
                    // Set after mapping, so the command's checksum is the value sent.
                    entry.Checksum = command.Checksum;

                    var request = new GraphQLHttpRequest
                    {
                        Query = GraphQLFileHelper.GetQueryFromEmbeddedResource("UpsertDriverLogEntry"),
                        Variables = new UploadData { Entry = entry }
                    };

                    // The data is typed as object because only the errors are inspected.
                    var response = await client.SendMutationAsync<object>(request);

                    // A null Errors collection counts as no errors.
                    if (response.Errors?.Any() ?? false)
                    {
                        response.LogGraphErrors();
                        return OnlineResult.Failed;
                    }

                    return OnlineResult.Success();

                }
            }
            catch (Exception e)
            {
                // Any exception, including one from mapping or from loading the query, is logged
                // here and falls through to Failed.
                Log.Error(e, "Error uploading driver log entry");
            }

            return OnlineResult.Failed;
        }

        /// <summary>
        /// For the three listed event types, the event code is shown by its enum name; any other
        /// type shows the raw code value. A null motor carrier prints as "NULL".
        /// </summary>
        private string FormatEvent(Shared.HoursOfService.Common.Models.IDriverLogEntry entry)
        {
            string eventCode = entry.EventCode.ToString();
            if (entry.EventType == Shared.HoursOfService.Common.Enums.HosEventType.OperatorDutyStatusChange)
            {
                eventCode = ((Shared.HoursOfService.Common.Enums.HosOperatorDutyStatus)entry.EventCode).ToString();
            }
            else if (entry.EventType == Shared.HoursOfService.Common.Enums.HosEventType.CoDriverChange)
            {
                eventCode = ((Shared.HoursOfService.Common.Enums.HosCoDriverChange)entry.EventCode).ToString();
            }
            else if (entry.EventType == Shared.HoursOfService.Common.Enums.HosEventType.SessionStatusChange)
            {
                eventCode = ((Shared.HoursOfService.Common.Enums.HosSessionStatus)entry.EventCode).ToString();
            }
            return $"{entry.EntryId} {entry.EventOccurredOn} {entry.EventType} Event Code {eventCode} for operator ID " +
                $"{entry.OperatorId} and motor carrier ID {(entry.MotorCarrierId?.ToString() ?? "NULL")}";
        }

        /// <summary>
        /// Wraps the DTO so the mutation receives it under the "entry" key.
        /// </summary>
        internal class UploadData
        {
            [JsonProperty("entry")]
            public UpsertDriverLogEntryDto Entry { get; set; }
        }
    }
}

/*
 * Sends one drive-time assignment status update to the hours-of-service operator GraphQL endpoint
 * and turns the reply into an online result. HandleAsync checks that there is exactly one
 * assignment and maps it with AutoMapper into the request wrapper. It then sends the
 * UpdateTimeAssignmentStatus mutation. When the assignment carries an approval or rejection time,
 * the result comes from the inherited ValidateResponse. GraphQL errors and caught exceptions both
 * end as Failed.
 */
using AutoMapper;

using GraphQL;
using GraphQL.Client.Http;

using System;
using System.Linq;
using System.Threading.Tasks;

using DALSAFEN.Mobile.Modules.HoursOfService.Common.Commands;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Services;
using DALSAFEN.Mobile.Modules.HoursOfService.Data.Api.Dtos;

using DALSAFEN.Shared.Mobile.Framework.Common.Commands;
using DALSAFEN.Shared.Mobile.Framework.GraphQL;
using DALSAFEN.Shared.Mobile.Framework.Services;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Data.Api.CommandHandlers
{
    internal class OnlineSaveOperatorDriveTimeAssignmentsCommandHandler : OnlineBaseOfficeRequestUpdateCommandHandler, IOnlineCommandHandler<SaveDriveTimeAssignmentsCommand>
    {
        private readonly IGraphQLClientFactory _graphQLClientFactory;
        private readonly IHosGraphQLEndpointProvider _endpointProvider;
        private readonly IMapper _mapper;

        public OnlineSaveOperatorDriveTimeAssignmentsCommandHandler(
            IGraphQLClientFactory graphQLClientFactory,
            IHosGraphQLEndpointProvider endpointProvider,
            IMapper mapper)
        {
            _graphQLClientFactory = graphQLClientFactory;
            _endpointProvider = endpointProvider;
            _mapper = mapper;
        }

        public async Task<IOnlineResult> HandleAsync(SaveDriveTimeAssignmentsCommand command)
        {
            // This check sits outside the try block, so the caller gets an ArgumentException
            // rather than a Failed result for a null command, a null list or any count other than
            // one. For example, two assignments give 2 != 1 and throw.
            if (command?.Assignments?.Count() != 1) throw new ArgumentException("Must pass only one assignment");
            try
            {
                var req = new GraphQLHttpRequest
                {
                    Query = GraphQLFileHelper.GetQueryFromEmbeddedResource("UpdateTimeAssignmentStatus")
                };

                // The mutation variables carry the mapped assignment under the Request property
                // rather than as the top-level object.
                var data = new UploadDataDto
                {
                    Request = _mapper.Map<DriveTimeAssignmentUpdateDto>(command.Assignments.FirstOrDefault())
                };

                req.Variables = data;

                var response = await _graphQLClientFactory.GetClient(_endpointProvider.HosOperatorEndpoint)
                    .SendMutationAsync<UpdateDriveTimeAssignmentResponse>(req);

                // A null response or a null error list counts as no errors, and the method moves
                // on.
                if (response?.Errors?.Any() == true)
                {
                    response.LogGraphErrors();
                    return OnlineResult.Failed;
                }

                // Only decisions, meaning an ApprovedOn or RejectedOn value, have the server's
                // reply checked. Other updates succeed once no GraphQL errors come back.
                if (command?.Assignments?.FirstOrDefault()?.ApprovedOn.HasValue == true || command?.Assignments?.FirstOrDefault()?.RejectedOn.HasValue == true)
                {
                    return ValidateResponse(command.Assignments.FirstOrDefault(), response?.Data?.UpdateOperationTimeAssignmentRequestStatus);
                }

                return OnlineResult.Success();
            }
            catch (Exception exc)
            {
                Log.Error(exc, $"Error updating drive time assignment request");
            }

            return OnlineResult.Failed;
        }

        public class UploadDataDto
        {
            public DriveTimeAssignmentUpdateDto Request { get; set; }
        }

        internal class UpdateDriveTimeAssignmentResponse
        {
            public OfficeRequestUpdateResponseDto UpdateOperationTimeAssignmentRequestStatus { get; set; }
        }
    }
}

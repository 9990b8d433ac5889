/*
 * Sends a driver log edit request's approval status to the hours-of-service operator GraphQL
 * endpoint with the UpdateDriverLogEditRequestStatus mutation. HandleAsync passes the command
 * object itself as the mutation variables under a status key, then logs and fails on GraphQL
 * errors. When the command carries an approval or rejection time, the result comes from the
 * inherited ValidateResponse with the server's reply. Otherwise an error-free reply is Success,
 * and any exception is logged and becomes Failed.
 */
using GraphQL;
using GraphQL.Client.Http;

using Newtonsoft.Json;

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
    internal class OnlineUpdateDriverLogEditRequestStatusCommandHandler : OnlineBaseOfficeRequestUpdateCommandHandler, IOnlineCommandHandler<SaveDriverLogEditRequestStatusCommand>
    {
        private readonly IGraphQLClientFactory _graphQLClientFactory;
        private readonly IHosGraphQLEndpointProvider _endpointProvider;

        public OnlineUpdateDriverLogEditRequestStatusCommandHandler(
            IGraphQLClientFactory graphQLClientFactory,
            IHosGraphQLEndpointProvider endpointProvider)
        {
            _graphQLClientFactory = graphQLClientFactory;
            _endpointProvider = endpointProvider;
        }

        public async Task<IOnlineResult> HandleAsync(SaveDriverLogEditRequestStatusCommand command)
        {
            try
            {
                var req = new GraphQLHttpRequest
                {
                    Query = GraphQLFileHelper.GetQueryFromEmbeddedResource("UpdateDriverLogEditRequestStatus")
                };

                // There is no AutoMapper step here: the command's own serialized properties become
                // the status input.
                var data = new UploadData
                {
                    Status = command
                };

                req.Variables = data;

                var response = await _graphQLClientFactory.GetClient(_endpointProvider.HosOperatorEndpoint)
                    .SendMutationAsync<UpdateDriverLogEditResponse>(req);

                if (response?.Errors?.Any() == true)
                {
                    response.LogGraphErrors();
                    return OnlineResult.Failed;
                }

                // This test runs after the error check, so a decision is validated only against an
                // error-free reply, whose data may still be null.
                if (command.ApprovedOn.HasValue || command.RejectedOn.HasValue)
                {
                    return ValidateResponse(command, response?.Data?.UpdateDriverLogRequestStatus);
                }

                return OnlineResult.Success();
            }
            catch (Exception exc)
            {
                Log.Error(exc, $"Error updating driver edit request");
            }

            return OnlineResult.Failed;
        }

        internal class UploadData
        {
            /// <summary>
            /// Pins the JSON name to lowercase status instead of the C# property name Status.
            /// </summary>
            [JsonProperty(PropertyName = "status")]
            public SaveDriverLogEditRequestStatusCommand Status { get; set; }
        }

        internal class UpdateDriverLogEditResponse
        {
            public OfficeRequestUpdateResponseDto UpdateDriverLogRequestStatus { get; set; }
        }
    }
}

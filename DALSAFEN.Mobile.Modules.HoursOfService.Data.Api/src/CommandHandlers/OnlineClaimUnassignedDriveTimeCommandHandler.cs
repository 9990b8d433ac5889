/*
 * Claims unassigned drive-time records by sending the ids of the command's records to the
 * hours-of-service operator GraphQL endpoint as the AssignOperationTime mutation. The handler gets
 * a client for that endpoint from the factory and loads the mutation text from an embedded
 * resource. It wraps the ids in the nested variable classes and maps the reply to an online
 * result. GraphQL errors and thrown exceptions become Failed, and any other outcome, including a
 * null response, is Success.
 */
using DALSAFEN.Shared.Mobile.Framework.Common.Commands;
using DALSAFEN.Shared.Mobile.Framework.GraphQL;
using DALSAFEN.Shared.Mobile.Framework.Services;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Commands;
using GraphQL;
using GraphQL.Client.Http;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Services;
using GraphQL.Client.Abstractions;
using DALSAFEN.Mobile.Modules.HoursOfService.Data.Api.Dtos;
using System;
using System.Threading.Tasks;
using System.Linq;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Data.Api.CommandHandlers
{
    internal class OnlineClaimUnassignedDriveTimeCommandHandler : IOnlineCommandHandler<ClaimUnassignedDriveTimeCommand>
    {
        private readonly IGraphQLClientFactory _graphQLClientFactory;
        private readonly IHosGraphQLEndpointProvider _endpointProvider;

        public OnlineClaimUnassignedDriveTimeCommandHandler(IGraphQLClientFactory graphQLClientFactory, IHosGraphQLEndpointProvider endpointProvider)
        {
            _graphQLClientFactory = graphQLClientFactory;
            _endpointProvider = endpointProvider;
        }

        public async Task<IOnlineResult> HandleAsync(ClaimUnassignedDriveTimeCommand command)
        {
            try
            {
                var client = _graphQLClientFactory.GetClient(_endpointProvider.HosOperatorEndpoint);

                var request = new GraphQLHttpRequest
                {
                    Query = GraphQLFileHelper.GetQueryFromEmbeddedResource("AssignOperationTime")
                };

                // The nesting of CommandVariables and AssignOperationTime sets the shape of the
                // variable JSON the mutation reads. If RecordsToClaim is null, the id array is
                // sent as null rather than empty.
                request.Variables = new CommandVariables
                {
                    AssignOperationTime = new AssignOperationTime
                    {
                        OperationTimeIds = command.RecordsToClaim?.Select((record) => record.Id).ToArray()
                    }
                };

                var response = await client.SendMutationAsync<UnassignedAssetOperationTimesResponseParentDto>(request);
                if (response != null)
                {
                    if (response.Errors?.Any() ?? false)
                    {
                        response.LogGraphErrors();
                        return OnlineResult.Failed;
                    }
                }

                // The response data is not inspected, so success here only means that no errors
                // were reported.
                return OnlineResult.Success();
            }
            catch(Exception e)
            {
                Log.Error(e, "Error updating driver edit request");
            }

            return OnlineResult.Failed;
        }

        internal class CommandVariables
        {
            public AssignOperationTime AssignOperationTime { get; set; }
        }

        internal class AssignOperationTime
        {
            public int[] OperationTimeIds { get; set; }
        }
    }
}

/*
 * Reports the moment the air-mile exemption distance was exceeded to the hours-of-service operator
 * GraphQL endpoint. HandleAsync wraps the command's ExceededOn timestamp in MarkRequest and sends
 * the MarkAirMileExemptionAsExceeded mutation loaded from an embedded resource. It then reads back
 * the boolean in MarkResponse. Only a reply without errors whose flag is true counts as Success; a
 * null command, GraphQL errors, a null or false flag, or an exception all end in Failed.
 */
using GraphQL;
using GraphQL.Client.Abstractions;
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
    internal class OnlineMarkAirMileExemptionAsExceededCommandHandler : 
        IOnlineCommandHandler<MarkAirMileExemptionAsExceededCommand>
    {
        private readonly IGraphQLClientFactory _graphQLClientFactory;
	    private readonly IHosGraphQLEndpointProvider _endpointProvider;

        public OnlineMarkAirMileExemptionAsExceededCommandHandler(
            IGraphQLClientFactory graphQLClientFactory, 
            IHosGraphQLEndpointProvider endpointProvider)
        {
            _graphQLClientFactory = graphQLClientFactory;
            _endpointProvider = endpointProvider;
        }

        /// <summary>
        /// Receives the mutation's data field. The flag is nullable, so a missing value is told
        /// apart from a value and is treated as failure below.
        /// </summary>
        internal class MarkResponse
        {
			public bool? MarkAirMileExemptionAsExceeded { get; set; }
        }

        internal class MarkRequest
        {
			/// <summary>
			/// Serialized as the ExemptionExceeded variable that the mutation expects.
			/// </summary>
			public AirMileDistanceExceededDto ExemptionExceeded { get; set; }

			public MarkRequest(DateTimeOffset timestamp)
			{
				ExemptionExceeded = new AirMileDistanceExceededDto(timestamp);
			}
        }

		public async Task<IOnlineResult> HandleAsync(MarkAirMileExemptionAsExceededCommand command)
        {
            try
            {
				// A null command skips the call and falls through to the Failed return at the end.
				if (command != null)
				{
					var client = _graphQLClientFactory.GetClient(_endpointProvider.HosOperatorEndpoint);

					var request = new GraphQLHttpRequest
					{
						Query = GraphQLFileHelper.GetQueryFromEmbeddedResource("MarkAirMileExemptionAsExceeded"),
						Variables = new MarkRequest(command.ExceededOn)
					};

					var response = await client.SendMutationAsync<MarkResponse>(request);
					if (response != null)
					{
						if (response.Errors?.Any() ?? false)
						{
							response.LogGraphErrors();
							return OnlineResult.Failed;
						}
					}

					if (response != null && (response.Data?.MarkAirMileExemptionAsExceeded ?? false))
						return OnlineResult.Success();
				}
			}
            catch(Exception e)
            {
                Log.Error(e, "Error uploading Logging Exemption Violation timestamp");
            }

            return OnlineResult.Failed;
        }
    }
}

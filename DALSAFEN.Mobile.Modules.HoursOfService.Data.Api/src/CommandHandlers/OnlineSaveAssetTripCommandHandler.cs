/*
 * Uploads a vehicle history entry as an asset trip through the UpsertAssetTrip GraphQL mutation,
 * then checks that the server stored what was sent. AutoMapper maps the entity to AssetTripDto,
 * which is sent to the hours-of-service operator endpoint. The returned trip is compared with the
 * local entity on mobile id, end time and ending odometer. Any mismatch, GraphQL error or
 * exception yields Failed.
 */
using AutoMapper;
using GraphQL;
using GraphQL.Client.Http;
using System;
using System.Linq;
using System.Threading.Tasks;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Models;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Services;
using DALSAFEN.Mobile.Modules.HoursOfService.Data.Api.Dtos;
using DALSAFEN.Shared.Mobile.Framework.Common.Commands;
using DALSAFEN.Shared.Mobile.Framework.GraphQL;
using DALSAFEN.Shared.Mobile.Framework.Services;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Data.Api.CommandHandlers
{
	class OnlineSaveAssetTripCommandHandler : 
		IOnlineCommandHandler<SaveEntityCommand<IVehicleHistoryEntryWithOdometer>>
	{
		private readonly IGraphQLClientFactory _graphQLClientFactory;
		private readonly IHosGraphQLEndpointProvider _endpointProvider;
		private readonly IMapper _mapper;

		/// <summary>
		/// End times count as equal only when they differ by strictly less than this margin, so a
		/// gap of exactly two seconds fails.
		/// </summary>
		static readonly TimeSpan TimestampMargin = TimeSpan.FromSeconds(2);

		public OnlineSaveAssetTripCommandHandler(IGraphQLClientFactory graphQLClientFactory, IHosGraphQLEndpointProvider endpointProvider, IMapper mapper)
		{
			_graphQLClientFactory = graphQLClientFactory;
			_endpointProvider = endpointProvider;
			_mapper = mapper;
		}

		public async Task<IOnlineResult> HandleAsync(SaveEntityCommand<IVehicleHistoryEntryWithOdometer> command)
		{
			try
			{
				var client = _graphQLClientFactory.GetClient(_endpointProvider.HosOperatorEndpoint);

				var request = new GraphQLHttpRequest
				{
					Query = GraphQLFileHelper.GetQueryFromEmbeddedResource("UpsertAssetTrip"),
					Variables = _mapper.Map<AssetTripDto>(command.Entity)
				};

				var response = await client.SendMutationAsync<UpsertAssetTripResponse>(request);
				if (response != null)
				{
					if (response.Errors?.Any() ?? false)
					{
						response.LogGraphErrors();
						return OnlineResult.Failed;
					}
				}

				bool mobileIdsMatch = response?.Data?.UpsertAssetTrip?.MobileId == command.Entity.MobileId;

				bool endTimestampsMatch = false;
				// Example: a local end of 10:00:00.5 and a server end of 10:00:02 give a delta of
				// -1.5 s. Its absolute value, 1.5, is under 2, so the times match.
				if (command?.Entity?.EndDateTime is DateTimeOffset lastDate &&
				response?.Data?.UpsertAssetTrip?.EndDateTime is DateTimeOffset serverLastDate)
				{
					var timeDeltaFromServer = lastDate - serverLastDate;
					endTimestampsMatch = Math.Abs(timeDeltaFromServer.TotalSeconds) < TimestampMargin.TotalSeconds;
				}
				else if (command?.Entity?.EndDateTime == null && response?.Data?.UpsertAssetTrip?.EndDateTime == null)
				{
					endTimestampsMatch = true;
				}

				bool endingOdometersMatch = 
					response?.Data?.UpsertAssetTrip?.EndingOdometer == command.Entity.EndingOdometer;
				
				if(!mobileIdsMatch || !endTimestampsMatch || !endingOdometersMatch)
				{
					Log.Warning($"Uploaded data for asset trip {command.Entity.MobileId} does not match response.");
					return OnlineResult.Failed;
				}

				return OnlineResult.Success();
			}
			catch (Exception e)
			{
				Log.Error(e, "Error updating asset trip");
				return OnlineResult.Failed;
			}
		}
	}
}

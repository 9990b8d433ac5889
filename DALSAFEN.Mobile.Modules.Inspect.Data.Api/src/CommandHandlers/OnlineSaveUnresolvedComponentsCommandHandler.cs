/*
 * Sends the IDs of an inspection's unresolved components to the API server as a JSON POST and
 * turns the outcome into an online result. An authorized REST client is fetched from the factory
 * on each call. The URI is built from the configured API server and the command's inspection ID.
 * Offline is checked before success, so a request that never reached the server is reported as
 * offline, not failed.
 */
using System;
using Newtonsoft.Json;
using System.Threading.Tasks;
using DALSAFEN.Shared.Mobile.Framework.Common.RestClient;
using DALSAFEN.Shared.Mobile.Framework.Common.Commands;
using DALSAFEN.Shared.Mobile.Framework.Common.Services;
using DALSAFEN.Mobile.Modules.Inspect.Common.Commands;

namespace DALSAFEN.Mobile.Modules.Inspect.Data.Api.CommandHandlers
{
	/// <summary>
	/// Online save unresolved components command handler.
	/// </summary>
	internal class OnlineSaveUnresolvedComponentsCommandHandler : IOnlineCommandHandler<ISaveUnresolvedComponentsCommand>
	{
		readonly IRestClientFactory _restClientFactory;
		readonly IServiceUriProvider _uriProvider;

		/// <summary>
		/// Constructor.
		/// </summary>
		public OnlineSaveUnresolvedComponentsCommandHandler(IRestClientFactory restClientFactory, IServiceUriProvider uriProvider)
		{
			_restClientFactory = restClientFactory;
			_uriProvider = uriProvider;
		}

		/// <summary>
		/// Handle the command.
		/// </summary>
		public async Task<IOnlineResult> HandleAsync(ISaveUnresolvedComponentsCommand command)
		{
			// The client is requested with this handler's name and a null second argument on each
			// call; it is not cached in a field.
			var restClient = _restClientFactory.GetAuthorizedClient("OnlineSaveUnresolvedComponentsCommandHandler", null);

			var request = new RestRequest
			{
				RequestMethod = "POST",
				Uri = new Uri(string.Format("{0}/inspect/inspections/{1}/unresolved-components", _uriProvider.ApiServer, command.InspectionId)),
				Body = JsonConvert.SerializeObject(command.ComponentIds)
			};

			var result = await restClient.SendRequestAsync(request);
			// Success carries no payload (null), and any outcome that is neither offline nor
			// successful maps to Failed.
			if (result.IsOffine)
				return OnlineResult.Offline;
			else if (result.IsSuccessful)
				return OnlineResult.Success(null);
			else
				return OnlineResult.Failed;
		}
	}
}

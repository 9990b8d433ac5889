/*
 * Verifies an inspection by posting its signature image to the API server and turning the response
 * into an online result. The command's signature bytes are Base64-encoded into a private request
 * object. That object is serialized as the JSON body and sent to a URI built from the inspection's
 * server inspection ID. Offline is checked first, then success with a null payload, and anything
 * else counts as failed.
 */
using System;
using System.Threading.Tasks;
using Newtonsoft.Json;
using DALSAFEN.Mobile.Modules.Inspect.Common.Commands;
using DALSAFEN.Shared.Mobile.Framework.Common.Commands;
using DALSAFEN.Shared.Mobile.Framework.Common.RestClient;
using DALSAFEN.Shared.Mobile.Framework.Common.Services;

namespace DALSAFEN.Mobile.Modules.Inspect.Data.Api.CommandHandlers
{
	internal class OnlineVerifyInspectionCommandHandler : IOnlineCommandHandler<IVerifyInspectionCommand>
	{
		readonly IRestClientFactory _restClientFactory;
		readonly IServiceUriProvider _uriProvider;

		public OnlineVerifyInspectionCommandHandler(IRestClientFactory restClientFactory, IServiceUriProvider uriProvider)
		{
			_restClientFactory = restClientFactory;
			_uriProvider = uriProvider;
		}

		public async Task<IOnlineResult> HandleAsync(IVerifyInspectionCommand command)
		{
			// Convert.ToBase64String throws ArgumentNullException when SignatureBytes is null, so
			// that case fails before any client or request is created.
			var requestObj = new InspectionVerifyApiRequest
			{
				SignatureImageBase64 = Convert.ToBase64String(command.SignatureBytes),
			};

			var restClient = _restClientFactory.GetAuthorizedClient("OnlineVerifyInspectionCommandHandler", null);
			var request = new RestRequest
			{
				RequestMethod = "POST",
				Uri = new Uri(string.Format("{0}/inspect/inspections/{1}/verify", _uriProvider.ApiServer, command.Inspection.ServerInspectionId)),
				Body = JsonConvert.SerializeObject(requestObj)
			};

			var result = await restClient.SendRequestAsync(request);
			if (result.IsOffine)
				return OnlineResult.Offline;
			else if (result.IsSuccessful)
				return OnlineResult.Success(null);
			else
				return OnlineResult.Failed;
		}

		/// <summary>
		/// Shape of the JSON body. Both properties are serialized, and MimeType is always
		/// "image/png" whatever format the signature bytes actually hold.
		/// </summary>
		private class InspectionVerifyApiRequest
		{
			public string MimeType => "image/png";
			public string SignatureImageBase64 { get; set; }
		}
	}
}

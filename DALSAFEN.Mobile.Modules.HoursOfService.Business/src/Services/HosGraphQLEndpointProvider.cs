/*
 * Builds the HOS operator GraphQL address by appending a fixed path to the provider's API server,
 * which is read again on every access.
 */
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Services;
using DALSAFEN.Shared.Mobile.Framework.Common.Services;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Business.Services
{
	class HosGraphQLEndpointProvider : IHosGraphQLEndpointProvider
	{
		private readonly IServiceUriProvider _serviceUriProvider;

		public HosGraphQLEndpointProvider(IServiceUriProvider serviceUriProvider)
		{
			_serviceUriProvider = serviceUriProvider;
		}

		public string HosOperatorEndpoint => $"{_serviceUriProvider.ApiServer}/hoursofservice/operator/graphql";
	}
}

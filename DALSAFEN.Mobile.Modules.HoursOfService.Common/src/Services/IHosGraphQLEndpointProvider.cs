/*
 * Exposes one read-only string that holds the operator GraphQL endpoint.
 */
namespace DALSAFEN.Mobile.Modules.HoursOfService.Common.Services
{
	public interface IHosGraphQLEndpointProvider
    {
        string HosOperatorEndpoint { get; }
    }
}

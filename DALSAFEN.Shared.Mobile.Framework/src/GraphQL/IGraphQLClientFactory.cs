/*
 * Contract for getting a GraphQL client for a given endpoint string.
 */
using GraphQL.Client.Abstractions;

namespace DALSAFEN.Shared.Mobile.Framework.GraphQL
{
    public interface IGraphQLClientFactory
    {
        IGraphQLClient GetClient(string endpoint);
    }
}

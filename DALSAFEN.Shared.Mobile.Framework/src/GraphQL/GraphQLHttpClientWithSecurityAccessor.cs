/*
 * Wraps a GraphQLHttpClient built over the HttpClient the caller passes in, forwarding the
 * subscription methods to it unchanged. Queries and mutations go through one shared routine
 * instead. That routine hands auth failures to the security context accessor before sending the
 * same request again. The wrapped client does all the actual sending.
 */
using GraphQL;
using GraphQL.Client.Abstractions;
using GraphQL.Client.Abstractions.Websocket;
using GraphQL.Client.Http;
using GraphQL.Client.Http.Websocket;
using System;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using DALSAFEN.Shared.Mobile.Framework.Security;

namespace DALSAFEN.Shared.Mobile.Framework.GraphQL
{
    partial class GraphQLHttpClientWithSecurityAccessor : IGraphQLClient
    {
        private readonly ISecurityContextAccessor _securityContextAccessor;

        /// <summary>
        /// Holds the options, serializer and HttpClient given to the constructor; this class adds
        /// only the error handling around queries and mutations.
        /// </summary>
        private readonly GraphQLHttpClient _client;

        public GraphQLHttpClientWithSecurityAccessor(GraphQLHttpClientOptions options, IGraphQLWebsocketJsonSerializer serializer, HttpClient httpClient, ISecurityContextAccessor securityContextAccessor)
        {
            _securityContextAccessor = securityContextAccessor;
            _client = new GraphQLHttpClient(options, serializer, httpClient);
        }

        public IObservable<GraphQLResponse<TResponse>> CreateSubscriptionStream<TResponse>(GraphQLRequest request)
        {
            // Subscriptions skip the refresh-and-retry path, so an auth failure here is not
            // retried by this class.
            return _client.CreateSubscriptionStream<TResponse>(request);
        }

        public IObservable<GraphQLResponse<TResponse>> CreateSubscriptionStream<TResponse>(GraphQLRequest request, Action<Exception> exceptionHandler)
        {
            return _client.CreateSubscriptionStream<TResponse>(request, exceptionHandler);
        }

        public Task<GraphQLResponse<TResponse>> SendQueryAsync<TResponse>(GraphQLRequest request, CancellationToken cancellationToken = default)
        {
            // Passing the method group lets queries and mutations share the same error handling;
            // the same request object is sent again on retry.
            return SendRequestAsync(request, _client.SendQueryAsync<TResponse>, cancellationToken);
        }

        public Task<GraphQLResponse<TResponse>> SendMutationAsync<TResponse>(GraphQLRequest request, CancellationToken cancellationToken = default)
        {
            return SendRequestAsync(request, _client.SendMutationAsync<TResponse>, cancellationToken);
        }

        /// <summary>
        /// On 401 or 403 it refreshes once and retries once; a second failure propagates to the
        /// caller.
        /// </summary>
        private async Task<TResponse> SendRequestAsync<TResponse>(GraphQLRequest request, Func<GraphQLRequest, CancellationToken, Task<TResponse>> sendFunc, CancellationToken cancellationToken)
        {
            try
            {
                // Only GraphQLHttpRequestException is caught here, so other exceptions, including
                // cancellation, reach the caller directly.
                return await sendFunc(request, cancellationToken);
            }
            catch (GraphQLHttpRequestException graphQLHttpRequestException)
            {
                // The retry happens only for these two statuses; a 500, for example, is rethrown.
                if (graphQLHttpRequestException.StatusCode == HttpStatusCode.Unauthorized ||
                    graphQLHttpRequestException.StatusCode == HttpStatusCode.Forbidden)
                {
                    // Try once to refresh the token
                    await _securityContextAccessor.RefreshToken();

                    // Try the request again, as it might have been a failure to refresh the token
                    return await sendFunc(request, cancellationToken);
                }
                else
                {
                    // A bare throw keeps the original stack trace for the caller.
                    throw;
                }
            }
        }
    }
}

/*
 * Builds GraphQL clients that all share one HttpClient, whose handler chain runs the logging
 * handler first, then AccessTokenHandler (bound to the security context accessor), then a plain
 * HttpClientHandler. GetClient wraps that shared HttpClient in a new
 * GraphQLHttpClientWithSecurityAccessor for the given endpoint, using Newtonsoft serialization.
 * The nested logging handler reads each request body and pulls the operation name out with a
 * regex. It logs that name at Info and the body at Debug, and after the inner handlers return it
 * logs the status code and the response body.
 */
using GraphQL.Client.Abstractions;
using GraphQL.Client.Http;
using GraphQL.Client.Serializer.Newtonsoft;
using Newtonsoft.Json;
using System;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using DALSAFEN.Shared.Mobile.Framework.RestClient;
using DALSAFEN.Shared.Mobile.Framework.Security;
using DALSAFEN.Shared.Mobile.Framework.Services;

namespace DALSAFEN.Shared.Mobile.Framework.GraphQL
{
    public class GraphQLClientFactory : IGraphQLClientFactory
    {
        private readonly HttpClient _authorizedClient;
        private readonly ISecurityContextAccessor _securityContextAccessor;

        public GraphQLClientFactory(ISecurityContextAccessor securityContextAccessor)
        {
            // The logging handler is outermost, so it records the request before
            // AccessTokenHandler sees it. This single HttpClient is reused by every client this
            // factory creates.
            _authorizedClient = new HttpClient(new GraphQLLoggingHandler(new AccessTokenHandler(securityContextAccessor, new HttpClientHandler())));
            _securityContextAccessor = securityContextAccessor;
        }

        public IGraphQLClient GetClient(string endpoint)
        {
            // A new client is built on each call; new Uri throws if endpoint is null or not a
            // valid absolute URI.
            return new GraphQLHttpClientWithSecurityAccessor(new GraphQLHttpClientOptions
            {
                EndPoint = new Uri(endpoint),
                IsValidResponseToDeserialize = (r) => r.IsSuccessStatusCode || r.StatusCode == HttpStatusCode.BadRequest || r.Content.Headers.ContentType?.MediaType == "application/graphql+json"
            }, new NewtonsoftJsonSerializer(), _authorizedClient, _securityContextAccessor);
        }

        class GraphQLLoggingHandler : DelegatingHandler
        {
            private const string UNKNOWN_COMMAND = "-Uknown-";
            public GraphQLLoggingHandler(HttpMessageHandler innerHandler) : base(innerHandler)
            {
            }

            /// <summary>
            /// Group 1 captures a query name and group 2 a mutation name, each preceded by a quote
            /// or an n character. For a body like {"query":"query GetUsers {...}"}, the first
            /// "query" is followed by a quote rather than a space, so the match lands on :"query
            /// GetUsers and group 1 is "query GetUsers".
            /// </summary>
            static readonly Regex ReadGraphCommandNameRegex = new Regex("[n\"](query [A-Za-z0-9]*)|[n\"](mutation [A-Za-z0-9]*)");

            protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
            {
                string graphCommandName = await GetCommandName(request);

                Log.Info($"[GraphQL] {graphCommandName}");
                // The request body is read as a string here for logging, before base.SendAsync
                // hands it to the inner handlers.
                Log.Debug("[GraphQL] " + CleanUpOutput(await request.Content.ReadAsStringAsync()));

                HttpResponseMessage response = await base.SendAsync(request, cancellationToken);

                Log.Info($"[GraphQL] Response to {graphCommandName}: {response.StatusCode}");
                // The response body is read for the Debug entry; a null result from CleanUpOutput
                // becomes an empty line.
                Log.Debug($"{CleanUpOutput(await response.Content.ReadAsStringAsync()) ?? ""}");

                return response;
            }

            private string CleanUpOutput(string s)
            {
                // This works on the literal two-character escapes in JSON text: backslash-r is
                // dropped, backslash-t becomes a real tab, and backslash-n is left as it is. A
                // null input returns null.
                return s?.Replace("\\r", "")?.Replace("\\t", "\t");
            }

            private async Task<string> GetCommandName(HttpRequestMessage request)
            {
                var body = await request.Content.ReadAsStringAsync();
                var match = ReadGraphCommandNameRegex.Match(body);
                // A failed match yields the unknown marker. A successful match leaves group 1
                // empty when the mutation alternative matched, which the next check handles.
                string graphCommandName = match.Success ? match.Groups[1].Value : UNKNOWN_COMMAND;
                if (String.IsNullOrEmpty(graphCommandName) && match.Groups.Count > 2)
                {
                    // Group 2 holds the mutation name when the second alternative of the regex
                    // matched.
                    graphCommandName = match.Groups[2].Value;
                }
                if (String.IsNullOrEmpty(graphCommandName))
                {
                    graphCommandName = UNKNOWN_COMMAND;
                }

                return graphCommandName;
            }
        }
    }
}

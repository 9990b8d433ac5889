// Stand-in for GraphQL.Client.Http (GraphQLHttpClient, GraphQLHttpClientOptions, GraphQLHttpRequest,
// GraphQLHttpRequestException): a plain HTTP POST of the request body to the endpoint.
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using GraphQL.Client.Abstractions;
using GraphQL.Client.Abstractions.Websocket;

namespace GraphQL.Client.Http
{
    public class GraphQLHttpClientOptions
    {
        public Uri EndPoint { get; set; }
        public string MediaType { get; set; } = "application/json";
        public Func<HttpResponseMessage, bool> IsValidResponseToDeserialize { get; set; } = r => r.IsSuccessStatusCode || r.StatusCode == HttpStatusCode.BadRequest;
    }

    public class GraphQLHttpRequest : GraphQLRequest
    {
        public GraphQLHttpRequest() { }
        public GraphQLHttpRequest(string query, object variables = null, string operationName = null) : base(query, variables, operationName) { }
    }

    public class GraphQLHttpRequestException : Exception
    {
        public GraphQLHttpRequestException(HttpStatusCode statusCode, HttpResponseHeaders responseHeaders, string content)
            : base($"The HTTP request failed with status code {statusCode}")
        {
            StatusCode = statusCode;
            ResponseHeaders = responseHeaders;
            Content = content;
        }

        public HttpStatusCode StatusCode { get; }
        public HttpResponseHeaders ResponseHeaders { get; }
        public string Content { get; }
    }

    public class GraphQLHttpClient : IGraphQLClient, IDisposable
    {
        private readonly HttpClient _httpClient;

        public GraphQLHttpClient(GraphQLHttpClientOptions options, IGraphQLWebsocketJsonSerializer serializer, HttpClient httpClient)
        {
            Options = options;
            JsonSerializer = serializer;
            _httpClient = httpClient;
        }

        public GraphQLHttpClientOptions Options { get; }
        public IGraphQLWebsocketJsonSerializer JsonSerializer { get; }
        public HttpClient HttpClient => _httpClient;

        public Task<GraphQLResponse<TResponse>> SendQueryAsync<TResponse>(GraphQLRequest request, CancellationToken cancellationToken = default)
            => SendHttpRequestAsync<TResponse>(request, cancellationToken);

        public Task<GraphQLResponse<TResponse>> SendMutationAsync<TResponse>(GraphQLRequest request, CancellationToken cancellationToken = default)
            => SendHttpRequestAsync<TResponse>(request, cancellationToken);

        public IObservable<GraphQLResponse<TResponse>> CreateSubscriptionStream<TResponse>(GraphQLRequest request)
            => CreateSubscriptionStream<TResponse>(request, null);

        /// <summary>Subscriptions need a websocket; this stand-in has none, so the stream fails at once.</summary>
        public IObservable<GraphQLResponse<TResponse>> CreateSubscriptionStream<TResponse>(GraphQLRequest request, Action<Exception> exceptionHandler)
            => new FailedStream<TResponse>(new NotSupportedException("GraphQL subscriptions are not supported"), exceptionHandler);

        private async Task<GraphQLResponse<TResponse>> SendHttpRequestAsync<TResponse>(GraphQLRequest request, CancellationToken cancellationToken)
        {
            var body = JsonSerializer.SerializeToString(request);
            using (var message = new HttpRequestMessage(HttpMethod.Post, Options.EndPoint)
            {
                Content = new StringContent(body, Encoding.UTF8, Options.MediaType)
            })
            using (var response = await _httpClient.SendAsync(message, cancellationToken).ConfigureAwait(false))
            {
                var content = response.Content == null ? null : await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                if (Options.IsValidResponseToDeserialize(response))
                {
                    return JsonSerializer.DeserializeFromString<TResponse>(content);
                }
                throw new GraphQLHttpRequestException(response.StatusCode, response.Headers, content);
            }
        }

        public void Dispose()
        {
        }

        private class FailedStream<T> : IObservable<GraphQLResponse<T>>
        {
            private readonly Exception _exception;
            private readonly Action<Exception> _handler;

            public FailedStream(Exception exception, Action<Exception> handler)
            {
                _exception = exception;
                _handler = handler;
            }

            public IDisposable Subscribe(IObserver<GraphQLResponse<T>> observer)
            {
                if (_handler != null)
                    _handler(_exception);
                else
                    observer.OnError(_exception);
                return new Unsubscriber();
            }

            private class Unsubscriber : IDisposable
            {
                public void Dispose() { }
            }
        }
    }
}

namespace GraphQL.Client.Http.Websocket
{
    /// <summary>Websocket states (the stand-in opens no websocket).</summary>
    public enum GraphQLWebsocketConnectionState
    {
        Disconnected,
        Connecting,
        Connected
    }
}

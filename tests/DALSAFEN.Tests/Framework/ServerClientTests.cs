using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using DALSAFEN.Shared.Mobile.Framework.Common.Models;
using DALSAFEN.Shared.Mobile.Framework.Common.Models.Users;
using DALSAFEN.Shared.Mobile.Framework.Common.RestClient;
using DALSAFEN.Shared.Mobile.Framework.GraphQL;
using DALSAFEN.Shared.Mobile.Framework.Models;
using DALSAFEN.Shared.Mobile.Framework.RestClient;
using DALSAFEN.Shared.Mobile.Framework.Services;
using DALSAFEN.Tests.Support;
using GraphQL;
using Xamarin.Essentials;
using Xunit;

namespace DALSAFEN.Tests.Framework
{
    /// <summary>
    /// The REST and GraphQL clients against a local server that accepts only the bearer token
    /// "fresh"; the session starts with the token "stale".
    /// </summary>
    [Collection(DeviceGlobals.Name)]
    public class ServerClientTests : IDisposable
    {
        public class Answer
        {
            public string Value { get; set; }
        }

        private readonly LocalHttpServer _server;
        private readonly SecurityContextAccessor _session;
        private int _refreshes;

        public ServerClientTests()
        {
            HeadlessForms.Init();
            _server = new LocalHttpServer(request =>
                request.Authorization == "Bearer fresh"
                    ? (200, request.Path == "/graphql" ? "{\"data\":{\"value\":\"graph\"}}" : "{\"Value\":\"rest\"}")
                    : (401, ""));
            _session = new SecurityContextAccessor(new ApplicationPropertiesManager<SecurityContext>(), Enumerable.Empty<IModule>(), new TestServiceUriProvider());
            _session.SetRefreshTokenDelegate(() =>
            {
                _refreshes++;
                _session.StartSession(new LoginUser { Token = "fresh" }, DateTimeOffset.UtcNow.AddHours(1));
                return Task.CompletedTask;
            });
        }

        public void Dispose()
        {
            Connectivity.NetworkAccess = NetworkAccess.Internet;
            _session.Logout();
            _server.Dispose();
        }

        private void StartSession(string token, DateTimeOffset expiry) => _session.StartSession(new LoginUser { Token = token }, expiry);

        private IRestRequest Get() => new RestRequest { RequestMethod = "GET", Uri = new Uri(_server.BaseUrl + "api/value") };

        [Fact]
        public async Task RestClientSendsTheSessionTokenAndReadsTheAnswer()
        {
            StartSession("fresh", DateTimeOffset.UtcNow.AddHours(1));

            var result = await new RestClientFactory(_session).GetAuthorizedClient().SendRequestAsync<Answer>(Get());

            Assert.True(result.IsSuccessful);
            Assert.Equal("rest", result.Result.Value);
            Assert.Equal("Bearer fresh", _server.Requests.Single().Authorization);
        }

        [Fact]
        public async Task RestClientRefreshesAnExpiredTokenBeforeSending()
        {
            StartSession("stale", DateTimeOffset.UtcNow.AddMinutes(-1));

            var result = await new RestClientFactory(_session).GetAuthorizedClient().SendRequestAsync<Answer>(Get());

            Assert.True(result.IsSuccessful);
            Assert.Equal(1, _refreshes);
        }

        [Fact]
        public async Task RestClientEndsTheSessionWhenTheServerRefusesItsToken()
        {
            StartSession("stale", DateTimeOffset.UtcNow.AddHours(1));
            var ended = false;
            _session.SessionEnded += (sender, e) => ended = true;

            var result = await new RestClientFactory(_session).GetAuthorizedClient().SendRequestAsync<Answer>(Get());

            Assert.False(result.IsSuccessful);
            Assert.Equal(HttpStatusCode.Unauthorized, result.HttpStatusCode);
            Assert.True(ended);
        }

        [Fact]
        public async Task RestClientReportsOfflineWithoutCallingTheServer()
        {
            StartSession("fresh", DateTimeOffset.UtcNow.AddHours(1));
            Connectivity.NetworkAccess = NetworkAccess.None;

            var result = await new RestClientFactory(_session).GetAuthorizedClient().SendRequestAsync<Answer>(Get());

            Assert.True(result.IsOffine);
            Assert.Empty(_server.Requests);
        }

        [Fact]
        public async Task GraphQLClientPostsTheQueryAndReadsTheData()
        {
            StartSession("fresh", DateTimeOffset.UtcNow.AddHours(1));

            var response = await new GraphQLClientFactory(_session).GetClient(_server.BaseUrl + "graphql")
                .SendQueryAsync<Answer>(new GraphQLRequest { Query = "query GetValue { value }", Variables = new { OperatorId = 7 } });

            Assert.Equal("graph", response.Data.Value);
            var body = _server.Requests.Single().Body;
            Assert.Contains("\"query\":\"query GetValue { value }\"", body);
            Assert.Contains("\"variables\":{\"operatorId\":7}", body);
        }

        [Fact]
        public async Task GraphQLClientRefreshesAndRetriesOnceWhenRefused()
        {
            StartSession("stale", DateTimeOffset.UtcNow.AddHours(1));

            var response = await new GraphQLClientFactory(_session).GetClient(_server.BaseUrl + "graphql")
                .SendQueryAsync<Answer>(new GraphQLRequest { Query = "query GetValue { value }" });

            Assert.Equal("graph", response.Data.Value);
            Assert.Equal(1, _refreshes);
            Assert.Equal(new[] { "Bearer stale", "Bearer fresh" }, _server.Requests.Select(r => r.Authorization));
        }

        [Fact]
        public async Task GraphQLClientFailsWhenTheServerCannotBeReached()
        {
            StartSession("fresh", DateTimeOffset.UtcNow.AddHours(1));
            var unreachable = $"http://127.0.0.1:{LocalHttpServer.FreePort()}/graphql";

            await Assert.ThrowsAsync<HttpRequestException>(() =>
                new GraphQLClientFactory(_session).GetClient(unreachable).SendQueryAsync<Answer>(new GraphQLRequest { Query = "query GetValue { value }" }));
        }
    }
}

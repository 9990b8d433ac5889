using System;
using System.Threading.Tasks;
using DALSAFEN.StubServer;
using Xunit;

namespace DALSAFEN.Tests.Support
{
    /// <summary>
    /// One in-process stub server (stubs/Server) for the tests of the "Stub server" collection, on
    /// http://localhost:508{instance}; the instance digit comes from DALSAFEN_TEST_INSTANCE (default 2),
    /// so parallel runs can use different digits. Its store is seeded from stubs/Server/Seed.
    /// </summary>
    public sealed class StubServerFixture : IAsyncLifetime
    {
        public int Instance { get; } = int.Parse(Environment.GetEnvironmentVariable("DALSAFEN_TEST_INSTANCE") ?? "2");

        public ServerHost Server { get; private set; }

        public string Url => Server.Url;

        public Store Store => Server.Store;

        public async Task InitializeAsync()
        {
            Server = await ServerHost.StartAsync("--instance", Instance.ToString());
        }

        public async Task DisposeAsync()
        {
            if (Server != null)
                await Server.DisposeAsync();
        }
    }

    /// <summary>
    /// Tests that use the stub server join this collection. They sign in (a process-wide session), so
    /// they run one after another and alone, like the Device globals collection.
    /// </summary>
    [CollectionDefinition(Name, DisableParallelization = true)]
    public class StubServerCollection : ICollectionFixture<StubServerFixture>
    {
        public const string Name = "Stub server";
    }
}

using System;
using System.Threading.Tasks;
using DALSAFEN.Shared.Mobile.Framework.Common.DependencyInjector;
using DALSAFEN.Shared.Mobile.Framework.Common.Queries;
using DALSAFEN.Shared.Mobile.Framework.DependencyInjector;
using SimpleInjector;
using Xunit;

namespace DALSAFEN.Tests.Framework
{
    public class CommandQueryRunnerTests
    {
        public class PingQuery : IQuery
        {
            public string Name { get; set; }
        }

        public class LocalPingHandler : ILocalQueryHandler<PingQuery, string>
        {
            public Task<string> HandleAsync(PingQuery query) => Task.FromResult("local " + query.Name);
        }

        public class OnlinePingHandler : IOnlineQueryHandler<PingQuery, string>
        {
            public Task<IOnlineResult<string>> HandleAsync(PingQuery query) => Task.FromResult(OnlineResult<string>.Success("online " + query.Name));
        }

        private class Resolver : IDependencyContainer
        {
            public readonly Container Container = new Container();
            public object GetInstance(Type type) => Container.GetInstance(type);
            public TService GetInstance<TService>() where TService : class => Container.GetInstance<TService>();
        }

        [Fact]
        public async Task ReachesTheLocalAndTheOnlineHandlerOfAQuery()
        {
            var resolver = new Resolver();
            resolver.Container.Register<ILocalQueryHandler<PingQuery, string>, LocalPingHandler>();
            resolver.Container.Register<IOnlineQueryHandler<PingQuery, string>, OnlinePingHandler>();
            var runner = new CommandQueryRunner(resolver);

            var local = await runner.HandleLocalQuery<PingQuery, string>(new PingQuery { Name = "a" });
            var online = await runner.HandleOnlineQuery<PingQuery, string>(new PingQuery { Name = "b" });

            Assert.Equal("local a", local);
            Assert.True(online.IsSuccessful);
            Assert.Equal("online b", online.Result);
        }
    }
}

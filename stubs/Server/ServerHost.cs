// Stand-in for the backend server: starts the web host (and the areas' side services) on this machine.
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace DALSAFEN.StubServer
{
    public sealed class ServerHost : IAsyncDisposable
    {
        /// <summary>The app's Local environment formats its API instance into this port: http://localhost:508{instance}.</summary>
        public const int BasePort = 5080;

        private readonly WebApplication _app;

        public Store Store { get; }
        public string Url { get; }

        private ServerHost(WebApplication app, Store store, string url)
        {
            _app = app;
            Store = store;
            Url = url;
        }

        /// <summary>Options: --instance N (port 508N, default 2), --seed FOLDER.</summary>
        public static async Task<ServerHost> StartAsync(params string[] args)
        {
            var instance = int.Parse(Option(args, "--instance") ?? Environment.GetEnvironmentVariable("DALSAFEN_API_INSTANCE") ?? "2");
            var seed = Option(args, "--seed") ?? Path.Combine(AppContext.BaseDirectory, "Seed");
            var url = $"http://localhost:{BasePort + instance}";
            var store = Store.Load(seed);
            var builder = WebApplication.CreateBuilder(new WebApplicationOptions { ContentRootPath = AppContext.BaseDirectory });
            builder.Logging.SetMinimumLevel(LogLevel.Warning);
            builder.WebHost.UseUrls(url);
            builder.Services.AddSingleton(store);
            var app = builder.Build();
            var host = new ServerHost(app, store, url);
            Endpoints.Map(app, store);
            await app.StartAsync();
            await Endpoints.StartServicesAsync(host, instance);
            return host;
        }

        public Task WaitForShutdownAsync() => _app.WaitForShutdownAsync();

        public async ValueTask DisposeAsync()
        {
            await Endpoints.StopServicesAsync(this);
            await _app.StopAsync();
            await _app.DisposeAsync();
        }

        private static string Option(string[] args, string name)
        {
            var i = Array.IndexOf(args, name);
            return i >= 0 && i + 1 < args.Length ? args[i + 1] : null;
        }
    }
}

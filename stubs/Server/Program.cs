// Stand-in for the backend server: one ASP.NET Core program on localhost answering the auth, API and image calls
// the app's Data.Api handlers make, from a store seeded by the files in Seed/. Start: dotnet run --project stubs/Server
using System.Threading.Tasks;

namespace DALSAFEN.StubServer
{
    public static class Program
    {
        public static async Task Main(string[] args)
        {
            var host = await ServerHost.StartAsync(args);
            System.Console.WriteLine($"Stub server listening on {host.Url}");
            await host.WaitForShutdownAsync();
        }
    }
}

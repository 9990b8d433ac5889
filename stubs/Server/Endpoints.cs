// Stand-in for the backend server: each area maps its own endpoints in its own file (Endpoints.<Area>.cs),
// through the partial methods below, so the areas' files stay apart.
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;

namespace DALSAFEN.StubServer
{
    public static partial class Endpoints
    {
        public static void Map(WebApplication app, Store store)
        {
            MapInTheField(app, store);
            MapHoursOfService(app, store);
            MapInspect(app, store);
            MapLocate(app, store);
            MapSafety(app, store);
            MapMail(app, store);
        }

        /// <summary>Side services (MQTT broker, SMTP receiver) that areas start beside the web host.</summary>
        public static async Task StartServicesAsync(ServerHost host, int instance)
        {
            var started = Task.CompletedTask;
            StartLocateServices(host, instance, ref started);
            StartInTheFieldServices(host, instance, ref started);
            await started;
        }

        public static async Task StopServicesAsync(ServerHost host)
        {
            var stopped = Task.CompletedTask;
            StopLocateServices(host, ref stopped);
            StopInTheFieldServices(host, ref stopped);
            await stopped;
        }

        static partial void MapInTheField(WebApplication app, Store store);
        static partial void MapHoursOfService(WebApplication app, Store store);
        static partial void MapInspect(WebApplication app, Store store);
        static partial void MapLocate(WebApplication app, Store store);
        static partial void MapSafety(WebApplication app, Store store);
        static partial void MapMail(WebApplication app, Store store);
        static partial void StartLocateServices(ServerHost host, int instance, ref Task started);
        static partial void StopLocateServices(ServerHost host, ref Task stopped);
        static partial void StartInTheFieldServices(ServerHost host, int instance, ref Task started);
        static partial void StopInTheFieldServices(ServerHost host, ref Task stopped);
    }
}

// Stand-in for the backend's mail side: the SMTP receiver the app sends its logs to (MailReceiver), started and stopped
// with the server, and its certificate (GET /certificate, DER) for a test phone to trust.
using System.Collections.Concurrent;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace DALSAFEN.StubServer
{
    public static partial class Endpoints
    {
        private static readonly ConcurrentDictionary<ServerHost, MailReceiver> MailReceivers = new ConcurrentDictionary<ServerHost, MailReceiver>();

        static partial void MapMail(WebApplication app, Store store)
        {
            app.MapGet("/certificate", () => Results.Bytes(MailReceiver.Certificate.RawData, "application/pkix-cert"));
        }

        static partial void StartInTheFieldServices(ServerHost host, int instance, ref Task started)
        {
            MailReceivers[host] = MailReceiver.Start(host.Store, instance);
        }

        static partial void StopInTheFieldServices(ServerHost host, ref Task stopped)
        {
            if (MailReceivers.TryRemove(host, out var receiver))
                stopped = Task.WhenAll(stopped, receiver.StopAsync());
        }
    }
}

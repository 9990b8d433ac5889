// Stand-in for the backend's mail server (the SMTP host the app e-mails its logs to): SmtpServer's receiver on localhost
// (port 2520 + the instance digit) with implicit TLS, under a self-signed certificate for "localhost" made once per process
// (served at GET /certificate so a test phone can trust it, as a device set up for its backend would). It lets in any
// login and keeps every message in the store (collection "mails": From, To, Subject, Body (HTML), ReceivedOn,
// Attachments - FileName, Size and Content of each), so the tests can read what arrived.
using System;
using System.Buffers;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using MimeKit;
using Newtonsoft.Json.Linq;
using SmtpServer;
using SmtpServer.Authentication;
using SmtpServer.Protocol;
using SmtpServer.Storage;

namespace DALSAFEN.StubServer
{
    public sealed class MailReceiver : MessageStore
    {
        public const int BasePort = 2520;

        private static readonly Lazy<X509Certificate2> LazyCertificate = new Lazy<X509Certificate2>(CreateCertificate);

        private readonly Store _store;
        private SmtpServer.SmtpServer _server;
        private Task _running;

        private MailReceiver(Store store)
        {
            _store = store;
        }

        public static X509Certificate2 Certificate => LazyCertificate.Value;

        public static MailReceiver Start(Store store, int instance)
        {
            var receiver = new MailReceiver(store);
            var options = new SmtpServerOptionsBuilder()
                .ServerName("localhost")
                .Endpoint(e => e.Endpoint(new IPEndPoint(IPAddress.Loopback, BasePort + instance)).IsSecure(true).Certificate(Certificate))
                .Build();
            var services = new SmtpServer.ComponentModel.ServiceProvider();
            services.Add((IMessageStore)receiver);
            services.Add(new DelegatingUserAuthenticator((user, password) => true));
            receiver._server = new SmtpServer.SmtpServer(options, services);
            receiver._running = receiver._server.StartAsync(CancellationToken.None);
            return receiver;
        }

        public override async Task<SmtpResponse> SaveAsync(ISessionContext context, IMessageTransaction transaction, ReadOnlySequence<byte> buffer, CancellationToken cancellationToken)
        {
            var message = await MimeMessage.LoadAsync(new MemoryStream(buffer.ToArray()), cancellationToken);
            _store.Add("mails", new JObject
            {
                ["From"] = message.From.ToString(),
                ["To"] = message.To.ToString(),
                ["Subject"] = message.Subject,
                ["Body"] = message.HtmlBody,
                ["ReceivedOn"] = DateTime.UtcNow,
                ["Attachments"] = new JArray(message.Attachments.OfType<MimePart>().Select(a =>
                {
                    var content = new MemoryStream();
                    a.Content.DecodeTo(content);
                    return new JObject { ["FileName"] = a.FileName, ["Size"] = content.Length, ["Content"] = content.ToArray() };
                }))
            });
            return SmtpResponse.Ok;
        }

        public async Task StopAsync()
        {
            _server.Shutdown();
            await _running;
        }

        private static X509Certificate2 CreateCertificate()
        {
            using (var key = RSA.Create(2048))
            {
                // The name is in the subject alternative name; a subject of CN=localhost would be taken for the machine's own
                // snake-oil certificate of that name when the chain is built.
                var request = new CertificateRequest("CN=Stub mail server", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                var names = new SubjectAlternativeNameBuilder();
                names.AddDnsName("localhost");
                request.CertificateExtensions.Add(names.Build());
                request.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension(new OidCollection { new Oid("1.3.6.1.5.5.7.3.1") }, false));
                var certificate = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(1));
                return X509CertificateLoader.LoadPkcs12(certificate.Export(X509ContentType.Pfx), null);
            }
        }
    }
}

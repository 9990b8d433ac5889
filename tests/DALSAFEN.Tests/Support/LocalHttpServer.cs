using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace DALSAFEN.Tests.Support
{
    /// <summary>
    /// An HTTP listener on a free localhost port answering each request with the handler's
    /// (status, JSON body); it keeps the requests it saw (method, path, Authorization, body).
    /// </summary>
    public sealed class LocalHttpServer : IDisposable
    {
        public record Request(string Method, string Path, string Authorization, string Body);

        private readonly HttpListener _listener = new HttpListener();
        private readonly Func<Request, (int Status, string Body)> _handler;

        public ConcurrentQueue<Request> Requests { get; } = new ConcurrentQueue<Request>();

        public string BaseUrl { get; }

        public LocalHttpServer(Func<Request, (int Status, string Body)> handler)
        {
            _handler = handler;
            BaseUrl = $"http://127.0.0.1:{FreePort()}/";
            _listener.Prefixes.Add(BaseUrl);
            _listener.Start();
            Task.Run(Serve);
        }

        public static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        private async Task Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try { context = await _listener.GetContextAsync(); }
                catch (Exception) { return; }

                string body;
                using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                    body = await reader.ReadToEndAsync();
                var request = new Request(context.Request.HttpMethod, context.Request.Url.AbsolutePath, context.Request.Headers["Authorization"], body);
                Requests.Enqueue(request);

                var (status, responseBody) = _handler(request);
                var bytes = Encoding.UTF8.GetBytes(responseBody ?? string.Empty);
                context.Response.StatusCode = status;
                context.Response.ContentType = "application/json";
                context.Response.ContentLength64 = bytes.Length;
                await context.Response.OutputStream.WriteAsync(bytes);
                context.Response.Close();
            }
        }

        public void Dispose()
        {
            _listener.Stop();
            _listener.Close();
        }
    }
}

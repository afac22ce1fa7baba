using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace Zennetia.Tests.Navigation.Data
{
    /// <summary>Serves byte arrays by path on 127.0.0.1 (with Range), as the data server does.</summary>
    sealed class FileServer : IDisposable
    {
        readonly HttpListener _listener = new HttpListener();

        public ConcurrentDictionary<string, byte[]> Files { get; } = new ConcurrentDictionary<string, byte[]>();

        public string Url { get; }

        public FileServer()
        {
            // Port 0 lets the OS pick a free port, released before HttpListener binds it.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Url = $"http://127.0.0.1:{port}/";
            _listener.Prefixes.Add(Url);
            _listener.Start();
            Task.Run(Serve);
        }

        async Task Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                // Dispose closes the listener, which makes GetContextAsync throw. That ends the
                // loop.
                try { context = await _listener.GetContextAsync(); }
                catch (Exception) { return; }
                var response = context.Response;
                // Paths are looked up without their leading slash. An unknown one gets 404.
                if (!Files.TryGetValue(context.Request.Url.AbsolutePath.TrimStart('/'), out var body))
                {
                    response.StatusCode = 404;
                    response.Close();
                    continue;
                }
                var range = context.Request.Headers["Range"];
                var from = 0;
                if (range != null && range.StartsWith("bytes="))
                {
                    // Only the open form "bytes=N-" is read. "bytes=100-" sends from byte 100 with
                    // status 206, length body.Length - 100.
                    from = int.Parse(range.Substring(6).TrimEnd('-'));
                    response.StatusCode = 206;
                }
                response.ContentLength64 = body.Length - from;
                // Write errors are dropped so one broken client does not stop serving.
                try { await response.OutputStream.WriteAsync(body, from, body.Length - from); }
                catch (Exception) { }
                response.Close();
            }
        }

        public void Dispose() => _listener.Close();
    }
}

// Stand-in for the servers the navigation app talks to (the fleet back office and NavMon), which
// can't be had here. One small HTTP server on 127.0.0.1 (see FleetServer.cs).
//   dotnet run --project stubs/FleetServer -- --port 5080 [--data DIR]
using System;
using System.IO;
using System.Threading;

namespace Zennetia.FleetServer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            int port = 5080;
            string data = Path.Combine(AppContext.BaseDirectory, "data");
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                if (args[i] == "--port") port = int.Parse(args[i + 1]);
                else if (args[i] == "--data") data = Path.GetFullPath(args[i + 1]);
            }
            // As the navigation host does, the server runs in its output folder, where GeoBase finds its langs/.
            Directory.SetCurrentDirectory(AppContext.BaseDirectory);
            using (var server = new FleetServer(data, port))
            {
                server.Start();
                Console.WriteLine($"Fleet server stand-in on {server.Url} (data: {Path.GetFullPath(data)}). Ctrl+C stops it.");
                var stop = new ManualResetEventSlim();
                Console.CancelKeyPress += (sender, e) => { e.Cancel = true; stop.Set(); };
                stop.Wait();
            }
            return 0;
        }
    }
}

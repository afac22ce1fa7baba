// Console stand-in for the phone the navigation app runs on (Android and Xamarin.Forms'
// Android platform can't be had here). It starts the app, prints the page on screen as text and
// takes the driver's commands on standard input:
//   tap TEXT          tap the button, menu entry or row showing TEXT (a switch's label toggles it;
//                     "tap <" taps the page's back arrow)
//   type FIELD=VALUE  type VALUE into the field whose placeholder (or automation id) is FIELD
//   menu              open the main menu        back   go back        quit   stop
// Options: --storage DIR (or ZENNETIA_STORAGE; default ./navigation-data): the app's private
// folder (database, preferences, log); --location LAT,LON (or ZENNETIA_LOCATION): where the
// vehicle stands; --server URL (or ZENNETIA_SERVER): the back office the app signs in at and
// takes its map data from (its TdeServer and DataManifestServer settings), e.g.
// http://127.0.0.1:5080 for stubs/FleetServer; --gps-trace FILE: the vehicle drives a trace of
// NMEA sentences (the location settings' file GPS).
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Zennetia.GeoBase;

namespace Zennetia.NavigationHost
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            // --started-by TYPE:PACKAGE: the integrated fleet app (an IntegrateAppType) that brings
            // navigation up. The other apps on the device are listed in apps.txt of the storage folder.
            string startedBy = null;
            string storage = Environment.GetEnvironmentVariable("ZENNETIA_STORAGE") ?? Path.Combine(Directory.GetCurrentDirectory(), "navigation-data");
            string location = Environment.GetEnvironmentVariable("ZENNETIA_LOCATION");
            string server = Environment.GetEnvironmentVariable("ZENNETIA_SERVER");
            string gpsTrace = null;
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                if (args[i] == "--started-by") startedBy = args[i + 1];
                else if (args[i] == "--storage") storage = args[i + 1];
                else if (args[i] == "--location") location = args[i + 1];
                else if (args[i] == "--server") server = args[i + 1];
                else if (args[i] == "--gps-trace") gpsTrace = Path.GetFullPath(args[i + 1]);
            }
            // As on the phone, the app runs in its install folder, where GeoBase finds its langs/.
            storage = Path.GetFullPath(storage);
            Directory.SetCurrentDirectory(AppContext.BaseDirectory);
            var position = LatLon.Empty;
            if (!string.IsNullOrEmpty(location))
            {
                var parts = location.Split(',');
                position = new LatLon(double.Parse(parts[0], System.Globalization.CultureInfo.InvariantCulture),
                                      double.Parse(parts[1], System.Globalization.CultureInfo.InvariantCulture));
            }

            if (!string.IsNullOrEmpty(server))
            {
                Directory.CreateDirectory(storage);
                Zennetia.Navigation.Preferences.Initialize(Path.GetFullPath(storage));
                Zennetia.Navigation.Preferences.Set(Zennetia.Navigation.Preferences.TdeServer, server);
                // The fleet server stand-in is also the map data host.
                Zennetia.Navigation.Preferences.Set(Zennetia.Navigation.Preferences.DataManifestServer, server);
            }
            if (gpsTrace != null)
            {
                Directory.CreateDirectory(storage);
                Zennetia.Navigation.Preferences.Initialize(Path.GetFullPath(storage));
                Zennetia.Navigation.Preferences.Set(Zennetia.Navigation.Preferences.GpsFeeder, Zennetia.Navigation.Core.Gps.GpsFeederType.FileGps);
                Zennetia.Navigation.Preferences.Set(Zennetia.Navigation.Preferences.GpsFeedFilename, gpsTrace);
            }
            var host = Host.Start(Path.GetFullPath(storage), position);
            if (startedBy != null) host.StartedBy(startedBy);
            Console.Write(host.Screen());
            string line;
            while ((line = ReadLine(host)) != null)
            {
                if (line.Trim().Equals("quit", StringComparison.OrdinalIgnoreCase)) break;
                if (line.Trim().Length == 0) continue;
                var error = host.Execute(line);
                if (error != null) Console.WriteLine("! " + error);
                Console.Write(host.Screen());
            }
            // As the phone ends the app's process, the app's own threads end with it.
            Environment.Exit(0);
            return 0;
        }

        /// <summary>
        /// Reads the next command while the UI thread keeps running queued work; the screen is
        /// printed again when it changes. (Console.In reads synchronously, also through
        /// ReadLineAsync, so the line is read on another thread.)
        /// </summary>
        static string ReadLine(Host host)
        {
            Console.Write("> ");
            var read = Task.Run(() => Console.In.ReadLine());
            var screen = host.Screen();
            while (!read.Wait(50))
            {
                host.Idle();
                if (host.Screen() is var now && now != screen) Console.Write(Environment.NewLine + (screen = now) + "> ");
            }
            return read.Result;
        }
    }
}

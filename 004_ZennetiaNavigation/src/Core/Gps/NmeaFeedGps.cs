using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Zennetia.GeoBase.Navigation;
using Zennetia.Navigation.Logging;

namespace Zennetia.Navigation.Core.Gps
{
    /// <summary>
    /// A GPS fed NMEA sentences: a trace file replayed (one fix per interval, faster by the time
    /// multiplier), or a live feed over TCP or UDP (each fix as it comes). A fix ends with its RMC
    /// sentence; Update follows each fix.
    /// </summary>
    public class NmeaFeedGps : IGps, IDisposable
    {
        readonly Func<IEnumerable<string>> _openFeed;
        readonly TimeSpan _interval;
        readonly IGpsParser _parser = new NmeaGpsParser();
        readonly object _lock = new object();
        IEnumerator<string> _feed;
        Thread _thread;
        volatile bool _poweredUp;
        Position _position = new Position();

        public NmeaFeedGps(Func<IEnumerable<string>> openFeed, TimeSpan interval)
        {
            _openFeed = openFeed;
            _interval = interval;
        }

        /// <summary>A trace file of NMEA sentences, replayed one fix a second.</summary>
        public static NmeaFeedGps FromFile(string path) => new NmeaFeedGps(() => File.ReadLines(path), TimeSpan.FromSeconds(1));

        /// <summary>NMEA sentences from a TCP server.</summary>
        public static NmeaFeedGps FromTcp(string host, int port) => new NmeaFeedGps(() => TcpLines(host, port), TimeSpan.Zero);

        /// <summary>NMEA sentences sent to a UDP port of this device.</summary>
        public static NmeaFeedGps FromUdp(int port) => new NmeaFeedGps(() => UdpLines(port), TimeSpan.Zero);

        static IEnumerable<string> TcpLines(string host, int port)
        {
            using (var client = new TcpClient(host, port))
            using (var reader = new StreamReader(client.GetStream(), Encoding.ASCII))
            {
                string line;
                while ((line = reader.ReadLine()) != null) yield return line;
            }
        }

        static IEnumerable<string> UdpLines(int port)
        {
            using (var client = new UdpClient(port))
            {
                while (true)
                {
                    var from = new IPEndPoint(IPAddress.Any, 0);
                    var datagram = Encoding.ASCII.GetString(client.Receive(ref from));
                    foreach (var line in datagram.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries)) yield return line;
                }
            }
        }

        public double TimeMultiplier { get; set; } = 1;

        public Position Position
        {
            get { lock (_lock) return _position; }
        }

        public bool PoweredUp => _poweredUp;

        public event EventHandler Update;

        public event Action<Exception> GPSException;

        /// <summary>Takes the feed's next fix (false at the end of the feed) and raises Update.</summary>
        public bool Step()
        {
            lock (_lock)
            {
                if (_feed == null) _feed = _openFeed().GetEnumerator();
                var found = false;
                while (!found && _feed.MoveNext())
                {
                    var position = _position;
                    _parser.Parse(_feed.Current, ref position);
                    _position = position;
                    found = _feed.Current.Length > 6 && _feed.Current.Substring(3, 3) == "RMC";
                }
                if (!found) return false;
            }
            Update?.Invoke(this, EventArgs.Empty);
            return true;
        }

        public void PowerUp()
        {
            if (_poweredUp) return;
            _poweredUp = true;
            _thread = new Thread(Run) { IsBackground = true, Name = "NMEA GPS" };
            _thread.Start();
        }

        void Run()
        {
            try
            {
                while (_poweredUp && Step())
                {
                    if (_interval > TimeSpan.Zero) Thread.Sleep(TimeSpan.FromTicks((long)(_interval.Ticks / Math.Max(0.01, TimeMultiplier))));
                }
            }
            catch (Exception e)
            {
                Logger.LogException(e, LogSeverity.Warning, "The GPS feed stopped.");
                GPSException?.Invoke(e);
            }
        }

        public void PowerDown()
        {
            _poweredUp = false;
        }

        public void Dispose()
        {
            PowerDown();
            lock (_lock) _feed?.Dispose();
        }
    }
}

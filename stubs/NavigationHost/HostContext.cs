// Part of the console stand-in for the phone (see Program.cs): the Android context the app's
// Android code binds services through and asks for system services. A service is there when
// the app that holds it is installed (the HOS service of com.allera.ignition, which answers from
// hos.txt in the storage folder); the network statistics are the bytes through this machine's
// network interfaces, the only network the console has.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading;
using Android.App.Usage;
using Android.Content;
using Android.OS;
using Com.Allera.Ignition.Communicator;

namespace Zennetia.NavigationHost
{
    public class HostContext : Context
    {
        readonly ConsolePlatform _platform;
        readonly MainThread _mainThread;
        readonly Dictionary<(string Package, string Action), Func<IBinder>> _services;
        HostNetworkStats _networkStats;

        public HostContext(ConsolePlatform platform, MainThread mainThread)
        {
            _platform = platform;
            _mainThread = mainThread;
            _services = new Dictionary<(string, string), Func<IBinder>>
            {
                [("com.allera.ignition", "com.allera.ignition.communicator.getData")] = () => new HosService(Path.Combine(platform.ResourcePath(), "hos.txt")),
            };
        }

        /// <summary>Connects on the main thread, as the device does, once the bind is accepted.</summary>
        public override bool BindService(Intent service, IServiceConnection conn, Bind flags)
        {
            if (service.Package == null || !_platform.IsInstalled(service.Package)) return false;
            if (!_services.TryGetValue((service.Package, service.Action), out var bind)) return false;
            var name = new ComponentName(service.Package, service.Action);
            _mainThread.Invoke(() => conn.OnServiceConnected(name, bind()));
            return true;
        }

        public override void UnbindService(IServiceConnection conn)
        {
        }

        public override Java.Lang.Object GetSystemService(string name) =>
            name == NetworkStatsService ? _networkStats ?? (_networkStats = new HostNetworkStats()) : null;

        /// <summary>The HOS service: "cmd=hosstatus" is answered with what hos.txt holds now.</summary>
        class HosService : IIPCCommunicatorStub
        {
            readonly string _file;

            public HosService(string file)
            {
                _file = file;
            }

            public override string SendCommandToServer(string @params)
            {
                if (@params == null || !@params.StartsWith("cmd=hosstatus", StringComparison.Ordinal)) return "error=unknown command";
                return File.Exists(_file) ? File.ReadAllText(_file).Trim() : string.Empty;
            }
        }

        /// <summary>Counts the bytes of all network interfaces, sampled every second.</summary>
        class HostNetworkStats : NetworkStatsManager
        {
            readonly List<(long Time, long Rx, long Tx, long RxPackets, long TxPackets)> _samples = new List<(long, long, long, long, long)>();
            readonly Timer _sampler;

            public HostNetworkStats()
            {
                Sample();
                _sampler = new Timer(_ => Sample(), null, 1000, 1000);
            }

            (long Time, long Rx, long Tx, long RxPackets, long TxPackets) Sample()
            {
                long rx = 0, tx = 0, rxPackets = 0, txPackets = 0;
                foreach (var statistics in NetworkInterface.GetAllNetworkInterfaces().Select(n => n.GetIPStatistics()))
                {
                    rx += statistics.BytesReceived;
                    tx += statistics.BytesSent;
                    rxPackets += statistics.UnicastPacketsReceived;
                    txPackets += statistics.UnicastPacketsSent;
                }
                var sample = (DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(), rx, tx, rxPackets, txPackets);
                lock (_samples) _samples.Add(sample);
                return sample;
            }

            /// <summary>The bytes between the last sample at or before the start and the first at or after the end.</summary>
            public override NetworkStats.Bucket QuerySummaryForUser(Android.Net.ConnectivityType networkType, string subscriberId, long startTime, long endTime)
            {
                var last = Sample();
                (long Time, long Rx, long Tx, long RxPackets, long TxPackets) from, to;
                lock (_samples)
                {
                    from = _samples.LastOrDefault(s => s.Time <= startTime);
                    if (from.Time == 0) from = _samples[0];
                    to = _samples.First(s => s.Time >= endTime || s == last);
                }
                return new NetworkStats.Bucket
                {
                    StartTimeStamp = startTime,
                    EndTimeStamp = endTime,
                    RxBytes = to.Rx - from.Rx,
                    TxBytes = to.Tx - from.Tx,
                    RxPackets = to.RxPackets - from.RxPackets,
                    TxPackets = to.TxPackets - from.TxPackets,
                };
            }
        }
    }
}

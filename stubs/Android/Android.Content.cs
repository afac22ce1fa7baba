// Plain stand-in for Android.Content, Android.App and Android.App.Usage of Mono.Android: the
// context the app binds services and asks system services through (the host gives one:
// Application.Context), intents, service connections, and the network usage statistics.
using System;

namespace Android.Content
{
    public abstract class Context : Java.Lang.Object
    {
        public const string NetworkStatsService = "netstats";

        /// <summary>
        /// Assets gives null in this stub, unlike Android, where a context always has an asset
        /// manager.
        /// </summary>
        public virtual Res.AssetManager Assets => null;

        public abstract bool BindService(Intent service, IServiceConnection conn, Bind flags);

        public abstract void UnbindService(IServiceConnection conn);

        public abstract Java.Lang.Object GetSystemService(string name);
    }

    [Flags]
    public enum Bind
    {
        AutoCreate = 1,
    }

    public class Intent : Java.Lang.Object
    {
        public Intent(string action)
        {
            Action = action;
        }

        public string Action { get; }

        public string Package { get; private set; }

        public Intent SetPackage(string packageName)
        {
            Package = packageName;
            return this;
        }
    }

    public class ComponentName : Java.Lang.Object
    {
        public ComponentName(string pkg, string cls)
        {
            PackageName = pkg;
            ClassName = cls;
        }

        public string PackageName { get; }

        public string ClassName { get; }
    }

    public interface IServiceConnection : Android.Runtime.IJavaObject, Java.Interop.IJavaPeerable
    {
        void OnServiceConnected(ComponentName name, Android.OS.IBinder service);

        void OnServiceDisconnected(ComponentName name);
    }
}

namespace Android.Content.Res
{
    public class AssetManager : Java.Lang.Object
    {
    }

    public class Resources : Java.Lang.Object
    {
        /// <summary>The system's resources; the host may set its display metrics.</summary>
        public static Resources System { get; } = new Resources();

        /// <summary>
        /// Default values here unless set, unlike Android, which reports the display.
        /// </summary>
        public Android.Util.DisplayMetrics DisplayMetrics { get; } = new Android.Util.DisplayMetrics();
    }
}

namespace Android.App
{
    public class Application
    {
        /// <summary>The application's context; the host sets it.</summary>
        public static Android.Content.Context Context { get; set; }
    }
}

namespace Android.Net
{
    public enum ConnectivityType
    {
        Mobile = 0,
        Wifi = 1,
    }
}

namespace Android.App.Usage
{
    public abstract class NetworkStatsManager : Java.Lang.Object
    {
        public abstract NetworkStats.Bucket QuerySummaryForUser(Android.Net.ConnectivityType networkType, string subscriberId, long startTime, long endTime);
    }

    public class NetworkStats : Java.Lang.Object
    {
        /// <summary>The traffic of one time span.</summary>
        public class Bucket : Java.Lang.Object
        {
            public long StartTimeStamp { get; set; }
            public long EndTimeStamp { get; set; }
            public int Uid { get; set; }
            public int Metered { get; set; }
            public int Roaming { get; set; }
            public int DefaultNetworkStatus { get; set; }
            public long RxBytes { get; set; }
            public long RxPackets { get; set; }
            public long TxBytes { get; set; }
            public long TxPackets { get; set; }
        }
    }
}

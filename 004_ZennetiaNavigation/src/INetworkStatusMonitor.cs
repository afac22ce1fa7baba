namespace Zennetia.Navigation
{
    /// <summary>The device's connection: any, over Wi-Fi, over the cellular network.</summary>
    public interface INetworkStatusMonitor
    {
        bool IsConnected { get; }

        bool IsWifiConnection { get; }

        bool IsCellularConnection { get; }
    }

    /// <summary>The connection the device reports (Current, set by the platform); connected over Wi-Fi when none is set.</summary>
    public static class NetworkStatusMonitor
    {
        public static INetworkStatusMonitor Current { get; set; }

        public static bool IsConnected => Current?.IsConnected ?? true;

        public static bool IsWifiConnection => Current?.IsWifiConnection ?? true;

        public static bool IsCellularConnection => Current?.IsCellularConnection ?? false;
    }
}

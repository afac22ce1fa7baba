namespace Zennetia.Navigation.Types
{
    /// <summary>
    /// Based on the Android implementation of NetworkInfo and ConnectivityManager (with new types taken over from Java's) see
    /// http://developer.android.com/reference/android/net/NetworkInfo.html
    /// http://developer.android.com/reference/android/net/ConnectivityManager.html
    /// We are interested in None, WiFi and Cellular status.
    /// </summary>
    public enum NetworkConnectionState
    {
        /// <summary>
        /// No connection.
        /// </summary>
        None,

        /// <summary>
        /// Undefined this value may be removed later.
        /// </summary>
        Other,

        /// <summary>
        /// WiFi connection.
        /// </summary>
        Wifi,

        /// <summary>
        /// 3G, 4G, etc.
        /// </summary>
        Cellular,

        /// <summary>
        /// Bluetooth connection.
        /// </summary>
        Bluetooth,

        /// <summary>
        /// Ethernet connection.
        /// </summary>
        Ethernet,

        /// <summary>
        /// WiMAX connection.
        /// </summary>
        WiMAX,

        /// <summary>
        /// VPN connection.
        /// </summary>
        VPN
    }
}

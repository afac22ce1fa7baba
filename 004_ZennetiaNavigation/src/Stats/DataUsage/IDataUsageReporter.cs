namespace Zennetia.Navigation.Stats.DataUsage
{
    /// <summary>
    /// Provide an interface that will allow getting the total data usage within
    /// a time frame in the device.
    /// </summary>
    public interface IDataUsageReporter
    {
        /// <summary>
        /// Output Android data usage information.
        /// </summary>
        void PrintDataUsage( long startTimeinUTC, long stopTimeinUTC );

        /// <summary>
        /// check if device Android version supports DataUsageMonitor
        /// </summary>
        /// <returns>true if supports DataUsageMonitor othewise false</returns>
        bool IsApiVersionSupported();
    }
}

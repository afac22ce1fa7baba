namespace Zennetia.Navigation.Stats.DataUsage
{
    /// <summary>
    /// Provide an interface that will verify if data transmission timestamps
    /// fall inside a time range.
    /// </summary>
    public interface IDataUsageMonitor
    {
        /// <summary>
        /// Start and Stop control monitoring; IsEnabled is read-only.
        /// </summary>
        void Start();

        void Stop();

        bool IsEnabled { get; }
    }
}

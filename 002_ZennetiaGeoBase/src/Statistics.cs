using Zennetia.GeoBase.Routing;

namespace Zennetia.GeoBase
{
    /// <summary>
    /// Maintains run time statistics
    /// </summary>
    public class Statistics
    {
        static object padlock = new object();

        /// <summary>
        /// Number of maps drawn
        /// </summary>
        static int m_totalMaps = 0;

        /// <summary>
        /// Reset statistics
        /// </summary>
        public static void Reset()
        {
            // Reset and increment share one lock, so a reset cannot interleave with an increment
            // and lose it.
            lock(padlock)
            {
                m_totalMaps = 0;
            }
        }

        /// <summary>
        /// Total number of maps drawn
        /// </summary>
        public static int TotalMapsDrawn
        {
            get
            {
                // This read takes no lock. An int read is atomic, so the value may lag a
                // concurrent increment but is never torn.
                return m_totalMaps;
            }
        }

        /// <summary>
        /// Increments the maps count
        /// </summary>
        internal static void IncMapsDrawn()
        {
            lock (padlock)
            {
                m_totalMaps += 1;
            }
        }
    }
}

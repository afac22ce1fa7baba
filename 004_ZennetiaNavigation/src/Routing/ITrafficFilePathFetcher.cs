using System.Collections.Generic;

namespace Zennetia.Navigation.Routing
{
    /// <summary>
    /// Retrieves file paths to historical traffic data
    /// </summary>
    public interface ITrafficFilePathFetcher
    {
        /// <summary>
        /// The sequence may be empty; callers must accept no paths.
        /// </summary>
        IEnumerable<string> GetTrafficFilePaths ();
    }
}

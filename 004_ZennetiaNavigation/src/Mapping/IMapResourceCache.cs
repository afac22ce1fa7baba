namespace Zennetia.Navigation.Mapping
{
    /// <summary>
    /// Provides an interface to obtain and manage a cache of map resources used by
    /// dynamic data sets.
    /// </summary>
    public interface IMapResourceCache
    {
        /// <summary>
        /// Gets a value indicating whether the device is connected to a network.
        /// </summary>
        /// <value>true if the device is connected to a network; otherwise, false.</value>
        bool IsConnected { get; }

        /// <summary>
        /// Clear takes no filter, so it removes every cached tile and resource at once.
        /// </summary>
        void Clear();

        /// <summary>
        /// Determines whether the specified map tile is present in the cache.
        /// </summary>
        /// <param name="url">The URL of the map tile.</param>
        /// <returns><c>true</c>, if the map tile is stored in the cache; otherwise, <c>false</c>.</returns>
        /// <exception cref="System.ArgumentException">Occurs if url is null or empty.</exception>
        bool IsMapTileCached(string url);

        /// <summary>
        /// Determines whether the specified map resource is present in the cache.
        /// </summary>
        /// <param name="url">The URL of the map resource.</param>
        /// <returns><c>true</c>, if the map resource is stored in the cache; otherwise, <c>false</c>.</returns>
        /// <exception cref="System.ArgumentException">Occurs if url is null or empty.</exception>
        bool IsMapResourceCached(string url);

        /// <summary>
        /// Gets the total number of bytes used by the contents of the cache.
        /// </summary>
        /// <returns>The total number of bytes used by the contents of the cache.</returns>
        long GetDataSize();
    }

    /// <summary>
    /// Supplies where the cache lives: a directory path and a database file name, returned
    /// separately.
    /// </summary>
    public interface IMapResourceCachePath
    {
        string GetPath();
        string GetDBFileName();
    }
}

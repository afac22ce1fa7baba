using SQLite;

namespace Zennetia.Navigation.Mapping
{
    /// <summary>
    /// Filled from the aliased columns of the 'resources' query. An alias and its property must be
    /// renamed together.
    /// </summary>
    public class MapResource
    {
        [PrimaryKey]
        public int Id { get; set; }

        /// <summary>
        /// Style JSON, sprite JSON/PNG, font PBF
        /// </summary>
        public string Url { get; set; }

        /// <summary>
        /// Can be a sum of multiple kind
        /// </summary>
        public int Kind { get; set; }

        public long DataSize { get; set; }

        public bool IsCompressed { get; set; }
    }
}

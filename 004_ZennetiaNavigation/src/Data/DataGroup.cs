using System.Collections.Generic;

namespace Zennetia.Navigation.Data
{
    /// <summary>
    /// A set of manifest files that are downloaded and installed together, named by its key.
    /// </summary>
    public class DataGroup
    {
        public string Key { get; set; }

        public string Label { get; set; }

        /// <summary>The keys of the group's files.</summary>
        public List<string> Files { get; set; } = new List<string>();

        public bool Contains(string key) => Files.Contains(key);
    }
}

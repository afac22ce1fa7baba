using System.Collections.Generic;
using System.Linq;

namespace Zennetia.Navigation.Data
{
    /// <summary>
    /// The manifest of one type with the entries the data manager made for it: one entry per
    /// file (shared by the groups that hold it), one per group and one per region.
    /// </summary>
    public class DataManifestBundle
    {
        public DataManifestBundle(DataManifestType manifestType)
        {
            ManifestType = manifestType;
        }

        public DataManifestType ManifestType { get; }

        /// <summary>Null until a manifest of this type has been read.</summary>
        public DataManifest Manifest { get; set; }

        public List<RegionEntry> RegionList { get; } = new List<RegionEntry>();

        public List<DataGroupEntry> Groups { get; } = new List<DataGroupEntry>();

        public Dictionary<string, DataFileEntry> Files { get; } = new Dictionary<string, DataFileEntry>();

        public bool AreAllInstalled() => Groups.All(g => g.AreAllInstalled());
    }

    /// <summary>A region of the manifest with the group entries it is made of.</summary>
    public class RegionEntry
    {
        public RegionEntry(Region region, IEnumerable<DataGroupEntry> groups)
        {
            Region = region;
            Groups = groups.ToList();
        }

        public Region Region { get; }

        public List<DataGroupEntry> Groups { get; }

        public double DataSize => Groups.Sum(g => g.DataSize);
    }
}

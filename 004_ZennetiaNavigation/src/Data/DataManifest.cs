using System.Collections.Generic;
using Newtonsoft.Json;

namespace Zennetia.Navigation.Data
{
    /// <summary>
    /// A data manifest as the data server sends it (JSON): its version, the regions offered, the
    /// groups of files each region is made of, and the files.
    /// </summary>
    public class DataManifest
    {
        /// <summary>yyyyMMddHHmm; a manifest is new when its version differs from the stored one.</summary>
        public string Version { get; set; }

        public bool AllowCellularDownload { get; set; }

        public List<Region> Regions { get; set; } = new List<Region>();

        public List<DataGroup> Groups { get; set; } = new List<DataGroup>();

        public List<DataFile> Files { get; set; } = new List<DataFile>();

        /// <summary>The address the manifest came from; relative file addresses are taken from it.</summary>
        [JsonIgnore]
        public string Source { get; set; }

        /// <summary>Reads a manifest; null when the text is not one (no version or no files).</summary>
        public static DataManifest Parse(string json)
        {
            DataManifest manifest;
            try
            {
                manifest = JsonConvert.DeserializeObject<DataManifest>(json);
            }
            catch (JsonException)
            {
                return null;
            }
            if (manifest == null || string.IsNullOrWhiteSpace(manifest.Version) || manifest.Files == null || manifest.Files.Count == 0)
                return null;
            foreach (var file in manifest.Files)
                file.RefCount = manifest.Groups.FindAll(g => g.Contains(file.Key)).Count;
            return manifest;
        }

        public string ToJson() => JsonConvert.SerializeObject(this, Formatting.Indented);
    }

    /// <summary>
    /// A region the driver can pick on the map data page, made of one or more data groups.
    /// </summary>
    public class Region
    {
        public string Name { get; set; }

        /// <summary>A translation key or plain text; Name when empty.</summary>
        public string Label { get; set; }

        public List<string> Groups { get; set; } = new List<string>();

        public string DisplayLabel(IPlatform platform) => Platform.Translate(string.IsNullOrWhiteSpace(Label) ? Name : Label);
    }
}

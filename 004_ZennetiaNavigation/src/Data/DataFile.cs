using Newtonsoft.Json;

namespace Zennetia.Navigation.Data
{
    /// <summary>
    /// One file of a data manifest: where it is fetched from, its size and SHA-1, and the name it
    /// is installed under. The version is part of the file name (see GeoBaseFileInfo).
    /// </summary>
    public class DataFile
    {
        public string Key { get; set; }

        public string Filename { get; set; }

        public string Description { get; set; }

        /// <summary>Absolute, or relative to the manifest's address.</summary>
        public string Url { get; set; }

        public long Size { get; set; }

        /// <summary>The SHA-1 of the file's bytes as hexadecimal; the download is refused when it differs.</summary>
        public string SHA1 { get; set; }

        /// <summary>"Junction" for junction-view data; empty for map data.</summary>
        public string Kind { get; set; }

        public bool AllowCellularDownload { get; set; }

        /// <summary>How many groups of the manifest hold this file; worked out when the manifest is read.</summary>
        [JsonIgnore]
        public int RefCount { get; set; }
    }
}

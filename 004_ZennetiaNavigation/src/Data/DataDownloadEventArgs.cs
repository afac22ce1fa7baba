using System;
using System.Collections.Generic;

namespace Zennetia.Navigation.Data
{
    /// <summary>The end of a copy of map data from the memory card: the errors per file (empty text: none).</summary>
    public class BundleDownloadCompleteEventArgs : EventArgs
    {
        public BundleDownloadCompleteEventArgs(Dictionary<string, string> errors)
        {
            Errors = errors;
        }

        public Dictionary<string, string> Errors { get; }
    }

    /// <summary>One more file of a memory-card copy is done.</summary>
    public class SingleFileDownloadCompleteEventArgs : EventArgs
    {
        public SingleFileDownloadCompleteEventArgs(SDCardCopyOperation downloadOperation)
        {
            DownloadOperation = downloadOperation;
        }

        public SDCardCopyOperation DownloadOperation { get; }
    }

    /// <summary>How far a memory-card copy has come.</summary>
    public class SDCardCopyOperation
    {
        public int TotalFiles { get; set; }

        public int DownloadedFiles { get; set; }
    }

    /// <summary>An installed map data package, found by its package id.</summary>
    public class DataPkg
    {
        public string PkgId { get; set; }

        public string Filename { get; set; }

        public string Version { get; set; }
    }

    /// <summary>A GeoBase file of the map data manifest and where it stands.</summary>
    public class DataFileDownloadStatus
    {
        public string Filename { get; set; }

        public DataDownloadStatus Status { get; set; }
    }

    /// <summary>The stored manifest of one type: its text and when it was taken.</summary>
    public class DataManifestRecord
    {
        public string Version { get; set; }

        public string Json { get; set; }

        public DateTime Received { get; set; }
    }
}

/*
 * A data file entry with a cellular flag, an error message and per-chunk state saving.
 */
namespace Zennetia.Navigation.Data
{
    public interface IDataFileEntry
    {
        bool AllowCellularDownload { get; }
        string ErrorMessage { get; set; }

        void SaveChunkState(int index, long fileSize, string mD5HashString, long downloadId, long totalBytesRead);
    }
}

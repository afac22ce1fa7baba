/*
 * Per-file download control to download, pause, resume and cancel a DataFileEntry. The delegates
 * below report completion and status changes, each at file level and at group level.
 */
using Zennetia.Navigation.Comms;

namespace Zennetia.Navigation.Data
{
    public interface IDownloadManager
    {
        void Resume(DataFileEntry dataFileEntry);
        void Download(DataFileEntry dataFileEntry);
        void Pause(DataFileEntry dataFileEntry);
        void Cancel(DataFileEntry dataFileEntry);
    }

	public delegate void DataFileDownloadCompletedEventHandler(DataFileEntry dataFileEntry);
	public delegate void DataFileStatusChangedEventHandler(DataFileEntry dataFileEntry, DataDownloadStatus status);
	public delegate void DataGroupDownloadCompletedEventHandler(DataGroupEntry dataGroupEntry);
	public delegate void DataGroupStatusChangedEventHandler(DataGroupEntry dataGroupEntry, DataDownloadStatus status);
}

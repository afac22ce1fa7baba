/*
 * States of a data download, from Init through downloading, decompressing, validating and
 * installing, plus pause, cancel, space and checksum outcomes.
 */
namespace Zennetia.Navigation.Data
{
    public enum DataDownloadStatus
    {
        Init,
        Preparing,
        Downloading,
        Pausing,
        Paused,
        Cancelling,
        Cancelled,
        NotEnoughSpace,
        Decompressing,
        Validating,
        DownloadFailed,
        DownloadSucceeded,
        Installing,
        Installed,
        InvalidChecksum
    }
}

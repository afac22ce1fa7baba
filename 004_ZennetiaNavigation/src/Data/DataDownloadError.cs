/*
 * Failure kinds for a data download: checksum, validation or decompression.
 */
namespace Zennetia.Navigation.Data
{
    public enum DataDownloadError
    {
        InvalidCheckSum,
        ValidationCancelled,
        DecompressionIsCancelled,
        DecompressionFailed
    }
}

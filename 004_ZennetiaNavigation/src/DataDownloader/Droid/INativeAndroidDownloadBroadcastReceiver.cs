/*
 * Declares only Start and Stop, both parameterless with no result.
 */
namespace Zennetia.Navigation.DataDownloader.Droid
{
    public interface INativeAndroidDownloadBroadcastReceiver
    {
        void Start();

        void Stop();
    }
}

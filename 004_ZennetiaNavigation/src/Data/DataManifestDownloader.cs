/*
 * Wraps one manifest request made through the shared comms layer: Download starts it and keeps the
 * returned handle so Cancel can stop it, and the completion callback passes the response on to
 * OnDataManifestDownloadCompleted subscribers.
 */
using System;
using Zennetia.Navigation.Comms;

namespace Zennetia.Navigation.Data
{
    public class DataManifestDownloader : IDataManifestDownloader
    {
        public event Action<AsyncCompletedEventArgs<string>> OnDataManifestDownloadCompleted;

        IManageable _request;

        public DataManifestDownloader()
        {

        }

        /// <summary>
        /// Downloads the data manifest for the given manifest name
        /// </summary>
        public void Download(string manifest, bool logErrors)
        {
            // Calling Download again overwrites the stored handle, so Cancel afterwards reaches
            // only the latest request.
            _request = CommsLayer.Instance.Manifest.GetDataManifest(
                new RequestAsyncCompletedEventHandler<string>((sender, args) => HandleDataManifestReponse(args)),
                manifest, logErrors);
        }

        /// <summary>
        /// cancels the data manifest download
        /// </summary>
        public void Cancel()
        {
            // Cancel does nothing before any Download, or once a response has been passed to a
            // subscriber.
            if (_request != null)
            {
                _request.Cancel();
            }
        }

        void HandleDataManifestReponse(AsyncCompletedEventArgs<string> response)
        {
            if (OnDataManifestDownloadCompleted != null)
            {
                OnDataManifestDownloadCompleted(response);
                _request = null;
            }
        }
    }
}

/*
 * Progress event data that pairs a request with its current byte position and gives that position
 * as a ratio of the request's ContentLength.
 */
using System;

namespace Zennetia.Navigation.Comms
{
    public class DownloadProgressEventArgs : EventArgs
    {
        public DownloadProgressEventArgs(ICommsRequest commsRequest, long currentPosition)
        {
            CommsRequest = commsRequest;
            CurrentPosition = currentPosition;
        }

        public ICommsRequest CommsRequest { get; }

        public long CurrentPosition { get; }

        /// <summary>
        /// Floating division, so position 512 of 2048 gives 0.25; a ContentLength of 0 gives
        /// Infinity or NaN rather than throwing.
        /// </summary>
        public double ProgressRatio => (double)CurrentPosition / CommsRequest.RequestInfo.ContentLength;
    }

    public delegate void DownloadProgressEventHandler(object sender, DownloadProgressEventArgs e);
}

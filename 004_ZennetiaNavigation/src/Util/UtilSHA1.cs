using System.IO;
using System.Security.Cryptography;
using System.Text;
using Zennetia.Navigation.Fx;
using System;
using Zennetia.GeoBase;

namespace Zennetia.Navigation.Util
{
    public class UtilSHA1
    {
        /// <summary>
        /// Volatile so a cancel set from another thread is seen by the hashing loop without a lock.
        /// </summary>
        private volatile bool _isCancelled;
        /// <summary>
        /// Bytes read per pass; the hash only ever sees one buffer of this size at a time.
        /// </summary>
        private const int BufferSize = 128 * 1024; // 128k

        public event ProgressEventHandler OnProgressChanged;

        /// <summary>
        /// Flag this property to True to allow others to cancel our operations.  This could cause an exception, or it might
        /// just return a 0-length string, the calling code just has to watch for that.
        /// </summary>
        /// <value>The is cancelled.</value>
        public bool IsCancelled
        {
            get { return _isCancelled; }
            set { _isCancelled = value; }
        }

        /// <summary>
        /// We throttle the updates of the progress percentage so the cacluation doesn't spend all of its time doing that.
        /// Updates that come in rapid succession onto a GUI thread could really slow things down, or a number of other
        /// things.  This is the time in millisconds between updates.
        /// </summary>
        /// <value>The progress report interval.</value>
        public int ProgressReportInterval
        {
            get { return _progressReportInterval; }
            set { _progressReportInterval = value; }
        }

        /// <summary>
        /// Milliseconds between progress events; 600 means at most about two reports a second
        /// during a long hash.
        /// </summary>
        private volatile int _progressReportInterval = 600;

        public UtilSHA1()
        {
            IsCancelled = false;
        }

        /// <summary>
        /// computes the SHA1 hash of the specified filename
        /// </summary>
        /// <param name="filename">path name to the file containing the data</param>
        /// <returns>A hexadecimal string representing the SHA1 hash for the file</returns>
        public string ComputeHash(string filename)
        {
            var hash = string.Empty;

            // FileMode.Open throws if the file does not exist, so a missing file never yields an
            // empty hash.
            using (var s = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                hash = ComputeHash(s);
            }

            return hash;
        }

        /// <summary>
        /// computes the SHA1 hash of the specified data
        /// </summary>
        /// <param name="data"></param>
        /// <returns>A hexadecimal string representing the SHA1 hash for the data</returns>
        public string ComputeHashOfString(string data)
        {
            var hash = string.Empty;

            // ASCII turns every non-ASCII character into a single substitute byte, so two strings
            // differing only there hash the same.
            var a = Encoding.ASCII.GetBytes(data);
            using (var s = new MemoryStream(a))
            {
                // Writing advances the position, but ComputeHash(Stream) resets it to 0, so only
                // the constructor's bytes are hashed once.
                s.Write(a, 0, data.Length);
                hash = ComputeHash(s);
            }

            return hash;
        }

        /// <summary>
        /// Computes the SHA1 hash of the whole stream, starting from its beginning.
        /// </summary>
        /// <param name="stream"></param>
        /// <returns>A hexadecimal string representing the SHA1 hash for the stream</returns>
        public string ComputeHash(Stream stream)
        {
            // Hashing always starts at the beginning, so the stream must be seekable and any
            // caller position is lost.
            stream.Position = 0;

            var sha = new SHA1CryptoServiceProvider();
            var bytesRead = 0;
            var buffer = new byte[BufferSize];

            // We'll use this for the task-complete parameter
            var lengthOfStream = stream.Length;
            var totalBytesRead = 0L;

            // and this to report the progress.
            var progressArgs = new ProgressEventArgs(0, null);
            var time1 = DateTime.Now;

            // Stops on cancel or once Length bytes are consumed; a stream that grows while being
            // read is hashed only up to its starting length.
            while (!_isCancelled && totalBytesRead < lengthOfStream)
            {
                bytesRead = stream.Read(buffer, 0, BufferSize);
                // A zero read before Length is reached makes no progress, so a stream that reports
                // more length than it delivers spins here until cancelled.
                if (bytesRead <= 0)
                    continue;

                totalBytesRead += bytesRead;

                // Only the block that reaches Length is finalised; every earlier block stays open
                // for more input.
                if (totalBytesRead < lengthOfStream)
                {
                    // transform the block, but not as the final block
                    sha.TransformBlock(buffer, 0, bytesRead, buffer, 0);

                    if (OnProgressChanged != null)
                    {
                        // See if we have to fire an event
                        var time2 = DateTime.Now;
                        // Events fire only when more than ProgressReportInterval ms have passed
                        // since the last one, so a fast hash may report nothing until 100%.
                        if ((time2 - time1).TotalMilliseconds > ProgressReportInterval)
                        {
                            time1 = time2;
                            // For example, 64 MB read of a 256 MB file gives 25.0.
                            progressArgs.ProgressPercentage = 100.0 * (totalBytesRead / (double)lengthOfStream);
                            FireProgressChangedEvent(progressArgs);
                        }
                    }
                }
                else
                {
                    // Finalising here makes sha.Hash readable; without it reading Hash throws.
                    sha.TransformFinalBlock(buffer, 0, bytesRead);

                    // Send a 100% complete message too.
                    if (OnProgressChanged != null)
                    {
                        progressArgs.ProgressPercentage = 100.0;
                        FireProgressChangedEvent(progressArgs);
                    }
                }
            }

            // An empty stream never enters the loop, so it is finalised here to give the hash of
            // zero bytes.
            if (!_isCancelled && lengthOfStream == 0)
                sha.TransformFinalBlock(buffer, 0, 0);

            // A cancelled hash returns an empty string, never a partial hash.
            if (!_isCancelled)
                return HexStringFromBytes(sha.Hash);

            return string.Empty;
        }

        ///
        /// Raises the progress changed event.
        ///
        private void FireProgressChangedEvent(ProgressEventArgs progressEventArgs)
        {
            if (OnProgressChanged != null)
                OnProgressChanged(this, progressEventArgs);
        }

        /////// Helper functions from here on

        /// <summary>
        /// Convert an array of bytes to a string of hex digits
        /// </summary>
        /// <param name="bytes">array of bytes</param>
        /// <returns>String of hex digits</returns>
        public string HexStringFromBytes(byte[] bytes)
        {
            // Two uppercase hex digits per byte, so SHA1's 20 bytes give 40 characters.
            var sb = new StringBuilder();
            foreach (var b in bytes)
            {
                var hex = b.ToString("X2");
                sb.Append(hex);
            }
            return sb.ToString();
        }
    }
}

using System;
using System.IO;
using Zennetia.GeoBase.Internal;

namespace Zennetia.GeoBase
{
    /// <summary>
    /// Can swap a file from disk into a stream, used by JNI bindings
    /// </summary>
    [Unobfuscated]
    class StreamUtil
    {
        const int BufferSize = 8192;

        /// <summary>
        /// From the GBFS/TGBIN, load the file and copy it into a memorystream so the reader can close the file
        /// </summary>
        /// <param name="path">Path to the file to load</param>
        /// <returns>A stream holding the file's contents, or null if the file does not exist</returns>
        internal static Stream OpenStreamFromFile(string path)
        {
            // A missing file yields null instead of an exception. Callers must check for it.
            if (!File.Exists(path))
                return null;
            var memStream = new MemoryStream();
            var buffer = new byte[BufferSize];
            int nRead;
            using(var fileStream = File.OpenRead(path))
            {
                while ((nRead = fileStream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    memStream.Write(buffer, 0, nRead);
                }
            }
            // Rewind the stream so the reader starts at the first byte. The file itself is already
            // closed at this point.
            memStream.Position = 0;
            return memStream;
        }

        /// <summary>
        /// Copies a stream to a file on disk
        /// </summary>
        /// <param name="path">Path to the file to save the stream to</param>
        /// <param name="stream">The stream to write to disk</param>
        /// <returns>True if completed successfully</returns>
        internal static bool SaveStreamToFile(string path, Stream stream)
        {
            // FileMode.Create truncates any existing file at the path.
            return SaveStreamToFile(path, stream, FileMode.Create);
        }

        /// <summary>
        /// Copies a stream to a file on disk
        /// </summary>
        /// <param name="path">Path to the file to save the stream to</param>
        /// <param name="stream">The stream to write to disk</param>
        /// <param name="fileMode">File mode when creating the file</param>
        /// <returns>True if completed successfully</returns>
        internal static bool SaveStreamToFile(string path, Stream stream, FileMode fileMode)
        {
            var buffer = new byte[BufferSize];
            // Rewinding makes the whole stream get written, wherever the caller left its position.
            // This requires a seekable stream.
            stream.Position = 0;
            int nRead;
            using(var fileStream = new FileStream(path, fileMode))
            {
                while ((nRead = stream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    fileStream.Write(buffer, 0, nRead);
                }
            }
            // Failures surface as exceptions from the file or stream calls, so this method only
            // ever returns true.
            return true;
        }
        
        /// <summary>
        /// Gets bytes from the specified stream.
        /// </summary>
        internal static byte[] GetBytes(Stream stream, int startIndex, int count)
        {
            var bytes = new byte[count];
            // Seeking here requires a seekable stream. The read starts at startIndex, counted from
            // the start of the stream.
            stream.Position = startIndex;
            stream.Read(bytes, 0, count);

            return bytes;
        }

        /// <summary>
        /// Creates a new stream starting at the specified position from the input stream.
        /// </summary>
        internal static Stream CopyStream(Stream inputStream, int startIndex, int count)
        {
            inputStream.Position = startIndex;
            var newStream = new MemoryStream();
            var buffer = new byte[BufferSize];

            int totalRead = 0;
            int nRead;

            // Each read asks for at most the bytes still left to reach count. The copy therefore
            // ends after count bytes or at end of stream, whichever comes first.
            while ((nRead = inputStream.Read(buffer, 0, Math.Min(buffer.Length, count - totalRead))) > 0
                      && totalRead <= count)
            {
                totalRead += nRead;
                newStream.Write(buffer, 0, nRead);
            }

            newStream.Position = 0;
            return newStream;
        }

        /// <summary>
        /// Copies the stream to end of stream, without seeking to the end, instead only reading
        /// to end for non-seekable streams
        /// </summary>
        internal static Stream CopyStreamToEndWithoutSeek(Stream inputStream)
        {
            // The input's Position is never touched, so this works on streams that cannot seek.
            var newStream = new MemoryStream();
            int nRead;
            do
            {
                var buffer = new byte[BufferSize];
                nRead = inputStream.Read(buffer, 0, BufferSize);
                // The final read returns zero, which adds a zero-length write that leaves the data
                // unchanged.
                newStream.Write(buffer, 0, nRead);
            } while (inputStream.CanRead && nRead > 0);

            newStream.Position = 0;
            return newStream;
        }


    }

}

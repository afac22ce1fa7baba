using System;
using System.IO;
using System.Text;

namespace Zennetia.Navigation.Logging
{
    /// <summary>
    /// A log kept in a file: lines are appended, and the newest part (the size asked for,
    /// starting at a whole line) is read back, to be sent with feedback.
    /// </summary>
    public class LogFileCache : ILoggingCache
    {
        readonly string _path;
        readonly Func<bool> _enabled;

        public LogFileCache(string path, Func<bool> enabled)
        {
            _path = path;
            _enabled = enabled;
        }

        public bool LogToCacheEnabled => _enabled();

        public LogLevel Level { get; set; } = LogLevel.Default;

        public void Write(string text)
        {
            if (!LogToCacheEnabled) return;
            lock (this) File.AppendAllText(_path, text + Environment.NewLine);
        }

        public string Read(int sizeInBytes)
        {
            lock (this)
            {
                if (!File.Exists(_path) || sizeInBytes <= 0) return string.Empty;
                using (var stream = new FileStream(_path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    var start = Math.Max(0, stream.Length - sizeInBytes);
                    stream.Position = start;
                    var bytes = new byte[stream.Length - start];
                    var read = 0;
                    while (read < bytes.Length) read += stream.Read(bytes, read, bytes.Length - read);
                    var text = Encoding.UTF8.GetString(bytes);
                    // A cut line is left out.
                    if (start > 0)
                    {
                        var firstLineEnd = text.IndexOf('\n');
                        text = firstLineEnd < 0 ? string.Empty : text.Substring(firstLineEnd + 1);
                    }
                    return text;
                }
            }
        }
    }
}

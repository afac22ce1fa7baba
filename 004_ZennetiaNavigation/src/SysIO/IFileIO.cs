using System.IO;

namespace Zennetia.Navigation.SysIO
{
    /// <summary>
    /// Provides an interface similar to that of System.IO.
    /// </summary>
    /// <remarks>Needed as the Java framework doesn't support various common
    /// IO required files.</remarks>
    public interface IFileIO
    {
        void CreateDirectory(string path);

        void DeleteDirectory(string path, bool recursive);

        bool DirectoryExists(string path);

        /// <summary>
        /// Moves are source then destination, for both directories and files.
        /// </summary>
        void DirectoryMove(string source, string destination);

        string[] GetDirectories(string path);

        string[] GetFiles(string path);

        /// <summary>
        /// This overload filters by searchPattern; the other returns every file.
        /// </summary>
        string[] GetFiles(string directory, string searchPattern);

        void DeleteFile(string path);

        bool FileExists(string path);

        void FileMove(string source, string destination);

        /// <summary>
        /// The caller owns any returned stream and must dispose it.
        /// </summary>
        Stream OpenFile(string path, FileMode mode);

        Stream OpenReadFile(string path);

        string ReadAllText(string path);

        void WriteAllText(string path, string content);

        /// <summary>
        /// Size is a long, so files over 2 GB fit.
        /// </summary>
        long GetFileSize(string path);

    }
}

/*
 * A cache with a settable level that accepts text writes and sized reads.
 */
namespace Zennetia.Navigation.Logging
{
    public interface ILoggingCache
    {
        bool LogToCacheEnabled { get; }
        
        LogLevel Level { get; set; }

        void Write(string text);

        string Read(int sizeInBytes);
    }
}

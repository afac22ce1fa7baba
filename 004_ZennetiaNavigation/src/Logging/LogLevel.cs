namespace Zennetia.Navigation.Logging
{
    /// <summary>
    /// Default equals Info and High equals Error, so ToString on those values may print either
    /// name.
    /// </summary>
    public enum LogLevel
    {
        Default = Info,
        Error = 2,
        Warn = 1,
        Info = 0,
        Debug = -1,
        High = 2, // Synomym for highest value of logging which is error.
    }
}

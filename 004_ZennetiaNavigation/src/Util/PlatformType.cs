namespace Zennetia.Navigation.Util
{
    /// <summary>
    /// The device platform a value is processed for (token replacement in URLs and texts).
    /// </summary>
    public enum PlatformType
    {
        Android,
        iOS,
    }
}

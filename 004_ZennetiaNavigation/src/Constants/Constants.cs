namespace Zennetia.Navigation.Constants
{
    public static class Constants
    {
        /// <summary>
        /// The Mixpanel project token. This build carries none, so analytics stay off until one
        /// is set in the settings.
        /// </summary>
        public static string GetMixPanelToken() => string.Empty;
    }
}

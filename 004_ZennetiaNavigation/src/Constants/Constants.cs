namespace Zennetia.Navigation.Constants
{
    public static class Constants
    {
        /// <summary>
        /// The Mixpanel project token: the one the MixpanelToken setting holds (the back office
        /// sends it with the driver's settings). The build carries none; without the setting it
        /// is empty and analytics stay off.
        /// </summary>
        public static string GetMixPanelToken() => Preferences.Get(Settings.Keys.MixpanelToken, string.Empty);
    }
}

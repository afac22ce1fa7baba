using System.Reflection;

namespace Zennetia.Navigation.Comms
{
    /// <summary>
    /// How the app names itself to the back-office platforms.
    /// </summary>
    public static class Agents
    {
        public const string NaviGoClientId = "navigo-android";

        public const string NaviGoConfiguration = "navigo";

        /// <summary>App name and version, as sent in User-Agent headers.</summary>
        public static string UserAgent => "NaviGo/" + typeof(Agents).Assembly.GetName().Version;
    }
}

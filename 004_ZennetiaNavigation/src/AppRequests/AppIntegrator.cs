namespace Zennetia.Navigation.AppRequests
{
    /// <summary>
    /// An integrated fleet app: its package and the phrase that names it in the menu.
    /// </summary>
    public class AppInfo
    {
        public AppInfo(IntegrateAppType type, string packageName, string appMenuDisplayPhrase)
        {
            Type = type;
            PackageName = packageName;
            AppMenuDisplayPhrase = appMenuDisplayPhrase;
        }

        public IntegrateAppType Type { get; }

        public string PackageName { get; }

        public string AppMenuDisplayPhrase { get; }
    }

    /// <summary>
    /// The device's app launcher: whether an app is installed, and bringing it up.
    /// </summary>
    public interface IIntent
    {
        bool IsInstalled(AppInfo appInfo);

        void Launch(AppInfo appInfo);
    }

    /// <summary>
    /// The fleet app navigation works with, once one has introduced itself (IntegratedApp), and
    /// the switch back to it from the menu.
    /// </summary>
    public static class AppIntegrator
    {
        /// <summary>Set when an integrated app starts navigation; null until then.</summary>
        public static AppInfo IntegratedApp { get; set; }

        /// <summary>Set while automated UI tests drive the app: the integrated app counts as installed.</summary>
        public static bool AutoTestMode { get; set; }

        public static AppInfo GetAppInfoIntegratedApp() => IntegratedApp;

        public static bool IsAutoTestMode() => AutoTestMode;

        public static void GoToIntegratedApp(AppInfo appInfo)
        {
            if (appInfo != null && TinyIoC.TinyIoCContainer.Current.TryResolve(out IIntent intent))
            {
                intent.Launch(appInfo);
            }
        }
    }
}

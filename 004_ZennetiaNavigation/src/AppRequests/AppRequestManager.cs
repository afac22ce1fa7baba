namespace Zennetia.Navigation.AppRequests
{
    /// <summary>
    /// Handles the requests integrated fleet apps send to navigation. A sign-in it requests for
    /// them (a token refresh) that fails is shown to the driver as an alert, not on the login page.
    /// </summary>
    public class AppRequestManager
    {
        /// <summary>The menu phrase of an integrated app of the given type.</summary>
        public static string MenuPhrase(IntegrateAppType type) => "menu/integrated_app/" + type;

        /// <summary>
        /// An integrated fleet app started navigation: it becomes the app the menu hands back to.
        /// </summary>
        public void OnLaunchedBy(IntegrateAppType type, string packageName)
        {
            Logging.Logger.Log($"Started by {type} ({packageName}).");
            AppIntegrator.IntegratedApp = new AppInfo(type, packageName, MenuPhrase(type));
        }
    }
}

namespace Zennetia.Navigation.AppRequests
{
    /// <summary>
    /// Handles the requests integrated fleet apps send to navigation. A sign-in it requests for
    /// them (a token refresh) that fails is shown to the driver as an alert, not on the login page.
    /// </summary>
    public class AppRequestManager
    {
    }
}

/*
 * Enumerates integrating app types; None is the first member and so the default value, 0.
 */
namespace Zennetia.Navigation.AppRequests
{
    public enum IntegrateAppType
    {
        None,
        WorkPlan,
        RevealDriverApp,
        RevealFieldApp,
        Workforce,
        NavAPITester,
        AlraniaXRS,
        BelbemexDriveApp,
        BelbemexRoadnetMobileApp,
    }
}

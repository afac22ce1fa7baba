/*
 * Builds a spoken instruction string from two navigation events; the two distance limits default
 * to 300 and 500 when omitted.
 */
using Zennetia.GeoBase.Navigation;

namespace Zennetia.Navigation.Guidance.Announcements
{
    public interface ITTSInstructionBuilder
    {
        string GetMovementInstuctions(NavigationEvent firstEvent, NavigationEvent secondEvent, double maxDistanceMovement1 = 300, double maxDistanceMovement2 = 500);
    }
}

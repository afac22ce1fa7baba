/*
 * Raises OnApproachJunction with a JunctionSVGInfo, and OnLeaveJunction. It takes route segment
 * and vehicle orientation updates, and detection is bracketed by StartDetectJunction and
 * StopDetectJunction.
 */
using Zennetia.Navigation.Guidance;
using Zennetia.Navigation.Mapping;

namespace Zennetia.Navigation.Junctions
{
    public interface IJunctionDetector
    {
        event System.Action<JunctionSVGInfo> OnApproachJunction;

        event System.Action OnLeaveJunction;

        void UpdateRouteSegment(INavMovementEvent navMovement);

        void UpdateVehiclePosition(Orientation orientation);

        void StartDetectJunction();

        void StopDetectJunction();

        void Dispose();
    }

    /// <summary>
    /// GenericJunctionView is zero and the default.
    /// </summary>
    public enum ImageKind
    {
        GenericJunctionView,
        SignAsReal
    }
}

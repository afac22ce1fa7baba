/*
 * Holds immutable time and distance notification policies, which are reloaded together on request.
 * It computes the seconds to the next direction from the vehicle status and an optional current
 * movement.
 */
using System;
using System.Collections.Immutable;
using LanguageExt;

namespace Zennetia.Navigation.Guidance
{
    public interface INotificationCoordinator
    {
        ImmutableList<TimeSpan> TimePolicy { get; }

        ImmutableList<NotificationDistanceWindow> DistancePolicy { get; }

        double GetTimeToNextDirectionS(IVehicleStatus vehicleStatus, Option<INavMovementEvent> currentMovement);

        void ReloadDistanceAndTimeToTurnPolicy();
    }
}

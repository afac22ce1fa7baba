/*
 * Gives the vehicle spec and raises an event when the spec is updated.
 */
using System;
using Zennetia.GeoBase.Routing;

namespace Zennetia.Navigation.Types
{
    public interface IVehicleSpecSource
    {
        VehicleSpec GetVehicleSpec();
        event EventHandler VehicleSpecUpdated;
    }
}

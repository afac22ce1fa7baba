/*
 * Camera and overlay hooks for a map view. Update gets position, altitude, tilt and rotation by
 * ref, so it can change them, with viewport size and vehicle by value.
 */
using System.Collections.Generic;


namespace Zennetia.GeoBase.Mapping
{
    public interface IMapDelegate
    {
        bool IsInteractive
        {
            get;
        }

        bool IsFollowingVehicle
        {
            get;
        }

        double CurrentAltitude { get; set; }

        void Update(ref LatLon location, ref double altitude, ref double tilt, ref double rotation, double width, double height, Vehicle vehicle);

        void OnPan();

        void OnPinch();

        IList<LatLon> RoutePath { get; set; }
        IList<LatLon> InferredRoutePath { get; }

        LatLon TurnArrow { get; set; }

    }
}

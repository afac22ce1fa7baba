/*
 * Encodes a list of coordinates into a single string.
 */
using Zennetia.GeoBase;
using System.Collections.Generic;

namespace Zennetia.Navigation.RouteReporting
{
    public interface IRoutePositionEncoder
    {
        string EncodePoints(IList<LatLon> points);
    }
}

using System.Collections.Generic;
using Zennetia.GeoBase;

namespace Zennetia.Navigation.RouteReporting
{
    /// <summary>Encodes positions as the app's compressed point deltas (Util.SerializeRouteTrace).</summary>
    public class RoutePositionEncoder : IRoutePositionEncoder
    {
        public string EncodePoints(IList<LatLon> points) => Util.Util.SerializeRouteTrace(points);
    }
}

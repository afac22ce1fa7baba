using System;
using Zennetia.GeoBase;
using Zennetia.Routing.Internal;
using Zennetia.Routing.Vehicle;

namespace Zennetia.Routing
{
    /// <summary>
    ///     A route stop represents an extra waypoint along a route, as well as
    ///     containing it's own vehicle to obtain specific route geometry between this
    ///     stop and the next.
    /// </summary>
    public class RouteStop : IRouteStop
    {
        #region Constructors

        /// <summary>
        ///     Creates a new RouteStop using the specified parameters.
        /// </summary>
        /// <exception cref="System.ArgumentNullException">Thrown when outboundVehicle is null.</exception>
        public RouteStop(LatLon location, IVehicle outboundVehicle, string description = null)
        {
            // Every stop must carry a vehicle, because it decides the geometry of the leg that
            // follows. Location and description may be left empty.
            if (outboundVehicle == null) throw new ArgumentNullException("outboundVehicle");

            // All three properties have private setters, so a constructed stop cannot change
            // afterwards.
            Location = location;
            OutboundVehicle = outboundVehicle;
            Description = description;
        }

        /// <summary>
        /// Leaves every property at its default, including a null OutboundVehicle. This is
        /// reachable only from inside the class or through reflection.
        /// </summary>
        private RouteStop()
        {
        }

        #endregion

        #region IRouteStop Members

        /// <summary>
        ///     The geographic location of the waypoint.
        /// </summary>
        /// <value> The location. </value>
        public LatLon Location { get; private set; }

        /// <summary>
        ///     Gets the description.
        /// </summary>
        /// <value> The description. </value>
        public string Description { get; private set; }

        /// <summary>
        ///     The definition of vehicle that should be used to compute the route between this stop and the next.
        /// </summary>
        /// <value> The outbound vehicle. </value>
        public IVehicle OutboundVehicle { get; private set; }

        #endregion

        /// <summary>
        ///     Determines whether the specified <see cref="System.Object" /> is equal to this instance.
        /// </summary>
        /// <param name="obj"> The <see cref="System.Object" /> to compare with this instance. </param>
        /// <returns>
        ///     <c> true </c> if the specified <see cref="System.Object" /> is equal to this instance; otherwise, <c> false </c> .
        /// </returns>
        public override bool Equals(object obj)
        {
            return obj != null && GetType() == obj.GetType() && Equals((RouteStop) obj);
        }

        /// <summary>
        ///     Determines whether the specified <see cref="RouteStop" /> is equal to this instance.
        /// </summary>
        /// <param name="obj"> The <see cref="RouteStop" /> to compare with this instance. </param>
        /// <returns>
        ///     <c> true </c> if the specified <see cref="RouteStop" /> is equal to this instance; otherwise, <c> false </c> .
        /// </returns>
        public bool Equals(RouteStop obj)
        {
            // All three fields take part, so the same place visited with a different vehicle or
            // description counts as a different stop.
            return obj != null && Location.Equals(obj.Location) && Equals(OutboundVehicle, obj.OutboundVehicle) &&
                   Equals(Description, obj.Description);
        }

        /// <summary>
        ///     Returns a hash code for this instance.
        /// </summary>
        /// <returns>
        ///     A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table.
        /// </returns>
        public override int GetHashCode()
        {
            // Uses the same three fields as Equals, so equal stops hash alike.
            return HashUtils.CombineHashCodes(Location.GetHashCode(), HashUtils.GetHashCode(OutboundVehicle),
                HashUtils.GetHashCode(Description));
        }

        /// <summary>
        ///     Returns a <see cref="System.String" /> that represents this instance.
        /// </summary>
        /// <returns>
        ///     A <see cref="System.String" /> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            return string.Format("{0}: {1}, {2}: {3}, {4}: {5}", "Location", Location, "OutboundVehicle",
                OutboundVehicle, "Description", Description);
        }

        /// <summary>
        /// Creates a new RouteStop based off <paramref name="routeStop"/>, using a different vehicle.
        /// </summary>
        public static RouteStop CopyOf(IRouteStop routeStop, IVehicle vehicle)
        {
            // Keeps the location and description and swaps only the vehicle. A null vehicle is
            // rejected by the constructor.
            return new RouteStop(routeStop.Location, vehicle, routeStop.Description);
        }
    }
}

using System;
using System.ComponentModel;
using Zennetia.GeoBase.Navigation;
using Zennetia.GeoBase.Concurrency;

namespace Zennetia.GeoBase.Routing
{
	/// <summary>
	/// An IRoute object represents a route, it is a list of RouteStops with
	/// methods to define them and get the directions to navigate them,
	/// as well as storing current state to allow the route to be recalculated.
	/// </summary>
	public interface IRoute : IDisposable
	{
		/// <summary>Adds a stop to the end of the route.</summary>
		/// <example>
		/// <code>
		/// route.AddStop(new RouteStop(new LatLon(45.456, 123.456)));
		/// </code>
		/// </example>
		void AddStop(RouteStop stop);

		/// <summary>
		/// Adds a stop to the route at a specific position,  e.g. to make a destination into
		/// a waypoint, or to replace the origin with a new location.
		/// </summary>
		void AddStop(RouteStop stop, int at);

		/// <summary>Inserts a range of stops at the end of the route</summary>
		void AddStops(params RouteStop[] stops);

		/// <summary>Calculates a route using the given RouteStops.</summary>
		void Calculate();

		/// <summary>Calculates a route using the given RouteStops,  allowing for cancellation.</summary>
		void Calculate(CancellationToken cancelToken);

		/// <summary>Calculates a route using the given units of measure for instructions.</summary>
		/// <example>
		/// <code>
		/// IRoute route = GeoBase.Instance.GetRoute();
		/// route.AddStop(new LatLon(-37.8, 145));
		/// route.AddStop(new LatLon(-37.7, 149));
		/// route.Calculate(UnitSystem.Metric);
		/// </code>
		/// </example>
		void Calculate(UnitSystem units);

		/// <summary>
		/// Calculates a route using the given units of measure for instructions and
		/// cancellation token.
		/// </summary>
		void Calculate(UnitSystem units, CancellationToken cancelToken);

		/// <summary>Calculates a route using the given units of measure for instructions.</summary>
		/// <example>
		/// <code lang="C#">
		/// using Zennetia.GeoBase;
		/// using Zennetia.GeoBase.Navigation;
		/// using Zennetia.GeoBase.Routing;
		/// 
		/// public void Example( )
		/// {
		/// 	IRoute route = GeoBase.Instance.GetRoute();
		/// 	route.AddStop(new LatLon(-37.8, 148));
		/// 	route.AddStop(new LatLon(-37.9, 149));
		/// 	route.Calculate(UnitSystem.Metric);
		/// }
		/// </code>
		/// <code lang="JScript.NET">
		/// import Zennetia.GeoBase;
		/// import Zennetia.GeoBase.Navigation;
		/// import Zennetia.GeoBase.Routing;
		/// 
		/// var route = GeoBase.Instance.GetRoute();
		/// route.AddStop(new LatLon(-37.5, 145));
		/// route.AddStop(new LatLon(-37.8, 149));
		/// route.Calculate(UnitSystem.Metric);
		/// </code>
		/// </example>
		void Calculate(UnitSystem units, IAsyncDirectionsHandler handler);

		/// <summary>
		/// Calculates a route using the given units of measure for instructions,
		/// the IAsyncDirectionsHandler class and cancellation token.
		/// </summary>
		void Calculate(UnitSystem units, IAsyncDirectionsHandler handler,
			CancellationToken cancelToken);

		/// <summary>
		/// Calculates the cost of traveling from each stop to each other stop.
		/// Only time on the site is considered and not the time they have to wait at the stop,
		/// so it is likely that the actual time is significantly longer than the cost.
		/// </summary>
		double[][] CalculateCostMatrix();

		/// <summary>
		/// Calculates the cost of traveling from each stop to each other stop,  allowing for
		/// cancellation.
		/// </summary>
		double[][] CalculateCostMatrix(CancellationToken cancelToken);

		/// <summary>True if the route has been calculated, false otherwise.</summary>
		bool Calculated { get; }

		/// <summary>Removes all the stops from the route.</summary>
		void Clear();

		/// <summary>Clears the stops.</summary>
		void ClearStops();

		/// <summary>Removes a single stop.</summary>
		/// <example>
		/// <code>
		/// if (route.StopCount &gt; 0)
		/// {
		///	route.DeleteStop(route.GetStop(0));
		/// }
		/// </code>
		/// </example>
		void DeleteStop(RouteStop aStop);

		/// <summary>The ending point of the route.</summary>
		/// <example>
		/// <code lang="C#">
		/// LatLon latLon = new LatLon(-33.9, 151.1);
		/// route.End = new RouteStop(latLon);
		/// </code>
		/// </example>
		RouteStop End { get; set; }

		/// <summary>Forces the route to be recalculated.</summary>
		void ForceRecalculate();

		/// <summary> When set to true disables network purging and other optimizations
		///	that happen under memory pressure conditions.</summary>
		/// <example>
		/// <code lang="C#">
		/// using Zennetia.GeoBase.Routing;
		/// using Zennetia.GeoBase;
		/// using Zennetia.GeoBase.Navigation;
		/// 
		/// public void Example( )
		/// {
		/// 	IRoute route = GeoBase.Instance.GetRoute();
		///		route.PersistNetwork = true;
		/// }
		/// 
		/// </code>
		/// </example>
		bool PersistNetwork { get; set; }

		/// <summary>The directions to navigate this route.</summary>
		/// <example>
		/// <code lang="C#">
		/// if (route.Calculated)
		/// {
		///	Directions dir = route.GetDirections();
		///	if (dir != null)
		///	{
		///		OnUpdateDirections(dir);
		///	
		///		OnDisplayDirections();
		///	}
		/// }
		/// </code>
		/// </example>
		Directions GetDirections();

		/// <summary>Gets the directions to navigate this route,  allowing for cancellation.</summary>
		Directions GetDirections(CancellationToken cancelToken);

		/// <summary>Gets the directions to navigate this route in the specified unit of measure.</summary>
		/// <example>
		/// <code lang="C#">
		/// Directions d = route.GetDirections(UnitSystem.ImperialFeet);
		/// </code>
		/// </example>
		/// <seealso cref="Directions"/>
		Directions GetDirections(UnitSystem units);

		/// <summary>
		/// Gets the directions to navigate this route,  allowing for cancellation,
		/// and in the specified unit of measure.
		/// </summary>
		Directions GetDirections(UnitSystem units, CancellationToken cancelToken);

		/// <summary>
		/// Gets the directions to navigate this route in the specified language,  e.g.English.
		/// </summary>
		/// <example>
		/// <code lang="C#">
		/// using Zennetia.GeoBase;
		/// using Zennetia.GeoBase.Navigation;
		/// using Zennetia.GeoBase.Routing;
		/// 
		/// public void Example( )
		/// {
		/// 	IRoute route = GeoBase.Instance.GetRoute();
		/// 	VehicleSpec vehicleSpec = new VehicleSpec();
		/// 	vehicleSpec.Width = 200;
		/// 
		/// 	RouteStop stop1 = new RouteStop(new LatLon(45.456, 123.456));
		/// 	route.AddStop(stop1);
		/// 	RouteStop stop2 = new RouteStop(new LatLon(46.456, 69.456));
		/// 	route.AddStop(stop2);
		/// 
		/// 	route.Strategy = RoutingStrategy.OptimalPreferred;
		/// 	route.VehicleSpec = vehicleSpec;
		/// 	route.Calculate();
		/// 	Directions directions = route.GetDirections();
		/// }
		/// </code>
		/// <code lang="JScript.NET">
		/// import Zennetia.GeoBase;
		/// import Zennetia.GeoBase.Navigation;
		/// import Zennetia.GeoBase.Routing;
		/// 
		/// var route = GeoBase.Instance.GetRoute();
		/// var vehicleSpec = new VehicleSpec();
		/// vehicleSpec.Width = 200;
		/// 
		/// var stop1 = new RouteStop(new LatLon(-37.7, 115));
		/// route.AddStop(stop1);
		/// var stop2 = new RouteStop(new LatLon(-37.8, 169));
		/// route.AddStop(stop2);
		/// 
		/// route.Strategy = RoutingStrategy.OptimalPreferred;
		/// route.VehicleSpec = vehicleSpec;
		/// route.Calculate();
		/// var directions = route.GetDirections();
		/// </code>
		/// </example>
		Directions GetDirections(string culture);

		/// <summary>
		/// Gets the directions to navigate this route in the specified language and
		/// with cancellation.
		/// </summary>
		Directions GetDirections(string culture, CancellationToken cancelToken);

		/// <summary>
		/// Gets the directions to navigate this route in the specified language and unit of
		/// measure.
		/// </summary>
		Directions GetDirections(UnitSystem units, string culture);

		/// <summary>
		/// Gets the directions to navigate this route in the specified language and unit of
		/// measure with cancellation.
		/// </summary>
		Directions GetDirections(UnitSystem units, string culture, CancellationToken cancelToken);


		/// <summary>
		/// Gets the directions to navigate this route in the specified language,
		/// unit of measure, and asynchronously enumerate the instructions,  handling
		/// events through the IAsyncDirectionsHandler class.
		/// </summary>
		/// <example>
		/// <code lang="C#">
		/// using System;
		/// using Zennetia.GeoBase;
		/// using Zennetia.GeoBase.Navigation;
		/// using Zennetia.GeoBase.Routing;
		/// 
		/// class MyAsyncDirectionsHandler : IAsyncDirectionsHandler
		/// {
		///	// The async directions handler will holds a the Directions object that will 
		///	// hold the directions as they are being recieved. At the end of the handler's
		///	// lifetime this object can safely discarded.
		///	private Directions currentDirections;
		/// 
		///	public void OnDirectionsAppended(AsyncDirectionsEventArgs e)
		///	{
		///		currentDirections = e.NewDirections;
		///	}
		/// 
		///	public void OnDirectionsCommitted(AsyncDirectionsEventArgs e)
		///	{
		///	}
		/// 
		///	public void OnDirectionsClearUncommitted(AsyncDirectionsEventArgs e)
		///	{
		///	}
		/// 
		///	public void OnDirectionsCompleted(AsyncDirectionsEventArgs e)
		///	{
		///		currentDirections = null;
		///	}
		/// 
		/// }
		/// 
		/// public class Example
		/// {
		///		public void ExampleMethod()
		///		{
		///			IRoute route = GeoBase.Instance.GetRoute();
		///			VehicleSpec vehicleSpec = new VehicleSpec();
		///			vehicleSpec.Width = 200;
		///
		///			RouteStop stop1 = new RouteStop(new LatLon(-37.7, 115));
		///			route.AddStop(stop1);
		///			RouteStop stop2 = new RouteStop(new LatLon(-37.9, 186.456));
		///			route.AddStop(stop2);
		///
		///			route.Strategy = RoutingStrategy.OptimalPreferred;
		///			route.VehicleSpec = vehicleSpec;
		///			route.Calculate(UnitSystem.Metric, new MyAsyncDirectionsHandler());
		///			Directions directions = route.GetDirections();
		///		}
		/// }
		/// </code>
		/// <code lang="JScript.NET">
		/// import System;
		/// import Zennetia.GeoBase;
		/// import Zennetia.GeoBase.Navigation;
		/// import Zennetia.GeoBase.Routing;
		/// 
		/// class MyAsyncDirectionsHandler implements IAsyncDirectionsHandler
		/// {
		/// 	// The async directions handler will holds a the Directions object that will 
		/// 	// hold the directions as they are being recieved. At the end of the handler's
		/// 	// lifetime this object can safely discarded.
		/// 	private Directions currentDirections;
		/// 
		/// 	public function OnDirectionsAppended(e : AsyncDirectionsEventArgs)
		/// 	{
		/// 		currentDirections = e.NewDirections;
		/// 	}
		/// 
		/// 	public function OnDirectionsCommitted(e : AsyncDirectionsEventArgs)
		/// 	{
		/// 	}
		/// 
		/// 	public function OnDirectionsClearUncommitted(e : AsyncDirectionsEventArgs)
		/// 	{
		/// 	}
		/// 
		/// 	public function OnDirectionsCompleted(e : AsyncDirectionsEventArgs)
		/// 	{
		/// 		currentDirections = null;
		/// 	}
		/// 
		/// }
		/// 
		/// var asyncDirHandler = new MyAsyncDirectionsHandler();
		/// 
		/// var route = GeoBase.Instance.GetRoute();
		/// var vehicleSpec = new VehicleSpec();
		/// vehicleSpec.Width = 200;
		/// 
		/// var stop1 = new RouteStop(new LatLon(-37.7, 115));
		/// route.AddStop(stop1);
		/// var stop2 = new RouteStop(new LatLon(-37.9, 186.456));
		/// route.AddStop(stop2);
		/// 
		/// route.Strategy = RoutingStrategy.OptimalPreferred;
		/// route.VehicleSpec = vehicleSpec;
		/// route.Calculate(UnitSystem.Metric, asyncDirHandler);
		/// var directions = route.GetDirections();
		/// </code>
		/// </example>
		Directions GetDirections(UnitSystem units, string culture, IAsyncDirectionsHandler handler);

		/// <summary>
		/// Gets the directions to navigate this route in the specified language,
		/// unit of measure, and asynchronously enumerate the instructions,  handling
		/// events through the IAsyncDirectionsHandler class, and with cancellation.
		/// </summary>
		/// <seealso cref="Directions"/>
		/// <seealso cref="IAsyncDirectionsHandler"/>
		/// <seealso cref="AsyncDirectionsEventArgs"/>
		Directions GetDirections(UnitSystem units, string culture,
			IAsyncDirectionsHandler handler, CancellationToken cancelToken);

		/// <summary>
		/// Gets the stop with the specified number.
		/// Stops are numbered from 0 and upwards.
		/// </summary>
		RouteStop GetStop(int number);

		/// <summary>Optimizes the route.</summary>
		void OptimizeStops();

		/// <summary>Optimize the route stops using the specified start time.</summary>
		OptimizeResult OptimizeStops(DateTime startTime);

		/// <summary>the starting point of the route.</summary>
		/// <example>
		/// <code lang="C#">
		/// RouteStop StartingPoint = new RouteStop(new LatLon(45.456, 123.456));
		/// route.Start = StartingPoint;
		/// </code>
		/// </example>
		RouteStop Start { get; set; }

		/// <summary> Current time (GMT). </summary>
		DateTime CurrentTime { get; set; }

		/// <summary> The number of stops on the route. </summary>
		int StopCount { get; }

		/// <summary> The routing strategy used to calculate the route. </summary>
		RoutingStrategy Strategy { get; set; }

		/// <summary>the time and distance for the route.</summary>
		void GetTimeAndDistance(DistanceUnit units, out double distance, out TimeSpan time, LinkCost maxCost);

		/// <summary>
		/// Gets the time and distance for the route,  allowing for cancellation and a maximum link cost.
		/// </summary>
		void GetTimeAndDistance(DistanceUnit units, out double distance, out TimeSpan time,
			LinkCost maxCost, CancellationToken cancelToken);

		/// <summary>
		/// Gets the time and distance according to the vehicle specifications set.
		/// See VehicleSpec for details of setting a vehicle specification.
		/// </summary>
		void GetTimeAndDistance(DistanceUnit units, out double distance, out TimeSpan time);

		/// <summary>Gets the time and distance,  allowing for cancellation.</summary>
		void GetTimeAndDistance(DistanceUnit units, out double distance, out TimeSpan time,
			CancellationToken cancelToken);

		/// <summary>
		/// The vehicle specification that route calculation and time and distance take into
		/// account.
		/// </summary>
		VehicleSpec VehicleSpec { get; set; }

		/// <summary>Gets quick directions for the route.</summary>
		Directions GetQuickDirections();

		/// <summary>Gets the quick directions with cancellation.</summary>
		Directions GetQuickDirections(CancellationToken cancelToken);

		/// <summary>Gets the streets and directions linearly.</summary>
		Directions GetPath();

		/// <summary>Gets the path with cancellation.</summary>
		Directions GetPath(CancellationToken cancelToken);

		/// <summary> GetPath() uses sub-links, like, currentNetwork[100, 120], [120, 150],..
		/// The following API returns [100, 150], [150, 200],... as in the currentNetwork.
		/// This method is used to get logical streets, which is useful in route coloring,
		/// while streets in GetPath() may not be map streets.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		LogicalStreetLink[] GetPathLogicalStreetLinks();
		/// <summary> GetPath() uses sub-links, like, currentNetwork[100, 120], [120, 150],..
		/// The following API returns [100, 150], [150, 200],... as in the currentNetwork.
		/// This method is used to get logical streets, which is useful in route coloring,
		/// while streets in GetPath() may not be map streets.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		LogicalStreetLink[] GetPathLogicalStreetLinks(CancellationToken cancelToken);

		/// <summary>Gets the all geometry locations of the map route.</summary>
		Directions GetRouteHighlight();

		/// <summary>
		/// Gets the route highlight with cancellation.
		/// </summary>
		Directions GetRouteHighlight(CancellationToken cancelToken);

		/// <summary>
		/// Gets the route highlight.
		/// </summary>
		Directions GetRouteHighlight(string dataUrl);

		/// <summary>
		/// Gets the route highlight.
		/// </summary>
		Directions GetRouteHighlight(string dataUrl, CancellationToken cancelToken);

		/// <summary>
		/// Creates a constraint from fromLink over linkids, with length and the start, first
		/// intermediate and end locations.
		/// </summary>
		void CreateConstraint(ulong fromLink, ulong[] linkids, int length, LatLon startLoc, LatLon firstInterLoc, LatLon endLoc);
	}
}

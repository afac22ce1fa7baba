using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Xunit;
using Zennetia.GeoBase;
using Zennetia.GeoBase.Exceptions;
using Zennetia.GeoBase.InternalAPI.Routing.Navigo;

namespace Zennetia.Tests.GeoBase
{
	/// <summary>
	/// Directions from a Navigo route service: the fleet server stand-in, routing over the Testville
	/// streets of its GeoStream data set.
	/// </summary>
	public class NavigoTests
	{
		[Fact]
		public void NavigoDirectionsFollowTheStreetsFromStopToStop()
		{
			var data = new DirectoryInfo(AppContext.BaseDirectory);
			while (!File.Exists(Path.Combine(data.FullName, "Zennetia.sln"))) data = data.Parent;
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			var port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			using (var server = new FleetServer.FleetServer(Path.Combine(data.FullName, "stubs", "FleetServer", "data"), port))
			{
				server.Start();
				var uri = new Uri(server.Url + "/navigo");
				var stops = new[] { new RouteStop(40.0001, -104.9985), new RouteStop(40.0041, -104.9985) };
				var directions = NavigoServiceBridge.GetDirections(uri, "testville-trucks", "navigo123", stops);

				// East on Main St to 2nd Ave (40 km/h), north on 2nd Ave and west on Pine St (30).
				LatLon onMainSt = new LatLon(40.0, -104.9985), node2 = new LatLon(40.0, -104.9974);
				LatLon node5 = new LatLon(40.002, -104.9974), node8 = new LatLon(40.004, -104.9974), onPineSt = new LatLon(40.004, -104.9985);
				var points = directions.Points;
				Assert.True(points.First().DistanceTo(onMainSt, DistanceUnit.METERS) < 1);
				Assert.Equal(new[] { node2, node5, node8 }, points.Skip(1).Take(3));
				Assert.Equal(5, points.Length);
				Assert.True(points.Last().DistanceTo(onPineSt, DistanceUnit.METERS) < 1);
				var mainSt = onMainSt.DistanceTo(node2, DistanceUnit.METERS);
				var avenueAndPineSt = node2.DistanceTo(node8, DistanceUnit.METERS) + node8.DistanceTo(onPineSt, DistanceUnit.METERS);
				Assert.InRange(directions.GetTotalDistance(DistanceUnit.METERS), mainSt + avenueAndPineSt - 3, mainSt + avenueAndPineSt + 3);
				Assert.InRange(directions.GetTotalTime().TotalSeconds, mainSt / (40 / 3.6) + avenueAndPineSt / (30 / 3.6) - 1, mainSt / (40 / 3.6) + avenueAndPineSt / (30 / 3.6) + 1);

				var refused = Assert.Throws<InternalRoutingException>(() => NavigoServiceBridge.GetDirections(uri, "testville-trucks", "wrong", stops));
				Assert.Contains("password", refused.Message);
			}
		}
	}
}

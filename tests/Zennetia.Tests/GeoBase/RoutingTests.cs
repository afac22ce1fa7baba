using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;
using Zennetia.GeoBase;
using Zennetia.GeoBase.Exceptions;
using Zennetia.GeoBase.InternalAPI.Routing;
using Zennetia.GeoBase.Repositories;
using Zennetia.GeoBase.Routing;

namespace Zennetia.Tests.GeoBase
{
	/// <summary>
	/// A local route that begins behind the licence checks: new Route() refuses (CheckCanRoute),
	/// and adding or validating a stop reverse-geocodes it (CheckCanGeoCode). The work that follows
	/// those checks is the route's own.
	/// </summary>
	class UncheckedRoute : LocalRoute
	{
		public UncheckedRoute(params RouteStop[] stops)
		{
			DisableValidationOnAddStop = true;
			if (stops.Length > 0)
				Start = stops[0];
			AddStops(stops.Skip(1).Take(stops.Length - 2).ToArray());
			if (stops.Length > 1)
				End = stops[stops.Length - 1];
		}

		protected override void ValidateStop(RouteStop stop, RouteStop prev, RouteStop next)
		{
		}

		public double Meters(out TimeSpan time)
		{
			double meters;
			GetTimeAndDistance(DistanceUnit.METERS, out meters, out time, LinkCost.Infinite);
			return meters;
		}

		public ulong[] LinkIds()
		{
			return GetPathLogicalStreetLinks().Select(l => l.LinkId).ToArray();
		}

		public static string DataFolder
		{
			get
			{
				for (var dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
				{
					var data = Path.Combine(dir.FullName, "tests", "data");
					if (Directory.Exists(Path.Combine(data, "streets")))
						return data;
				}
				throw new DirectoryNotFoundException("tests/data");
			}
		}
	}

	public class RoutingTests
	{
		// Testville (tests/data/streets): Main St runs east along 40.0000 (nodes 1-2-3), Pine St
		// along 40.0040 (7-8-9); 1st, 2nd and 3rd Ave run north at -105.0000, -104.9974, -104.9948.
		static readonly LatLon OnMainSt = new LatLon(40.0001, -104.9985);
		static readonly LatLon OnPineStWest = new LatLon(40.0041, -104.9985);
		static readonly LatLon OnPineStEast = new LatLon(40.0041, -104.9960);
		static readonly LatLon OnMainStEast = new LatLon(40.0001, -104.9960);

		static LatLon Node(double lat, double lon)
		{
			return new LatLon(lat, lon);
		}

		[Fact]
		public void ARouteOverThreeStopsTakesTheTimeDistanceAndPathOfItsStreets()
		{
			using (var repo = new MultiRepository(UncheckedRoute.DataFolder))
			using (new WithRepository(repo))
			using (var route = new UncheckedRoute(new RouteStop(OnMainSt), new RouteStop(OnPineStWest), new RouteStop(OnPineStEast)))
			{
				TimeSpan time;
				var meters = route.Meters(out time);

				// East on Main St to 2nd Ave (40 km/h), north on 2nd Ave (30), west on Pine St to
				// the stop, then back east on Pine St past 2nd Ave (30).
				var node2 = Node(40.0, -104.9974);
				var node8 = Node(40.004, -104.9974);
				var mainSt = Near(OnMainSt, 40.0).DistanceTo(node2, DistanceUnit.METERS);
				var secondAve = node2.DistanceTo(node8, DistanceUnit.METERS);
				var pineWest = node8.DistanceTo(Near(OnPineStWest, 40.004), DistanceUnit.METERS);
				var pineEast = node8.DistanceTo(Near(OnPineStEast, 40.004), DistanceUnit.METERS);
				// Each link's length comes in units of 2 m.
				Assert.InRange(meters, mainSt + secondAve + 2 * pineWest + pineEast - 5, mainSt + secondAve + 2 * pineWest + pineEast + 5);
				var seconds = mainSt / (40 / 3.6) + (secondAve + 2 * pineWest + pineEast) / (30 / 3.6);
				Assert.Equal(seconds, time.TotalSeconds, 1);
				Assert.Equal(new ulong[] { 101, 109, 110, 105, 106 }, route.LinkIds());
			}
		}

		[Fact]
		public void TheDwellOfTheStopAfterAWaypointIsAddedToTheRouteTime()
		{
			using (var repo = new MultiRepository(UncheckedRoute.DataFolder))
			using (new WithRepository(repo))
			{
				// The waypoint on 2nd Ave ends no leg, so the dwell counted is the one at the stop on Pine St.
				var onSecondAve = new LatLon(40.002, -104.9974);
				TimeSpan without, with;
				using (var route = new UncheckedRoute(new RouteStop(OnMainSt), new Waypoint(onSecondAve), new RouteStop(OnPineStWest), new RouteStop(OnPineStEast)))
					route.Meters(out without);
				using (var route = new UncheckedRoute(new RouteStop(OnMainSt), new Waypoint(onSecondAve), new RouteStop(OnPineStWest) { AverageTime = TimeSpan.FromMinutes(5) }, new RouteStop(OnPineStEast)))
					route.Meters(out with);
				Assert.Equal(TimeSpan.FromMinutes(5), with - without);
			}
		}

		/// <summary>The point of a street along the given latitude nearest the stop.</summary>
		static LatLon Near(LatLon stop, double streetLat)
		{
			return new LatLon(streetLat, stop.Lon);
		}

		[Fact]
		public void StrategiesVehicleSpecAndConstraintsChangeTheRoute()
		{
			using (var repo = new MultiRepository(UncheckedRoute.DataFolder))
			using (new WithRepository(repo))
			{
				// Fastest takes 3rd Ave (50 km/h); shortest takes 2nd Ave.
				var from = new LatLon(40.0001, -104.9990);
				TimeSpan fastTime, shortTime;
				double fastMeters, shortMeters;
				using (var fastest = new UncheckedRoute(new RouteStop(from), new RouteStop(OnPineStEast)))
				{
					fastMeters = fastest.Meters(out fastTime);
					Assert.Contains(111ul, fastest.LinkIds());
				}
				using (var shortest = new UncheckedRoute(new RouteStop(from), new RouteStop(OnPineStEast)) { Strategy = new RoutingStrategyShortest() })
				{
					shortMeters = shortest.Meters(out shortTime);
					Assert.Contains(109ul, shortest.LinkIds());
				}
				Assert.True(shortMeters < fastMeters);
				Assert.True(fastTime < shortTime);
			}

			var town = TownWithANoTrucksRoad();
			try
			{
				using (var repo = new MultiRepository(town))
				using (new WithRepository(repo))
				{
					var west = new RouteStop(new LatLon(40.0001, -105.0010));
					var east = new RouteStop(new LatLon(40.0001, -104.9940));
					using (var car = new UncheckedRoute(west, east))
						Assert.Equal(new ulong[] { 15, 11, 16 }, car.LinkIds());

					// A truck keeps off Short Rd (the licence check is on LocalRoute.VehicleSpec;
					// the spec goes to the router behind it).
					using (var truck = new UncheckedRoute(west, east))
					{
						truck.routing.VehicleSpec = new VehicleSpec { VehicleType = VehicleType.TractorSemiTrailer };
						Assert.Equal(new ulong[] { 15, 12, 13, 16 }, truck.LinkIds());
					}

					// So does a car once Short Rd is closed eastwards from node 1.
					using (var closed = new UncheckedRoute(west, east))
					{
						var node1 = new LatLon(40.0, -105.0);
						var node2 = new LatLon(40.0, -104.995);
						closed.CreateConstraint(11, new ulong[0], 0, node1, node2, node2);
						Assert.Equal(new ulong[] { 15, 12, 13, 16 }, closed.LinkIds());
					}
				}
			}
			finally
			{
				Directory.Delete(town, true);
			}
		}

		[Fact]
		public void AProfileRegisteredWithAVehicleSpecIsTheProfileOfItsCountry()
		{
			using (var profile = new RoutingProfile())
			using (var strategy = new RoutingStrategyFastest())
			{
				strategy.RegisterProfile(profile, Country.USA, new VehicleSpec { VehicleType = VehicleType.TractorSemiTrailer });
				Assert.Same(profile, strategy.GetProfile(Country.USA));
			}
		}

		[Fact]
		public void AStopNoRoadReachesThrowsRouteNotFound()
		{
			var town = TownWithANoTrucksRoad();
			try
			{
				using (var repo = new MultiRepository(town))
				using (new WithRepository(repo))
				using (var route = new UncheckedRoute(new RouteStop(new LatLon(40.0001, -105.0010)), new RouteStop(new LatLon(40.0101, -104.9975))))
				{
					TimeSpan time;
					Assert.Throws<RouteNotFoundException>(() => route.Meters(out time));
				}
			}
			finally
			{
				Directory.Delete(town, true);
			}
		}

		[Fact]
		public void AOneWayStreetIsOnlyDrivenItsWay()
		{
			// Oak St (40.0020) is one-way eastwards.
			var west = new RouteStop(new LatLon(40.0021, -104.9990));
			var east = new RouteStop(new LatLon(40.0021, -104.9960));
			using (var repo = new MultiRepository(UncheckedRoute.DataFolder))
			using (new WithRepository(repo))
			{
				TimeSpan time;
				using (var eastwards = new UncheckedRoute(west, east))
				{
					var along = new LatLon(40.002, -104.999).DistanceTo(new LatLon(40.002, -104.996), DistanceUnit.METERS);
					Assert.InRange(eastwards.Meters(out time), along - 2, along + 2);
					Assert.Equal(new ulong[] { 103, 104 }, eastwards.LinkIds());
				}
				using (var westwards = new UncheckedRoute(new RouteStop(east.Location), new RouteStop(west.Location)))
				{
					var links = westwards.LinkIds();
					Assert.True(westwards.Meters(out time) > 500);
					Assert.Equal(104ul, links.First());
					Assert.Equal(103ul, links.Last());
					Assert.True(links.Length > 3);
				}
			}
		}

		[Fact]
		public void DirectionsNameTheStreetsAndTurnsInTwoLanguages()
		{
			using (var repo = new MultiRepository(UncheckedRoute.DataFolder))
			using (new WithRepository(repo))
			using (var route = new UncheckedRoute(new RouteStop(OnMainSt) { Description = "Depot" }, new RouteStop(OnPineStWest) { Description = "Customer" }))
			{
				var directions = route.GetDirections(new Zennetia.GeoBase.Concurrency.CancellationToken());
				Assert.Equal(new[]
				{
					"Depart from Depot heading east on Main St",
					"Turn left onto 2nd Ave",
					"At the end of 2nd Ave, turn left onto Pine St",
					"Arrive at Customer"
				}, directions.Cast<Direction>().Select(d => d.Instructions).ToArray());
				Assert.Equal(Direction.CompassDirection.NORTH, directions.Cast<Direction>().ElementAt(1).Heading);

				var french = route.GetDirections("fr-FR");
				Assert.Equal(new[]
				{
					"Partez de Depot vers l'est sur Main St",
					"Tournez à gauche sur 2nd Ave",
					"Au bout de 2nd Ave, tournez à gauche sur Pine St",
					"Arrivée à Customer"
				}, french.Cast<Direction>().Select(d => d.Instructions).ToArray());
			}
		}

		[Fact]
		public void AMatrixOfFourPointsMatchesTheSingleRoutesAndRoundTripsThroughAFile()
		{
			var points = new[] { OnMainSt, OnPineStWest, OnMainStEast, OnPineStEast };
			var folder = Path.Combine(Path.GetTempPath(), "zennetia-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(folder);
			try
			{
				using (var repo = new MultiRepository(UncheckedRoute.DataFolder))
				using (new WithRepository(repo))
				using (var route = new UncheckedRoute(points.Select(p => new RouteStop(p)).ToArray()))
				{
					double[][] costs, times;
					route.CalculateCostAndTimeMatrixWithoutTraffic(out costs, out times);
					var file = FileMatrix.Create(Path.Combine(folder, "matrix.gb"), points.Length);
					file.ReserveMatrixHeader(new VehicleSpec());
					for (int from = 0; from < points.Length; from++)
					{
						file.AppendRow(points[from], (ushort)from, route.FullStops[from].distances, times[from]);
						for (int to = 0; to < points.Length; to++)
						{
							if (from == to)
								continue;
							using (var single = new UncheckedRoute(new RouteStop(points[from]), new RouteStop(points[to])))
							{
								TimeSpan time;
								Assert.InRange(route.FullStops[from].distances[to], single.Meters(out time) - 3, single.Meters(out time) + 3);
								Assert.Equal(time.TotalSeconds, times[from][to], 2);
								Assert.Equal(time.TotalSeconds * 100, costs[from][to], 0);
							}
						}
					}

					var lookup = FileMatrixLookup.Create(folder, "matrix.gb");
					Assert.Equal(route.FullStops[1].distances[2], lookup.GetTimeAndDistance(points[1], points[2]).Value.Distance, 0);

					var loaded = new FastRouteMatrix { Path = folder, FileName = "matrix", KeepInMemory = true, FallbackOrder = new[] { RouteMatrixType.FileMatrix } };
					loaded.Create();
					Assert.Equal(RouteMatrixType.FileMatrix, loaded.MatrixType);
					for (int from = 0; from < points.Length; from++)
					{
						Assert.Equal(times[from], loaded.Times(from).Select(t => t), new Tolerance(0.01));
						Assert.Equal(route.FullStops[from].distances, loaded.Distances(from), new Tolerance(1));
					}
				}
			}
			finally
			{
				Directory.Delete(folder, true);
			}
		}

		[Fact]
		public void OptimisationReordersTheStopsIntoAShorterTour()
		{
			using (var repo = new MultiRepository(UncheckedRoute.DataFolder))
			using (new WithRepository(repo))
			using (var route = new UncheckedRoute(new RouteStop(OnMainSt) { Description = "Depot" },
				new RouteStop(OnPineStEast) { Description = "D" }, new RouteStop(OnPineStWest) { Description = "B" },
				new RouteStop(OnMainStEast) { Description = "C" }, new RouteStop(OnMainSt) { Description = "Back" }))
			{
				TimeSpan before, after;
				route.Meters(out before);
				route.OptimizeStops();
				route.Meters(out after);
				Assert.True(after < before);
				Assert.Equal("Depot", route.Start.Description);
				Assert.Equal("Back", route.End.Description);
				Assert.Equal(new[] { "B", "C", "D" }, route.Stops.Select(s => s.Description).OrderBy(d => d).ToArray());
			}
		}

		class Tolerance : IEqualityComparer<double>
		{
			readonly double _within;
			public Tolerance(double within) { _within = within; }
			public bool Equals(double a, double b) { return Math.Abs(a - b) <= _within; }
			public int GetHashCode(double value) { return 0; }
		}

		/// <summary>
		/// A street table of its own: West Rd and East Rd joined by Short Rd (no trucks) and by
		/// Long Rd over a hill to the north; Island Rd far off joins nothing.
		/// </summary>
		static string TownWithANoTrucksRoad()
		{
			var folder = Path.Combine(Path.GetTempPath(), "zennetia-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(Path.Combine(folder, "town"));
			File.WriteAllText(Path.Combine(folder, "town", "streets.txt"), string.Join("\n",
				"table | 1",
				"country | USA | 1 | right",
				"node | 1 | 40.0000 | -105.0000",
				"node | 2 | 40.0000 | -104.9950",
				"node | 3 | 40.0030 | -104.9975",
				"node | 4 | 40.0100 | -105.0000",
				"node | 5 | 40.0100 | -104.9950",
				"node | 6 | 40.0000 | -105.0020",
				"node | 7 | 40.0000 | -104.9930",
				"link | 11 | 1 | 2 | 50 | STREETS | notrucks | Short Rd | | | | | Testville | CO | USA",
				"link | 12 | 1 | 3 | 50 | STREETS | - | Long Rd | | | | | Testville | CO | USA",
				"link | 13 | 3 | 2 | 50 | STREETS | - | Long Rd | | | | | Testville | CO | USA",
				"link | 14 | 4 | 5 | 50 | STREETS | - | Island Rd | | | | | Testville | CO | USA",
				"link | 15 | 6 | 1 | 50 | STREETS | - | West Rd | | | | | Testville | CO | USA",
				"link | 16 | 2 | 7 | 50 | STREETS | - | East Rd | | | | | Testville | CO | USA",
				""));
			return folder;
		}
	}
}

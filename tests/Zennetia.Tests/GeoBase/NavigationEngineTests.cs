using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Xunit;
using Zennetia.GeoBase;
using Zennetia.GeoBase.Internationalization;
using Zennetia.GeoBase.Navigation;
using Zennetia.GeoBase.Navigation.Announcements;
using Zennetia.GeoBase.Repositories;
using Zennetia.GeoBase.Routing;

namespace Zennetia.Tests.GeoBase
{
	public class NavigationEngineTests
	{
		/// <summary>An announcer that writes down what it would say.</summary>
		class WrittenAnnouncer : Announcer
		{
			public readonly List<string> Said = new List<string>();

			public WrittenAnnouncer(MessagesBundle bundle)
				: base("written announcer", false)
			{
				AnnouncementGenerator = new XmlAnnouncementGenerator { Bundle = bundle };
			}

			public override ushort Volume { get; set; }

			protected override void PlaySyncImpl(PlayItem item)
			{
				lock (Said)
					Said.Add(item.Text.ToString().Trim());
			}
		}

		[Fact]
		public void ANewPathStartsTheSimulatedVehicleAtItsFirstPoint()
		{
			var west = new LatLon(40.0, -105.0);
			using (var simulated = new SimulatedGps(west, (location, heading) => 10.0) { Mode = SimulationMode.Manual })
			{
				// 300 m along the first path, a new one is given: the vehicle starts at its first point.
				simulated.SetPath(new[] { west, new LatLon(40.0, -104.99) });
				simulated.Step(TimeSpan.FromSeconds(30));
				var start = new LatLon(40.004, -105.0);
				simulated.SetPath(new[] { start, new LatLon(40.004, -104.99) });
				Assert.Equal(start, simulated.Position.location);
			}
		}

		[Fact]
		public void ASimulatedDriveAlongTheRouteRaisesItsMovementsAnnouncementsAndArrival()
		{
			using (var repo = new MultiRepository(UncheckedRoute.DataFolder))
			using (new WithRepository(repo))
			using (var route = new UncheckedRoute(new RouteStop(new LatLon(40.0001, -104.9985)) { Description = "Depot" },
				new RouteStop(new LatLon(40.0041, -104.9985)) { Description = "Customer" }))
			using (var announcer = new WrittenAnnouncer(Settings.MessagesBundle) { Units = UnitSystem.Metric })
			{
				var directions = route.GetDirections(new Zennetia.GeoBase.Concurrency.CancellationToken());
				var movements = directions.Cast<Direction>().OfType<Movement>().ToList();

				// The simulated GPS drives the route's points at 10 m/s (its speed limits come from
				// reverse geocoding, a licensed feature, so the test gives them); the Kalman filter
				// smooths what it reports.
				var simulated = new SimulatedGps(directions.Points[0], (location, heading) => 10.0) { Mode = SimulationMode.Manual };
				simulated.SetPath(directions.Points);
				var gps = new KalmanFilteredGps(simulated);
				var categorizer = new MovementCategorizer();
				var raised = new List<MovementDescription>();
				var next = 1;
				var announced = false;
				gps.Update += (sender, args) =>
				{
					if (next >= movements.Count)
						return;
					var here = gps.Position.location;
					var ahead = new NavigationEvent(movements[next], null) { Distance = here.DistanceTo(movements[next].Location, DistanceUnit.RADIANS) };
					var then = next + 1 < movements.Count ? new NavigationEvent(movements[next + 1], null) : null;
					if (!announced && ahead.GetDistance(DistanceUnit.METERS) < 150)
					{
						announcer.SayMovement(ahead, then, true);
						raised.Add(categorizer.GetMovementDescription(movements[next]));
						announced = true;
					}
					if (ahead.GetDistance(DistanceUnit.METERS) < 15)
					{
						if (ahead.DirectionType == DirectionType.Destination)
							announcer.SayArrival(ahead);
						next++;
						announced = false;
					}
				};
				for (var second = 0; second < 300 && simulated.HasPath; second++)
				{
					simulated.Step(TimeSpan.FromSeconds(1));
					gps.FireUpdate();
				}
				for (var wait = 0; wait < 100 && announcer.IsAnnouncementScheduled; wait++)
					Thread.Sleep(20);

				Assert.Equal(new[] { MovementDescription.TurnLeft, MovementDescription.TurnLeft, MovementDescription.Arrival }, raised);
				Assert.Equal(movements.Count, next);
				Assert.Equal(new[]
				{
					"turn left onto 2nd Ave then turn left onto Pine St",
					"at the end of the street, turn left onto Pine St then your destination is ahead",
					"your destination is ahead",
					"you have arrived"
				}, announcer.Said);
			}
		}
	}
}

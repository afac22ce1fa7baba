using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using LanguageExt;
using Xunit;
using Zennetia.GeoBase;
using Zennetia.GeoBase.Routing;
using Zennetia.Navigation;
using Zennetia.Navigation.Core.Gps;
using Zennetia.Navigation.Guidance;
using Zennetia.Navigation.Mapping;
using Zennetia.Navigation.Settings;
using Zennetia.Navigation.Types;
using Zennetia.NavigationHost;
using Zennetia.Tests.Navigation.BackOffice;
using Zennetia.Tests.GeoBase;
using static LanguageExt.Prelude;

namespace Zennetia.Tests.Navigation.Guidance
{
	/// <summary>
	/// A route driven in the app as the console host starts it: Testville's streets
	/// (tests/data/streets) installed as its map data, positions replayed from an NMEA trace file
	/// by the app's own file GPS, one fix per Step.
	/// </summary>
	[Collection("NavigationApp")]
	public class GuidanceTests
	{
		/// <summary>An RMC sentence a fix, heading and speed (knots) as given.</summary>
		internal static string Trace(params (double Lat, double Lon, double Knots, double Heading)[] fixes) =>
			string.Join("\n", fixes.Select((f, i) => string.Format(CultureInfo.InvariantCulture,
				"$GPRMC,1200{0:00},A,{1},N,{2},W,{3:0.0},{4:0.0},131226,,", i,
				Ddmm(f.Lat, 2), Ddmm(-f.Lon, 3), f.Knots, f.Heading))) + "\n";

		static string Ddmm(double degrees, int width)
		{
			var whole = Math.Floor(degrees);
			return whole.ToString(new string('0', width), CultureInfo.InvariantCulture) + ((degrees - whole) * 60).ToString("00.0000", CultureInfo.InvariantCulture);
		}

		/// <summary>The storage folder with Testville as map data and the trace beside it.</summary>
		internal static void PrepareStorage(string storage, string trace)
		{
			var mapData = Path.Combine(storage, "mapdata");
			Directory.CreateDirectory(mapData);
			foreach (var file in Directory.GetFiles(Path.Combine(UncheckedRoute.DataFolder, "streets")))
				File.Copy(file, Path.Combine(mapData, Path.GetFileName(file)));
			File.WriteAllText(Path.Combine(storage, "trace.nmea"), trace);
		}

		/// <summary>The location settings ask for the trace as the GPS.</summary>
		internal static void UseTrace() => new MainPreferenceService { GpsFeedFilename = "trace.nmea", GpsFeeder = GpsFeederType.FileGps };

		/// <summary>
		/// The trace's GPS, which replays one fix for each Step. The replay that started with the app
		/// has taken the first fix or two: the traces here begin standing.
		/// </summary>
		internal static NmeaFeedGps StepByStep()
		{
			var gps = (NmeaFeedGps)App.NavigationManager.Gps;
			gps.PowerDown();
			return gps;
		}

		static (Host, NmeaFeedGps) StartDriving(string trace, Action<MainPreferenceService> settings = null)
		{
			var storage = Path.Combine(Path.GetTempPath(), "nav-guidance-" + Guid.NewGuid().ToString("N"));
			PrepareStorage(storage, trace);
			Preferences.Initialize(storage);
			UseTrace();
			Preferences.Set(Keys.LoginToken, "token");
			settings?.Invoke(new MainPreferenceService());
			var host = Host.Start(storage, LatLon.Empty);
			return (host, StepByStep());
		}

		// Testville: Main St east along 40.0000, 2nd Ave north at -104.9974, Pine St along 40.0040.
		static readonly LatLon OnPineSt = new LatLon(40.0041, -104.9960);

		/// <summary>East on Main St, north up 2nd Ave (the route turns at 3rd Ave), east on Pine St to the destination.</summary>
		internal static readonly (double, double, double, double)[] MainTo2ndToPine =
		{
			(40.0001, -104.9995, 0, 90), (40.0001, -104.9995, 0, 90), (40.0001, -104.9995, 0, 90), (40.0001, -104.9990, 20, 90),
			(40.0001, -104.9985, 20, 90), (40.0001, -104.9980, 20, 90), (40.0001, -104.9975, 20, 90), (40.0006, -104.9975, 20, 0),
			(40.0012, -104.9975, 20, 0), (40.0018, -104.9975, 20, 0), (40.0024, -104.9975, 20, 0), (40.0030, -104.9975, 20, 0),
			(40.0036, -104.9975, 20, 0), (40.0041, -104.9973, 20, 90), (40.0041, -104.9968, 20, 90), (40.0041, -104.9963, 20, 90),
			(40.0041, -104.9960, 0, 90),
		};

		/// <summary>Routes go on behind GeoBase's routing licence check while the action runs.</summary>
		internal static void BehindTheRoutingCheck(Action action)
		{
			Navigator.LocalRouteCalculatorFactory = repository => new UncheckedRouteCalculator(repository);
			try
			{
				action();
			}
			finally
			{
				Navigator.LocalRouteCalculatorFactory = repository => new Zennetia.GeoBase.Navigation.LocalRouteCalculator(repository);
			}
		}

		/// <summary>
		/// Goes to Pine St, and once the route is had (or refused) replays the trace's further
		/// fixes from the first that moves: the screen and navigation state after each.
		/// </summary>
		internal static List<(string Screen, NavigatorStateAutomata.State State)> Drive(Host host, NmeaFeedGps gps, int fixes = int.MaxValue)
		{
			host.MainThread.Invoke(() => App.NavigationManager.QueueSetDestination(Optional<INavSite>(new NavSite(OnPineSt, "Pine St")), None));
			gps.Step();
			BackOfficeTests.WaitFor(host, () => App.NavigationManager.State != NavigatorStateAutomata.State.Calculating
				&& App.NavigationManager.State != NavigatorStateAutomata.State.Stopped, "the route");
			var seen = new List<(string, NavigatorStateAutomata.State)>();
			while (seen.Count < fixes - 1 && gps.Step())
			{
				if (seen.Count == 0 && gps.Position.speed == 0) continue;
				host.MainThread.RunUntilIdle(TimeSpan.FromMilliseconds(300));
				seen.Add((host.Screen(), App.NavigationManager.State));
			}
			return seen;
		}

		[Fact]
		public void ARouteFromTheTraceGivesDirectionsTheTimeToGoAndTheCurrentRoad_TrafficOnTheRoute_ReroutesOffCourse_AndArrives()
		{
			BehindTheRoutingCheck(() =>
			{
				var (host, gps) = StartDriving(Trace(MainTo2ndToPine));
				// The road at the vehicle (and the route's start address) behind the reverse-geocoding check.
				TinyIoC.TinyIoCContainer.Current.Register<Zennetia.Navigation.Guidance.IReverseGeoCoder>(new Data.UncheckedReverseGeoCoder());
				var seen = Drive(host, gps);

				Assert.Contains("Depart from Main St heading east", seen[0].Screen);
				Assert.Contains("THEN\nThe road becomes 3rd Ave", seen[0].Screen);
				Assert.Contains("1/2 mi\n1 min", seen[1].Screen);
				Assert.Contains("\nMain St\n", seen[1].Screen);
				// The route from the start address switches the map's live traffic layer on.
				var traffic = TinyIoC.TinyIoCContainer.Current.Resolve<ITrafficManager>();
				Assert.Contains("route Main St -> ", traffic.GetEventsString());
				BackOfficeTests.WaitFor(host, () => traffic.GetEventsString().Contains("traffic on"), "the traffic layer");
				// The distance to the next step reads in feet or parts of a mile on a half-mile route.
				Assert.DoesNotContain(seen, s => Regex.IsMatch(s.Screen, @"^\d+ mi$", RegexOptions.Multiline));
				var offCourse = seen.FindIndex(s => s.State == NavigatorStateAutomata.State.OffCourse);
				Assert.InRange(offCourse, 4, 5);
				Assert.Contains(seen.Skip(offCourse), s => s.Screen.Contains("Depart from 2nd Ave heading north"));
				Assert.Equal(NavigatorStateAutomata.State.Arrived, seen.Last().State);
				Assert.Contains("You have arrived.", seen.Last().Screen);

				Assert.Null(host.Execute("tap Done"));
				Assert.False(App.NavigationManager.IsNavigating);
				Assert.DoesNotContain("[Stop]", host.Screen());
			});
		}

		[Fact]
		public void StoppingTheRouteTellsTheTrafficManagerRoutingStopped()
		{
			BehindTheRoutingCheck(() =>
			{
				var (host, gps) = StartDriving(Trace(MainTo2ndToPine));
				TinyIoC.TinyIoCContainer.Current.Register<Zennetia.Navigation.Guidance.IReverseGeoCoder>(new Data.UncheckedReverseGeoCoder());
				Drive(host, gps, fixes: 1);
				var traffic = TinyIoC.TinyIoCContainer.Current.Resolve<ITrafficManager>();
				Assert.Contains("route Main St -> ", traffic.GetEventsString());
				Assert.Null(host.Execute("tap Stop"));
				var events = traffic.GetEventsString();
				Assert.Contains(" stopped", events.Substring(events.LastIndexOf("route Main St -> ")));
			});
		}

		[Fact]
		public void StepsAreSpoken_SpeedOverTheLimitAlerts_AndMovingLocksTheSearch()
		{
			BehindTheRoutingCheck(() =>
			{
				// Main St's limit is 30 mph; the trace drives it at 40 knots (46 mph).
				var (host, gps) = StartDriving(Trace((40.0001, -104.9995, 0, 90), (40.0001, -104.9995, 0, 90), (40.0001, -104.9995, 0, 90), (40.0001, -104.9990, 40, 90),
					(40.0001, -104.9983, 40, 90), (40.0001, -104.9976, 40, 90)), preferences =>
				{
					preferences.MotionLockLevel = MotionLockLevel.Full;
					preferences.AnnounceSpeedAlerts = true;
				});
				Assert.Contains("[Search]\n", host.Screen());
				var seen = Drive(host, gps);

				Assert.Contains("Limit\n30\nSpeed\n46", seen.Last().Screen);
				Assert.Contains("[Search] (disabled)", seen.Last().Screen);
				lock (host.Speech.Heard)
					Assert.Equal(new[] { "say: Depart from Main St heading east", "sound: SpeedAlert", "say: Slow down, you are well over the speed limit.",
						"say: In 980 ft, The road becomes 3rd Ave" }, host.Speech.Heard);
			});
		}

		[Fact]
		public void TheRoutingLicenceIsRefused_AsIsATrucksVehicle_AndTheAppSaysTheRouteFailed()
		{
			var (host, gps) = StartDriving(Trace(MainTo2ndToPine));
			Drive(host, gps, fixes: 1);
			Assert.Equal(NavigatorStateAutomata.State.Failed, App.NavigationManager.State);
			Assert.Contains("The route could not be calculated. The GeoBase licence does not grant routing.", host.Screen());

			// A truck driver: the calculator refuses the vehicle, and the page says so alike.
			(host, gps) = StartDriving(Trace(MainTo2ndToPine), preferences => preferences.VehicleType = VehicleType.StandardDouble);
			Drive(host, gps, fixes: 1);
			Assert.Equal(NavigatorStateAutomata.State.Failed, App.NavigationManager.State);
			Assert.Contains("The route could not be calculated. The GeoBase licence does not grant truck attributes.", host.Screen());
		}
	}
}

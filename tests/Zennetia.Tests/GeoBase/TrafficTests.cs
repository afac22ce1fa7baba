using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml;
using Xunit;
using Zennetia.GeoBase;
using Zennetia.GeoBase.Exceptions;
using Zennetia.GeoBase.Repositories;
using Zennetia.GeoBase.Traffic;
using TrafficSpeeds = Zennetia.GeoBase.Traffic.Traffic;

namespace Zennetia.Tests.GeoBase
{
	/// <summary>
	/// A HERE real-time feed fetched from a small server on this machine; its speeds reach
	/// the test streets' links through their TMC codes. Traffic's constructor stops at the licence
	/// check, so the test builds the native traffic behind it.
	/// </summary>
	public class TrafficTests
	{
		/// <summary>
		/// UNITS is imperial, so speeds are in mph. "+" and "-" give each code a direction, and
		/// TIMESTAMP sets the time the speeds hold from.
		/// </summary>
		const string Feed = @"<?xml version=""1.0""?>
<TRAFFICML_REALTIME VERSION=""2.0"" TIMESTAMP=""2024-05-01T10:00:00Z"" UNITS=""imperial"">
  <RDS_LINK>
    <ID>1</ID>
    <LOCATION EBU_COUNTRY_CODE=""1"" TABLE_ID=""08"" LOCATION_ID=""04123"" RDS_DIRECTION=""+""/>
    <TRAVEL_TIME TYPE=""current""><AVERAGE_SPEED>18</AVERAGE_SPEED></TRAVEL_TIME>
  </RDS_LINK>
  <RDS_LINK>
    <ID>2</ID>
    <LOCATION EBU_COUNTRY_CODE=""1"" TABLE_ID=""08"" LOCATION_ID=""04124"" RDS_DIRECTION=""-""/>
    <TRAVEL_TIME TYPE=""current""><AVERAGE_SPEED>40</AVERAGE_SPEED></TRAVEL_TIME>
  </RDS_LINK>
</TRAFFICML_REALTIME>";

		static readonly string Streets = Path.Combine(FindData(), "streets");

		static string FindData()
		{
			for (var dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
				if (Directory.Exists(Path.Combine(dir.FullName, "tests", "data", "streets")))
					return Path.Combine(dir.FullName, "tests", "data");
			throw new DirectoryNotFoundException("tests/data");
		}

		/// <summary>Answers every request with the status and body given, until disposed.</summary>
		sealed class FeedServer : IDisposable
		{
			readonly HttpListener _listener = new HttpListener();
			public readonly string Url;

			public FeedServer(int status, string body)
			{
				// Port 0 lets the system pick a free port. The probe is stopped so HttpListener
				// can bind the same port.
				var probe = new TcpListener(IPAddress.Loopback, 0);
				probe.Start();
				var port = ((IPEndPoint)probe.LocalEndpoint).Port;
				probe.Stop();
				Url = "http://127.0.0.1:" + port + "/traffic.xml";
				// An HttpListener prefix must end with "/". The Url adds the file name under it.
				_listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
				_listener.Start();
				// A background thread, so a listener still waiting does not keep the test process
				// alive.
				new Thread(() =>
				{
					try
					{
						while (true)
						{
							// GetContext throws once the listener is closed, which ends the loop.
							var context = _listener.GetContext();
							var bytes = Encoding.UTF8.GetBytes(body);
							context.Response.StatusCode = status;
							context.Response.OutputStream.Write(bytes, 0, bytes.Length);
							context.Response.Close();
						}
					}
					catch (Exception)
					{
						// The listener was stopped.
					}
				}) { IsBackground = true }.Start();
			}

			public void Dispose()
			{
				// Closing the listener makes the waiting GetContext throw, so the serving thread
				// stops.
				_listener.Close();
			}
		}

		[Fact]
		public void AFetchedHereFeedGivesTheLinksOfItsTmcCodesTheirSpeeds()
		{
			using (var server = new FeedServer(200, Feed))
			using (var repo = new SimpleRepository(Streets))
			using (new WithRepository(repo))
			{
				var fetcher = new TrafficFetcher();
				fetcher.AddSource(server.Url, typeof(HERERealTimeTrafficSource), TimeSpan.FromMinutes(5), null);
				var source = fetcher.sources[0];
				source.FetchLatestData(null, true, TimeSpan.FromSeconds(10));
				Assert.IsType<HERERealTimeTrafficSource>(source.Traffic);

				// Built straight on the native traffic with the fetched source registered,
				// skipping Traffic's own constructor.
				var traffic = new TrafficSpeeds { native = TrafficInterop.TrafficCreateUnmanaged() };
				TrafficInterop.TrafficRegisterSource(traffic.native, source.Traffic.UnmanagedSource);
				var during = new DateTime(2024, 5, 1, 10, 5, 0, DateTimeKind.Utc);
				// Code 04123 "+" reaches link 111 towards its reference node, and 04124 "-"
				// reaches link 112 away from it. In km/h, 18 mph is 28.968192.
				Assert.Equal(18, traffic.GetSpeed(111, TrafficDirectionType.ToRef, during, SpeedUnit.MilesPerHour), 6);
				Assert.Equal(18 * 1.609344, traffic.GetSpeed(111, during, SpeedUnit.KilometersPerHour), 6);
				Assert.Equal(40, traffic.GetSpeed(112, TrafficDirectionType.FromRef, during, SpeedUnit.MilesPerHour), 6);
				// The other way, a link without codes, and after the feed's window: no speed.
				Assert.Equal(-1, traffic.GetSpeed(111, TrafficDirectionType.FromRef, during, SpeedUnit.MilesPerHour));
				Assert.Equal(-1, traffic.GetSpeed(101, during, SpeedUnit.MilesPerHour));
				// Five minutes after the feed's timestamp still has a speed; an hour after has
				// none.
				Assert.Equal(-1, traffic.GetSpeed(111, TrafficDirectionType.ToRef, during.AddHours(1), SpeedUnit.MilesPerHour));
				traffic.Dispose();

				// GetLatestTraffic goes through the licence check that the native path above
				// skips.
				Assert.Throws<InvalidLicenseException>(() => fetcher.GetLatestTraffic(TimeSpan.FromSeconds(10)));
			}
		}

		[Fact]
		public void AFeedWrittenWithoutWhitespaceGivesTheSameSpeeds()
		{
			// With whitespace between tags removed, the parser must not rely on text nodes between
			// elements.
			var compact = Regex.Replace(Feed, @">\s+<", "><");
			using (var repo = new SimpleRepository(Streets))
			using (new WithRepository(repo))
			using (var source = new HERERealTimeTrafficSource(XmlReader.Create(new StringReader(compact))))
			{
				var traffic = new TrafficSpeeds { native = TrafficInterop.TrafficCreateUnmanaged() };
				TrafficInterop.TrafficRegisterSource(traffic.native, ((INativeTrafficSource)source).UnmanagedSource);
				var during = new DateTime(2024, 5, 1, 10, 5, 0, DateTimeKind.Utc);
				Assert.Equal(18, traffic.GetSpeed(111, TrafficDirectionType.ToRef, during, SpeedUnit.MilesPerHour), 6);
				Assert.Equal(40, traffic.GetSpeed(112, TrafficDirectionType.FromRef, during, SpeedUnit.MilesPerHour), 6);
				traffic.Dispose();
			}
		}

		[Fact]
		public void AFailingFeedServerIsReportedAndNoSourceIsKept()
		{
			using (var server = new FeedServer(500, "down"))
			{
				var fetcher = new TrafficFetcher();
				fetcher.AddSource(server.Url, typeof(HERERealTimeTrafficSource), TimeSpan.FromMinutes(5), null);
				// A 500 reply throws TrafficException and leaves the source without traffic.
				Assert.Throws<TrafficException>(() => fetcher.sources[0].FetchLatestData(null, true, TimeSpan.FromSeconds(10)));
				Assert.Null(fetcher.sources[0].Traffic);
			}
		}
	}
}

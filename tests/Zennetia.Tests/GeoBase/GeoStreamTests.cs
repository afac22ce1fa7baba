using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using Xunit;
using Zennetia.GeoBase;
using Zennetia.GeoBase.Authentication;
using Zennetia.GeoBase.Concurrency;
using Zennetia.GeoBase.Exceptions;
using Zennetia.GeoBase.GeoStream;
using Zennetia.GeoBase.GeoStream.Authentication;
using Zennetia.GeoBase.GeoStream.Server;
using Zennetia.GeoBase.Geocoding;
using Zennetia.GeoBase.Internal;
using Zennetia.GeoBase.JSON;
using Zennetia.GeoBase.Navigation;
using Zennetia.GeoBase.Repositories;
using Zennetia.GeoBase.Routing;

namespace Zennetia.Tests.GeoBase
{
	/// <summary>
	/// The fleet server's GeoBase work behind the licence checks its GeoStream methods begin with:
	/// what LocalDataQuery, LocalGeoCoder and Route do after their checks.
	/// </summary>
	class UncheckedGeoBaseWork : FleetServer.FleetServer.GeoBaseWork
	{
		public override Street[] QueryStreets(BoundingBox box, StreetType type)
		{
			// LocalDataQuery widens the box's x range by 16 on each side.
			var rect = box.Rectangle;
			rect.x1 -= 16;
			rect.x2 += 16;
			return GBMarshalHelper.QueryStreets(rect, type, new CancellationToken());
		}

		public override Street[] QueryStreets(LatLon[] points, StreetType type) =>
			GBMarshalHelper.QueryStreets(points, type, new CancellationToken());

		/// <summary>What LocalGeoCoder's internal coder does after its check.</summary>
		public override GeocodeAddress[] GeoCode(GeoCodeArgs args)
		{
			var coder = LocalGeoCoder.Instance;
			var token = new RequestContext().StartRequest();
			if (args is StructuredGeoCodeArgs structured)
			{
				coder.GetInternalCoder(structured, token)(out var found, out _);
				return found;
			}
			var oneLine = (OneLineGeoCodeArgs)args;
			var address = (oneLine.OneLineAddress ?? "").Trim();
			return coder.CheckIfAddressIsALatLon(address)
				?? coder.GeocodeWithGivenCoder(address, oneLine.Country, oneLine.MaxResults, coder.GetSearchFiles(oneLine.Country), null, GeoCoderIntDesktop.SearchDatabase, token);
		}

		/// <summary>A local route over the stops. RemoteRoute leaves each stop's check (a reverse
		/// geocode behind the geocoder's licence check) to the server; this one skips it.</summary>
		public override Directions GetDirections(RouteStop start, RouteStop[] stops, RouteStop end, UnitSystem units, string culture) =>
			new UncheckedRoute(new[] { start }.Concat(stops).Append(end).ToArray()).GetDirections(units, culture);
	}

	/// <summary>
	/// GeoStream calls against the fleet server stand-in. A GeoStreamRepository (and JSONCall.Invoke)
	/// first checks the GeoStream client licence, which nothing grants, so the calls begin behind it:
	/// the server set the repository would build, and the call JSONCall.Invoke makes. The server's
	/// GeoBase work begins behind GeoBase's licence checks where a test hands it UncheckedGeoBaseWork.
	/// </summary>
	public class GeoStreamTests : IDisposable
	{
		readonly FleetServer.FleetServer _server;

		public GeoStreamTests()
		{
			var data = new DirectoryInfo(AppContext.BaseDirectory);
			while (!File.Exists(Path.Combine(data.FullName, "Zennetia.sln"))) data = data.Parent;
			var folder = Path.Combine(data.FullName, "stubs", "FleetServer", "data");
			_server = new FleetServer.FleetServer(folder, FreePort());
			_server.Start();
		}

		public void Dispose() => _server.Dispose();

		static int FreePort()
		{
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			var port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			return port;
		}

		/// <summary>A driver's token from the server's auth.aspx.</summary>
		string Token() =>
			Authenticator.GetAuthToken(_server.Url, "ann.driver", "truck123", IPAddress.Loopback, 32, TimeSpan.FromHours(1)).ToString();

		/// <summary>What the token constructor of GeoStreamRepository builds after its licence check.</summary>
		static ServerSet Servers(string token, Action invalidToken, params string[] urls)
		{
			var repository = (GeoStreamRepository)RuntimeHelpers.GetUninitializedObject(typeof(GeoStreamRepository));
			GC.SuppressFinalize(repository);
			repository.CompressJsonResponses = true;
			return new ServerSet(repository, urls, token, GeoStreamRepository.AuthenticationMode.Cookie, invalidToken, false);
		}

		/// <summary>What JSONCall.Invoke does after its licence check.</summary>
		static object Call(ServerSet servers, string target, string method, params object[] args)
		{
			var request = JSONCall.CreateMethodInvocation(method, args);
			request.datasets = new[] { "Testville" };
			HttpWebRequest pending = null;
			var abort = false;
			return servers.GetWebResponse(target, request, GeoStreamMode.NotSpecified, ref pending, ref abort, true);
		}

		[Fact]
		public void SettingsAreFetchedFromTheFirstServerThatAnswers()
		{
			var token = Token();
			Assert.Throws<InvalidLicenseException>(() =>
				new GeoStreamRepository(token, GeoStreamRepository.AuthenticationMode.Cookie, r => { }, _server.Url));

			var servers = Servers(token, () => throw new Exception("the token is good"), "http://127.0.0.1:" + FreePort(), _server.Url);
			Assert.Equal("4.90.0.0", Call(servers, "Settings.ashx", "Version"));
			Assert.Equal(_server.Url, servers.CurrentServer);

			var info = (ServerInfo)Call(servers, "settings.ashx", "GetServerInfo");
			Assert.Equal("Testville", info.DefaultDataSetName);
			Assert.Equal(256, info.RecommendedTileSize);
			var usa = Assert.Single(Assert.Single(info.DataSetsRepositoryData).BoundingBoxData);
			Assert.Equal("USA", usa.Name);
			Assert.True(Assert.Single(usa.BoundingBoxes).Contains(new LatLon(40.002, -104.9974)));
			Assert.Null(info.GetMapStyleHash(""));

			Assert.Equal("Zennetia test streets", Call(servers, "settings.ashx", "GetCopyrightString"));
			Assert.Equal(new object[] { "USA" }, (object[])Call(servers, "settings.ashx", "Countries"));
			Assert.Equal("Right", Call(servers, "settings.ashx", "GetDrivingSide", Country.USA));
			Assert.Equal("Testville", ((DataSet)Call(servers, "settings.ashx", "GetDefaultDataSet")).Name);
			var hash = int.Parse((string)Call(servers, "geocoder.ashx", "getDatasetHashCode"), NumberStyles.AllowHexSpecifier);
			Assert.NotEqual(0, hash);
		}

		[Fact]
		public void ARemoteReverseGeocodeIsAnsweredFromTheServersStreets()
		{
			var servers = Servers(Token(), null, _server.Url);
			// Half way along Main St's first block, on its north side: the left of 101-199 going east.
			var address = (Address)Call(servers, "Geocoder.ashx", "ReverseGeoCode", new LatLon(40.0001, -104.9987));
			Assert.Equal("Main St", address.PrimaryName);
			Assert.Equal(151, address.Number);
			Assert.Equal("Testville", address.City);
			Assert.Equal("CO", address.Region);
			Assert.Equal("80301", address.PostalCode);
			Assert.Equal(Country.USA, address.Country);

			var south = (Address)Call(servers, "Geocoder.ashx", "ReverseGeoCode", new LatLon(39.9999, -104.9961));
			Assert.Equal(250, south.Number);
		}

		[Fact]
		public void ARemoteRoutesTimeAndDistanceAreAnsweredOverTheServersStreets()
		{
			var servers = Servers(Token(), null, _server.Url);
			// From 1st Ave and Main St to Pine St and 3rd Ave: every way on the grid is 888 m, the
			// quickest along Main St (40 km/h) and up 3rd Ave (50 km/h), 72 s.
			// The stops are left for the server to place (checking them here is the licensed geocoder).
			var route = new RemoteRoute { DisableValidationOnAddStop = true };
			route.Start = new RouteStop(new LatLon(40.0, -105.0));
			route.End = new RouteStop(new LatLon(40.004, -104.9948));
			var answer = (JSONRoute.TimeAndDistance)Call(servers, "Route.ashx", "GetTimeAndDistanceStateless", route, (int)DistanceUnit.METERS, new LinkCost());
			Assert.InRange(answer.distance, 885, 890);
			Assert.InRange(answer.time.TotalSeconds, 71, 73);
		}

		[Fact]
		public void RemoteDataQueriesAreAnsweredFromTheServersStreets()
		{
			_server.Work = new UncheckedGeoBaseWork();
			var servers = Servers(Token(), null, _server.Url);
			// What RemoteDataQuery sends for DataQuery.QueryStreets, Street.Links and DataQuery.QuerySpeedLimit.
			var box = new BoundingBox(new LatLon(40.0020, -104.9974));
			box.Inflate(0.0002);
			var streets = ((object[])Call(servers, "DataQuery.ashx", "QueryStreets", box, StreetType.ALL)).Cast<Street>().ToArray();
			Assert.Equal(new[] { "2nd Ave", "Oak St" }, streets.Select(s => s.Name[0]).Distinct().OrderBy(n => n));
			var oak = streets.First(s => s.Name[0] == "Oak St");
			Assert.NotEmpty(((object[])Call(servers, "DataQuery.ashx", "QueryStreetLinks", oak.Points)).Cast<StreetLink>());

			var limit = (SpeedLimit)Call(servers, "DataQuery.ashx", "QuerySpeedLimit", new LatLon(40.00002, -104.9987), double.MaxValue, new VehicleSpec(), "2024-05-01T12:00:00Z");
			Assert.Equal((30, SpeedUnit.MilesPerHour, SpeedLimitSource.Posted), (limit.Speed.Value, limit.Speed.Units, limit.Source));
		}

		[Fact]
		public void ARemoteForwardGeocodeAndItsSuggestionsComeFromTheServersStreets()
		{
			_server.Work = new UncheckedGeoBaseWork();
			var servers = Servers(Token(), null, _server.Url);
			var args = new OneLineGeoCodeArgs { OneLineAddress = "150 Main St, Testville, CO", Country = Country.USA, MaxResults = 5 };
			var found = (GeocodeAddress)((object[])Call(servers, "Geocoder.ashx", "GeoCode", args))[0];
			Assert.Equal(("Main St", 150, "80301"), (found.Street, found.Number, found.PostalCode));
			Assert.Equal(-104.9987, found.Intersection.Lon, 4);

			var typed = new AutocompleteGeocoderArgs("Mai", Country.USA, LatLon.Empty, TimeSpan.Zero);
			var result = (AutocompleteGeocoderResult)Call(servers, "autocompletegeocoder.ashx", "Geocode", typed);
			var main = Assert.Single(result.Suggestions);
			Assert.Equal(("Main St", "80301"), (main.Name, main.PostCode));
		}

		[Fact]
		public void RemoteDirectionsNameTheStreetsAndTurnsOfTheServersRoute()
		{
			_server.Work = new UncheckedGeoBaseWork();
			var servers = Servers(Token(), null, _server.Url);
			var route = new RemoteRoute { DisableValidationOnAddStop = true };
			route.Start = new RouteStop(new LatLon(40.0001, -104.9985)) { Description = "Depot" };
			route.End = new RouteStop(new LatLon(40.0041, -104.9985)) { Description = "Customer" };
			// What RemoteRoute.GetDirections sends: the route and the units.
			var directions = (Directions)Call(servers, "Route.ashx", "GetDirectionsStateless", route, (UnitSystem?)UnitSystem.Metric);
			Assert.Equal(new[]
			{
				"Depart from Depot heading east on Main St",
				"Turn left onto 2nd Ave",
				"At the end of 2nd Ave, turn left onto Pine St",
				"Arrive at Customer"
			}, directions.Cast<Direction>().Select(d => d.Instructions).ToArray());
			Assert.Equal(UnitSystem.Metric, directions.Units);
		}

		[Fact]
		public void AnErrorOfTheRemoteMethodIsThrownAsAGeoStreamRpcException()
		{
			var servers = Servers(Token(), null, _server.Url);
			var e = Assert.Throws<GeoStreamRPCException>(() => Call(servers, "Route.ashx", "GetPathStateless", "not a route"));
			var server = Assert.IsType<ServerException>(e.InnerException);
			Assert.Contains("GetPathStateless", server.Message);

			// The server's own GeoBase work: the public entry points, whose licence checks refuse.
			var args = new OneLineGeoCodeArgs { OneLineAddress = "150 Main St, Testville, CO", Country = Country.USA };
			e = Assert.Throws<GeoStreamRPCException>(() => Call(servers, "Geocoder.ashx", "GeoCode", args));
			Assert.Equal("The GeoBase licence does not grant geocoding.", Assert.IsType<ServerException>(e.InnerException).Message);
		}

		[Fact]
		public void AnAnswerWithANegativeInfinityAndATrailingNewlineIsReadBack()
		{
			using (var formatter = new InternalJSONFormatter())
			{
				var written = new MemoryStream();
				formatter.Serialize(written, new JSONResponse { result = double.NegativeInfinity, id = 7 }, InternalJSONFormatter.JSONFormat.StandardJSON);
				written.WriteByte((byte)'\n');
				var answer = (JSONResponse)formatter.Deserialize(new MemoryStream(written.ToArray()));
				Assert.Equal(double.NegativeInfinity, answer.result);
				Assert.Equal(7, answer.id);
			}
		}

		[Fact]
		public void ARefusedTokenGoesToTheInvalidTokenCallbackWhichMayReplaceIt()
		{
			ServerSet servers = null;
			var refusals = 0;
			// A token of another server (another key) is refused.
			var foreign = Authenticator.GenerateAuthToken(Guid.NewGuid(), 1001, null, IPAddress.Loopback, 32, DateTime.UtcNow.AddHours(1));
			servers = Servers(foreign.ToString(), () =>
			{
				refusals++;
				servers.AuthToken = Token();
			}, _server.Url);
			Assert.Equal("Zennetia test streets", Call(servers, "Settings.ashx", "GetCopyrightString"));
			Assert.Equal(1, refusals);

			// Without a token there is nobody to ask for one.
			var anonymous = Servers(null, () => refusals++, _server.Url);
			Assert.Throws<AuthenticationRequiredException>(() => Call(anonymous, "Settings.ashx", "Version"));
			Assert.Equal(1, refusals);
		}
	}
}

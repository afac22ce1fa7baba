using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using Xunit;
using Zennetia.GeoBase;
using Zennetia.GeoBase.Authentication;
using Zennetia.GeoBase.Exceptions;
using Zennetia.GeoBase.GeoStream;
using Zennetia.GeoBase.GeoStream.Authentication;
using Zennetia.GeoBase.GeoStream.Server;
using Zennetia.GeoBase.Internal;
using Zennetia.GeoBase.Repositories;
using Zennetia.GeoBase.Routing;

namespace Zennetia.Tests.GeoBase
{
	/// <summary>
	/// GeoStream calls against the fleet server stand-in. A GeoStreamRepository (and JSONCall.Invoke)
	/// first checks the GeoStream client licence, which nothing grants, so the calls begin behind it:
	/// the server set the repository would build, and the call JSONCall.Invoke makes.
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
		public void G17_SettingsAreFetchedFromTheFirstServerThatAnswers()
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
		public void G17_ARemoteReverseGeocodeIsAnsweredFromTheServersStreets()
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
		public void G17_ARemoteRoutesTimeAndDistanceAreAnsweredOverTheServersStreets()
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
		public void AnErrorOfTheRemoteMethodIsThrownAsAGeoStreamRpcException()
		{
			var servers = Servers(Token(), null, _server.Url);
			var e = Assert.Throws<GeoStreamRPCException>(() => Call(servers, "Route.ashx", "GetDirectionsStateless", "not a route"));
			var server = Assert.IsType<ServerException>(e.InnerException);
			Assert.Contains("GetDirectionsStateless", server.Message);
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

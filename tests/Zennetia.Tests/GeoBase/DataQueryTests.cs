using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Xunit;
using Zennetia.GeoBase;
using Zennetia.GeoBase.Concurrency;
using Zennetia.GeoBase.Exceptions;
using Zennetia.GeoBase.InternalAPI.Routing.AccessPath;
using Zennetia.GeoBase.Repositories;
using Zennetia.GeoBase.Routing;
using Zennetia.GeoBase.Transactional;

namespace Zennetia.Tests.GeoBase
{
	/// <summary>
	/// Data queries over the test streets (tests/data/streets). The local queries stop at
	/// the licence check; the tests call the marshalling work behind it. Speed limits have no
	/// check and go through DataQuery itself.
	/// </summary>
	public class DataQueryTests
	{
		static readonly string Streets = FindStreets();

		static string FindStreets()
		{
			for (var dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
			{
				var streets = Path.Combine(dir.FullName, "tests", "data", "streets");
				if (Directory.Exists(streets))
					return streets;
			}
			throw new DirectoryNotFoundException("tests/data/streets");
		}

		static string[] Names(Street[] streets)
		{
			return streets.Select(street => street.Name[0]).Distinct().OrderBy(name => name).ToArray();
		}

		static BoundingBox Around(LatLon point, double degrees)
		{
			var box = new BoundingBox(point);
			box.Inflate(degrees);
			return box;
		}

		[Fact]
		public void StreetsSpeedLimitsAndFeaturesNearAPoint()
		{
			var oakAnd2nd = new LatLon(40.0020, -104.9974);
			var inThePark = new LatLon(40.0010, -104.9987);
			using (var repo = new SimpleRepository(Streets))
			using (new WithRepository(repo))
			{
				var token = new CancellationToken();
				var nearby = GBMarshalHelper.QueryStreets(Around(oakAnd2nd, 0.0002).Rectangle, StreetType.ALL, token);
				Assert.Equal(new[] { "2nd Ave", "Oak St" }, Names(nearby));
				Assert.Equal(new[] { "2nd Ave", "Main St" }, Names(GBMarshalHelper.QueryStreets(new[] { new LatLon(40.0, -104.9974) }, StreetType.ALL, token)));
				var highway = Assert.Single(Names(GBMarshalHelper.QueryStreets(Around(oakAnd2nd, 0.01).Rectangle, StreetType.SEC_HWY, token)));
				Assert.Equal("3rd Ave", highway);
				var oak = nearby.First(street => street.Name[0] == "Oak St");
				Assert.Equal(oak.Points, GBMarshalHelper.QueryStreet(oak.FeatureInfo).Points);

				var car = new VehicleSpec();
				var truck = new VehicleSpec { VehicleType = VehicleType.TractorSemiTrailer };
				var onMain = DataQuery.QuerySpeedLimit(new LatLon(40.00002, -104.9987), car);
				Assert.Equal((30, SpeedUnit.MilesPerHour, SpeedLimitSource.Posted), (onMain.Speed.Value, onMain.Speed.Units, onMain.Source));
				var onOak = DataQuery.QuerySpeedLimit(new LatLon(40.00202, -104.9987), car);
				Assert.Equal((25, SpeedLimitSource.RegionalPolicy), (onOak.Speed.Value, onOak.Source));
				var onUs36 = new LatLon(40.0066, -104.9921);
				Assert.Equal(55, DataQuery.QuerySpeedLimit(onUs36, car).Speed.Value);
				Assert.Equal(50, DataQuery.QuerySpeedLimit(onUs36, truck).Speed.Value);
				Assert.Equal(SpeedLimitSource.Invalid, DataQuery.QuerySpeedLimit(new LatLon(41.0, -104.0), car).Source);

				var parks = GBMarshalHelper.FindNearestPolygons(inThePark, "Parks", 0, token);
				Assert.Equal(new[] { "Testville Park", "Riverside Green" }, parks.Select(park => (string)park["name"]));
				Assert.True(parks[0].Contains(inThePark));
				Assert.False(parks[1].Contains(inThePark));
				Assert.Equal("Riverside Green", Assert.Single(GBMarshalHelper.QueryPolygons(Around(new LatLon(40.005, -104.993), 0.0001), "parks", 0, token))["name"]);
				var town = Assert.Single(GBMarshalHelper.FindNearestPoints(inThePark, "cities", 10000, 1000, token));
				Assert.Equal(("Testville", 12000, oakAnd2nd), (town.Name, town.Population, town.Point));
				Assert.Empty(GBMarshalHelper.FindNearestPoints(inThePark, "cities", 20000, 0, token));
				Assert.Equal("Clear Creek", Assert.Single(GBMarshalHelper.FindNearestLines(inThePark, "rivers", 0, token)).Name);
			}
		}

		[Fact]
		public void PointAddressesConstraintsAndLabelsOfTheMapData()
		{
			using (var repo = new SimpleRepository(Streets))
			using (new WithRepository(repo))
			{
				var onMain = GBMarshalHelper.GetLinkPointAddresses(101, Country.USA);
				Assert.Equal(new[] { "151 left", "150 right" }, onMain.Select(house => house.AddressNumber + (house.IsRightSide ? " right" : " left")));
				Assert.Equal((40.0, -104.9987), (Math.Round(onMain[0].StreetLocation.Lat, 5), Math.Round(onMain[0].StreetLocation.Lon, 5)));
				Assert.Empty(GBMarshalHelper.GetLinkPointAddresses(101, Country.Canada));
				var onPine = Assert.Single(GBMarshalHelper.QueryPointAddressesDisplay(Around(new LatLon(40.0041, -104.999), 0.0002)));
				Assert.Equal(("121", 105UL), (onPine.AddressNumber, onPine.LinkId));

				var turn = Assert.Single(GBMarshalHelper.QueryConstraintsAtPoint(new LatLon(40.0, -104.9974)));
				Assert.Equal("Start Link Id: 101, ->109, Speed: 0mph, Conditions: {VehicleType: TractorSemiTrailer}", turn.ToString());
				var works = Assert.Single(GBMarshalHelper.QueryConstraintsAtPoint(new LatLon(40.004, -105.0)));
				Assert.Equal((105UL, 0, new LatLon(40.004, -104.9974)), (works.fromLinkId, works.links.Length, works.endLocation));
				Assert.EndsWith("{DateRange: " + new DateTime(2024, 6, 1).ToShortDateString() + " - " + new DateTime(2024, 8, 31).ToShortDateString() + " 08:00-18:00}", works.ToString());

				var label = Assert.Single(GBMarshalHelper.QueryLabelFeatures(Around(new LatLon(40.003, -104.996), 0.0005), "rivers", 0, new CancellationToken()));
				Assert.Equal(("Clear Creek", 3), (label.Name, label.Points.Length));
			}
		}

		[Fact]
		public void AnIndexOfACustomTableFindsItsFeatures()
		{
			var folder = Path.Combine(Path.GetTempPath(), "zennetia-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(folder);
			try
			{
				File.Copy(Path.Combine(Streets, "streets.txt"), Path.Combine(folder, "streets.txt"));
				using (var index = new TransactionalRepository(Path.Combine(folder, "depots.byname.user.idx"), true, FileAccess.ReadWrite))
				{
					index.BeginTransaction();
					var byName = index.CreateTable("byname");
					byName.AddField("key", DataType.String);
					byName.AddField("position", DataType.Integer);
					byName.CreateIndex("byname", new IndexColumn("key"));
					foreach (var (key, position) in new[] { ("NorthYard", 1), ("MainDepot", 2) })
					{
						var record = byName.CreateRecord();
						record["key"] = key;
						record["position"] = position;
						byName.Insert(record);
					}
					index.EndTransaction();
				}
				using (var repo = new SimpleRepository(folder))
				using (new WithRepository(repo))
				{
					var withIndex = Assert.Single(LocalDataQuery.FindAllIndex("byname", repo));
					var queryTableIndex = typeof(LocalDataQuery).GetMethod("QueryTableIndex", BindingFlags.NonPublic | BindingFlags.Static);
					var found = (List<GISObject>)queryTableIndex.Invoke(null, new object[] { "depots", "byname", QueryType.EQUALS, "Main Depot", 0.0, withIndex, new CancellationToken() });
					Assert.Equal(("Main Depot", new LatLon(40.0002, -104.999)), (((PointFeature)Assert.Single(found)).Name, ((PointFeature)found[0]).Point));
				}
			}
			finally
			{
				Directory.Delete(folder, true);
			}
		}

		[Fact]
		public void QueriesNeedARepositoryAndStopWhenCancelled()
		{
			var token = new CancellationToken();
			using (var repo = new SimpleRepository(Streets))
			using (new WithRepository(repo))
			{
				token.Cancel();
				Assert.Throws<DataQueryCanceledException>(() => GBMarshalHelper.QueryStreets(Around(new LatLon(40.002, -104.997), 0.01).Rectangle, StreetType.ALL, token));
				Assert.Throws<LinkWithIdNotFoundException>(() => GBMarshalHelper.QueryStreet(new FeatureInfo { offset = 999, file = repo.Id }));
			}
			Assert.Throws<InvalidLicenseException>(() => DataQuery.QueryStreets(Around(new LatLon(40.002, -104.997), 0.01), StreetType.ALL));
		}
	}
}

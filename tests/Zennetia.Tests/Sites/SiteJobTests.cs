using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;
using Zennetia.GeoBase;
using Zennetia.GeoBase.InternalAPI.Routing.AccessPath;
using Zennetia.Sites.Core.Models;
using Zennetia.Sites.Core.Query;
using Zennetia.Sites.Core.Routing;
using Zennetia.Sites.Core.Serialization;

namespace Zennetia.Tests.Sites
{
	public class SiteJobTests
	{
		static readonly LatLon SitePosition = new LatLon(51.5, -0.12);

		static string Point(double lat, double lon, bool onStreet)
		{
			return "{\"point\":{\"lat\":" + lat + ",\"lon\":" + lon + "},\"pointType\":\"Control\",\"isOnStreet\":"
				+ (onStreet ? "true" : "false") + ",\"isKeyPoint\":true}";
		}

		/// <summary>The accessPaths member: the array's JSON inside a string.</summary>
		static string Paths(string approach, string departure = null)
		{
			var path = "{\"id\":\"p1\",\"originLocationId\":\"6f9619ff-8b86-d011-b42d-00cf4fc964ff\",\"approach\":[" + approach + "]"
				+ (departure == null ? "" : ",\"departure\":[" + departure + "]") + "}";
			return JsonConvert.ToString("[" + path + "]");
		}

		static ISite TdeSite(string members)
		{
			return SiteSerializer.SiteFromTdeJson("{\"id\":42,\"name\":\"Depot\",\"position\":\"51.5,-0.12\"," + members + "}");
		}

		[Fact]
		public void BackOfficeAndMobileSitesAndSubscriptionsRoundTrip()
		{
			var tde = TdeSite(@"""addresses"":[{""streetnumber"":""10"",""streetname"":""High St"",""city"":""London"",""postalCode"":""EC1A 1AA"",""country"":""GB""}],
				""phoneNumbers"":[{""type"":""office"",""contact"":""Ann"",""number"":""+44 20 7946 0000""}],
				""attributes"":{""Dock doors"":4}, ""hasIntersection"":true, ""intersection"":""51.501,-0.121"",
				""tags"":[{""id"":7,""name"":""Fuel""}], ""shapeType"":""Polygon"", ""yard"":""POLYGON((-0.12 51.5, -0.11 51.5, -0.11 51.51, -0.12 51.5))"",
				""accessPaths"":" + Paths(Point(51.51, -0.12, true) + "," + Point(51.5, -0.12, false)));
			var mobile = SiteSerializer.SiteFromMobileApiJson(@"{""id"":""43"",""name"":""Yard"",""position"":{""lat"":40.25,""lon"":-75.5},
				""addresses"":[{""number"":""5"",""street"":""Low Rd"",""postcode"":""19001"",""country"":""USA""}],
				""phoneNumbers"":[{""number"":""555 0100""}],
				""attributes"":[{""id"":3,""value"":""yes"",""attribute"":{""id"":9,""name"":""Gate code"",""type"":""Boolean""}}],
				""primaryCategory"":{""id"":5,""name"":""Depot"",""type"":""depot""},
				""accessPaths"":" + Paths(Point(40.26, -75.5, true) + "," + Point(40.25, -75.5, false)) + "}");

			Assert.Equal("High St", tde.Addresses[0].Street);
			Assert.Equal("EC1A 1AA", tde.Addresses[0].PostCode);
			Assert.Equal(Country.UK, tde.Addresses[0].Country);
			Assert.Equal("Dock doors", tde.AttributeValues[0].Attribute.Name);
			Assert.Equal("4", tde.AttributeValues[0].Value);
			Assert.Equal(new LatLon(51.501, -0.121), tde.Intersection);
			Assert.Equal(4, tde.Yard.Length);
			Assert.Equal(43UL, mobile.Id);
			Assert.Equal("Low Rd", mobile.Addresses[0].Street);
			Assert.Equal("555 0100", mobile.PhoneNumbers[0].Number);
			Assert.Equal(AttributeDataType.Boolean, mobile.AttributeValues[0].Attribute.DataType);
			Assert.Equal("Depot", mobile.InternalData.PrimaryCategoryName);
			Assert.Equal(new LatLon(40.25, -75.5), mobile.AccessPaths[0].ApproachPoints[1].Point);

			foreach (var site in new[] { tde, mobile })
			{
				var json = SiteSerializer.ToJson(site);
				var back = SiteSerializer.FromJson(json);
				Assert.Equal(json, SiteSerializer.ToJson(back));
				Assert.Equal(site.Addresses[0].Street, back.Addresses[0].Street);
				Assert.Equal(site.Addresses[0].Country, back.Addresses[0].Country);
				Assert.Equal(site.PhoneNumbers[0].Number, back.PhoneNumbers[0].Number);
				Assert.Equal(site.AttributeValues[0].Attribute.Name, back.AttributeValues[0].Attribute.Name);
				Assert.Equal(site.AccessPaths[0].ApproachPoints.Select(p => p.Point), back.AccessPaths[0].ApproachPoints.Select(p => p.Point));
			}
			Assert.Equal("[" + SiteSerializer.ToJson(tde) + "," + SiteSerializer.ToJson(mobile) + "]", SiteSerializer.ToJsonArray(new[] { tde, mobile }));

			var subscription = SiteSerializer.SubscriptionFromJson(@"{""id"":1,""name"":""Fuel"",""tags"":[{""id"":7,""name"":""Diesel""}],""internalData"":{""userId"":8}}");
			Assert.Equal(8UL, SiteSerializer.SubscriptionFromJson(SiteSerializer.ToJson(subscription)).InternalData.UserId);

			var sites = JsonConvert.DeserializeObject<SitesResponse>("{\"sites\":[{\"qualifier\":{\"distance\":12.5},\"site\":" + SiteSerializer.ToJson(tde) + "}]}");
			Assert.Equal("High St", sites.Sites[0].Site.Addresses[0].Street);
			Assert.Equal(12.5, (double)sites.Sites[0].Qualifier["distance"]);

			Assert.Throws<JsonSerializationException>(() => TdeSite("\"attributes\":5"));
			Assert.Throws<JsonSerializationException>(() => TdeSite("\"tags\":[{\"name\":\"no id\"}]"));
		}

		[Fact]
		public void MembersAfterTheGatesAreStillRead()
		{
			var site = TdeSite("\"gates\":[{\"id\":\"6f9619ff-8b86-d011-b42d-00cf4fc964ff\",\"location\":\"51.5,-0.12\"}], \"radiusMeters\":50");

			Assert.Equal(50, site.RadiusMeters);
		}

		[Fact]
		public void GatesAreWrittenAsAnEmptyArray()
		{
			var site = TdeSite("\"gates\":[{\"id\":\"6f9619ff-8b86-d011-b42d-00cf4fc964ff\",\"location\":\"51.5,-0.12\"}]");

			Assert.Equal("[]", JObject.Parse(SiteSerializer.ToJson(site))["gates"].ToString(Formatting.None));
		}

		[Fact]
		public void SiteBecomesRouteStopWithItsPathsAndTheImpliedDeparture()
		{
			var site = TdeSite(@"""radiusMeters"":50, ""hasIntersection"":true, ""intersection"":""51.501,-0.121"",
				""accessPaths"":" + Paths(Point(51.51, -0.12, true) + "," + Point(51.5, -0.12, false)));

			var stop = site.ToRouteStop();

			Assert.Equal(SitePosition, stop.Location);
			Assert.Equal(50, stop.RadiusMeters);
			Assert.Equal("Depot", stop.Description);
			// The approach is turned to start at the site.
			Assert.Equal(new[] { SitePosition, new LatLon(51.51, -0.12) }, stop.Approaches.Single().Points.Select(p => p.Point));
			// No departure path was given, so the departure runs from the site to the intersection.
			Assert.Equal(new[] { SitePosition, new LatLon(51.501, -0.121) }, stop.Departures.Single().Points.Select(p => p.Point));
			Assert.True(stop.Departures[0].Points[1].IsOnStreet);
		}

		[Fact]
		public void PathEndingWithin300mOfTheSiteIsJoinedToIt()
		{
			// Street point 1.1 km north, last off-street point about 110 m north of the site.
			var stop = TdeSite("\"accessPaths\":" + Paths(Point(51.51, -0.12, true) + "," + Point(51.501, -0.12, false))).ToRouteStop();

			var points = stop.Approaches.Single().Points;
			Assert.Equal(new[] { SitePosition, new LatLon(51.501, -0.12), new LatLon(51.51, -0.12) }, points.Select(p => p.Point));
			Assert.False(points[0].IsOnStreet);
			Assert.True(points[0].IsKeyPoint);
		}

		[Fact]
		public void PathThatDoesNotReachTheSiteIsRejectedWithTheStop()
		{
			// Last off-street point about 330 m from the site: too far to correct.
			var site = TdeSite("\"accessPaths\":" + Paths(Point(51.52, -0.12, true) + "," + Point(51.503, -0.12, false),
				Point(51.5, -0.12, false) + "," + Point(51.49, -0.12, true)));

			var error = Assert.Throws<InvalidAccessPathForRouteStopException>(() => site.ToRouteStop());

			Assert.Equal(new[] { new LatLon(51.503, -0.12), new LatLon(51.52, -0.12) }, error.InvalidApproaches.Single().Points.Select(p => p.Point));
			Assert.Empty(error.InvalidDepartures);
			Assert.Single(error.Stop.Departures);
			Assert.Empty(error.Stop.Approaches);
		}

		[Fact]
		public void AttributeWithoutATypeHasNoDataType()
		{
			var site = SiteSerializer.SiteFromMobileApiJson(@"{""id"":""43"",""name"":""Yard"",""position"":{""lat"":40.25,""lon"":-75.5},
				""attributes"":[{""id"":3,""value"":""yes"",""attribute"":{""id"":9,""name"":""Gate code""}}]}");

			Assert.Null(site.AttributeValues[0].Attribute.DataType);
		}
	}
}

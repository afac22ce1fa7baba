using System;
using Newtonsoft.Json;
using NuGet.Versioning;
using Xunit;
using Zennetia.GeoBase;
using Zennetia.Sites.Core.Models;
using Zennetia.Sites.Core.Query;
using Zennetia.Sites.Core.Query.SitesIntersectionService;
using Zennetia.Sites.Core.Serialization;
using Address = Zennetia.Sites.Core.Models.Address;

namespace Zennetia.Tests.Sites
{
	public class QueryJsonTests
	{
		/// <summary>
		/// Uses default Newtonsoft settings, so every request type must round-trip on its
		/// attributes alone, including members typed as interfaces.
		/// </summary>
		static T RoundTrip<T>(T value)
		{
			return JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(value));
		}

		[Fact]
		public void RequestsAndResponsesRoundTripWithErrorsAndVersion()
		{
			var proximity = RoundTrip(new SitesSearchByProximity
			{
				Location = new LatLon(51.5, -0.12), GeometryWkt = "POLYGON((0 0, 1 0, 1 1, 0 0))", Limit = 20, Offset = 40,
				SiteModel = SiteModelType.MinimalMap,
				SubscriptionPredicate = new ISubscriptionSpecifier[] { new SubscriptionSpecifier { SubscriptionId = 3, TagIds = new ulong[] { 7, 8 } } }
			});
			Assert.Equal(new LatLon(51.5, -0.12), proximity.Location);
			Assert.Equal(40, proximity.Offset);
			Assert.Equal(SiteModelType.MinimalMap, proximity.SiteModel);
			Assert.Equal(new ulong[] { 7, 8 }, proximity.SubscriptionPredicate[0].TagIds);

			var text = RoundTrip(new SitesSearchByText { SearchText = "depot", IsPrefixSearch = true, Limit = 5 });
			Assert.Equal("depot", text.SearchText);
			Assert.True(text.IsPrefixSearch);
			Assert.Equal(new ulong[] { 1, 2 }, RoundTrip(new SitesLoadByIds { SiteIds = new ulong[] { 1, 2 } }).SiteIds);
			Assert.Equal(new[] { "fleet" }, RoundTrip(new SubscriptionsRequest { SubscriptionBundleNames = new[] { "fleet" } }).SubscriptionBundleNames);
			var points = RoundTrip(new GetSitesByPointsRequest { UnitPoints = new IUnitPoint[] { new UnitPoint { Id = 9, Point = new LatLon(40.25, -75.5) } } });
			Assert.Equal(new LatLon(40.25, -75.5), points.UnitPoints[0].Point);

			// The "version" string carries prerelease and build metadata, and "sitesByPoints" is
			// read into SitesByPointIds.
			var byPoints = JsonConvert.DeserializeObject<GetSitesByPointsResponse>(
				@"{""version"":""2.1.0-beta+7"",""requestProcessingTimeMs"":3.5,
				   ""errors"":[{""entityId"":9,""errorMessage"":""point outside the region""}],
				   ""sitesByPoints"":[{""pointId"":4,""siteIds"":[11,12]}]}");
			Assert.Equal(SemanticVersion.Parse("2.1.0-beta+7"), byPoints.DataVersion);
			// Any entry in "errors" makes HasError true.
			Assert.True(byPoints.HasError());
			Assert.Equal(9UL, byPoints.Errors[0].EntityId);
			Assert.Equal(new ulong[] { 11, 12 }, byPoints.SitesByPointIds[0].SiteIds);

			var subscriptions = JsonConvert.DeserializeObject<SubscriptionsResponse>(
				@"{""subscriptions"":[{""id"":1,""name"":""Fuel"",""color"":""#ff0000"",""defaultToActive"":true,
				   ""tags"":[{""id"":7,""name"":""Diesel"",""isGlobal"":false}],""internalData"":{""customerId"":99}}]}");
			Assert.False(subscriptions.HasError());
			// A response without a version reports this library's own.
			Assert.NotNull(BaseResponse.ApiVersion);
			Assert.Equal(BaseResponse.ApiVersion, subscriptions.DataVersion);
			var written = JsonConvert.SerializeObject(subscriptions);
			// The version is always written, in full form, even when it came from the default.
			Assert.Contains("\"version\":\"" + BaseResponse.ApiVersion.ToFullString() + "\"", written);
			var back = JsonConvert.DeserializeObject<SubscriptionsResponse>(written);
			Assert.Equal("Diesel", back.Subscriptions[0].Tags[0].Name);
			Assert.Equal(99UL, back.Subscriptions[0].InternalData.CustomerId);
			// A second round trip must give identical JSON text.
			Assert.Equal(written, JsonConvert.SerializeObject(back));

			// A version that does not parse fails the whole read instead of falling back to
			// ApiVersion.
			var bad = Assert.Throws<JsonSerializationException>(() => JsonConvert.DeserializeObject<SubscriptionsResponse>(@"{""version"":""two""}"));
			Assert.Contains("invalid semantic version two", bad.Message);
		}

		/// <summary>
		/// Two- and three-letter ISO codes in any case, and misspelled names, are accepted.
		/// Anything else, even a two-letter string, gives Unknown without throwing.
		/// </summary>
		[Theory]
		[InlineData("DE", Country.Germany)]
		[InlineData("gbr", Country.UK)]
		[InlineData("New Zeland", Country.NewZealand)]
		[InlineData("Germny", Country.Germany)]
		[InlineData("Atlantis", Country.Unknown)]
		[InlineData("Zz", Country.Unknown)]
		public void CountryIsReadFromIsoCodesAndNearlyRightNames(string text, Country expected)
		{
			// JsonConvert.ToString quotes and escapes the text as a JSON string.
			var address = JsonConvert.DeserializeObject<Address>("{\"country\":" + JsonConvert.ToString(text) + "}");
			Assert.Equal(expected, address.Country);
		}
	}
}

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using Xunit;
using Zennetia.GeoBase;
using Zennetia.GeoBase.Exceptions;
using Zennetia.GeoBase.GeoCoding;
using Zennetia.GeoBase.Geocoding;
using Zennetia.GeoBase.Internal;
using Zennetia.GeoBase.PointAddressData;
using Zennetia.GeoBase.Repositories;

namespace Zennetia.Tests.GeoBase
{
	/// <summary>
	/// Geocoding over the test town (tests/data/streets). The licence checks in front of the
	/// geocoder refuse, so each test starts with the work that follows them.
	/// </summary>
	public class GeocodingTests : IDisposable
	{
		readonly SimpleRepository _streets;
		readonly WithRepository _current;

		public GeocodingTests()
		{
			_streets = new SimpleRepository(Path.Combine(FindDataFolder(), "streets"));
			_current = new WithRepository(_streets);
		}

		public void Dispose()
		{
			_current.Dispose();
			_streets.Dispose();
		}

		static string FindDataFolder()
		{
			for (var dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
			{
				var data = Path.Combine(dir.FullName, "tests", "data");
				if (Directory.Exists(Path.Combine(data, "streets")))
					return data;
			}
			throw new DirectoryNotFoundException("tests/data");
		}

		/// <summary>ReverseGeoCodeArgs with the defaults its public constructor sets after its licence check.</summary>
		static ReverseGeoCodeArgs ReverseArgs(double lat, double lon)
		{
			return new ReverseGeoCodeArgs
			{
				Location = new LatLon(lat, lon),
				Speed = -1,
				MaxDistance = 1,
				Global = true,
				Mode = ReverseGeoCodeMode.RealLinksOnly,
				FallbackMode = ReverseGeoCodeMode.AllLinks,
				CrossStreetDist = GeoCoder.CrossStreetDist,
				Heading = double.MaxValue,
				AlignSearchLimit = 30,
			};
		}

		static GeocodeAddress[] GeocodeOneLine(string address)
		{
			var geocoder = LocalGeoCoder.Instance;
			return geocoder.GeocodeWithGivenCoder(address, Country.USA, 5, geocoder.GetSearchFiles(Country.USA), null,
				GeoCoderIntDesktop.SearchDatabase, new RequestContext().StartRequest());
		}

		static GeocodeAddress[] GeocodeStructured(StructuredGeoCodeArgs args)
		{
			GeocodeAddress[] results;
			string failed;
			LocalGeoCoder.Instance.GetInternalCoder(args, new RequestContext().StartRequest())(out results, out failed);
			return results;
		}

		[Fact]
		public void OneLineAndStructuredAddressesGeocodeToTheirStreetAndPoint()
		{
			var found = GeocodeOneLine("150 Main Street, Testville, CO 80301")[0];
			Assert.Equal("Main St", found.Street);
			Assert.Equal(150, found.Number);
			Assert.Equal(("Testville", "CO", "80301"), (found.City, found.Region, found.PostalCode));
			Assert.Equal(GeoCodeMatch.MATCH_STREET, found.MatchType);
			Assert.Equal(1f, found.Confidence);
			Assert.Equal("150 Main St, Testville, CO 80301", found.FormattedAddress);
			// Half way along the link, on its right (south) side, where the even numbers are.
			Assert.Equal(-104.9987, found.Intersection.Lon, 4);
			Assert.Equal(40.0, found.Intersection.Lat, 5);
			Assert.True(found.Location.Lat < 40.0);

			found = GeocodeStructured(new StructuredGeoCodeArgs { Address = "1011 1st Ave", City = "Testville", Region = "Colorado", Country = Country.USA, MaxResults = 5 })[0];
			Assert.Equal(("1st Ave", 1011, "CO"), (found.Street, found.Number, found.Region));
			Assert.Equal(-105.0, found.Intersection.Lon, 5);
			Assert.True(found.Location.Lon < -105.0);
			// Everything asked for matches; the postcode the query left out counts half.
			Assert.Equal(1f, found.ConfidenceIgnoringAbsentParts);
			Assert.Equal(0.95f, found.Confidence, 3);
		}

		[Fact]
		public void AnAddressThatIsNotThereHasNoMatchAndAWrongNumberOnlyTheStreet()
		{
			Assert.Empty(GeocodeOneLine("99 Nowhere Rd, Testville, CO"));

			var street = GeocodeOneLine("5000 Pine St, Testville")[0];
			Assert.Equal(("Pine St", -1, 100, 299), (street.Street, street.Number, street.MinNumber, street.MaxNumber));
			Assert.True(street.Confidence < 1f);

			var city = GeocodeOneLine("Testville")[0];
			Assert.Equal(GeoCodeMatch.MATCH_CITY, city.MatchType);
			Assert.NotNull(city.BoundingBox);
		}

		[Fact]
		public void ALatLonTextGeocodesToTheAddressAtThePoint()
		{
			var found = Assert.Single(LocalGeoCoder.Instance.CheckIfAddressIsALatLon("39.99995, -104.99935"));
			Assert.Equal(("Main St", 124, "Testville"), (found.Street, found.Number, found.City));
			Assert.Equal(new LatLon(39.99995, -104.99935), found.Location);
			Assert.Null(LocalGeoCoder.Instance.CheckIfAddressIsALatLon("95, -104.99935"));
		}

		[Fact]
		public void AnAddressTooLongIsRefused()
		{
			var args = new StructuredGeoCodeArgs { Address = new string('a', 70000), Country = Country.USA };
			Assert.Throws<AddressIsTooLongException>(() => GeocodeStructured(args));
		}

		static LocationSearchResult Search(string query)
		{
			return new LocationSearch(new LocationSearchArgs { Query = query, ResultsLimit = 5 }).Search();
		}

		[Fact]
		public void TypingPartOfAStreetNameSuggestsIt()
		{
			var result = Search("Mai");
			Assert.Equal(SearchResult.SearchCompleted, result.Status);
			Assert.Empty(result.Errors);
			var main = Assert.Single(result.Suggestions);
			Assert.Equal(LocationSearch.ResultType.Street, main.ResultType);
			Assert.Equal("Main St", main.StreetName);
			Assert.Equal("Main St, Testville, CO 80301", main.DisplayText);
			Assert.Equal(40.0, main.Location.Lat, 4);

			// A number the street has, and the city after a comma: placed at the number (half way
			// along Pine St's second link, on its south side), not at the street's middle.
			var pine = Assert.Single(Search("250 pine s, testv").Suggestions);
			Assert.Equal(("Pine St", 250), (pine.StreetName, pine.StreetNumber));
			Assert.Equal(-104.9961, pine.Location.Lon, 4);
			Assert.True(pine.Location.Lat < 40.004);

			Assert.Equal(new[] { "1st Ave", "2nd Ave", "3rd Ave" }, Search("Ave").Suggestions.Select(x => x.StreetName).OrderBy(x => x));
		}

		/// <summary>The links whose point address is the number, down the address trie from offset.</summary>
		static ulong[] PointAddressLinks(uint offset, string number)
		{
			ulong[] ids;
			PointAddressBinaryAddressTrieChild[] children;
			foreach (byte label in Encoding.UTF8.GetBytes(number + "\0"))
			{
				BinaryPointAddressData.GetAddressTrieLevel(offset, out ids, out children);
				int child = Array.FindIndex(children, c => c.label == label);
				if (child < 0)
					return new ulong[0];
				offset = children[child].offset;
			}
			BinaryPointAddressData.GetAddressTrieLevel(offset, out ids, out children);
			return ids;
		}

		[Fact]
		public void APointAddressMakesItsNumberAHouseNumberAndItsDataIsWalked()
		{
			// "A250" is no plain house number: Main St's point address makes it one.
			Assert.Equal("Main St", Assert.Single(Search("A250 Main").Suggestions).StreetName);

			var header = BinaryPointAddressData.GetHeader();
			uint next;
			Assert.Equal(new ulong[] { 101 }, BinaryPointAddressData.GetLinkIds(header.LinkIdTrieOffset, 1, out next));
			Assert.Equal(new ulong[] { 105, 102 }, BinaryPointAddressData.GetLinkIds(next, 5, out next));
			Assert.Equal(0u, next);
			var main = BinaryPointAddressData.GetLinkRecord(101);
			Assert.Equal((151u, 151u, 150u, 150u, Parity.Mixed),
				(main.leftAddressMin, main.leftAddressMax, main.rightAddressMin, main.rightAddressMax, main.parity));
			Assert.Null(BinaryPointAddressData.GetLinkRecord(103));
			Assert.Equal(new ulong[] { 102 }, PointAddressLinks(header.AddressTriesOffset, "a250"));
			Assert.Equal(new ulong[] { 105 }, PointAddressLinks(header.AddressTriesOffset, "121"));
			Assert.Empty(PointAddressLinks(main.addressTrieOffset, "121"));
		}

		[Fact]
		public void ASearchForNoStreetSuggestsNothing()
		{
			var nothing = Search("Elm");
			Assert.Empty(nothing.Errors);
			Assert.Empty(nothing.Suggestions);
			Assert.Equal(SearchResult.SearchCompleted, nothing.Status);
			Assert.Equal(SearchResult.TooGeneric, Search("M").Status);
			Assert.Empty(Search("Main, Springfield").Suggestions);
		}

		[Fact]
		public void ASearchForLocalPoisAsksTheLocalPoiSources()
		{
			// Both sources reach the data query, whose licence check refuses with each one's error.
			var result = new LocationSearch(new LocationSearchArgs
			{
				Query = "fuel", LocationHint = new LatLon(40.0, -105.0), ResultsLimit = 5,
				ResultTypes = LocationSearch.ResultType.IndividualLocalPointOfInterest | LocationSearch.ResultType.LocalPointOfInterestCategory,
			}).Search();
			Assert.Equal(new[] { "LocalPOI", "LocalPOICategory" }, result.Errors.Select(error => error.Split(':')[0]).OrderBy(name => name));
		}

		[Fact]
		public void EveryNodeUnderANeighbouringRegionPlaceholderHangsFromIt()
		{
			var graph = new AddressQueryGraph(new List<string> { "main", "testville" });
			graph.AddNeighbouringRegionPlaceholder(graph.IndexByChangingToNode(graph.StartIndex, graph.Nodes.FindIndex(n => n.Query == "testville"), false), (g, at) => true);
			var placeholder = graph.Nodes.Find(n => n.ExtraData is AddressQueryGraph.NeighbouringRegionPlaceholder);
			var under = graph.IndexByChangingToNode(graph.StartIndex, placeholder.NodeIndex, false);
			graph.AddNeighbouringRegionPlaceholder(under, (g, at) => true);
			graph.AddNeighbouringRegionPlaceholder(under, (g, at) => true);
			Assert.Equal(2, placeholder.ChildNodeInfo.ChildNodes.Count);
			Assert.All(placeholder.ChildNodeInfo.ChildNodes, child => Assert.Same(placeholder.ChildNodeInfo, child.ParentNodeInfo));
		}

		[Fact]
		public void APostcodesFakeZipNamesItsArea()
		{
			using (var postcoder = new Postcoder((int)_streets.Id, Country.USA))
			{
				var fakeZip = Assert.Single(postcoder.GetFakeZipsInPrefix("80302"));
				var area = GBMarshalHelper.ReadFakeZipCached(_streets.Id, fakeZip);
				Assert.Equal(("80302", "Testville", "CO"), (area.Postcode, area.City, area.Regions[0]));
				Assert.Empty(postcoder.GetFakeZipsInPrefix("99999"));
			}
			Assert.Throws<InternalGeoCoderException>(() => GBMarshalHelper.ReadFakeZipCached(_streets.Id, 99));
		}

		[Fact]
		public void APointReverseGeocodesToItsStreetNumberSideAndCity()
		{
			// A quarter of the way along Main St (101-199 left, 100-198 right, eastbound), 5 m south.
			var found = GBMarshalHelper.ReverseGeoCodeFull(ReverseArgs(39.99995, -104.99935), GBMarshalHelper.ZLevelInfo.NoZLevel);

			Assert.Equal("Main St", found.gcAddressPlain.Names[0]);
			Assert.Equal(124, found.gcAddressPlain.Number);
			Assert.False(found.is_left);
			Assert.Equal("Testville", found.gcAddressPlain.City);
			Assert.Equal("CO", found.gcAddressPlain.Region);
			Assert.Equal("80301", found.gcAddressPlain.PostalCode);
			Assert.Equal(Country.USA, found.gcAddressPlain.Country);
			Assert.Equal(101u, found.LinkId.offset);
			Assert.Equal(40.0, found.Intersection.Lat, 5);
			Assert.Equal(new LatLon(40.0, -105.0), found.Location);
		}

		[Fact]
		public void ABatchOfPointsReverseGeocodesPointByPoint()
		{
			var points = new[] { new LatLon(39.99995, -104.99935), new LatLon(40.0030, -105.0200), new LatLon(40.0041, -104.9961) };
			Assert.Throws<InvalidLicenseException>(() => new ReverseGeoCoder().BatchReverseGeocode(points, Country.USA));

			// What follows the licence check.
			var found = Array.ConvertAll(points, GBMarshalHelper.ReverseGeocode);
			var batch = ReverseGeoCoder.ToGeocodeAddresses(points, found, Country.USA);
			Assert.Equal(new[] { ("Main St", 124), ("1st Ave", 1151), ("Pine St", 249) }, batch.Select(a => (a.Street, a.Number)));
			Assert.Equal(points, batch.Select(a => a.Location));
			Assert.All(ReverseGeoCoder.ToGeocodeAddresses(points, found, Country.Canada), a => Assert.Equal((-1, Country.Unknown), (a.Number, a.Country)));
		}

		[Fact]
		public void AnHmmParsingLabelsTheAddressByItsLexiconAndTheProfileScoresItsParts()
		{
			var lexicon = new MemoryStream();
			var writer = new ExBinaryWriter(lexicon);
			writer.Write(LexiconTokenizer.c_MagicHeader);
			writer.Write(2u); writer.Write("typ_aft"); writer.Write("state");
			writer.Write(0u);
			writer.Write(2u); writer.Write("co"); writer.Write(1u); writer.Write("st"); writer.Write(0u);
			lexicon.Position = 0;
			var infos = new List<ParsingInfo>();
			var parsing = Assert.Single(new AddressParser(lexicon, Stream.Null).Parse("150 Main St, Testville, CO 80301", infos));
			Assert.Equal(new Dictionary<string, string> { ["num"] = "150", ["basename"] = "main", ["typ_aft"] = "st",
				["city"] = "testville", ["state"] = "co", ["postcode"] = "80301" }, parsing.Result);
			Assert.Single(infos);

			var profile = ConfidenceProfile.GetProfile(Country.Unknown);
			Assert.Equal(100, profile.PerfectConfidence.Scores.Sum(part => part.second));
			Assert.Equal(new Pair<ConfidencePart, int>(ConfidencePart.name, 40), Assert.Single(profile.NameMatch()));
			Assert.Empty(profile.CityFails());
			var wrong = new TableBasedConfidenceProfile(new MemoryStream(Encoding.UTF8.GetBytes("NameMatch | name forty")));
			Assert.Throws<DataProblemException>(() => wrong.NameMatch());
			Assert.Throws<DataProblemException>(() => wrong.GoodScore);
		}

		/// <summary>What the DrillDownGeoCoder constructor builds after its licence check.</summary>
		static DrillDownGeoCoder DrillDown(Country country)
		{
			var ddgc = (DrillDownGeoCoder)RuntimeHelpers.GetUninitializedObject(typeof(DrillDownGeoCoder));
			GC.SuppressFinalize(ddgc);
			var geocoders = ((LocalRepository)Repository.CurrentThreadRepository).GetDrillDownGeoCoders(country);
			foreach (var (field, value) in new (string, object)[] { ("Geocoders", geocoders.ToList()),
				("_regionSearcher", new SearchThread<RegionData>(ddgc, null)), ("_streetSearcher", new SearchThread<DDGCStreetData>(ddgc, null)) })
				typeof(DrillDownGeoCoder).GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(ddgc, value);
			ddgc.MixSuburbsAndCities = ddgc.SearchNeighbouringRegions = true;
			ddgc.Reset();
			return ddgc;
		}

		[Fact]
		public void DrillDownFromStateToCityToStreetToANumbersPlace()
		{
			var ddgc = DrillDown(Country.USA);
			var state = Assert.Single(ddgc.GetRegions(0).Results);
			Assert.Equal("CO", state.Name);
			ddgc.SetRegion(state);
			Assert.Equal(1, ddgc.GetLargestUnsetLevel());
			ddgc.SetRegion(Assert.Single(ddgc.GetRegions(1, "test").Results));
			Assert.Equal(new[] { "CO", "Testville" }, ddgc.ListSetRegions().Select(region => region.Name));

			var main = Assert.Single(ddgc.GetStreets("main").Results);
			Assert.Equal("Main St", main.Names[0]);
			var place = main.Offsets.Select(offset => main.LocationForStreetNumberAtOffset(new FeatureInfo { file = main.FileNo, offset = offset }, 150, null))
				.Single(found => found.Display.IsValid);
			Assert.Equal(-104.9987, place.Intersection.Lon, 4);
			Assert.True(place.Display.Lat < 40.0);
		}

		[Fact]
		public void TheSetStateIsReportedSetAndResettingItClearsTheCity()
		{
			var ddgc = DrillDown(Country.USA);
			ddgc.SetRegion(Assert.Single(ddgc.GetRegions(0).Results));
			Assert.True(ddgc.IsSet(0));
			Assert.False(ddgc.IsSet(1));
			ddgc.SetRegion(Assert.Single(ddgc.GetRegions(1, "test").Results));
			ddgc.Reset(0);
			Assert.Empty(ddgc.ListSetRegions());
		}

		[Fact]
		public void APointFartherThanMaxDistanceFromAnyStreetHasNoAddress()
		{
			var args = ReverseArgs(40.0030, -105.0200);
			args.Global = false;
			args.MaxDistance = 1640;

			Assert.Null(GBMarshalHelper.ReverseGeoCodeFull(args, GBMarshalHelper.ZLevelInfo.NoZLevel));
			args.Global = true;
			Assert.Equal("1st Ave", GBMarshalHelper.ReverseGeoCodeFull(args, GBMarshalHelper.ZLevelInfo.NoZLevel).gcAddressPlain.Names[0]);
		}
	}
}

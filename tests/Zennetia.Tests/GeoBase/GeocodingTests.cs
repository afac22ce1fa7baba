using System;
using System.IO;
using Xunit;
using Zennetia.GeoBase;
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

		[Fact]
		public void G3_APointReverseGeocodesToItsStreetNumberSideAndCity()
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

using System.IO;
using Xunit;
using Zennetia.GeoBase;
using Zennetia.GeoBase.Repositories;

namespace Zennetia.Tests.GeoBase
{
	/// <summary>
	/// Where a house number lies on a street, as the drill-down and autocomplete street data ask
	/// (GBMarshalHelper.GetPointAlongLinkFromNumber over the test town's Main St, link 101: odd
	/// numbers 101-199 on the left (north), even 100-198 on the right).
	/// </summary>
	public class StreetNumberTests
	{
		static StreetNumberLocation Locate(int number, out string matched, out int link)
		{
			using (var streets = new SimpleRepository(Path.Combine(UncheckedRoute.DataFolder, "streets")))
				return GBMarshalHelper.GetPointAlongLinkFromNumber(new FeatureInfo { file = streets.Id, offset = 101 }, number,
					number.ToString(), out matched, out link);
		}

		[Fact]
		public void ANumberLiesBesideTheStreetOnTheSideWhoseRangeHoldsIt()
		{
			string matched;
			int link;
			var even = Locate(150, out matched, out link);
			Assert.Equal(("150", 0), (matched, link));
			Assert.True(even.Display.Lat < 40.0 && even.Intersection.Lat == 40.0);
			Assert.InRange(even.Display.Lon, -104.9988, -104.9986);
			Assert.True(Locate(151, out matched, out link).Display.Lat > 40.0);
		}

		[Fact]
		public void ANumberNoRangeHoldsHasNoLocationAndNoLink()
		{
			string matched;
			int link;
			Assert.False(Locate(250, out matched, out link).Display.IsValid);
			Assert.Equal((null, -1), (matched, link));
		}
	}
}

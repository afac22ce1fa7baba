using System;
using Xunit;
using Zennetia.GeoBase;
using LineString = Zennetia.GeoBase.Geometry.LineString;
using Polygon = Zennetia.GeoBase.Geometry.Polygon;

namespace Zennetia.Tests.GeoBase
{
	public class WktTests
	{
		[Fact]
		public void Polygon_ParsesWktWithAHoleAndWritesItBack()
		{
			// The outer ring repeats its first point to close, so its four points hold three
			// corners. The second ring is a hole inside it.
			const string wkt = "POLYGON((-79.4 43.6,-79.3 43.6,-79.3 43.7,-79.4 43.6),(-79.36 43.63,-79.34 43.63,-79.35 43.65,-79.36 43.63))";
			var polygon = new Polygon(wkt);

			Assert.Equal(4, polygon.OuterRing.Points.Length);
			Assert.Single(polygon.InnerRings);
			Assert.Equal(43.7, polygon.OuterRing.Points[2].Lat, 5);
			// This point lies inside the outer ring and outside the hole.
			Assert.True(polygon.Contains(new LatLon(43.62, -79.32)));
			// This point lies inside the hole, so the polygon does not contain it, though its
			// outer ring does.
			Assert.False(polygon.Contains(new LatLon(43.635, -79.35)));
			// Written back as WKT, it reads in as the same points.
			var again = new Polygon(polygon.WKT);
			Assert.StartsWith("POLYGON((", polygon.WKT);
			Assert.Equal(polygon.OuterRing.Points.Points, again.OuterRing.Points.Points);
			Assert.Equal(polygon.InnerRings[0].Points.Points, again.InnerRings[0].Points.Points);
		}

		[Fact]
		public void LineString_ReadsZLevelsAndLowerCaseKeywords()
		{
			// Keywords are matched in any case, and "z" adds a third number to each point, read as
			// its ZLevel.
			var line = new LineString("linestring z (-79.4 43.6 2, -79.3 43.65 3)");

			Assert.Equal(2, line.Length);
			Assert.Equal(2u, line[0].ZLevel);
			Assert.Equal(3u, line.LastPoint.ZLevel);
			Assert.Equal(-79.3, line[1].Lon, 5);
		}

		[Fact]
		public void MalformedWkt_RaisesTheParsersError()
		{
			var e = Assert.Throws<FormatException>(() => new LineString("LINESTRING(-79.4 43.6, -79.3)"));
			// Column 29 is the closing parenthesis, where the second point's latitude should be.
			Assert.Equal("-- line 1 col 29: float expected", e.Message);
			e = Assert.Throws<FormatException>(() => new Polygon("POLYGON((1 2, 3 4)"));
			Assert.Equal("-- line 1 col 19: \")\" expected", e.Message);
		}
	}
}

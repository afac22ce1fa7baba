using System;
using System.Runtime.InteropServices;
using System.Threading;
using Xunit;
using Zennetia.GeoBase;
using Zennetia.GeoBase.Concurrency;
using Zennetia.GeoBase.Exceptions;
using CancellationToken = Zennetia.GeoBase.Concurrency.CancellationToken;

namespace Zennetia.Tests.GeoBase
{
	public class CoreTypesTests
	{
		[Fact]
		public void LatLon_FixedPointSortsLikeDegreesAndRoundTrips()
		{
			// BoundingBox and the R-tree compare raw values: -180 is 0 and +180 the full circle.
			Assert.Equal(0u, new LatLon(0, -180)._x);
			Assert.Equal(0xFFFFFF00u, new LatLon(0, 180)._x);
			Assert.True(new LatLon(-10, 5)._y < new LatLon(10, 5)._y);

			var p = new LatLon(43.6592199599278, -79.3543399485552, 3);
			Assert.Equal(3u, p.ZLevel);
			Assert.Equal(43.6592199599278, p.Lat, 5);
			Assert.Equal(-79.3543399485552, p.Lon, 5);
			Assert.Equal(p, new LatLon(p.ToStringWithZ()));
			Assert.Equal(p, new LatLon(p.AsInt64));
			Assert.True(p.WithNoZLevel.EqualsNoZ(p) && p.WithNoZLevel != p);
			Assert.False(LatLon.Empty.IsValid);
			Assert.False(new LatLon(91, 0).IsValid);
			Assert.Throws<FormatException>(() => new LatLon("Main Street"));
		}

		[Fact]
		public void DistanceTo_OneDegreeIsSixtyNauticalMiles()
		{
			var a = new LatLon(0, 0);
			Assert.Equal(60.0, a.DistanceTo(new LatLon(1, 0), DistanceUnit.NAUTICAL_MILES), 6);
			Assert.Equal(60.0, a.DistanceTo(new LatLon(0, 1), DistanceUnit.NAUTICAL_MILES), 6);

			var toronto = new LatLon(43.65, -79.38);
			var near = new LatLon(43.66, -79.37);
			double exact = toronto.DistanceTo(near, DistanceUnit.METERS);
			Assert.InRange(toronto.QuickDistanceTo(near, DistanceUnit.METERS), exact * 0.999, exact * 1.001);
		}

		[Fact]
		public void ConvertUnits_DistancesAndPackedSpeeds()
		{
			Assert.Equal(1609.344, MathUtil.ConvertUnits(1, DistanceUnit.MILES, DistanceUnit.METERS), 9);
			Assert.Equal(60.0, MathUtil.ConvertUnits(1, DistanceUnit.DEGREES, DistanceUnit.NAUTICAL_MILES), 9);
			Assert.Equal(62.137119, MathUtil.ConvertUnits(100, SpeedUnit.KilometersPerHour, SpeedUnit.MilesPerHour), 5);
			Assert.Equal(10.0, MathUtil.ConvertUnits(36, SpeedUnit.KilometersPerHour, SpeedUnit.MetersPerSecond), 9);
			Assert.Throws<ArgumentException>(() => MathUtil.ConvertUnits(1, (int)DistanceUnit.METERS, (int)SpeedUnit.MetersPerSecond));
		}

		[Fact]
		public void Headings_AreClockwiseFromNorthAndTurnsAreSigned()
		{
			var origin = new LatLon(0, 0);
			Assert.Equal(0.0, MathUtil.GetHeading(origin, new LatLon(1, 0)), 9);
			Assert.Equal(90.0, MathUtil.GetHeading(origin, new LatLon(0, 1)), 9);
			Assert.Equal(270.0, MathUtil.GetHeading(origin, new LatLon(0, -1)), 9);
			Assert.Equal(20.0, MathUtil.HeadingDiff(350, 10), 9);
			Assert.Equal(-20.0, MathUtil.HeadingDiff(10, 350), 9);

			var start = new LatLon(43.65, -79.38);
			var end = MathUtil.MoveAhead(start, 45, 1000, DistanceUnit.METERS);
			Assert.Equal(1000.0, start.DistanceTo(end, DistanceUnit.METERS), 0);
			Assert.Equal(45.0, MathUtil.GetHeading(start, end), 2);
		}

		[Fact]
		public void CancellationToken_CancelSetsNativeFlagAndRaisesHandlerOnce()
		{
			var token = new CancellationToken();
			int raised = 0;
			token.CancelHandler += (sender, e) => raised++;
			Assert.Equal(0, Marshal.ReadInt32(token.Handle));

			token.Cancel();
			token.Cancel();

			Assert.Equal(1, raised);
			Assert.NotEqual(0, Marshal.ReadInt32(token.Handle));
			Assert.True(token.IsCancellationRequested);
			Assert.False(token.IsReturnRequested());
		}

		[Fact]
		public void CancellationToken_RequestReturnAsksForEarlyReturnWithoutCancelling()
		{
			var token = new CancellationToken();
			token.RequestReturn();
			Assert.True(token.IsReturnRequested());
			Assert.False(token.IsCancellationRequested);
		}

		[Fact]
		public void AsyncResult_AFailuresCallbackCanWaitForAnotherThreadAskingIfItIsComplete()
		{
			bool otherThreadDone = false;
			var result = new AsyncResult<string>(ar =>
			{
				var reader = new Thread(() => _ = ar.IsCompleted);
				reader.Start();
				otherThreadDone = reader.Join(TimeSpan.FromSeconds(5));
			}, null);

			result.SetException(new InvalidOperationException("No tile"));

			Assert.True(otherThreadDone);
		}

		[Fact]
		public void BoundingBox_IntersectionWithABoxInsideACrossingBoxIsThatBox()
		{
			var crossing = new BoundingBox { BottomLeft = new LatLon(-10, 170), TopRight = new LatLon(10, -170) };
			var inside = new BoundingBox { BottomLeft = new LatLon(-5, 175), TopRight = new LatLon(5, 178) };
			var piece = Assert.Single(crossing.Intersection(inside));
			Assert.Equal(175, piece.BottomLeft.Lon, 4);
			Assert.Equal(178, piece.TopRight.Lon, 4);
		}

		[Fact]
		public void GeoBaseLicense_ChecksRefuse()
		{
			Assert.Throws<InvalidLicenseException>(() => GeoBaseLicense.CheckCanRoute());
			Assert.Throws<InvalidLicenseException>(() => GeoBaseLicense.CheckCanQuery());
			Assert.Throws<InvalidLicenseException>(() => GeoBaseLicense.CheckCanGeoCode());
		}
	}
}

using System;
using System.Collections;
using System.Linq;
using System.Runtime.CompilerServices;
using Xunit;
using Zennetia.GeoBase;
using Zennetia.GeoBase.Exceptions;
using Zennetia.GeoBase.GeoFence;

namespace Zennetia.Tests.GeoBase
{
	/// <summary>
	/// Geofences. Every fence's constructor is the licence check, so the tests take the
	/// fences as they are after it and set them up through their own members.
	/// </summary>
	public class GeoFenceTests
	{
		static T BehindTheCheck<T>() where T : class
		{
			return (T)RuntimeHelpers.GetUninitializedObject(typeof(T));
		}

		static readonly LatLon Depot = new LatLon(40.0010, -104.9987);
		static readonly LatLon Highway = new LatLon(40.0066, -104.9921);

		[Fact]
		public void PointsInsideAndOutsideThePolygonCircleAndRectangleFencesAndTheirCollection()
		{
			var yard = BehindTheCheck<PolygonFence>();
			yard.Points = new[] { new LatLon(40.0005, -104.9996), new LatLon(40.0005, -104.9978), new LatLon(40.0015, -104.9978), new LatLon(40.0015, -104.9996) };
			yard.RecalculateBoundingBox();
			var town = BehindTheCheck<CircleFence>();
			town.Center = new LatLon(40.002, -104.9974);
			town.SetRadius(500, DistanceUnit.METERS);
			var highwayBox = BehindTheCheck<RectangleFence>();
			highwayBox.Box = new BoundingBox(new LatLon(40.006, -104.993), new LatLon(40.008, -104.990));
			var all = BehindTheCheck<GeoFenceCollection>();
			typeof(ArrayList).GetConstructor(Type.EmptyTypes).Invoke(all, null);
			all.Add(yard);
			all.Add(town);
			all.Add(highwayBox);

			// A drive from the depot out to the highway leaves the yard, then the town.
			Assert.True(yard.Contains(Depot));
			Assert.True(town.Contains(Depot));
			Assert.False(highwayBox.Contains(Depot));
			Assert.Equal(new IGeoFence[] { yard, town }, all.LookUp(Depot));
			Assert.False(yard.Contains(Highway));
			Assert.False(town.Contains(Highway));
			Assert.Equal(new IGeoFence[] { highwayBox }, all.LookUp(Highway));
			Assert.False(all.Contains(new LatLon(41.0, -104.0)));
			Assert.Equal(500, town.GetRadius(DistanceUnit.METERS), 6);
			Assert.True(town.BoundingBox.Contains(new LatLon(40.0064, -104.9974)));
			Assert.Equal(new IGeoFence[] { yard, town }, all.LookUp(new BoundingBox(Depot)).ToArray());
		}

		[Fact]
		public void AFenceMovedByNewPointsContainsThePointsInsideItsNewPlace()
		{
			var yard = BehindTheCheck<PolygonFence>();
			yard.Points = new[] { new LatLon(40.0005, -104.9996), new LatLon(40.0005, -104.9978), new LatLon(40.0015, -104.9978), new LatLon(40.0015, -104.9996) };
			yard.RecalculateBoundingBox();
			// The yard moves out to the highway.
			yard.Points = new[] { new LatLon(40.0060, -104.9930), new LatLon(40.0060, -104.9910), new LatLon(40.0070, -104.9910), new LatLon(40.0070, -104.9930) };

			Assert.True(yard.Contains(Highway));
			Assert.False(yard.Contains(Depot));
		}

		[Fact]
		public void VertexPointsAndOtherObjectsAreRefusedAndTheConstructorsAskForALicence()
		{
			var yard = BehindTheCheck<PolygonFence>();
			yard.Points = new[] { new LatLon(40.0005, -104.9996), new LatLon(40.0005, -104.9978), new LatLon(40.0015, -104.9978) };
			yard.RecalculateBoundingBox();
			Assert.False(yard.Contains(new LatLon(40.0005, -104.9996)));
			var all = BehindTheCheck<GeoFenceCollection>();
			typeof(ArrayList).GetConstructor(Type.EmptyTypes).Invoke(all, null);
			Assert.Throws<ObjectDoesNotDeriveCorrectInterfaceException>(() => all.Add("yard"));
			Assert.Throws<InvalidLicenseException>(() => new PolygonFence());
			Assert.Throws<InvalidLicenseException>(() => new CircleFence());
		}
	}
}

using System;
using System.Drawing;
using Xunit;
using Zennetia.GeoBase;
using Zennetia.GeoBase.Exceptions;
using Zennetia.GeoBase.OpenGL;

namespace Zennetia.Tests.GeoBase
{
	public class MapDrawingTests
	{
		static readonly LatLon Town = new LatLon(40.002, -104.9974);

		static double Metres(LatLon a, LatLon b)
		{
			return a.DistanceTo(b, DistanceUnit.METERS);
		}

		[Fact]
		public void TheWorldRendersAFrameAndItsCameraFollowsTheGestures()
		{
			using (var world = new World("styles/Style.bcm", 400, 300, 1))
			{
				var camera = world.Camera;
				camera.Center = Town;
				camera.Altitude = 1500;
				world.RoutePath.Path = new[] { new LatLon(40.0, -105.0), new LatLon(40.002, -105.0), Town };
				world.RoutePath.TurnArrow = new LatLon(40.002, -105.0);
				var site = world.CreateSite();
				site.SetCircle(new LatLon(40.004, -104.9948), 30);
				site.AddEntryPaths(new[] { new LatLon(40.004, -104.9974), new LatLon(40.004, -104.9948) });
				var icon = world.CreateIcon("textures/vehicle_arrow");
				icon.Location = Town;
				world.Render();

				// 1500 m of ground across the window's 300 px: the corner of 1st Ave and Oak St,
				// 222 m west of the centre, is 44 px left of the middle.
				var corner = camera.LatLonToScreen(new LatLon(40.002, -105.0));
				Assert.Equal(200 - 221.5 / 5, corner.X, 0);
				Assert.Equal(150, corner.Y, 3);
				Assert.True(Metres(new LatLon(40.002, -105.0), camera.ScreenToLatLon(corner)) < 0.1);

				// A pan holds the ground under the finger; a pinch to twice the spread halves the
				// altitude and turns the view with the fingers.
				camera.PanStarted(200, 150);
				camera.PanMoved(260, 110);
				camera.TouchesEnded();
				var town = camera.LatLonToScreen(Town);
				Assert.Equal(260, town.X, 3);
				Assert.Equal(110, town.Y, 3);
				camera.PinchStarted(200, 100, 300, 100);
				camera.PinchMoved(150, 100, 350, 100);
				camera.TouchesEnded();
				Assert.Equal(750, camera.Altitude, 6);
				var held = camera.ScreenToLatLon(new Xamarin.Forms.Point(250, 100));
				camera.PinchStarted(200, 100, 300, 100);
				camera.PinchMoved(250, 50, 250, 150);
				camera.TouchesEnded();
				Assert.Equal(3 * Math.PI / 2, camera.Rotation, 6);
				Assert.True(Metres(held, camera.ScreenToLatLon(new Xamarin.Forms.Point(250, 100))) < 0.5);

				// Locked on the vehicle, the next frame centres it.
				camera.LockOnTarget(true, Town);
				world.Render();
				Assert.True(Metres(Town, camera.Center) < 0.1);

				world.DestroyIcon(icon);
				world.DestroySite(site);
			}
		}

		[Fact]
		public void MercatorAndLambertProjectionsRoundTrip()
		{
			var size = new Size(400, 300);
			foreach (var perspective in new[] { MapPerspective.TwoD, MapPerspective.TwoPointFiveD })
			{
				var mercator = new Mercator(Town.Lat, Town.Lon, 0.005, 0.005, size, Math.PI / 6, perspective);
				var lambert = new Lambert(new LatLon(0.005, 0.005), size, Town, LatLon.Empty, Math.PI / 6, perspective);
				foreach (IProject projection in new IProject[] { mercator, lambert })
				{
					int x, y;
					projection.LatLontoXY(out x, out y, Town);
					if (perspective == MapPerspective.TwoD)
					{
						// The centre of the view is in the middle of the window (the tilted view
						// shows it lower down).
						Assert.InRange(x, 199, 201);
						Assert.InRange(y, 149, 151);
					}
					foreach (var point in new[] { Town, new LatLon(40.004, -104.9948), new LatLon(40.0, -105.0) })
					{
						projection.LatLontoXY(out x, out y, point);
						Assert.InRange(x, 0, 399);
						Assert.InRange(y, 0, 299);
						// Back within a pixel or two of ground.
						Assert.True(Metres(point, projection.XYtoLatLon(x, y)) < 3 * projection.PixelSizeMeters, perspective + " " + projection);
					}
				}
			}
		}

		[Fact]
		public void AMercatorViewZoomedPastTheEnginesScaleIsRefused()
		{
			var width = 400;
			Assert.Throws<ArgumentOutOfRangeException>(() =>
				new Mercator(Town.Lat, Town.Lon, 1e-9, Mercator.GetMinRelExtLonForWidth(width) / 4, new Size(width, 300), 0, MapPerspective.TwoD));
		}

		/// <summary>A view the label masks are laid over: the size is all they read.</summary>
		class View : IMap
		{
			public Size Size { get; set; }
			public MapPerspective Perspective { get; set; }
			public bool Busy => false;
			public void CancelAsync() { }
			public void LatLontoXY(out int x, out int y, LatLon loc) => throw new NotSupportedException();
			public LatLon XYtoLatLon(int x, int y) => throw new NotSupportedException();
			public BoundingBox XYtoBoundingBox(int x1, int y1, int x2, int y2) => throw new NotSupportedException();
			public BoundingBox GetBoundingBox() => throw new NotSupportedException();
			public double Heading { get; set; }
			public bool RenderLabels { get; set; }
			public LatLon Center { get; set; }
			public bool Projected { get; set; }
			public bool Contains(LatLon aPoint) => throw new NotSupportedException();
			public void ZoomToBoundingBox(BoundingBox abox, int buffer) { }
			public void ZoomToBoundingBox(BoundingBox abox, MapBuffer buffer) { }
			public double Zoom { get; set; }
			public double PixelSizeMiles => 0;
			public double PixelSizeMeters => 0;
			public int DisplayScale => 1;
			public double MapScale => 0;
			public double MinZoom { get; set; }
			public double MaxZoom { get; set; }
		}

		[Fact]
		public void TheRenderContextKeepsPlacedLabelsApartAndRefusesAfterLabelling()
		{
			var context = new RemoteRenderContext(new View { Size = new Size(100, 50) });
			Assert.True(context.Test(10, 10, 30, 10, 0, 0));
			context.Place(10, 10, 30, 10, 0, 0);
			Assert.False(context.Test(20, 12, 30, 10, 0, 0));
			Assert.True(context.Test(20, 12, 30, 10, 0, 0, RenderMask.Overlay));
			Assert.False(context.Test(-1, 0, 10, 10, 0, 0));
			// A new frame may not begin on a view of another size, nor without a GeoStream repository.
			Assert.False(context.Begin(new View { Size = new Size(100, 50) }));
			context.End();
			Assert.True(context.Test(20, 12, 30, 10, 0, 0));
			context.Mode = RenderMode.PostLabelling;
			Assert.Throws<MapLabelException>(() => context.Place(10, 10, 30, 10, 0, 0));
		}
	}
}

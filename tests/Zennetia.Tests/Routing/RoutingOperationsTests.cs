using System;
using System.Globalization;
using System.Threading;
using Xunit;
using Zennetia.Routing;
using Zennetia.Routing.Internal;
using Zennetia.Routing.Internal.Protocol;
using Zennetia.Routing.Vehicle;
using LatLon = Zennetia.GeoBase.LatLon;

[assembly: SourceControlRevision("4f2a9c1")]
[assembly: SourceControlBranch("routing")]

namespace Zennetia.Tests.Routing
{
    public class RoutingOperationsTests
    {
        /// <summary>The router and history fitter a caller hands in; it keeps what it was given.</summary>
        class RecordingBackend : IRouter, IHistoryFitter
        {
            /// <summary>
            /// This holds the arguments of the last call, in parameter order.
            /// </summary>
            public object[] Call;

            /// <summary>
            /// Calls this test does not expect throw, so an unexpected route surfaces as a failure.
            /// </summary>
            public ITimeAndDistance GetTotalTimeAndDistance(IRoutingStrategy s, DateTimeOffset t, string c, string d, string u, string r, string uc, CancellationToken ct, params IRouteStop[] stops) =>
                throw new NotSupportedException();

            public IPath GetPath(IRoutingStrategy s, DateTimeOffset t, string c, string d, string u, string r, string uc, CancellationToken ct, params IRouteStop[] stops) =>
                throw new NotSupportedException();

            public IDirections GetDirections(IRoutingStrategy s, DateTimeOffset t, UnitSystem us, CultureInfo ci, string c, string d, string u, string r, string uc, CancellationToken ct, params IRouteStop[] stops)
            {
                Call = new object[] { s, t, us, ci, c, d, u, r, uc, ct, stops };
                return null;
            }

            public IPath GetFittedHistory(IRoutingStrategy s, IVehicle v, DateTimeOffset t, string c, string d, string u, string r, string uc, CancellationToken ct, params IGpsPoint[] points) =>
                throw new NotSupportedException();

            public IFittedPath GetFittedHistoryWithOnOffStreetDistance(IRoutingStrategy s, IVehicle v, DateTimeOffset t, string c, string d, string u, string r, string uc, CancellationToken ct, params IGpsPointWithDeltaOdometer[] points)
            {
                Call = new object[] { s, v, t, c, d, u, r, uc, ct, points };
                return null;
            }
        }

        [Fact]
        public void ArgumentsReachTheCallersRouterAndFitter_AndTheVersionStringIsBuilt()
        {
            var backend = new RecordingBackend();
            var strategy = new RoutingStrategy(allowUTurns: Resolvable.Create(true));
            var start = new DateTimeOffset(2024, 3, 1, 8, 0, 0, TimeSpan.Zero);
            var vehicle = new Vehicle(Resolvable.Create(VehicleType.Bus));
            var stop = new RouteStop(new LatLon(45.5, -73.6), vehicle);
            var culture = new CultureInfo("fr-CA");
            var cancel = new CancellationTokenSource().Token;

            // The arguments object is spread into the flat call: its fields, then the two strings
            // and the token, with the stops as the params array.
            backend.GetDirections(new DirectionsArguments(strategy, start, UnitSystem.Imperial, culture, "cust", "drv", "unit", stop, stop), "req-1", "eta", cancel);
            Assert.Equal(new object[] { strategy, start, UnitSystem.Imperial, culture, "cust", "drv", "unit", "req-1", "eta", cancel, new IRouteStop[] { stop, stop } }, backend.Call);

            var fix = new GpsPointWithDeltaOdometer(new LatLon(45.5, -73.6), start, null, Speed.Zero, new Distance(Distance.Unit.Meters, 12));
            // The fitter's call takes the vehicle second and the fixes as its params array.
            backend.GetFittedHistoryWithOnOffStreetDistance(new FittedHistoryOnOffStreetArguments(strategy, vehicle, start, "cust", "drv", "unit", fix), "req-2", "audit", cancel);
            Assert.Equal(new object[] { strategy, vehicle, start, "cust", "drv", "unit", "req-2", "audit", cancel, new IGpsPointWithDeltaOdometer[] { fix } }, backend.Call);

            var tests = typeof(RoutingOperationsTests).Assembly;
            // The string is built as name/version:revision+branch from the assembly attributes in
            // this file. The routing assembly adds no entry of its own.
            Assert.Equal(new[] { $"Zennetia.Tests/{tests.GetName().Version}:4f2a9c1+routing" },
                new VersionUtils().DiscoverCRSVersionStrings(new[] { typeof(IRouter).Assembly, tests }));
            Assert.Equal("X-CRS-Lib-Version", HttpHeaders.XCRSLibVersion);
        }
    }
}

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;
using Zennetia.Routing;
using Zennetia.Routing.Constraints;
using Zennetia.Routing.Internal;
using Zennetia.Routing.Internal.Api;
using Zennetia.Routing.Internal.Protocol;
using Zennetia.Routing.Vehicle;
using LatLon = Zennetia.GeoBase.LatLon;
using static Zennetia.Routing.Internal.Api.JsonApiFactory;

namespace Zennetia.Tests.Routing
{
    public class JsonApiTests
    {
        static readonly DateTimeOffset Start = new DateTimeOffset(2024, 3, 1, 8, 30, 0, TimeSpan.FromHours(-5));
        static readonly LatLon A = new LatLon(45.5017, -73.5673), B = new LatLon(45.5088, -73.5540), C = new LatLon(45.5200, -73.5800);

        static Distance M(double meters) => new Distance(Distance.Unit.Meters, meters);
        static TimeAndDistance Tad(double meters, double minutes) => new TimeAndDistance(M(meters), TimeSpan.FromMinutes(minutes));

        static Vehicle Truck() => new Vehicle(
            Resolvable.Create(VehicleType.StraightTruck), Resolvable.Create(M(4)), Resolvable.Create(M(12)), Resolvable.Create(M(2.5)),
            null, Resolvable.Create(3), Resolvable.Create(0), Resolvable.Create(10),
            Resolvable.Create(new Weight(Weight.Unit.Kg, 8000)), Resolvable.Create(new Weight(Weight.Unit.Kg, 9500)),
            Resolvable.CreateEnumerable<ILoadSpec>(new ILoadSpec[] { new LoadSpec(LoadType.Hazmat3, new Weight(Weight.Unit.Kg, 1500)) }));

        static RoutingStrategy Strategy() => new RoutingStrategy(
            sameSideRouting: Resolvable.Create(false), allowUTurns: Resolvable.Create(false), useTollRoads: Resolvable.Create(true),
            allowEstimatedResult: Resolvable.Create(false), customRoutingAccessKeys: Resolvable.CreateEnumerable(new[] { "gate-7" }));

        static RoutingArguments Arguments() => new RoutingArguments(Strategy(), Start, "customer", "driver", "unit",
            new RouteStop(A, Truck(), "Depot"), new RouteStop(C, Truck()));

        static PathSegment[] Segments() => new[] { new PathSegment(new[] { A, B }, Tad(900, 2)), new PathSegment(new[] { B, C }, Tad(2100, 4)) };

        static Directions SomeDirections() => new Directions(Segments(), Start,
            new DrivingAction[]
            {
                new DepartureDrivingAction(M(900), TimeSpan.FromMinutes(2), "Head east", A, "Rue Notre-Dame", Start, new Heading(Compass.EAST)),
                new ArrivalDrivingAction(M(0), TimeSpan.Zero, "Arrive", C, null, Start.AddMinutes(6), null),
            },
            new[]
            {
                new Constraint(
                    new IConstraintCondition[]
                    {
                        new HeightCondition(M(3.8)), new MaxNumberOfAxlesCondition(2), new GrossWeightCondition(new Weight(Weight.Unit.Kg, 9000)),
                        new DayMaskCondition(TimeSpan.FromHours(7), TimeSpan.FromHours(19), DayMaskCondition.DaysOfWeekFlag.Monday | DayMaskCondition.DaysOfWeekFlag.Friday),
                        new VehicleTypeCondition(new[] { VehicleType.StraightTruck, VehicleType.Bus }), new CustomRoutingAccessKeyCondition(),
                    },
                    new IConstraintEffect[] { new ForbiddenEffect(), new TimePenaltyEffect(TimeSpan.FromMinutes(5)) },
                    new[] { new Link(42) }),
            },
            new CultureInfo("en-CA"));

        public static IEnumerable<object[]> Versions() => Enum.GetValues(typeof(APIVersion)).Cast<APIVersion>().Select(v => new object[] { v });

        static T RoundTrip<T>(APIVersion version, T value)
        {
            var converter = GetInstance(version).JsonConverter;
            return converter.Deserialise<T>(converter.Serialise(value));
        }

        [Theory]
        [MemberData(nameof(Versions))]
        public void RequestAndEveryResponseKindReadBackEqual(APIVersion version)
        {
            var request = new Request(RoutingProcedure.Path, Arguments());
            Assert.Equal(request, RoundTrip(version, request));

            var responses = new object[]
            {
                new Path(Segments(), Start), Tad(3000, 6), SomeDirections(),
                new FittedPath(new[] { A, B, C }, Start, Tad(3000, 6), M(40), M(2960)),
            };
            foreach (var payload in responses)
            {
                var response = new Response(request.Guid, payload);
                Assert.Equal(response, RoundTrip(version, response));
            }

            var error = (RemoteExceptionPayload)RoundTrip(version, new Response(request.Guid, new RemoteExceptionPayload(new InvalidOperationException("No route")))).Payload;
            Assert.Equal("No route", error.Exception.Message);
        }

        [Theory]
        [MemberData(nameof(Versions))]
        public void StopWithoutLocationRaisesTheRequiredPropertyError(APIVersion version)
        {
            var converter = GetInstance(version).JsonConverter;
            var json = JObject.Parse(converter.Serialise(Arguments()));
            var stop = (JObject)json.Properties().Single(p => p.Name.Equals("stops", StringComparison.OrdinalIgnoreCase)).Value.First;
            var location = stop.Properties().Single(p => p.Name == "Location" || p.Name == "stop");
            location.Remove();

            var error = Assert.Throws<CentralRoutingInternalException>(() => converter.Deserialise<RoutingArguments>(json.ToString()));
            Assert.IsType<JsonSerializationException>(error.InnerException);
            Assert.Equal($"{location.Name} is an required json property for {typeof(RouteStop).FullName}", error.InnerException.Message);
        }

        /// <summary>
        /// v0.1 keeps the argument kind in its type field, v1 and v2 in their "arguments" name.
        /// </summary>
        [Theory]
        [MemberData(nameof(Versions))]
        public void ArgumentKindsOfTheOtherProceduresReadBackAsThemselves(APIVersion version)
        {
            var directions = new DirectionsArguments(Strategy(), Start, UnitSystem.Metric, new CultureInfo("fr-CA"), "customer", null, null,
                new RouteStop(A, Truck()), new RouteStop(B, Truck()));
            var history = new FittedHistoryArguments(Strategy(), Truck(), Start, "customer", "driver", "unit",
                new[] { new GpsPoint(A, Start, new Heading(Compass.NORTH), Speed.Zero), new GpsPoint(B, Start.AddSeconds(30), null, Speed.Zero) });

            foreach (var request in new[] { new Request(RoutingProcedure.Directions, directions), new Request(RoutingProcedure.FittedHistory, history) })
            {
                Assert.Equal(request, RoundTrip(version, request));
            }
        }

        [Fact]
        public void V1VehicleKeepsItsKingpinToLastAxle()
        {
            var truck = new Vehicle(Resolvable.Create(VehicleType.StandardSingleTruck), kingpinToLastAxle: Resolvable.Create(M(12.5)));

            Assert.Equal(M(12.5), RoundTrip<IVehicle>(APIVersion.v1_0, truck).KingpinToLastAxle.ResolvedValue);
        }

        [Fact]
        public void V01TypeFieldNamesThePayloadType()
        {
            var json = JObject.Parse(GetInstance(APIVersion.v0_1).JsonConverter.Serialise(new Response("r", new Path(Segments(), Start))));

            Assert.Equal("Zennetia.Routing.Path, Zennetia.Routing", (string)json["Payload"]["$type"]);
        }

        [Fact]
        public void V01RemoteErrorWhoseInnerErrorIsOfAServiceOnlyTypeReadsBack()
        {
            var converter = GetInstance(APIVersion.v0_1).JsonConverter;
            var json = JObject.Parse(converter.Serialise(new Response("r", new RemoteExceptionPayload(new InvalidOperationException("No route", new ArgumentException("No street"))))));
            var inner = (JObject)json["Payload"]["Exception"]["InnerException"];
            inner.Remove("$type");
            inner.AddFirst(new JProperty("$type", "Zennetia.Service.NoStreetException, Zennetia.Service"));

            var error = (RemoteExceptionPayload)converter.Deserialise<Response>(json.ToString()).Payload;
            Assert.Equal("No street", error.Exception.InnerException.Message);
        }

        public static IEnumerable<object[]> InferredPayloads() =>
            from version in new[] { APIVersion.v1_0, APIVersion.v2_0 }
            from payload in new object[]
            {
                Arguments(), new Path(Segments(), Start), Tad(3000, 6), SomeDirections(),
                new FittedPath(new[] { A, B, C }, Start, Tad(3000, 6), M(40), M(2960)), new RemoteExceptionPayload(new Exception("x")),
            }
            select new object[] { version, payload };

        /// <summary>
        /// v1 and v2 read an untyped payload as the type whose inferer claims it, so exactly one
        /// registered inferer may claim each kind.
        /// </summary>
        [Theory]
        [MemberData(nameof(InferredPayloads))]
        public void ExactlyOneInfererClaimsEachPayloadKind(APIVersion version, object payload)
        {
            var json = JObject.Parse(GetInstance(version).JsonConverter.Serialise(payload));
            var claimedBy = version == APIVersion.v1_0
                ? Zennetia.Routing.Internal.Api.v1_0.TypeConverters.Instance
                    .Where(c => c.Value() is Zennetia.Routing.Internal.Api.v1_0.ITypeInferer i && i.TypeInferer(json)).Select(c => c.Key)
                : Zennetia.Routing.Internal.Api.v2_0.TypeConverters.Instance
                    .Where(c => c.Value() is Zennetia.Routing.Internal.Api.v2_0.ITypeInferer i && i.TypeInferer(json)).Select(c => c.Key);

            Assert.Equal(new[] { payload.GetType() }, claimedBy);
        }
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;
using Zennetia.GeoBase.Exceptions;
using Zennetia.GeoBase.Routing;
using Zennetia.Routing;
using Zennetia.Routing.Constraints;
using Zennetia.Routing.GeoBase;
using Zennetia.Routing.GeoBase.Internal;
using Zennetia.Routing.Internal;
using Zennetia.Routing.Vehicle;
using GbLoadType = Zennetia.GeoBase.Routing.LoadType;
using GbUnitSystem = Zennetia.GeoBase.Navigation.UnitSystem;
using GbVehicleType = Zennetia.GeoBase.Routing.VehicleType;
using LatLon = Zennetia.GeoBase.LatLon;
using LoadType = Zennetia.Routing.LoadType;
using RoadCrossingBehavior = Zennetia.GeoBase.Routing.RoadCrossingBehavior;
using RouteStop = Zennetia.Routing.RouteStop;
using RoutingStrategy = Zennetia.Routing.RoutingStrategy;
using VehicleType = Zennetia.Routing.VehicleType;

namespace Zennetia.Tests.RoutingGeoBase
{
	public class MarshallingTests
	{
		/// <summary>A driving event as the directions engine leaves it, carrying its own English text.</summary>
		class Leg : MovementEvent
		{
			/// <summary>
			/// This sets the base class's English text, which becomes the driving action's
			/// description.
			/// </summary>
			public Leg(string text) { _englishDirections = text; }

			public override Movement CreateMovement() { return new Movement(this); }
		}

		/// <summary>
		/// distance is in radians, and Time and Duration are in seconds.
		/// </summary>
		static Direction Turn(double heading, double radians, double seconds, string street)
		{
			var leg = new Leg("Turn onto " + street) { heading = heading, distance = radians, Time = seconds, Duration = seconds, TargetStreet = street };
			leg.location = new LatLon(40.01, -105.01);
			return leg.CreateMovement();
		}

		static Zennetia.Routing.Vehicle.Vehicle Truck(params ILoadSpec[] loads)
		{
			return new Zennetia.Routing.Vehicle.Vehicle(
				vehicleType: Resolvable.Create(VehicleType.StandardSingleTruck),
				height: Resolvable.Create(new Distance(Distance.Unit.Centimeters, 400)),
				length: Resolvable.Create(new Distance(Distance.Unit.Centimeters, 2100)),
				width: Resolvable.Create(new Distance(Distance.Unit.Centimeters, 250)),
				kingpinToLastAxle: Resolvable.Create(new Distance(Distance.Unit.Centimeters, 1250)),
				numberOfAxles: Resolvable.Create(5), numberOfTrailers: Resolvable.Create(1), numberOfWheels: Resolvable.Create(18),
				unladenWeight: Resolvable.Create(new Weight(Weight.Unit.Kg, 15000)),
				grossWeight: Resolvable.Create(new Weight(Weight.Unit.Tonne, 36)),
				loads: Resolvable.CreateEnumerable(loads));
		}

		[Fact]
		public void RG1_RoutingTypesGoToGeoBaseAndComeBack()
		{
			var strategy = new RoutingStrategy(sameSideRouting: Resolvable.Create(true), useTollRoads: Resolvable.Create(false),
				customRoutingAccessKeys: Resolvable.CreateEnumerable(new[] { "gate7" }));
			var gbStrategy = new RoutingStrategyMarshaller().ToGeoBase(strategy);
			// Same-side routing becomes a forbidden road crossing.
			Assert.Equal(RoadCrossingBehavior.Forbidden, gbStrategy.RoadCrossingBehavior);
			// allowUTurns was not set, and it arrives as false.
			Assert.False(gbStrategy.AllowUTurns);
			Assert.False(gbStrategy.UseTollRoads);
			Assert.Equal(new[] { "gate7" }, gbStrategy.CustomRoutingAccessKeys.ToArray());
			var strategyBack = new RoutingStrategyMarshaller().FromGeoBase(gbStrategy);
			Assert.True(strategyBack.SameSideRouting.ResolvedValue);
			Assert.False(strategyBack.UseTollRoads.ResolvedValue);
			Assert.Equal(new[] { "gate7" }, strategyBack.CustomRoutingAccessKeys.ResolvedValue);

			var truck = Truck(new LoadSpec(LoadType.Hazmat3, new Weight(Weight.Unit.Kg, 1200)));
			var spec = new VehicleMarshaller().ToGeoBase(truck);
			// A standard single truck is a tractor semi-trailer to the engine, and it maps back to
			// the same type.
			Assert.Equal(GbVehicleType.TractorSemiTrailer, spec.VehicleType);
			// Centimetres pass through unchanged, and the 36 t gross weight becomes 36000 kg.
			Assert.Equal(new[] { 400, 2100, 250, 1250, 36000, 15000, 5, 1, 18 }, new[] { spec.Height_cm, spec.Length_cm, spec.Width_cm,
				spec.KingpinToLastAxle_cm, spec.GrossWeight_kg, spec.UnladenWeight_kg, spec.NumberOfAxles, spec.NumberOfTrailers, spec.NumberOfWheels });
			spec.GetLoadInfo(0, out var gbLoad, out var kg);
			Assert.Equal((GbLoadType.Hazmat_3, 1200u), (gbLoad, kg));
			var truckBack = new VehicleMarshaller().FromGeoBase(spec);
			Assert.Equal(VehicleType.StandardSingleTruck, truckBack.Type.ResolvedValue);
			// 400 cm reads back as 4.0 m.
			Assert.Equal(4.0, truckBack.Height.ResolvedValue.Meters);
			Assert.Equal(36000, truckBack.GrossWeight.ResolvedValue.Kg);
			Assert.Equal(new ILoadSpec[] { new LoadSpec(LoadType.Hazmat3, new Weight(Weight.Unit.Kg, 1200)) }, truckBack.Loads.ResolvedValue);

			var depot = new RouteStopMarshaller().ToGeoBase(new RouteStop(new LatLon(40.0, -105.0), truck, "Depot"));
			Assert.Equal((new LatLon(40.0, -105.0), "Depot"), (depot.Location, depot.Description));

			// The GPS trace becomes the route's stops: each knows the seconds since the one before.
			var start = new DateTimeOffset(2024, 5, 1, 8, 0, 0, TimeSpan.Zero);
			var fix = new GpsPoint(new LatLon(40.001, -105.0), start.AddSeconds(30), new Heading(Compass.EAST), new Speed(Speed.Unit.Knots, 20));
			// Time is counted from start, giving 30 s. East becomes heading 90, and 20 knots
			// arrive as 20.
			var gbFix = new GpsPointMarshaller().ToGeoBase(fix, start);
			Assert.Equal((new LatLon(40.001, -105.0), 30, 90f, 20f), (gbFix.Location, gbFix.TimeSincePreviousStop, gbFix.Heading, gbFix.Speed));
			// The route itself stays behind the routing licence.
			var trace = new FittedHistoryArguments(strategy, truck, start, "customer", "driver", "unit", new IGpsPoint[] { fix });
			// Without a routing licence, converting the trace throws.
			Assert.Throws<InvalidLicenseException>(() => new FittedHistoryArgumentsMarshaller().ToGeoBase(trace));

			var metres = new Distance(Distance.Unit.Meters, 850);
			// 850 m in radians converts back to 850 m within 6 decimals. The timestamp is start
			// plus the leg's 60 s.
			var action = new DrivingActionMarshaller().FromGeoBase(new[] { Turn(100, metres.Radians, 60, "Main St") }, start).Single();
			Assert.Equal(("Turn onto Main St", "Main St", new LatLon(40.01, -105.01), 90.0), (action.Description, action.Street, action.Location, action.Heading.Degrees));
			Assert.Equal(850, action.Distance.Meters, 6);
			Assert.Equal(start.AddSeconds(60), action.Timestamp);

			// A zero speed argument gives ForbiddenEffect, and the 250 after it is in hundredths
			// of a second, so 2.5 s. The first link and the extra ones form Links in order.
			var constraint = new ConstraintMarshaller().FromGeoBase(new ConstraintLinks(11, 0, 250, new ulong[] { 12 }, false, false, default, default,
				new List<ConditionBlock> { new ConditionBlock { blockType = ConstraintBlockType.Height_cm, blockValue = 410 },
					new ConditionBlock { blockType = ConstraintBlockType.GrossWeight_kg, blockValue = 36000 } }));
			Assert.Equal(new[] { new Link(11), new Link(12) }, constraint.Links);
			Assert.Equal(new IConstraintEffect[] { new ForbiddenEffect(), new TimePenaltyEffect(TimeSpan.FromSeconds(2.5)) }, constraint.Effects);
			// 410 cm reads back as 4.1 m.
			Assert.Equal(4.1, Assert.IsType<HeightCondition>(constraint.Conditions.First()).Distance.Meters, 9);
			Assert.Equal(36000, Assert.IsType<GrossWeightCondition>(constraint.Conditions.Last()).MaxWeight.Kg);

			var flags = new RouteFlag { BRIDGE = true, TUNNEL = true, PAVED = true, FERRY_TYPE = 'H', AR_TRUCK = true };
			// A paved road with ferry type H yields no flag of its own.
			Assert.Equal(new[] { RoadFlags.Bridge, RoadFlags.Tunnel }, new RouteFlagMarshaller().RoadFlagsFromGeoBase(flags));
			// Truck access yields at least the straight truck.
			Assert.Contains(VehicleType.StraightTruck, new RouteFlagMarshaller().VehicleTypesFromGeoBase(flags));
		}

		[Fact]
		public void DistancesInEveryUnitSystemComeBackAsTheSameLength()
		{
			var threeMiles = new Distance(Distance.Unit.Miles, 3);
			// DistanceValue holds radians, so the unit system must not change the metres.
			foreach (GbUnitSystem units in Enum.GetValues(typeof(GbUnitSystem)))
				Assert.Equal(threeMiles.Meters, new DistanceMarshaller().FromGeoBase(new DistanceValue(threeMiles.Radians, units)).Meters, 6);
		}

		[Fact]
		public void EveryLoadAndVehicleTypeHasItsOwnEngineValueAndComesBack()
		{
			var loads = Enum.GetValues(typeof(LoadType)).Cast<LoadType>().ToList();
			var gbLoads = loads.Select(new LoadTypeMarshaller().ToGeoBase).ToList();
			// No two load types share an engine value, and each maps back to itself.
			Assert.Equal(loads.Count, gbLoads.Distinct().Count());
			Assert.Equal(loads, gbLoads.Select(new LoadTypeMarshaller().FromGeoBase));

			var marshaller = new VehicleTypeMarshaller();
			foreach (VehicleType type in Enum.GetValues(typeof(VehicleType)))
				Assert.Equal(new[] { type }, marshaller.FromGeoBase(marshaller.ToGeoBase(type)));
			// The engine's types are flags: a truck restriction names every truck.
			Assert.Equal(new[] { VehicleType.StraightTruck, VehicleType.StandardSingleTruck, VehicleType.StandardDoubleTruck,
				VehicleType.IntermediateDoubleTruck, VehicleType.LongDoubleTruck, VehicleType.StandardTripleTruck }, marshaller.FromGeoBase(GbVehicleType.Truck));
		}

		[Fact]
		public void LoadsFillTheEngineSlotsInOrderAndAllTwentyComeBack()
		{
			// Twenty loads alternate between Hazmat8 and Coal. Slot 19 is the twentieth, Coal at
			// 20 × 100 = 2000 kg. A twenty-first load throws InvalidLoadNumberException.
			var loads = Enumerable.Range(1, 20).Select(i => (ILoadSpec)new LoadSpec(i % 2 == 0 ? LoadType.Coal : LoadType.Hazmat8, new Weight(Weight.Unit.Kg, 100 * i))).ToArray();
			var spec = new VehicleMarshaller().ToGeoBase(Truck(loads));
			spec.GetLoadInfo(19, out var gbLoad, out var kg);
			Assert.Equal((GbLoadType.Coal, 2000u), (gbLoad, kg));
			Assert.Equal(loads, new VehicleMarshaller().FromGeoBase(spec).Loads.ResolvedValue);
			Assert.Throws<InvalidLoadNumberException>(() => new VehicleMarshaller().ToGeoBase(Truck(loads.Concat(loads.Take(1)).ToArray())));
		}

		[Fact]
		public void ConditionBlocksBecomeConditionsInTheirOwnUnitsAndLoads()
		{
			// Arguments 25 and 0 give a 25 mph speed limit and a zero time penalty. Compare
			// ForbiddenEffect and 2.5 s in the first test.
			var constraint = new ConstraintMarshaller().FromGeoBase(new ConstraintLinks(5, 25, 0, new ulong[0], false, false, default, default,
				new List<ConditionBlock> {
					new ConditionBlock { blockType = ConstraintBlockType.None },
					new ConditionBlock { blockType = ConstraintBlockType.VehicleType, blockValue = (int)(GbVehicleType.Bus | GbVehicleType.Taxi) },
					new ConditionBlock { blockType = ConstraintBlockType.Length_cm, blockValue = 1850 },
					new ConditionBlock { blockType = ConstraintBlockType.NumberOfAxles, blockValue = 4 },
					new ConditionBlock { blockType = ConstraintBlockType.Hazmat_3_kg, blockValue = 500 },
					new ConditionBlock { blockType = ConstraintBlockType.SandOrGravel_kg, blockValue = 20000 } }));

			// The None block yields no condition, and the flag value splits into one type per
			// flag. 1850 cm becomes 18.5 m. The sand-or-gravel block becomes a combined load of
			// 20000 kg, which equals 20 t.
			Assert.Equal(new IConstraintCondition[] {
				new VehicleTypeCondition(new[] { VehicleType.Bus, VehicleType.Taxi }),
				new LengthCondition(new Distance(Distance.Unit.Meters, 18.5)),
				new MaxNumberOfAxlesCondition(4),
				new LoadCondition(LoadType.Hazmat3, new Weight(Weight.Unit.Kg, 500)),
				new LoadCondition(LoadType.Sand | LoadType.Gravel, new Weight(Weight.Unit.Tonne, 20)) }, constraint.Conditions);
			Assert.Equal(new IConstraintEffect[] { new SpeedLimitEffect(new Speed(Speed.Unit.MilesPerHour, 25)), new TimePenaltyEffect(TimeSpan.Zero) }, constraint.Effects);
		}

		[Fact]
		public void RampsFerriesAndUnpavedRoadsBecomeRoadFlags()
		{
			var marshaller = new RouteFlagMarshaller();
			// A ramp without an exit number is an entrance.
			Assert.Equal(new[] { RoadFlags.ControlledAccess, RoadFlags.HighwayEntranceRamp },
				marshaller.RoadFlagsFromGeoBase(new RouteFlag { CONTRACC = true, RAMP = true, PAVED = true, FERRY_TYPE = 'H', AR_AUTO = true }));
			// An exit number makes the ramp an exit.
			Assert.Equal(new[] { RoadFlags.HighwayExitRamp }, marshaller.RoadFlagsFromGeoBase(new RouteFlag { RAMP = true, EXITNUMBER = true, PAVED = true, FERRY_TYPE = 'H' }));
			// Ferry type B with pedestrian and auto access gives both ferry flags. Without PAVED,
			// the road is Unpaved.
			Assert.Equal(new[] { RoadFlags.PedestrianFerry, RoadFlags.Unpaved, RoadFlags.VehicleFerry },
				marshaller.RoadFlagsFromGeoBase(new RouteFlag { FERRY_TYPE = 'B', AR_PEDEST = true, AR_AUTO = true }));
			// Pedestrian access alone maps to Unknown.
			Assert.Equal(new[] { VehicleType.Unknown }, marshaller.VehicleTypesFromGeoBase(new RouteFlag { AR_PEDEST = true }));
		}
	}
}

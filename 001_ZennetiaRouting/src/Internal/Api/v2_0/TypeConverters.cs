using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using Zennetia.Routing.Constraints;
using Zennetia.Routing.Internal.Api.v2_0.Converters;
using Zennetia.Routing.Internal.Api.v2_0.Converters.Constraints.Conditions;
using Zennetia.Routing.Internal.Api.v2_0.Converters.Constraints.Conditions.VehicleCount;
using Zennetia.Routing.Internal.Api.v2_0.Converters.Constraints.Conditions.VehicleDistance;
using Zennetia.Routing.Internal.Api.v2_0.Converters.Constraints.Conditions.VehicleWeight;
using Zennetia.Routing.Internal.Api.v2_0.Converters.Constraints.Effects;
using Zennetia.Routing.Internal.Api.v2_0.Converters.Resolvable;
using Zennetia.Routing.Internal.Protocol;
using Zennetia.Routing.Vehicle;

namespace Zennetia.Routing.Internal.Api.v2_0
{
    /// <summary>
    /// The v2 converter for each type. Untyped and interface values are read by the type inferers
    /// of these converters, so every converter also takes part in inference.
    /// </summary>
    public static class TypeConverters
    {
        /// <summary>
        /// Each entry is a factory, so every lookup gets a new converter instance. Keys are exact
        /// types. Vehicle and IVehicle share VehicleConverter, and IStreetInfo maps to
        /// StreetInfoConverter. Resolvable&lt;&gt; is keyed as the open generic definition, so a
        /// closed Resolvable type matches only through its generic type definition. A duplicate key
        /// makes the collection initializer throw while the class initializes, so each type may
        /// appear only once. Every converter listed here also takes part in inference, so its
        /// inferer must not match objects that another converter owns. GpsPointConverter keeps this
        /// rule by excluding deltaOdometer.
        /// </summary>
        public static ImmutableDictionary<Type, Func<Newtonsoft.Json.JsonConverter>> Instance { get; } =
            new Dictionary<Type, Func<Newtonsoft.Json.JsonConverter>>
            {
                { typeof(Request), () => new RequestConverter() },
                { typeof(Response), () => new ResponseConverter() },
                { typeof(RemoteExceptionPayload), () => new RemoteExceptionPayloadConverter() },

                { typeof(RoutingArguments), () => new RoutingArgumentsConverter() },
                { typeof(DirectionsArguments), () => new DirectionsArgumentsConverter() },
                { typeof(FittedHistoryArguments), () => new FittedHistoryArgumentsConverter() },
                { typeof(FittedHistoryOnOffStreetArguments), () => new FittedHistoryOnOffStreetArgumentsConverter() },

                { typeof(RoutingStrategy), () => new RoutingStrategyConverter() },
                { typeof(RouteStop), () => new RouteStopConverter() },
                { typeof(Vehicle.Vehicle), () => new VehicleConverter() },
                { typeof(IVehicle), () => new VehicleConverter() },
                { typeof(LoadSpec), () => new LoadSpecConverter() },
                { typeof(Zennetia.GeoBase.LatLon), () => new LatLonConverter() },
                { typeof(Distance), () => new DistanceConverter() },
                { typeof(Weight), () => new WeightConverter() },
                { typeof(Speed), () => new SpeedConverter() },
                { typeof(Heading), () => new HeadingConverter() },
                { typeof(GpsPoint), () => new GpsPointConverter() },
                { typeof(GpsPointWithDeltaOdometer), () => new GpsPointWithDeltaOdometerConverter() },

                { typeof(TimeAndDistance), () => new TimeAndDistanceConverter() },
                { typeof(Path), () => new PathConverter() },
                { typeof(PathSegment), () => new PathSegmentConverter() },
                { typeof(IStreetLink), () => new IStreetLinkConverter() },
                { typeof(StreetLink), () => new StreetLinkConverter() },
                { typeof(PointsOnlyStreetLink), () => new PointsOnlyStreetLinkConverter() },
                { typeof(IStreetInfo), () => new StreetInfoConverter() },
                { typeof(FittedPath), () => new FittedPathConverter() },
                { typeof(Directions), () => new DirectionsConverter() },
                { typeof(DrivingAction), () => new DrivingActionConverter() },

                { typeof(Constraint), () => new ConstraintConverter() },
                { typeof(Link), () => new LinkConverter() },

                { typeof(ExtremeAxleLengthCondition), () => new ExtremeAxleLengthConditionConverter() },
                { typeof(HeightCondition), () => new HeightConditionConverter() },
                { typeof(KingpinToEndCondition), () => new KingpinToEndConditionConverter() },
                { typeof(KingpinToLastAxleCondition), () => new KingpinToLastAxleConditionConverter() },
                { typeof(KingpinToMiddleOfLastTandemCondition), () => new KingpinToMiddleOfLastTandemConditionConverter() },
                { typeof(LengthCondition), () => new LengthConditionConverter() },
                { typeof(MaxTrailerLengthCondition), () => new MaxTrailerLengthConditionConverter() },
                { typeof(MinTrailerLengthCondition), () => new MinTrailerLengthConditionConverter() },
                { typeof(TractorLengthCondition), () => new TractorLengthConditionConverter() },
                { typeof(WidthCondition), () => new WidthConditionConverter() },

                { typeof(MaxNumberOfAxlesCondition), () => new MaxNumberOfAxlesConditionConverter() },
                { typeof(MaxNumberOfTrailerAxlesCondition), () => new MaxNumberOfTrailerAxlesConditionConverter() },
                { typeof(MaxNumberOfTrailersCondition), () => new MaxNumberOfTrailersConditionConverter() },
                { typeof(MaxNumberOfWheelsCondition), () => new MaxNumberOfWheelsConditionConverter() },
                { typeof(MinNumberOfAxlesCondition), () => new MinNumberOfAxlesConditionConverter() },
                { typeof(MinNumberOfTrailerAxlesCondition), () => new MinNumberOfTrailerAxlesConditionConverter() },
                { typeof(MinNumberOfTrailersCondition), () => new MinNumberOfTrailersConditionConverter() },

                { typeof(GrossWeightCondition), () => new GrossWeightConditionConverter() },
                { typeof(TandemAxleWeightCondition), () => new TandemAxleWeightConditionConverter() },
                { typeof(TridemAxleWeightCondition), () => new TridemAxleWeightConditionConverter() },
                { typeof(UnladenWeightCondition), () => new UnladenWeightConditionConverter() },
                { typeof(WeightPerAxleCondition), () => new WeightPerAxleConditionConverter() },

                { typeof(CustomRoutingAccessKeyCondition), () => new CustomRoutingAccessKeyConditionConverter() },
                { typeof(KeyAccessCondition), () => new KeyAccessConditionConverter() },
                { typeof(MultiLinkCondition), () => new MultiLinkConditionConverter() },
                { typeof(PreferredRouteCondition), () => new PreferredRouteConditionConverter() },
                { typeof(RestrictedRouteCondition), () => new RestrictedRouteConditionConverter() },
                { typeof(DayMaskCondition), () => new DayMaskConditionConverter() },
                { typeof(LoadCondition), () => new LoadConditionConverter() },
                { typeof(VehicleTypeCondition), () => new VehicleTypeConditionConverter() },

                { typeof(ForbiddenEffect), () => new ForbiddenEffectConverter() },
                { typeof(SpeedLimitEffect), () => new SpeedLimitEffectConverter() },
                { typeof(TimePenaltyEffect), () => new TimePenaltyEffectConverter() },

                { typeof(Resolvable<>), () => new ResolvableConverter() },
            }.ToImmutableDictionary();
    }
}

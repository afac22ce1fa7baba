/*
 * Chooses a Json.NET converter for each type the serializer meets. Enums become strings, and other
 * types get a converter from a fixed table, matched on the type itself or the nearest base class
 * that has an entry. The converters in this folder depend on this: their ToObject and Serialize
 * calls on nested values go back through the serializer, which asks this resolver, so conditions,
 * effects, distances, weights and speeds each reach their registered converter. Types with no
 * match keep the contract the base resolver builds.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;
using Zennetia.GeoBase;
using Zennetia.Routing.Constraints;
using Zennetia.Routing.Internal.Api.v0_1.Converters;
using Zennetia.Routing.Internal.Api.v0_1.Converters.Constraints.Conditions;
using Zennetia.Routing.Internal.Protocol;
using Zennetia.Routing.Vehicle;
using Constraint = Zennetia.Routing.Constraints.Constraint;

namespace Zennetia.Routing.Internal.Api.v0_1
{
    /// <summary>
    /// Maps types to specialized type converters for serialization and deserialization
    /// </summary>
    public class JsonContractResolver : DefaultContractResolver
    {
        /// <summary>
        /// Values are factories, not instances, so each contract gets its own converter object.
        /// Several keys share one converter class, such as Vehicle and IVehicle or ILoadSpec and
        /// LoadSpec, because an interface key matches only when the requested type is exactly that
        /// interface.
        /// </summary>
        private static readonly Dictionary<Type, Func<Newtonsoft.Json.JsonConverter>> TypeConverters = new Dictionary<Type, Func<Newtonsoft.Json.JsonConverter>>
        {
            {typeof(LatLon), () => new LatLonConverter()},

            //Request / Response and object overrides
            {typeof(Request), () => new RequestConverter()},
            {typeof(RoutingArguments), () => new RoutingArgumentsConverter()},
            {typeof(DirectionsArguments), () => new DirectionsArgumentsConverter()},
            {typeof(FittedHistoryArguments), () => new FittedHistoryArgumentsConverter()},
            {typeof(GpsPoint), () => new GpsPointConverter()},
            {typeof(RouteStop), () => new RouteStopConverter()},

            {typeof(Vehicle.Vehicle), () => new VehicleConverter()},
            {typeof(IVehicle), () => new VehicleConverter()},
            {typeof(Distance), () => new DistanceConverter()},
            {typeof(RoutingStrategy), () => new RoutingStrategyConverter()},
            {typeof(ILoadSpec), () => new LoadSpecConverter()},
            {typeof(LoadSpec), () => new LoadSpecConverter()},
            {typeof(Weight), () => new WeightConverter()},

            {typeof(Response), () => new ResponseConverter()},
            {typeof(TimeAndDistance), () => new TimeAndDistanceConverter()},

            //Path and directions to generic path
            {typeof (IPath), () => new InterfaceConverter<IPath>()},
            {typeof (Path), () => new PathConverter ()},
            {typeof (FittedPath), () => new FittedPathConverter ()},
            {typeof (Directions), () => new DirectionsConverter ()},

            {typeof (PathSegment), () => new PathSegmentConverter ()},
            {typeof (DrivingAction), () => new DrivingActionConverter ()},
            {typeof (Heading), () => new HeadingConverter()},

            {typeof (Constraint), () => new ConstraintConverter ()},
            {typeof (IConstraintCondition), () => new IConstraintConditionConverter ()},

            {typeof (VehicleCountCondition), () => new VehicleCountConditionConverter ()},
            {typeof (VehicleDistanceCondition), () => new VehicleDistanceConditionConverter ()},
            {typeof (VehicleTypeCondition), () => new VehicleTypeConditionConverter ()},
            {typeof (VehicleWeightCondition), () => new VehicleWeightConditionConverter ()},

            {typeof (CustomRoutingAccessKeyCondition), () => new EmptyObjectConverter<CustomRoutingAccessKeyCondition>(()=>new CustomRoutingAccessKeyCondition ())},
            {typeof (KeyAccessCondition), () => new EmptyObjectConverter<KeyAccessCondition>(()=>new KeyAccessCondition ())},
            {typeof (MultiLinkCondition), () => new EmptyObjectConverter<MultiLinkCondition>(()=>new MultiLinkCondition ())},
            {typeof (PreferredRouteCondition), () => new EmptyObjectConverter<PreferredRouteCondition>(()=>new PreferredRouteCondition ())},
            {typeof (RestrictedRouteCondition), () => new EmptyObjectConverter<RestrictedRouteCondition>(()=>new RestrictedRouteCondition ())},

            {typeof (DayMaskCondition), () => new DayMaskConditionConverter ()},
            {typeof (LoadCondition), () => new LoadConditionConverter ()},
            
            {typeof (ForbiddenEffect), () => new EmptyObjectConverter<ForbiddenEffect> (() => new ForbiddenEffect ())},

            {typeof (IConstraintEffect), () => new IConstraintEffectConverter ()},
            {typeof (SpeedLimitEffect), () => new SpeedLimitEffectConverter ()},
            {typeof (TimePenaltyEffect), () => new TimePenaltyEffectConverter ()},

            {typeof (Link), () => new LinkConverter ()},

            {typeof (Speed), () => new SpeedConverter ()},

            {typeof(RemoteExceptionPayload), ()=>new RemoteExceptionPayloadConverter ()}
        };
        protected override JsonContract CreateContract(Type objectType)
        {
            var contract = base.CreateContract(objectType);
            // Enums are checked before the table, so an enum type listed in the table would still
            // get StringEnumConverter.
            if (objectType.IsEnum)
            {
                // A new StringEnumConverter is attached to each enum contract. With default
                // settings it writes names and accepts names or numbers on read.
                contract.Converter = new StringEnumConverter();
            }
            else
            {
                // Walks from the requested type up through its base classes. For example,
                // MaxNumberOfAxlesCondition has no entry of its own, so when VehicleCountCondition
                // is among its base classes it gets a VehicleCountConditionConverter.
                var current = objectType;

                do
                {
                    // The first match wins, so the closest registered ancestor takes precedence
                    // over a more general one further up.
                    if (TypeConverters.ContainsKey(current))
                    {
                        contract.Converter = TypeConverters[current]();
                        break;
                    }
                    // BaseType follows only the class chain, never interfaces. A class
                    // implementing IPath or IConstraintCondition without a registered class
                    // ancestor gets nothing from this table. For an interface type, BaseType is
                    // null, so only its own entry is tried.
                    current = current.BaseType;
                }
                while (current != null);
            }

            return contract;
        }
    }
}

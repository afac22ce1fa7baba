/*
 * Maps a routing strategy to a JSON object and back. The JSON form describes same-side routing as
 * a road-crossing behaviour enum and stores the other flags as plain booleans, while the model
 * wraps every setting in Resolvable. Optional fields that are absent read back as unresolved
 * values. The mapping is not one-to-one: two constructor slots are null on every read, and writing
 * reduces the enum to Allowed or Forbidden.
 */
namespace Zennetia.Routing.Internal.Api.v0_1
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Routing.Internal.Json;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    public class RoutingStrategyConverter : BaseConverter<RoutingStrategy>
    {
        /// <summary>
        /// No model property has this name; the value carries the SameSideRouting flag.
        /// </summary>
        private const string RoadCrossingBehaviorAtRouteStopJsonName = "RoadCrossingBehaviorAtRouteStop";
        private const string AllowUTurnsJsonName = nameof(RoutingStrategy.AllowUTurns);
        private const string UseTollRoadsJsonName = nameof(RoutingStrategy.UseTollRoads);
        private const string AllowEstimatedResultJsonName = nameof(RoutingStrategy.AllowEstimatedResult);
        private const string CustomRoutingAccessKeysJsonName = nameof(RoutingStrategy.CustomRoutingAccessKeys);
        private const string NavigoConfigIdJsonName = nameof(RoutingStrategy.NavigoConfigId);
        private const string NavigoUriJsonName = nameof(RoutingStrategy.NavigoUri);

        public override RoutingStrategy ReadJson(JsonReader reader, Type objectType, RoutingStrategy existingValue, JsonSerializer serializer)
        {
            var jObject = (JObject) JObject.ReadFrom(reader);
            // Only the crossing behaviour and the three boolean flags are required; the config id,
            // the URI and the access keys are optional.
            ConverterHelper.ValidateRequiredProperties(objectType, jObject, RoadCrossingBehaviorAtRouteStopJsonName, AllowUTurnsJsonName, UseTollRoadsJsonName, AllowEstimatedResultJsonName);

            var roadCrossingBehavior = jObject[RoadCrossingBehaviorAtRouteStopJsonName].ToObject<RoadCrossingBehavior>(serializer);

            // A missing NavigoUri becomes an unresolved Resolvable rather than one holding null.
            var navigoUri = jObject[NavigoUriJsonName] != null
                             ? new Resolvable<Uri>(jObject[NavigoUriJsonName].ToObject<Uri>(serializer))
                             : new Resolvable<Uri>();

            var navigoConfigId = jObject[NavigoConfigIdJsonName] != null
                                    ? new Resolvable<string>((string) jObject[NavigoConfigIdJsonName])
                                    : new Resolvable<string>();

            var customRoutingAccessKeys = jObject[CustomRoutingAccessKeysJsonName]?.ToObject<string[]>(serializer);
            // An empty access-key array is treated like a missing one and gives an unresolved
            // value; for example, both [] and an absent property give new
            // Resolvable<IEnumerable<string>>().
            var customAccessKeys = customRoutingAccessKeys != null && customRoutingAccessKeys.Length != 0 ? new Resolvable<IEnumerable<string>>(customRoutingAccessKeys) : new Resolvable<IEnumerable<string>>();

            // Forbidden and Discouraged both map the first argument to true, and every other value
            // maps it to false, so reading Discouraged and then writing gives Forbidden. The third
            // and last constructor arguments are passed null.
            return new RoutingStrategy(new Resolvable<bool>((roadCrossingBehavior == RoadCrossingBehavior.Forbidden) || (roadCrossingBehavior == RoadCrossingBehavior.Discouraged)),
                                       new Resolvable<bool>((bool)jObject[AllowUTurnsJsonName]),
                                       null,
                                       new Resolvable<bool>((bool)jObject[UseTollRoadsJsonName]),
                                       new Resolvable<bool>((bool)jObject[AllowEstimatedResultJsonName]),
                                       customAccessKeys,
                                       navigoUri,
                                       navigoConfigId,
                                       null);
        }



        public override void WriteJson(JsonWriter writer, RoutingStrategy value, JsonSerializer serializer)
        {
            writer.WriteStartObject();

            writer.WritePropertyName(RoadCrossingBehaviorAtRouteStopJsonName);
            // Writing produces only Allowed or Forbidden, and an unresolved same-side flag counts
            // as false, which gives Allowed.
            var roadCrossingBehavior = RoadCrossingBehavior.Allowed;
            if (value.SameSideRouting.GetResolvedValueOrDefault(false))
            {
                roadCrossingBehavior = RoadCrossingBehavior.Forbidden;
            }
            writer.WriteValue(roadCrossingBehavior.ToString());

            writer.WritePropertyName(AllowUTurnsJsonName);
            // Unresolved values get fixed defaults here: U-turns and toll roads default to true,
            // estimated results to false.
            writer.WriteValue(value.AllowUTurns.GetResolvedValueOrDefault(true));

            writer.WritePropertyName(UseTollRoadsJsonName);
            writer.WriteValue(value.UseTollRoads.GetResolvedValueOrDefault(true));

            writer.WritePropertyName(AllowEstimatedResultJsonName);
            writer.WriteValue(value.AllowEstimatedResult.GetResolvedValueOrDefault(false));

            // The access-key array is written every time, empty when the keys are unresolved, and
            // the reader turns that empty array back into an unresolved value.
            writer.WritePropertyName(CustomRoutingAccessKeysJsonName);
            writer.WriteStartArray();
            foreach (var accessKey in value.CustomRoutingAccessKeys.GetResolvedValueOrDefault(Enumerable.Empty<string>()))
            {
                writer.WriteValue(accessKey);
            }
            writer.WriteEndArray();

            // The config id and the URI are left out when they are unresolved or null, which
            // matches how the reader treats them as optional.
            var navigoConfigId = value.NavigoConfigId.GetResolvedValueOrDefault(null);
            if (navigoConfigId != null)
            {
                writer.WritePropertyName(NavigoConfigIdJsonName);
                writer.WriteValue(navigoConfigId);
            }

            var navigoUri = value.NavigoUri.GetResolvedValueOrDefault(null);
            if (navigoUri != null)
            {
                writer.WritePropertyName(NavigoUriJsonName);
                // The URI is written as its string and read back through the serializer as a Uri.
                writer.WriteValue(navigoUri.ToString());
            }

            writer.WriteEndObject();
        }
    }
}

/*
 * Converts a RoutingStrategy to a JSON object holding four required booleans, plus optional access
 * keys, configuration id and URI, and wraps every value it reads in a Resolvable. An absent
 * optional property becomes an unresolved Resolvable. On write, unresolved values are mapped back:
 * the booleans get fixed defaults, the keys become an empty array, and the id and URI are left
 * out. The type inferer checks the same four boolean names that ReadJson passes to
 * ValidateRequiredProperties.
 */
namespace Zennetia.Routing.Internal.Api.v1_0.Converters
{
    using System;
    using System.Linq;
    using global::Newtonsoft.Json;
    using global::Newtonsoft.Json.Linq;

    public class RoutingStrategyConverter : TypeInfererConverter<RoutingStrategy>
    {
        private const string AllowUTurnsJsonName = "allowUTurns";
        private const string UseTollRoadsJsonName = "useTollRoads";
        private const string AllowEstimatedResultJsonName = "allowEstimatedResult";
        private const string CustomRoutingAccessKeysJsonName = "customRoutingAccessKeys";
        private const string NavigoConfigIdJsonName = "navigoConfigId";
        private const string NavigoUriJsonName = "navigoUri";
        private const string SameSideRoutingJsonName = "sameSideRouting";

        public override RoutingStrategy ReadJson(JsonReader reader, System.Type objectType, RoutingStrategy existingValue, JsonSerializer serializer)
        {
            var json = (JObject)JToken.ReadFrom(reader);

            ValidateRequiredProperties(
                json,
                SameSideRoutingJsonName,
                AllowUTurnsJsonName,
                UseTollRoadsJsonName,
                AllowEstimatedResultJsonName);

            IResolvable<Uri> navigoUri;
            // When "navigoUri" is present, the serializer reads it as a Uri; when it is absent,
            // the value stays unresolved instead of becoming a resolved null.
            if (json[NavigoUriJsonName] != null)
            {
                navigoUri = new Resolvable<Uri>(json[NavigoUriJsonName].ToObject<Uri>(serializer));
            }
            else
            {
                navigoUri = new Resolvable<Uri>();
            }

            IResolvable<string> navigoConfigId;
            if (json[NavigoConfigIdJsonName] != null)
            {
                // The configuration id is taken as a plain string cast, with no converter
                // involved.
                navigoConfigId = new Resolvable<string>((string)json[NavigoConfigIdJsonName]);
            }
            else
            {
                navigoConfigId = new Resolvable<string>();
            }

            var customRoutingAccessKeys = json[CustomRoutingAccessKeysJsonName]?.ToObject<string[]>(serializer);
            IResolvable<System.Collections.Generic.IEnumerable<string>> keys;
            // An empty array is treated like an absent property, so "customRoutingAccessKeys": []
            // and no property at all both give unresolved keys.
            if (customRoutingAccessKeys != null && customRoutingAccessKeys.Length > 0)
            {
                keys = new Resolvable<System.Collections.Generic.IEnumerable<string>>(customRoutingAccessKeys);
            }
            else
            {
                keys = new Resolvable<System.Collections.Generic.IEnumerable<string>>();
            }

            // The booleans are always resolved after reading, because the JSON has to carry them.
            // The third and last constructor arguments are passed as null, since this format has
            // no properties for them.
            return new RoutingStrategy(
                new Resolvable<bool>((bool)json[SameSideRoutingJsonName]),
                new Resolvable<bool>((bool)json[AllowUTurnsJsonName]),
                null,
                new Resolvable<bool>((bool)json[UseTollRoadsJsonName]),
                new Resolvable<bool>((bool)json[AllowEstimatedResultJsonName]),
                keys,
                navigoUri,
                navigoConfigId,
                null);
        }

        public override void WriteJson(JsonWriter writer, RoutingStrategy value, JsonSerializer serializer)
        {
            writer.WriteStartObject();

            writer.WritePropertyName(SameSideRoutingJsonName);
            // Unresolved booleans are written with fixed defaults: sameSideRouting false,
            // allowUTurns true, useTollRoads true and allowEstimatedResult false. Reading that
            // JSON back therefore gives resolved values, for example an unresolved allowUTurns
            // returns as resolved true.
            writer.WriteValue(value.SameSideRouting.GetResolvedValueOrDefault(false));

            writer.WritePropertyName(AllowUTurnsJsonName);
            writer.WriteValue(value.AllowUTurns.GetResolvedValueOrDefault(true));

            writer.WritePropertyName(UseTollRoadsJsonName);
            writer.WriteValue(value.UseTollRoads.GetResolvedValueOrDefault(true));

            writer.WritePropertyName(AllowEstimatedResultJsonName);
            writer.WriteValue(value.AllowEstimatedResult.GetResolvedValueOrDefault(false));

            // The keys array is written even when it is empty. Because ReadJson turns an empty
            // array into an unresolved value, unresolved keys stay unresolved across a round trip.
            writer.WritePropertyName(CustomRoutingAccessKeysJsonName);
            writer.WriteStartArray();
            foreach (var item in value.CustomRoutingAccessKeys.GetResolvedValueOrDefault(Enumerable.Empty<string>()))
            {
                writer.WriteValue(item);
            }

            writer.WriteEndArray();

            // The id and the URI are written only when they have a non-null value, which matches
            // how ReadJson treats their absence.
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
                // The URI is written as its ToString text, which ToObject<Uri> parses on read.
                writer.WriteValue(navigoUri.ToString());
            }

            writer.WriteEndObject();
        }

        public override TypeInfererDelegate TypeInferer
        {
            get
            {
                return (json) =>
                {
                    return json.PropertyNames().ContainsAllOf(
                        SameSideRoutingJsonName,
                        AllowUTurnsJsonName,
                        UseTollRoadsJsonName,
                        AllowEstimatedResultJsonName);
                };
            }
        }
    }
}

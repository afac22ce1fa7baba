namespace Zennetia.Routing.Internal.Api.v1_0.Converters
{
    using System;
    using System.Globalization;
    using global::Newtonsoft.Json;
    using global::Newtonsoft.Json.Linq;
    using Zennetia.Routing.Constraints;

    /// <summary>
    /// Converts directions; the path is read untyped, so its type inferer tells a path from a
    /// fitted path. A null culture is left out.
    /// </summary>
    public class DirectionsConverter : TypeInfererConverter<Directions>
    {
        private const string PathJsonName = "path";
        private const string InstructionsJsonName = "instructions";
        private const string ViolationsJsonName = "violations";
        private const string CultureJsonName = "culture";

        public override Directions ReadJson(JsonReader reader, Type objectType, Directions existingValue, JsonSerializer serializer)
        {
            var json = (JObject)JToken.ReadFrom(reader);

            // Culture is optional, so it is not among the required keys.
            ValidateRequiredProperties(json, PathJsonName, InstructionsJsonName, ViolationsJsonName);

            var culture = json[CultureJsonName] != null ? new CultureInfo((string)json[CultureJsonName]) : null;

            // The constructor takes violations before instructions, the reverse of the JSON order.
            // Keep the arguments in constructor order.
            return new Directions(
                json[PathJsonName].ToObject<IPath>(serializer),
                json[ViolationsJsonName].ToObject<Constraint[]>(serializer),
                json[InstructionsJsonName].ToObject<DrivingAction[]>(serializer),
                culture);
        }

        public override void WriteJson(JsonWriter writer, Directions value, JsonSerializer serializer)
        {
            writer.WriteStartObject();

            writer.WritePropertyName(PathJsonName);
            serializer.Serialize(writer, value.Path);

            writer.WritePropertyName(InstructionsJsonName);
            writer.WriteStartArray();
            foreach (var instruction in value.Instructions)
            {
                serializer.Serialize(writer, instruction);
            }
            writer.WriteEndArray();

            writer.WritePropertyName(ViolationsJsonName);
            writer.WriteStartArray();
            foreach (var violation in value.Violations)
            {
                serializer.Serialize(writer, violation);
            }
            writer.WriteEndArray();

            // When culture is left out, ReadJson gives back a null culture.
            if (value.Culture != null)
            {
                writer.WritePropertyName(CultureJsonName);
                writer.WriteValue(value.Culture.Name);
            }

            writer.WriteEndObject();
        }

        /// <summary>
        /// The check is ContainsAllOf rather than exact, so the optional culture key does not
        /// prevent a match, and any object with these three keys is claimed.
        /// </summary>
        public override TypeInfererDelegate TypeInferer =>
            json => json.PropertyNames().ContainsAllOf(PathJsonName, InstructionsJsonName, ViolationsJsonName);
    }
}

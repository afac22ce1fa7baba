namespace Zennetia.Routing.Internal.Api.v2_0.Converters
{
    using System;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using Zennetia.Routing.Constraints;

    /// <summary>
    /// Converts a constraint; conditions and effects are read untyped, so their own type inferers
    /// pick each one.
    /// </summary>
    public class ConstraintConverter : TypeInfererConverter<Constraint>
    {
        private const string ConditionsJsonName = "conditions";
        private const string EffectsJsonName = "effects";
        private const string LinksJsonName = "links";

        public override Constraint ReadJson(JsonReader reader, Type objectType, Constraint existingValue, JsonSerializer serializer)
        {
            // A token that is not a JSON object makes this cast throw before validation runs.
            var json = (JObject)JToken.ReadFrom(reader);

            // All three arrays are required even when empty; the writer always emits them, as []
            // when there are no elements.
            ValidateRequiredProperties(json, ConditionsJsonName, EffectsJsonName, LinksJsonName);

            // Conditions and effects are read as interfaces, so each element is picked by the type
            // inferers.
            return new Constraint(
                json[ConditionsJsonName].ToObject<IConstraintCondition[]>(serializer),
                json[EffectsJsonName].ToObject<IConstraintEffect[]>(serializer),
                json[LinksJsonName].ToObject<Link[]>(serializer));
        }

        public override void WriteJson(JsonWriter writer, Constraint value, JsonSerializer serializer)
        {
            writer.WriteStartObject();

            writer.WritePropertyName(ConditionsJsonName);
            writer.WriteStartArray();
            foreach (var condition in value.Conditions)
            {
                // Serialized by runtime type, so the concrete condition's converter writes it in a
                // shape its inferer recognises on reading.
                serializer.Serialize(writer, condition);
            }
            writer.WriteEndArray();

            writer.WritePropertyName(EffectsJsonName);
            writer.WriteStartArray();
            foreach (var effect in value.Effects)
            {
                serializer.Serialize(writer, effect);
            }
            writer.WriteEndArray();

            writer.WritePropertyName(LinksJsonName);
            writer.WriteStartArray();
            foreach (var link in value.Links)
            {
                serializer.Serialize(writer, link);
            }
            writer.WriteEndArray();

            writer.WriteEndObject();
        }

        /// <summary>
        /// Exact match: an object with extra keys is not taken as a constraint.
        /// </summary>
        public override TypeInfererDelegate TypeInferer =>
            json => json.PropertyNames().ContainsExactly(ConditionsJsonName, EffectsJsonName, LinksJsonName);
    }
}

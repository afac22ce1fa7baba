/*
 * Converts Weight to a JSON object with "weightValue" and "units". Reading passes both names to
 * ValidateRequiredProperties and gives the number and the parsed Weight.Unit to the Weight
 * constructor. Writing always normalizes to kilograms, so a weight read in any unit is written
 * back as its Kg figure with the "Kg" unit name.
 */
namespace Zennetia.Routing.Internal.Api.v1_0.Converters
{
    using global::Newtonsoft.Json;
    using global::Newtonsoft.Json.Linq;

    public class WeightConverter : TypeInfererConverter<Weight>
    {
        private const string WeightValueJsonName = "weightValue";
        private const string UnitsJsonName = "units";

        public override Weight ReadJson(JsonReader reader, System.Type objectType, Weight existingValue, JsonSerializer serializer)
        {
            var json = (JObject)JToken.ReadFrom(reader);

            ValidateRequiredProperties(json, WeightValueJsonName, UnitsJsonName);

            double value = (double)json[WeightValueJsonName];
            return new Weight(json[UnitsJsonName].ToObject<Weight.Unit>(serializer), value);
        }

        public override void WriteJson(JsonWriter writer, Weight value, JsonSerializer serializer)
        {
            writer.WriteStartObject();
            writer.WritePropertyName(WeightValueJsonName);
            // The Kg figure is written no matter which unit the weight was built with.
            writer.WriteValue(value.Kg);

            writer.WritePropertyName(UnitsJsonName);
            // The unit goes out as the enum member's name text, which ToObject<Weight.Unit> parses
            // back by name.
            writer.WriteValue(Weight.Unit.Kg.ToString());

            writer.WriteEndObject();
        }

        public override TypeInfererDelegate TypeInferer
        {
            get
            {
                return (json) =>
                {
                    // The inferer compares the property names against the same two names that
                    // ReadJson validates.
                    return json.PropertyNames().ContainsExactly(WeightValueJsonName, UnitsJsonName);
                };
            }
        }
    }
}

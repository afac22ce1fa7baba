/*
 * Converts Speed to a JSON object with "speedValue" and "units". Writing always normalizes to
 * kilometres per hour, so it emits the KilometersPerHour figure with the KmPerHour unit name.
 * Reading accepts any Speed.Unit and gives it, together with the number, to the Speed constructor.
 */
namespace Zennetia.Routing.Internal.Api.v1_0.Converters
{
    using global::Newtonsoft.Json;
    using global::Newtonsoft.Json.Linq;

    public class SpeedConverter : TypeInfererConverter<Speed>
    {
        private const string SpeedValueJsonName = "speedValue";
        private const string UnitsJsonName = "units";

        public override Speed ReadJson(JsonReader reader, System.Type objectType, Speed existingValue, JsonSerializer serializer)
        {
            var json = (JObject)JToken.ReadFrom(reader);

            ValidateRequiredProperties(json, SpeedValueJsonName);

            double value = (double)json[SpeedValueJsonName];
            // The unit is deserialized through the serializer as a Speed.Unit enum member.
            return new Speed(json[UnitsJsonName].ToObject<Speed.Unit>(serializer), value);
        }

        public override void WriteJson(JsonWriter writer, Speed value, JsonSerializer serializer)
        {
            writer.WriteStartObject();
            writer.WritePropertyName(SpeedValueJsonName);
            // Whatever unit the speed was built with, the KilometersPerHour figure is written
            // here.
            writer.WriteValue(value.KilometersPerHour);

            writer.WritePropertyName(UnitsJsonName);
            // The unit goes out as the enum member's name text, "KmPerHour", which
            // ToObject<Speed.Unit> reads back by name.
            writer.WriteValue(Speed.Unit.KmPerHour.ToString());

            writer.WriteEndObject();
        }

        public override TypeInfererDelegate TypeInferer
        {
            get
            {
                return (json) =>
                {
                    // The inferer checks the property names against exactly these two.
                    return json.PropertyNames().ContainsExactly(SpeedValueJsonName, UnitsJsonName);
                };
            }
        }
    }
}

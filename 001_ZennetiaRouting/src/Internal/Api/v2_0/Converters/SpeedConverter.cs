/*
 * Converts a Speed to and from JSON as a numeric speedValue plus a units label. Reading accepts
 * any unit, but writing always emits the speed in kilometres per hour.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Zennetia.Routing.Internal.Json;

namespace Zennetia.Routing.Internal.Api.v2_0.Converters
{
    public class SpeedConverter : TypeInfererConverter<Speed>
    {
        private const string SpeedValueJsonName = "speedValue";
        private const string UnitsJsonName = "units";

        public override Speed ReadJson(JsonReader reader, Type objectType, Speed existingValue, JsonSerializer serializer)
        {
            var json = (JObject) JToken.ReadFrom(reader);

            // Only speedValue is validated; the units token is converted through the serializer
            // into Speed.Unit.
            ValidateRequiredProperties(json, SpeedValueJsonName);

            var value = (double) json[SpeedValueJsonName];

            // The constructor takes the unit first and the numeric value second.
            return new Speed(json[UnitsJsonName].ToObject<Speed.Unit>(serializer), value);
        }

        public override void WriteJson(JsonWriter writer, Speed value, JsonSerializer serializer)
        {
            writer.WriteStartObject();
            writer.WritePropertyName(SpeedValueJsonName);
            // The output is normalized. A speed read as value v in another unit is written as its
            // KilometersPerHour figure labelled KmPerHour, so reading that back gives the same
            // speed.
            writer.WriteValue(value.KilometersPerHour);
            writer.WritePropertyName(UnitsJsonName);
            writer.WriteValue(Speed.Unit.KmPerHour.ToString());
            writer.WriteEndObject();
        }

        /// <summary>
        /// Inference needs exactly speedValue and units.
        /// </summary>
        public override TypeInfererDelegate TypeInferer => json =>
            json.PropertyNames().ContainsExactly(SpeedValueJsonName, UnitsJsonName);
    }
}

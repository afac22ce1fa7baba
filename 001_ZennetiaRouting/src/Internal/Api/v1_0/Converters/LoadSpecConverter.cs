using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Zennetia.Routing.Internal.Api.v1_0.Converters
{
    /// <summary>
    /// A load spec is exactly two properties, load type and weight; objects with any extra property
    /// are not inferred as this type.
    /// </summary>
    public class LoadSpecConverter : TypeInfererConverter<LoadSpec>
    {
        private const string LoadTypeJsonName = "loadType";
        private const string WeightJsonName = "weight";

        public override LoadSpec ReadJson(JsonReader reader, Type objectType, LoadSpec existingValue, JsonSerializer serializer)
        {
            var json = (JObject) JToken.ReadFrom(reader);

            ValidateRequiredProperties(json, LoadTypeJsonName, WeightJsonName);

            // Load type is read through the serializer but written as its name, so reading depends
            // on the serializer accepting enum names.
            var loadType = json[LoadTypeJsonName].ToObject<LoadType>(serializer);
            var weight = json[WeightJsonName].ToObject<Weight>(serializer);

            return new LoadSpec(loadType, weight);
        }

        public override void WriteJson(JsonWriter writer, LoadSpec value, JsonSerializer serializer)
        {
            writer.WriteStartObject();
            writer.WritePropertyName(LoadTypeJsonName);
            writer.WriteValue(value.Type.ToString());
            writer.WritePropertyName(WeightJsonName);
            serializer.Serialize(writer, value.Weight);
            writer.WriteEndObject();
        }

        public override TypeInfererDelegate TypeInferer =>
            json => json.PropertyNames().ContainsExactly(LoadTypeJsonName, WeightJsonName);
    }
}

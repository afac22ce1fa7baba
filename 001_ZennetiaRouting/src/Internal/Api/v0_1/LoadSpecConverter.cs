namespace Zennetia.Routing.Internal.Api.v0_1
{
    using System;
    using Routing.Internal.Json;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    public class LoadSpecConverter : BaseConverter<ILoadSpec>
    {
        private const string Type = nameof(ILoadSpec.Type);
        private const string Weight = nameof(ILoadSpec.Weight);

        public override ILoadSpec ReadJson(JsonReader reader, Type objectType, ILoadSpec existingValue, JsonSerializer serializer)
        {
            var jObject = (JObject) JObject.ReadFrom(reader);
            ConverterHelper.ValidateRequiredProperties(objectType, jObject, Type, Weight);

            // This always builds a LoadSpec, whatever ILoadSpec implementation was written. No
            // type field is written.
            return new LoadSpec(jObject[Type].ToObject<LoadType>(serializer), jObject[Weight].ToObject<Weight>(serializer));
        }


        public override void WriteJson(JsonWriter writer, ILoadSpec value, JsonSerializer serializer)
        {
            writer.WriteStartObject();

            writer.WritePropertyName(Type);
            // The load type is written as its enum name, which ToObject<LoadType> reads back.
            writer.WriteValue(value.Type.ToString());

            writer.WritePropertyName(Weight);
            serializer.Serialize(writer, value.Weight);

            writer.WriteEndObject();
        }
    }
}

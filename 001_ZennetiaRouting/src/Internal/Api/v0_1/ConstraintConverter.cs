namespace Zennetia.Routing.Internal.Api.v0_1
{
    using System;
    using Routing.Constraints;
    using Routing.Internal.Json;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;

    /// <summary>
    /// Conditions and effects write their own type fields, which their interface converters read
    /// back.
    /// </summary>
    public class ConstraintConverter : BaseConverter<Constraint>
    {
        private const string Conditions = nameof(Constraint.Conditions);
        private const string Effects = nameof(Constraint.Effects);
        private const string Links = nameof(Constraint.Links);

        /// <summary>
        /// Each of the three arrays is optional on read. A missing one reaches the constructor as
        /// null.
        /// </summary>
        public override Constraint ReadJson(JsonReader reader, Type objectType, Constraint existingValue, JsonSerializer serializer)
        {
            var jObject = (JObject) JObject.ReadFrom(reader);

            return new Constraint(jObject[Conditions]?.ToObject<IConstraintCondition[]>(serializer),
                                  jObject[Effects]?.ToObject<IConstraintEffect[]>(serializer),
                                  jObject[Links]?.ToObject<Link[]>(serializer));
        }


        public override void WriteJson(JsonWriter writer, Constraint value, JsonSerializer serializer)
        {
            writer.WriteStartObject();
            // The type field is written first, ahead of the arrays.
            ConverterHelper.AddJsonTypeField(writer, value.GetType());

            // Each element goes to the serializer as it is, and no type field is added for it
            // here.
            writer.WritePropertyName(Conditions);
            writer.WriteStartArray();
            foreach (var condition in value.Conditions)
            {
                serializer.Serialize(writer, condition);
            }
            writer.WriteEndArray();

            writer.WritePropertyName(Effects);
            writer.WriteStartArray();
            foreach (var effect in value.Effects)
            {
                serializer.Serialize(writer, effect);
            }
            writer.WriteEndArray();

            writer.WritePropertyName(Links);
            writer.WriteStartArray();
            foreach (var link in value.Links)
            {
                serializer.Serialize(writer, link);
            }
            writer.WriteEndArray();

            writer.WriteEndObject();
        }
    }
}

/*
 * Converts the weight-based vehicle conditions, each one a type field plus a single MaxWeight
 * property. Reading chooses the subclass from objectType through a constructor table, and writing
 * names the subclass from the value's runtime type.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Zennetia.Routing.Constraints;
using Zennetia.Routing.Internal.Json;

namespace Zennetia.Routing.Internal.Api.v0_1.Converters.Constraints.Conditions
{
    public class VehicleWeightConditionConverter : BaseConverter<VehicleWeightCondition>
    {
        /// <summary>
        /// Each entry builds one subclass from the decoded weight. For example, objectType
        /// GrossWeightCondition calls new GrossWeightCondition(weight). A subclass absent here
        /// makes the indexer below throw KeyNotFoundException.
        /// </summary>
        private readonly static Dictionary<Type, Func<Weight, VehicleWeightCondition>> Creators = new Dictionary<Type, Func<Weight, VehicleWeightCondition>>
        {
            {typeof(GrossWeightCondition), weight=>new GrossWeightCondition(weight)},
            {typeof(TandemAxleWeightCondition), weight=>new TandemAxleWeightCondition(weight)},
            {typeof(TridemAxleWeightCondition), weight=>new TridemAxleWeightCondition(weight)},
            {typeof(UnladenWeightCondition), weight=>new UnladenWeightCondition(weight)},
            {typeof(WeightPerAxleCondition), weight=>new WeightPerAxleCondition(weight)},
        };

        /// <summary>
        /// Every subclass uses the JSON name MaxWeight, the per-axle and unladen weights included,
        /// and WriteJson uses the same constant.
        /// </summary>
        private const string MaxWeight = "MaxWeight";
        public override VehicleWeightCondition ReadJson(JsonReader reader, Type objectType, VehicleWeightCondition existingValue, JsonSerializer serializer)
        {
            JObject obj = (JObject)JToken.ReadFrom(reader);
            ConverterHelper.ValidateRequiredProperties(objectType, obj, MaxWeight);
            return Creators[objectType]?.Invoke(obj[MaxWeight].ToObject<Weight>(serializer));
        }

        public override void WriteJson(JsonWriter writer, VehicleWeightCondition value, JsonSerializer serializer)
        {
            writer.WriteStartObject();
            ConverterHelper.AddJsonTypeField(writer, value.GetType());

            writer.WritePropertyName(MaxWeight);
            // Serializing through the serializer lets the converter registered for Weight fix the
            // shape, matching the ToObject<Weight> read.
            serializer.Serialize(writer, value.MaxWeight);

            writer.WriteEndObject();
        }
    }
}

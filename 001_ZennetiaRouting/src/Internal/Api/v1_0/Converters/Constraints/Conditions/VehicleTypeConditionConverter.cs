/*
 * Converts VehicleTypeCondition to and from a JSON object that has a "types" array of vehicle type
 * names after the condition name "VehicleType".
 */
using System;

using Zennetia.Routing.Constraints;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Zennetia.Routing.Internal.Api.v1_0.Converters.Constraints.Conditions;

public class VehicleTypeConditionConverter : BaseConditionConverter<VehicleTypeCondition>
{
    public override string ConditionName { get; } = "VehicleType";
    private const string TypesJsonName = "types";

    public override VehicleTypeCondition ReadJson( JsonReader reader, Type objectType, VehicleTypeCondition existingValue, JsonSerializer serializer )
    {
        var tokens = (JObject)JToken.ReadFrom( reader );
        // Unlike the other converters here, types is not validated as required. If it is absent,
        // the null-conditional passes null to the constructor instead of throwing.
        return new VehicleTypeCondition( tokens[ TypesJsonName ]?.ToObject<VehicleType[]>( serializer ) );
    }

    public override void WriteConditionSpecificJson( JsonWriter writer, VehicleTypeCondition value, JsonSerializer serializer )
    {
        writer.WritePropertyName( TypesJsonName );
        writer.WriteStartArray();

        foreach ( var type in value.VehicleTypes )
        {
            // Each type is written as its enum name text, so reading back relies on the serializer
            // accepting those names.
            writer.WriteValue( type.ToString() );
        }

        writer.WriteEndArray();
    }
}

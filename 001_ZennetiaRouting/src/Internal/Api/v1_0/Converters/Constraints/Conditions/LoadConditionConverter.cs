/*
 * Converts LoadCondition to and from a JSON object that carries a load type and a weight after the
 * condition name "Load".
 */
using System;

using Zennetia.Routing.Constraints;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Zennetia.Routing.Internal.Api.v1_0.Converters.Constraints.Conditions;

public class LoadConditionConverter : BaseConditionConverter<LoadCondition>
{
    public override string ConditionName { get; } = "Load";
    private const string TypeJsonName = "type";
    private const string WeightJsonName = "weight";

    public override LoadCondition ReadJson( JsonReader reader, Type objectType, LoadCondition existingValue, JsonSerializer serializer )
    {
        var tokens = (JObject)JToken.ReadFrom( reader );

        // Both type and weight must exist before either one is converted.
        ValidateRequiredProperties( tokens, TypeJsonName, WeightJsonName );

        var type = tokens[ TypeJsonName ].ToObject<LoadType>( serializer );
        var weight = tokens[ WeightJsonName ].ToObject<Weight>( serializer );

        return new LoadCondition( type, weight );
    }

    public override void WriteConditionSpecificJson( JsonWriter writer, LoadCondition value, JsonSerializer serializer )
    {
        writer.WritePropertyName( TypeJsonName );
        // The type is written as its enum name text. The weight is handed to the serializer, so
        // Weight's own conversion decides its nested shape when reading and writing.
        writer.WriteValue( value.LoadType.ToString() );

        writer.WritePropertyName( WeightJsonName );
        serializer.Serialize( writer, value.Weight );
    }
}

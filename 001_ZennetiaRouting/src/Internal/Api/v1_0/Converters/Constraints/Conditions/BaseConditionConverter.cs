/*
 * Writes each constraint condition as one JSON object that starts with a "condition" property
 * holding ConditionName, followed by the properties the subclass adds. It also supplies a type
 * inferer that recognises such objects by that same name.
 */
namespace Zennetia.Routing.Internal.Api.v1_0.Converters.Constraints.Conditions;

using Zennetia.Routing.Constraints;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public abstract class BaseConditionConverter<T> : TypeInfererConverter<T> where T : IConstraintCondition
{
    private const string ConditionJsonName = "condition";

    public override void WriteJson( JsonWriter writer, T value, JsonSerializer serializer )
    {
        writer.WriteStartObject();

        writer.WritePropertyName( ConditionJsonName );
        writer.WriteValue( ConditionName );

        WriteConditionSpecificJson( writer, value, serializer );

        writer.WriteEndObject();
    }

    public abstract void WriteConditionSpecificJson( JsonWriter writer, T value, JsonSerializer serializer );

    public override TypeInfererDelegate TypeInferer =>
        json =>
        {
            // The match uses ordinal string equality, so case must agree exactly. A missing or
            // differently named "condition" property makes the inferer reject the object.
            return json.TryGetValue( ConditionJsonName, out var token ) && (string)token == ConditionName;
        };

    public abstract string ConditionName { get; }
}

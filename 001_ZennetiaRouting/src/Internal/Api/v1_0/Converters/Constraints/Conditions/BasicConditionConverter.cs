/*
 * Handles conditions that carry no data beyond their name. Writing adds nothing after the
 * "condition" property, and reading builds a fresh instance from the supplied factory.
 */
using System;

using Zennetia.Routing.Constraints;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Zennetia.Routing.Internal.Api.v1_0.Converters.Constraints.Conditions;

public class BasicConditionConverter<T> : BaseConditionConverter<T> where T : IConstraintCondition
{
    public override string ConditionName { get; }

    private Func<T> Creator { get; }

    public BasicConditionConverter( string name, Func<T> creator )
    {
        ConditionName = name;
        Creator = creator;
    }

    public override T ReadJson( JsonReader reader, Type objectType, T? existingValue, JsonSerializer serializer )
    {
        // The token is read and discarded only so the reader moves past the whole object before
        // the factory result is returned.
        JToken.ReadFrom( reader );
        return Creator();
    }

    public override void WriteConditionSpecificJson( JsonWriter writer, T value, JsonSerializer serializer )
    {
    }
}

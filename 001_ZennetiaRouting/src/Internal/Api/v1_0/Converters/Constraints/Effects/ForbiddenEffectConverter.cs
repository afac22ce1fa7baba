/*
 * Handles the effect named "Forbidden", which has no data beyond the base class's "effect"
 * property, so writing adds nothing after that name.
 */
namespace Zennetia.Routing.Internal.Api.v1_0.Converters.Constraints.Effects
{
    using global::Newtonsoft.Json;
    using global::Newtonsoft.Json.Linq;
    using Zennetia.Routing.Constraints;

    public class ForbiddenEffectConverter : BaseEffectConverter<ForbiddenEffect>
    {
        public override string EffectName { get; } = "Forbidden";

        public override ForbiddenEffect ReadJson(JsonReader reader, System.Type objectType, ForbiddenEffect existingValue, JsonSerializer serializer)
        {
            // Loading the token moves the reader past the whole object, even though its contents
            // are not used to build the result.
            var json = (JObject)JToken.ReadFrom(reader);

            return new ForbiddenEffect();
        }

        public override void WriteEffectSpecificJson(JsonWriter writer, ForbiddenEffect value, JsonSerializer serializer)
        {
        }
    }
}

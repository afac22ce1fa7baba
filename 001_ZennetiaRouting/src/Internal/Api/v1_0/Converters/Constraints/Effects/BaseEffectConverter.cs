/*
 * Writes each constraint effect as one JSON object whose "effect" property holds the subclass's
 * EffectName, followed by whatever the subclass adds. The type inferer uses the same name, so a
 * JObject is matched to a subclass only when its "effect" value equals that subclass's EffectName.
 */
namespace Zennetia.Routing.Internal.Api.v1_0.Converters.Constraints.Effects
{
    using global::Newtonsoft.Json;
    using global::Newtonsoft.Json.Linq;
    using Zennetia.Routing.Constraints;

    public abstract class BaseEffectConverter<T> : TypeInfererConverter<T> where T : IConstraintEffect
    {
        private const string EffectJsonName = "effect";

        public override void WriteJson(JsonWriter writer, T value, JsonSerializer serializer)
        {
            writer.WriteStartObject();

            writer.WritePropertyName(EffectJsonName);
            writer.WriteValue(EffectName);

            // The subclass writes inside the object that is already open, after "effect", so it
            // must neither start nor end an object of its own.
            WriteEffectSpecificJson(writer, value, serializer);

            writer.WriteEndObject();
        }

        public override TypeInfererDelegate TypeInferer
        {
            get
            {
                // The comparison is an ordinal string equality, and a missing "effect" property
                // gives false.
                return (json) => { return json.TryGetValue(EffectJsonName, out var effectType) && (string)effectType == EffectName; };
            }
        }

        public abstract string EffectName { get; }

        public abstract void WriteEffectSpecificJson(JsonWriter writer, T value, JsonSerializer serializer);
    }
}

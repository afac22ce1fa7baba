namespace Zennetia.Routing.Internal.Api.v0_1
{
    using System;
    using System.Globalization;
    using Routing.Constraints;
    using Routing.Internal.Json;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;

    /// <summary>
    /// The path is written with its type field, so it reads back as the kind of path it was.
    /// </summary>
    public class DirectionsConverter : BaseConverter<Directions>
    {
        private const string Path = nameof(Directions.Path);
        private const string Instructions = nameof(Directions.Instructions);
        private const string Violations = nameof(Directions.Violations);
        private const string Culture = nameof(Directions.Culture);

        public override Directions ReadJson(JsonReader reader, Type objectType, Directions existingValue, JsonSerializer serializer)
        {
            var jObject = (JObject) JObject.ReadFrom(reader);
            // Path and Instructions are required. Violations and Culture may be absent.
            ConverterHelper.ValidateRequiredProperties(objectType, jObject, Path, Instructions);

            // The culture is rebuilt from its name with new CultureInfo, so a name it does not
            // know throws there.
            var culture = jObject[Culture] != null ? new CultureInfo((string) jObject[Culture]) : null;

            // The path is read as IPath, so the type field written below picks the concrete path.
            // Absent violations reach the constructor as null.
            return new Directions(jObject[Path].ToObject<IPath>(serializer),
                                  jObject[Violations]?.ToObject<Constraint[]>(serializer),
                                  jObject[Instructions].ToObject<DrivingAction[]>(serializer),
                                  culture);
        }


        public override void WriteJson(JsonWriter writer, Directions value, JsonSerializer serializer)
        {
            writer.WriteStartObject();

            writer.WritePropertyName(Path);
            ConverterHelper.SerialiseObjectWithTypeInformation(writer, serializer, value.Path);

            writer.WritePropertyName(Instructions);
            writer.WriteStartArray();
            foreach (var instruction in value.Instructions)
            {
                // Each action goes to the serializer with no type field added here.
                // DrivingActionConverter writes its own.
                serializer.Serialize(writer, instruction);
            }
            writer.WriteEndArray();

            writer.WritePropertyName(Violations);
            writer.WriteStartArray();
            foreach (var violation in value.Violations)
            {
                serializer.Serialize(writer, violation);
            }
            writer.WriteEndArray();

            if (value.Culture != null)
            {
                writer.WritePropertyName(Culture);
                writer.WriteValue(value.Culture.Name);
            }

            writer.WriteEndObject();
        }
    }
}

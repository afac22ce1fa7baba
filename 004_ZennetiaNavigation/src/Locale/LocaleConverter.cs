using System;
using Newtonsoft.Json;

namespace Zennetia.Navigation.Locale
{
    /// <summary>
    /// Reads and writes a LocaleType as the server names it: "en_US" or "en-US".
    /// </summary>
    public class LocaleConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType) => objectType == typeof(LocaleType);

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            var text = reader.Value?.ToString();
            return LocaleConvertor.LocaleToLocaleType(text, existingValue is LocaleType current ? current : LocaleType.en_US);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            writer.WriteValue(LocaleConvertor.LocaleTypeToLocale((LocaleType)value));
        }
    }

    /// <summary>Between LocaleType and the locale names ("en_US") of folders and servers.</summary>
    public static class LocaleConvertor
    {
        public static string LocaleTypeToLocale(LocaleType localeType) => localeType.ToString();

        /// <summary>The locale named ("en_US" or "en-US"), or the fallback when none matches.</summary>
        public static LocaleType LocaleToLocaleType(string locale, LocaleType fallback)
        {
            return Enum.TryParse((locale ?? string.Empty).Replace('-', '_'), true, out LocaleType result)
                   && Enum.IsDefined(typeof(LocaleType), result) ? result : fallback;
        }
    }
}

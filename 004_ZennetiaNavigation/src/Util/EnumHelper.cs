using System;
using System.ComponentModel;
using System.Reflection;
using Zennetia.Navigation.Locale;

namespace Zennetia.Navigation.Util
{
    /// <summary>
    /// An enum value's [Description], which for the app's enums is the translation key of the
    /// value's display text.
    /// </summary>
    public static class EnumHelper
    {
        /// <summary>
        /// The value's description; a value without one gives its name, or null when
        /// useNameWhenMissing is false.
        /// </summary>
        public static string GetDescription<T>(this T value, bool useNameWhenMissing = true)
        {
            var name = value.ToString();
            var field = value.GetType().GetField(name);
            var description = field?.GetCustomAttribute<DescriptionAttribute>()?.Description;
            return description ?? (useNameWhenMissing ? name : null);
        }

        /// <summary>The display text of the value in the translator's language.</summary>
        public static string TranslateDescription<T>(T value, ITranslator translator)
        {
            return translator.Translate(GetDescription(value, true));
        }
    }
}

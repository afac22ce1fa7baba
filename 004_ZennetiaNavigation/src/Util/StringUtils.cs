/*
 * String extensions for display text and templates: spacing out camel case, appending a suffix
 * only once, taking the last dotted name, truncating with an ellipsis, and replacing {key} tokens
 * from a dictionary, optionally passing each value through a platform-aware processor first.
 */
using LanguageExt;
using System;
using System.Collections.Immutable;
using System.Linq;
using System.Text.RegularExpressions;

namespace Zennetia.Navigation.Util
{
    public static class StringUtils
    {
        public static string CamelCaseToDisplayString(this string aString)
        {
            // \B keeps the first letter from getting a space, so "RouteTraceId" becomes "Route
            // Trace Id".
            return Regex.Replace(aString, @"(\B[A-Z])", @" $1");
        }

        public static string AppendIfMissing(this string aString, string toAppend)
        {
            if (aString == null)
                return null;

            if (aString.EndsWith(toAppend, StringComparison.Ordinal))
                return aString;

            
            return aString += toAppend;
        }

        public static string LastFQNComponent(this string aString)
        {
            return aString.Split('.').Last();
        }

        public static string TruncateWithElipses(this string value, int maxLength)
        {
            if (String.IsNullOrEmpty(value))
                return value;

            // A truncated result is exactly maxLength long, so "Navigation" with 7 gives
            // "Navi..."; a maxLength below 3 makes Substring throw for longer values.
            return value.Length <= maxLength ? value : value.Substring(0, maxLength - 3) + "...";
        }

        public static string ReplaceTokens(this string aString, ImmutableDictionary<string, string> parameters)
        {
            // Keys are replaced one at a time in dictionary order, so a value holding another
            // {key} may be replaced again by a later key; null parameters leave the string
            // unchanged.
            parameters?.ToList()?.ForEach(kvp =>
            {
                var token = "{" + kvp.Key + "}";
                var value = kvp.Value;
                aString = aString.Replace(token, value);
            });

            return aString;
        }

        public static string ProcessAndReplaceTokens(this string aString, ImmutableDictionary<string, string> parameters, PlatformType platformType, Option<Func<string, PlatformType, string>> processor)
        {
            parameters?.ToList()?.ForEach(kvp =>
            {
                var token = "{" + kvp.Key + "}";
                // With no processor the raw value is used.
                var value = processor.Some(v => v(kvp.Value, platformType)).None(() => kvp.Value);
                aString = aString.Replace(token, value);
            });

            return aString;
        }
    }
}

/*
 * Walks a dotted path through an object graph by reflection, resolving each segment as a public
 * property, then a field, then a parameterless method, in that order. After each step a
 * LanguageExt optional wrapper is unwrapped, so the next segment is looked up on the contained
 * value.
 */
using LanguageExt;
using System;
using System.Reflection;

namespace Zennetia.Navigation.Util
{
    public class ObjectUtils
    {
        public static Option<object> GetDeepPropertyValue(object instance, string path)
        {
            var fields = path.Split('.');

            var type = instance.GetType();

            foreach (var fieldName in fields)
            {
                var propetyInfo = type.GetProperty(fieldName);

                if (propetyInfo != null)
                {
                    instance = propetyInfo.GetValue(instance, null);
                    (instance, type) = GetUnderlyingOptionalInstanceInfo(instance);
                    continue;
                }

                var fieldInfo = type.GetField(fieldName);

                if (fieldInfo != null)
                {
                    instance = fieldInfo.GetValue(instance);
                    (instance, type) = GetUnderlyingOptionalInstanceInfo(instance);
                    continue;
                }

                var methodInfo = type.GetMethod(fieldName);

                if (methodInfo != null)
                {
                    // GetMethod matches by name only, and Invoke passes no arguments.
                    instance = methodInfo.Invoke(instance, Array.Empty<object>());
                    (instance, type) = GetUnderlyingOptionalInstanceInfo(instance);
                    continue;
                }

                // A segment that matches no member gives None for the whole path.
                return default;
            }

            return instance;
        }

        internal static (object instance, Type type) GetUnderlyingOptionalInstanceInfo(object anObj)
        {
            // A None optional becomes null, so the returned type is null as well.
            var underlyingObject = anObj is IOptional opt
                ? opt.MatchUntyped(x => x, () => default)
                : anObj;

            return (underlyingObject, underlyingObject?.GetType());
        }
    }
}

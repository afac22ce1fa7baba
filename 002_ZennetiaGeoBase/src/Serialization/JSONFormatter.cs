/*
 * Keeps a static registry from JSON type names to types implementing IJSONSerializable, filled by
 * a reflection scan of every loaded assembly on first use of the class. Serialize turns the
 * library's JSONObject tree into the Nii JSON model; it expands each IJSONSerializable value
 * through ToJSON into an object tagged "__n" with its JSONName, and it rejects circular
 * references. Deserialize parses text, looks up the "__n" tag, creates the registered type through
 * its parameterless constructor and calls FromJSON. A failed lookup triggers at most one rescan of
 * the app domain for the life of the process.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

using Zennetia.GeoBase.Diagnostics;
using Zennetia.GeoBase.Exceptions;
using ZennetiaJSON = Zennetia.GeoBase.Nii.JSON;


namespace Zennetia.GeoBase.Serialization
{
    /// <summary>
    /// Formats IJSONSerializable objects to a JSON string. NOT THREADSAFE!!
    /// </summary>
    public static class JSONFormatter
    {
        private static readonly string _prefix = "__";
        private static readonly string _JSONNameTag = "__n";
        /// <summary>
        /// Maps each JSONName to its type; a later registration under the same name replaces the
        /// earlier one.
        /// </summary>
        private static Dictionary<string, Type> _jsonSerializableTypes = new Dictionary<string, Type>();
        /// <summary>
        /// Set by the first failed lookup and never cleared, which limits CreateInstance to a
        /// single rescan.
        /// </summary>
        private static bool _assemblyReloaded = false;
        private static object _padlock = new object();
        /// <summary>
        /// True when types of the executing assembly itself failed to load; this selects a
        /// different error message in CreateInstance.
        /// </summary>
        private static bool _incorrectlyLoaded = false;

        static JSONFormatter()
        {
            RegisterTypesInCurrentAppDomain();
        }

        /// <summary>
        /// Assemblies loaded after this scan are seen only through the rescan in CreateInstance or
        /// a direct call to RegisterIJSONSerializableTypes.
        /// </summary>
        private static void RegisterTypesInCurrentAppDomain()
        {
            _incorrectlyLoaded = false;
            Log.Debug("Registering IJSONSerializable types.");
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                RegisterIJSONSerializableTypes(assembly);
            }
            var loadedTypes = new List<string>();
            foreach (var type in _jsonSerializableTypes.Values)
            {
                loadedTypes.Add(type.Name);
            }
            Log.Debug("IJSONSerialiazable types registered: {0}.", string.Join(", ", loadedTypes.ToArray()));
        }

        /// <summary>
        /// Types that fail to load come back as null in loadException.Types and are skipped, so the
        /// rest of a partly loaded assembly still registers. A type qualifies only if it implements
        /// IJSONSerializable and has a public parameterless constructor. One instance is created
        /// just to read JSONName, so that constructor runs during the scan.
        /// </summary>
        internal static void RegisterIJSONSerializableTypes(Assembly assembly)
        {
            Type[] types;
            try
            {
                types = assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException loadException)
            {
                Log.Error("Failed to load assembly {0}, when registering IJSONSerializble types.\nError message: {1}", assembly.FullName, loadException.Message);
                if (assembly == Assembly.GetExecutingAssembly())
                {
                    _incorrectlyLoaded = true;
                    Log.Error("Ensure the IIS app pool is running with the correct .NET framework version.");
                }
                foreach (var exception in loadException.LoaderExceptions)
                {
                    Log.LogException(exception, "Loader Exception");
                }
                types = loadException.Types;
            }


            foreach (var type in types)
            {
                if (type == null || !ArrayUtils.Contains<Type>(type.GetInterfaces(), typeof(IJSONSerializable)))
                    continue;
                if (type.GetConstructor(System.Type.EmptyTypes) == null)
                    continue;

                var instance = (IJSONSerializable)Activator.CreateInstance(type);
                lock (_padlock)
                {
                    if (_jsonSerializableTypes.ContainsKey(instance.JSONName))
                        Log.Debug("Overridden existing IJSONSerializable type with JSON name: {0}", instance.JSONName);

                    // The executing assembly may register names that start with the reserved
                    // prefix. Any other assembly doing so throws, which stops the whole scan;
                    // inside the static constructor this surfaces as TypeInitializationException.
                    if (assembly == Assembly.GetExecutingAssembly())
                        _jsonSerializableTypes[instance.JSONName] = type;
                    else if (!instance.JSONName.StartsWith(_prefix))
                        _jsonSerializableTypes[instance.JSONName] = type;
                    else
                        throw new InvalidOperationException("Cannot register a JSONName beginning with the reserved prefix \"" + _prefix + "\".");
                }
            }
        }

        /// <summary>
        /// T must be assignable from the registered type; otherwise the cast in TryCreateInstance
        /// throws InvalidCastException.
        /// </summary>
        public static T Deserialize<T>(string jsonString) where T : IJSONSerializable
        {
            var nativeJSON = new ZennetiaJSON.JSONObject(jsonString);
            var geoBaseJSON = new JSONObject(nativeJSON);
            return CreateInstance<T>(geoBaseJSON);
        }

        /// <summary>
        /// Serializes a JSONObject into a standard JSON string
        /// </summary>
        public static string Serialize(JSONObject jsonObject)
        {
            // A plain JSONObject gets no "__n" tag and its top-level keys are not checked; only
            // nested IJSONSerializable values are tagged.
            var niiObject = ConvertToStandardJSON(jsonObject);
            return niiObject.ToString();
        }

        /// <summary>
        /// Calls the ToJSON method on a IJSONSerializable object and serializes the returned JSONObject.
        /// </summary>
        /// <param name="serializableObject">An instance of the IJSONSerializable you want serialized.</param>
        /// <returns>A string of JSON text that represents the serializableObject.</returns>
        public static string Serialize(IJSONSerializable serializableObject)
        {
            // The key check runs before the tag is added, because "__n" itself starts with the
            // reserved prefix. The tag is written into the object that ToJSON returned.
            var geoBaseJSON = serializableObject.ToJSON();
            CheckValidJSONNames(geoBaseJSON);
            geoBaseJSON[_JSONNameTag] = serializableObject.JSONName;
            var niiObject = ConvertToStandardJSON(geoBaseJSON);
            return niiObject.ToString();
        }

        /// <summary>
        /// Tries the registry first, then one rescan of all assemblies if none has happened yet.
        /// Failing both, it throws UnknownJSONTypeException, reporting a load failure of this
        /// assembly in preference to the unknown name.
        /// </summary>
        internal static T CreateInstance<T>(JSONObject geoBaseJSON)
        {
            T instance;
            if (TryCreateInstance(geoBaseJSON, out instance))
            {
                return instance;
            }
            else if (!_assemblyReloaded)
            {
                _assemblyReloaded = true;
                Log.Debug("Re-Registering IJSONSerializableTypes");
                RegisterTypesInCurrentAppDomain();
                if (TryCreateInstance(geoBaseJSON, out instance))
                {
                    return instance;
                }
            }
            string typeName = geoBaseJSON.Get(_JSONNameTag, "TypeNameTagNotFound");
            if (_incorrectlyLoaded)
                throw new UnknownJSONTypeException("The geobase.net assembly was not correctly loaded, ensure IIS is using the correct .NET Framework version.");
            throw new UnknownJSONTypeException(string.Format("The typename {0} is not IJSONSerializable.", typeName));
        }

        private static bool TryCreateInstance<T>(JSONObject geoBaseJSON, out T result)
        {
            var typeName = geoBaseJSON.Get(_JSONNameTag, String.Empty);
            // A missing or empty tag, or an unregistered name, returns false with default(T).
            if (!String.IsNullOrEmpty(typeName) && _jsonSerializableTypes.ContainsKey(typeName))
            {
                var type = _jsonSerializableTypes[typeName];
                var instance = (T)Activator.CreateInstance(type);
                ((IJSONSerializable)instance).FromJSON(geoBaseJSON);
                result = instance;
                return true;
            }
            result = default(T);
            return false;
        }

        private static void CheckValidJSONNames(JSONObject jsonObject)
        {
            foreach (string key in jsonObject.Keys)
            {
                if (key.StartsWith(_prefix))
                    throw new InvalidJSONNameException("JSON names starting with \"" + _prefix + "\" are reserved.");
            }
        }

        private static ZennetiaJSON.JSONObject ConvertToStandardJSON(JSONObject jsonObject)
        {
            var parentSerializations = new Set<object>();
            return ConvertToStandardJSON(parentSerializations, jsonObject);
        }

        /// <summary>
        /// parentSerializations holds the non-null values on the path from the root, not everything
        /// visited. One object may therefore appear under two sibling keys, while an object nested
        /// inside itself throws CircularReferenceException. Each key gets its own copy of the set,
        /// so siblings never see each other. Only the IJSONSerializable branch passes the extended
        /// copy down; nested JSONObject and JSONArray values receive the parent's set.
        /// </summary>
        private static ZennetiaJSON.JSONObject ConvertToStandardJSON(Set<object> parentSerializations, JSONObject jsonObject)
        {
            var niiObject = new ZennetiaJSON.JSONObject();
            foreach (var item in jsonObject.Keys)
            {
                object val = jsonObject[item];
                if (val != null && parentSerializations.Contains(val))
                    throw new CircularReferenceException("JSONObject contains circular references. This is not allowed.");
                var newParentSerializations = new Set<object>(parentSerializations);
                if (val != null)
                    newParentSerializations.Add(val);

                if (val is IJSONSerializable)
                {
                    var serializableObject = val as IJSONSerializable;
                    var geoBaseJSON = serializableObject.ToJSON();
                    CheckValidJSONNames(geoBaseJSON);
                    geoBaseJSON[_JSONNameTag] = serializableObject.JSONName;
                    val = ConvertToStandardJSON(newParentSerializations, geoBaseJSON);
                }
                else if (val is JSONObject)
                {
                    val = ConvertToStandardJSON(parentSerializations, val as JSONObject);
                }
                else if (val is JSONArray)
                {
                    val = ConvertToNiiArray(parentSerializations, val as JSONArray);
                }
                niiObject[item] = val;
            }
            return new ZennetiaJSON.JSONObject(niiObject.getDictionary());
        }

        /// <summary>
        /// Applies the same rules to array elements. The circular check runs only for
        /// IJSONSerializable elements, and other values, including null, are put unchanged.
        /// </summary>
        private static ZennetiaJSON.JSONArray ConvertToNiiArray(Set<object> parentSerializations, JSONArray array)
        {
            var niiArray = new ZennetiaJSON.JSONArray();
            foreach (var obj in array)
            {
                var newObj = obj;
                if (newObj is IJSONSerializable)
                {
                    if (parentSerializations.Contains(newObj))
                        throw new CircularReferenceException("JSONObject contains circular references. This is not allowed.");
                    var serializableObject = newObj as IJSONSerializable;
                    var geoBaseJSON = serializableObject.ToJSON();
                    CheckValidJSONNames(geoBaseJSON);
                    geoBaseJSON[_JSONNameTag] = serializableObject.JSONName;
                    var newParentSerializations = new Set<object>(parentSerializations);
                    newParentSerializations.Add(newObj);
                    newObj = ConvertToStandardJSON(newParentSerializations, geoBaseJSON);
                }
                else if (newObj is JSONObject)
                    newObj = ConvertToStandardJSON(parentSerializations, newObj as JSONObject);
                else if (newObj is JSONArray)
                    newObj = ConvertToNiiArray(parentSerializations, newObj as JSONArray);
                niiArray.put(newObj);
            }
            return niiArray;
        }
    }
}

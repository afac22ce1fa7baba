using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Zennetia.Navigation.Settings;

namespace Zennetia.Navigation
{
    /// <summary>
    /// The app's key-value preference store, under the key names of Keys. A key never set reads
    /// its value from Defaults. Every change is written at once to the store file in the folder
    /// given to Initialize, so values are there after a restart.
    /// </summary>
    public class Preferences : Keys
    {
        const string FileName = "preferences.json";
        static readonly object _lock = new object();
        static Dictionary<string, JToken> _values = new Dictionary<string, JToken>();
        static string _path;

        /// <summary>Raised with the key after each change.</summary>
        public static event Action<string> OnPreferencesChanged;

        /// <summary>Loads the store kept in the folder (none yet: empty).</summary>
        public static void Initialize(string folder)
        {
            lock (_lock)
            {
                _path = Path.Combine(folder, FileName);
                _values = File.Exists(_path)
                    ? JsonConvert.DeserializeObject<Dictionary<string, JToken>>(File.ReadAllText(_path)) ?? new Dictionary<string, JToken>()
                    : new Dictionary<string, JToken>();
            }
        }

        public static T Get<T>(string key)
        {
            return TryGet(key, out T value) ? value : Defaults.Get<T>(key);
        }

        public static T Get<T>(string key, T defaultValue)
        {
            return TryGet(key, out T value) ? value : defaultValue;
        }

        static bool TryGet<T>(string key, out T value)
        {
            JToken token;
            lock (_lock)
            {
                if (!_values.TryGetValue(key, out token))
                {
                    value = default(T);
                    return false;
                }
            }
            value = token.Type == JTokenType.Null ? default(T) : token.ToObject<T>();
            return true;
        }

        public static void Set<T>(string key, T value)
        {
            lock (_lock)
            {
                _values[key] = value == null ? JValue.CreateNull() : JToken.FromObject(value);
                Save();
            }
            OnPreferencesChanged?.Invoke(key);
        }

        public static void Remove(string key)
        {
            bool removed;
            lock (_lock)
            {
                removed = _values.Remove(key);
                if (removed) Save();
            }
            if (removed) OnPreferencesChanged?.Invoke(key);
        }

        /// <summary>Drops every stored value, so each key reads its default again.</summary>
        public static void ResetDefaults()
        {
            List<string> keys;
            lock (_lock)
            {
                keys = _values.Keys.ToList();
                _values.Clear();
                Save();
            }
            foreach (var key in keys) OnPreferencesChanged?.Invoke(key);
        }

        static void Save()
        {
            if (_path == null) return;
            var temp = _path + ".tmp";
            File.WriteAllText(temp, JsonConvert.SerializeObject(_values, Formatting.Indented));
            File.Move(temp, _path, true);
        }
    }
}

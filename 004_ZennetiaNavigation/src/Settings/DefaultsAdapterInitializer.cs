using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json.Linq;
using Zennetia.Navigation.Logging;

namespace Zennetia.Navigation.Settings
{
    /// <summary>
    /// Lets a fleet overlay the app's defaults: a JSON object in the config folder's
    /// defaults.json maps key names (full, or short after "settings.") to values, each converted
    /// to the type of the default it replaces. Unknown keys are logged and skipped.
    /// </summary>
    public class DefaultsAdapterInitializer
    {
        public const string ConfigFileName = "defaults.json";

        Dictionary<string, object> _defaults;
        string _folder;

        public DefaultsAdapterInitializer InitializeDefaultsAdapter(Dictionary<string, object> defaults, string folder)
        {
            _defaults = defaults;
            _folder = folder;
            return this;
        }

        public void UpdateDefaultsFromConfigFile()
        {
            var path = Path.Combine(_folder ?? string.Empty, ConfigFileName);
            if (!File.Exists(path)) return;
            foreach (var entry in JObject.Parse(File.ReadAllText(path)))
            {
                var key = _defaults.ContainsKey(entry.Key) ? entry.Key : Keys.GetKeyValue(entry.Key);
                if (!_defaults.TryGetValue(key, out var current))
                {
                    Logger.Log($"Config file {path}: unknown setting '{entry.Key}'.");
                    continue;
                }
                _defaults[key] = entry.Value.ToObject(current.GetType());
            }
        }
    }
}

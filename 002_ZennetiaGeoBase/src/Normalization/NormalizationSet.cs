/*
 * Groups the names of one place by culture. The accent-stripped default name seeds a per-culture
 * map of Normalization entries, and each later name is routed into that map by its culture. The
 * first name seen for a culture becomes that culture's default, and later names for the same
 * culture become aliases of it. Queries can then get a culture's default, list every name other
 * than the overall default, or match a name against its culture's default.
 */
using System.Collections.Generic;
using Zennetia.GeoBase.Internal;

namespace Zennetia.GeoBase.Normalization
{
    [Unobfuscated]
    class NormalizationSet
    {
        readonly CultureString _default;
        readonly Dictionary<string, Normalization> _normalizations;

        public NormalizationSet(string defaultName)
            : this(new CultureString(defaultName))
        {
        }

        public NormalizationSet(CultureString defaultName)
            : this(defaultName, null)
        {
        }

        public NormalizationSet(string defaultName, IEnumerable<string> aliases)
            : this(new CultureString(defaultName), aliases)
        {
        }

        public NormalizationSet(CultureString defaultName, IEnumerable<string> aliases)
        {
            // Accented characters in the default name are replaced through the ref call before it
            // is stored; alias strings are kept as given.
            var name = defaultName.Name;
            StringUtil.ReplaceAccentedChars(ref name);
            _default = new CultureString(name, defaultName.Culture);

            // The map must exist and _default must be set before AddNormalization runs, because
            // AddAlias reads both.
            _normalizations = new Dictionary<string, Normalization>();

            AddNormalization(new Normalization(_default));

            if (aliases != null)
                foreach (var alias in aliases)
                    AddAlias(alias);
        }

        public CultureString Default { get { return _default; } }

        public IEnumerable<Normalization> Normalizations
        {
            get { return _normalizations.Values; }
        }

        /// <summary>
        /// Gets the default name for a particular culture.
        /// </summary>
        public CultureString GetDefault(string culture)
        {
            Normalization normalization;
            // A culture with no entry falls back to the overall default instead of failing.
            if (_normalizations.TryGetValue(culture, out normalization))
                return normalization.Default;
            return _default;
        }

        public Set<CultureString> Aliases
        {
            get
            {
                Set<CultureString> aliases = new Set<CultureString>();

                foreach (var normalization in _normalizations.Values)
                {
                    // Comparing with _default leaves the overall default out wherever it appears,
                    // while every other culture's default and aliases are collected.
                    if (_default != normalization.Default)
                        aliases.Add(normalization.Default);

                    foreach (var alias in normalization.Aliases)
                        if (_default != alias)
                            aliases.Add(alias);
                }

                return aliases;
            }
        }

        public void AddAlias(string alias)
        {
            // A plain string takes the default name's culture, so it joins the default culture's
            // entry.
            AddAlias(new CultureString(alias, _default.Culture));
        }

        public void AddAlias(CultureString alias)
        {
            Normalization normalization;
            // Example: with a default in "en", a first "de" alias creates a "de" entry with itself
            // as default; a second "de" alias is then added to that entry by name only.
            if (!_normalizations.TryGetValue(alias.Culture, out normalization))
                _normalizations[alias.Culture] = new Normalization(alias);
            else
                normalization.AddAlias(alias.Name);
        }

        public void AddNormalization(Normalization normalization)
        {
            // The passed Normalization object is not stored; each of its names is routed on its
            // own culture.
            AddAlias(normalization.Default);
            foreach (var alias in normalization.Aliases)
                AddAlias(alias);
        }

        public bool ContainsCulture(string key)
        {
            return _normalizations.ContainsKey(key);
        }

        public bool TryGetNormalization(CultureString key, out Normalization result)
        {
            // This is true only when the culture exists and the key equals that culture's default;
            // an alias returns false even though result is set.
            return _normalizations.TryGetValue(key.Culture, out result) && result.Default == key;
        }

        public override string ToString()
        {
            return _default.ToString();
        }
    }
}

/*
 * Formats address data into single-line and multi-line strings from an XML configuration of format
 * groups, unit name groups and country definitions. Subclasses fill _orderedFields through
 * InitFields, which gives each field a composite-format index. Loading then turns the field names
 * in each pattern into placeholders such as "{3}" and stores the results per client version, with
 * the newest set in _currentAddressFormats. Formatting looks a format up by culture (trimmed to
 * the text after a hyphen) or by country, falls back to en-US, may insert the most specific region
 * an address has, and fills the placeholders from the address values. ConvertPatternToFormatString
 * reads _fields, so InitFields must have run before any pattern is converted.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using Zennetia.GeoBase.Exceptions;
using Zennetia.GeoBase.Util;

namespace Zennetia.GeoBase.Addresses
{
    abstract class InnerAddressFormatter : IAddressFormatter
    {
        /// <summary>
        /// Upper bound given to the current formats. Any ordinary client version compares below it,
        /// so after sorting the current entry sits last and catches every version that no fallback
        /// covers.
        /// </summary>
        const string MaxVersion = "9999.9999.9999.9999";
        const string DefaultCulture = "en-US";

        /// <summary>
        /// One entry per version boundary, sorted ascending by BeforeVersion in LoadVersions; an
        /// entry applies to clients whose version is below its BeforeVersion. It includes a copy of
        /// _currentAddressFormats whose dictionaries are the same instances.
        /// </summary>
        protected List<VersionedAddressFormatData> _versionedAddressFormats = new List<VersionedAddressFormatData>();

        // defaults to a version range that is infinite until formats are loaded.
        protected VersionedAddressFormatData _currentAddressFormats = new VersionedAddressFormatData(new Version(MaxVersion));
        // cache XML for fallback use
        private List<VersionedXml> _fallbacks = new List<VersionedXml>();

        /// <summary>
        /// Keyed by field; FormatIndex is the number used in "{n}" placeholders and also the slot
        /// in the value array built by GetFieldStringsToMatchFormat.
        /// </summary>
        protected Dictionary<AddressField, AddressFormatField> _fields = new Dictionary<AddressField, AddressFormatField>();
        // Order must be maintained for formatting code to print.
        protected List<AddressField> _orderedFields = new List<AddressField>();

        protected InnerAddressFormatter() { }

        /// <summary>
        /// InitOrderedFields must run first because InitFormatFields derives each index from the
        /// field's position in _orderedFields.
        /// </summary>
        protected void InitFields()
        {
            InitOrderedFields();
            InitFormatFields();
        }

        protected abstract void InitOrderedFields();

        private void InitFormatFields()
        {
            for (int i = 0; i < _orderedFields.Count; i++)
            {
                // The index is the list position, so the value array that
                // GetFieldStringsToMatchFormat builds in the same order lines up with the
                // placeholders.
                _fields[_orderedFields[i]] = GetAddressFormatField(_orderedFields[i], i);
            }
        }

        private AddressFormatField GetAddressFormatField(AddressField field, int formatIndex)
        {
            // State and Region are both stored as AddressField.State with the name "State", so the
            // value shown in either slot comes from GetValue for State. If an entry already exists
            // for the same key, its FormatIndex is kept, so both share one placeholder.
            if (field == AddressField.State || field == AddressField.Region)
            {
                var realStateField = field == AddressField.Region ?
                                        AddressField.Region :
                                        AddressField.State;
                if (_fields.ContainsKey(realStateField))
                {
                    formatIndex = _fields[realStateField].FormatIndex;
                }
                field = AddressField.State;
            }
            return new AddressFormatField(field, field.ToString(), formatIndex);
        }

        public abstract IEnumerable<string> GetLines(IAddressData address, string cultureName);
        public abstract IEnumerable<string> GetLinesWithCountry(IAddressData address, string cultureName);
        public abstract IDictionary<string, string> GetLabelNames(string cultureName);
        protected abstract void LoadFormatGroups(XmlDocument document);
        protected abstract void LoadCountryDefinitions(XmlDocument document);
        /// <summary>
        /// Called by GetDisplayStringForField with the AddressField stored in _fields, which is not
        /// always the field that was asked for.
        /// </summary>
        protected abstract string GetValue(IAddressData data, AddressField field);

        #region Format Creation

        /// <summary>
        /// Ordered from finest to coarsest. The region helpers rely on this order and treat a
        /// higher index as a coarser level.
        /// </summary>
        private static readonly AddressField[] __regionLevels =
        {
            AddressField.Suburb,
            AddressField.City,
            AddressField.County,
            AddressField.State,
            AddressField.Country
        };

        /// <summary>
        /// These lookups read only the newest formats; older version entries are reached only
        /// through GetFormatGroups and GetUnitNameGroups.
        /// </summary>
        internal Dictionary<string, AddressFormatGroup> FormatGroupByCulture
        {
            get { return _currentAddressFormats.FormatGroupByCulture; }
        }
        internal Dictionary<string, AddressFormatGroup> FormatGroupByCountry
        {
            get { return _currentAddressFormats.FormatGroupByCountry; }
        }
        protected Dictionary<string, AddressFormatGroup> FormatGroups
        {
            get { return _currentAddressFormats.FormatGroups; }
        }

        protected Dictionary<string, UnitNameGroup> UnitNameByCulture
        {
            get { return _currentAddressFormats.UnitNameByCulture; }
        }
        protected Dictionary<string, UnitNameGroup> UnitNameByCountry
        {
            get { return _currentAddressFormats.UnitNameByCountry; }
        }
        protected Dictionary<string, UnitNameGroup> UnitNameGroups
        {
            get { return _currentAddressFormats.UnitNameGroups; }
        }

        /// <summary>
        /// An empty cultureName selects lookup by the address's country; otherwise the culture and
        /// its trimmed forms are tried. If that path finds nothing, en-US is tried before giving
        /// up.
        /// </summary>
        private bool TryGetAddressFormat(IAddressData address, string cultureName, AddressFormatType addressType,
            out AddressFormat format, out UnitNameGroup localizedUnitTypes)
        {
            bool formatFound = cultureName != string.Empty
                ? TryGetAddressFormat(cultureName, addressType, out format, out localizedUnitTypes)
                : TryGetAddressFormat(address.Country, addressType, out format, out localizedUnitTypes);
            if (!formatFound)
            {
                formatFound = TryGetAddressFormat(DefaultCulture, addressType, out format, out localizedUnitTypes);
            }

            // For a structured address with no street names and no building, the format is widened
            // to show the most specific region the address has, unless ForceDefaultAddressFormat
            // is set on a StructuredAddressData.
            var structuredAddress = address as IStructuredAddressData;
            if (formatFound && structuredAddress != null)
            {
                // A null StreetNames array is treated like an empty one.
                var names = structuredAddress.StreetNames ?? new string[0];
                if (ArrayUtils.All(names, string.IsNullOrEmpty) && string.IsNullOrEmpty(structuredAddress.Building))
                {
                    var structuredAddressData = structuredAddress as StructuredAddressData;
                    if (structuredAddressData == null || !structuredAddressData.ForceDefaultAddressFormat)
                    {
                        format = FormatWithMostSpecificRegionIncluded(address, format);
                    }
                }
            }

            return formatFound;
        }

        /// <summary>
        /// Tries the exact culture key, then recursively the part after the first hyphen. For
        /// example, "en-US" is tried as "en-US" and then as "US"; "US" has no hyphen, so the search
        /// stops with false.
        /// </summary>
        protected bool TryGetAddressFormat(string culture, AddressFormatType addressFormat, out AddressFormat format,
            out UnitNameGroup localizedUnitTypes)
        {
            if (TryGetFormatAndUnits(culture, addressFormat, out format, out localizedUnitTypes))
            {
                return true;
            }
            string trimmedCulture;
            if (TryTrimCulture(culture, out trimmedCulture))
            {
                return TryGetAddressFormat(trimmedCulture, addressFormat, out format, out localizedUnitTypes);
            }
            return false;
        }

        private bool TryGetFormatAndUnits(string culture, AddressFormatType addressFormat, out AddressFormat format,
            out UnitNameGroup localizedUnitTypes)
        {
            AddressFormatGroup formatGroup;
            // Both a format group and a unit name group must be registered for the key. A key with
            // only one of them counts as not found, and both outputs are null.
            if (FormatGroupByCulture.TryGetValue(culture, out formatGroup) &&
                UnitNameByCulture.TryGetValue(culture, out localizedUnitTypes))
            {
                format = formatGroup[addressFormat];
                return true;
            }
            format = null;
            localizedUnitTypes = null;
            return false;
        }

        protected bool TryGetAddressFormat(Country country, AddressFormatType addressFormat, out AddressFormat format,
            out UnitNameGroup localizedUnitTypes)
        {
            AddressFormatGroup formatGroup;
            // The format map is keyed through CountryToString.QuickToString and the unit map
            // through the enum name. ProcessCountryNode stores both under the country node's name
            // attribute, so both keys have to match that text.
            if (FormatGroupByCountry.TryGetValue(CountryToString.QuickToString(country), out formatGroup) &&
                UnitNameByCountry.TryGetValue(country.ToString(), out localizedUnitTypes))
            {
                format = formatGroup[addressFormat];
                return true;
            }
            format = null;
            localizedUnitTypes = null;
            return false;
        }

        /// <summary>
        /// Unlike the format lookup, this ends with the en-US unit names: "fr-CA" tries "fr-CA",
        /// then "CA", then en-US.
        /// </summary>
        private bool TryGetUnits(string culture, out UnitNameGroup localizedUnitTypes)
        {
            if (UnitNameByCulture.TryGetValue(culture, out localizedUnitTypes))
            {
                return true;
            }
            string trimmedCulture;
            if (TryTrimCulture(culture, out trimmedCulture))
            {
                return TryGetUnits(trimmedCulture, out localizedUnitTypes);
            }
            return UnitNameByCulture.TryGetValue(DefaultCulture, out localizedUnitTypes);
        }

        /// <summary>
        /// Gives the text after the first hyphen only when the hyphen is neither the first nor the
        /// last character. "zh-Hant-TW" gives "Hant-TW", while "-US" and "en-" give false.
        /// </summary>
        private bool TryTrimCulture(string culture, out string trimmedCulture)
        {
            var indexOfHyphen = culture.IndexOf('-');
            if (indexOfHyphen > 0 && indexOfHyphen + 1 < culture.Length)
            {
                trimmedCulture = culture.Substring(indexOfHyphen + 1);
                return true;
            }
            trimmedCulture = string.Empty;
            return false;
        }

        private bool TryGetUnits(Country country, out UnitNameGroup localizedUnitTypes)
        {
            if (UnitNameByCountry.TryGetValue(country.ToString(), out localizedUnitTypes))
            {
                return true;
            }
            return UnitNameByCulture.TryGetValue(DefaultCulture, out localizedUnitTypes);
        }

        /// <summary>
        /// When the address has a region value whose field the format does not show, returns a copy
        /// of the format with that field added; otherwise returns the format unchanged.
        /// </summary>
        private AddressFormat FormatWithMostSpecificRegionIncluded(IAddressData address, AddressFormat format)
        {
            var regionIndex = GetMostSpecificRegionFieldIndex(address);
            if (regionIndex >= 0 && !FormatHasField(format, __regionLevels[regionIndex]))
            {
                return GetModifiedFormatWithRegion(regionIndex, format);
            }
            return format;
        }

        /// <summary>
        /// Returns the __regionLevels index of the finest level with a non-empty value, or -1 if
        /// there is none. A KeyNotFoundException from Get counts as an absent value, and the search
        /// moves on to the next coarser level.
        /// </summary>
        private int GetMostSpecificRegionFieldIndex(IAddressData address)
        {
            for (int i = 0; i < __regionLevels.Length; i++)
            {
                var regionLevel = __regionLevels[i];
                try
                {
                    string value = address.Get<string>(regionLevel.ToString());
                    if (!string.IsNullOrEmpty(value))
                    {
                        return i;
                    }
                }
                catch (KeyNotFoundException)
                {
                    // Intentionally empty.
                }
            }
            return -1;
        }

        /// <summary>
        /// Puts the region before the next coarser level the format does show. For example, with
        /// City at index 1 and a format showing State but not County, City goes before the section
        /// holding State. When no coarser level is shown, NotSet makes it go at the end.
        /// </summary>
        private AddressFormat GetModifiedFormatWithRegion(int regionLevelIndex, AddressFormat format)
        {
            var regionField = __regionLevels[regionLevelIndex];
            while (++regionLevelIndex < __regionLevels.Length)
            {
                if (FormatHasField(format, __regionLevels[regionLevelIndex]))
                {
                    return InsertFieldIntoAddressFormat(format, regionField, __regionLevels[regionLevelIndex]);
                }
            }
            return InsertFieldIntoAddressFormat(format, regionField, AddressField.NotSet);
        }

        private AddressFormat InsertFieldIntoAddressFormat(AddressFormat format, AddressField insertField, AddressField beforeField)
        {
            // Copies both the outer and the inner lists so the cached format stays untouched; only
            // the two list forms are set on the copy.
            var modifiedFormat = 
                new AddressFormat
                {
                    LongLineFormat = new List<string>(format.LongLineFormat),
                    MultiLineFormat =
                        new List<List<string>>(ArrayUtils.ConvertAll(format.MultiLineFormat,
                                                                     line => new List<string>(line)))
                };
            var insertPattern = PatternForField(insertField);
            // The first long-line section containing the coarser field's placeholder, or null when
            // none contains it, which later means append.
            string beforeSection = beforeField == AddressField.NotSet ? null : modifiedFormat.LongLineFormat.Find(section => section.Contains(PatternForField(beforeField)));
            // The long-line list is wrapped in a one-item list so the same helpers serve both
            // forms; the flag tells them not to create new lines.
            AddOrInsertFieldIntoAddressFormatList(new List<List<string>> { modifiedFormat.LongLineFormat }, true, insertPattern, beforeSection);
            AddOrInsertFieldIntoAddressFormatList(modifiedFormat.MultiLineFormat, false, insertPattern, beforeSection);

            return modifiedFormat;
        }

        private void AddOrInsertFieldIntoAddressFormatList(List<List<string>> formatList, bool singleList, string insertPattern, string beforeSection)
        {
            if (string.IsNullOrEmpty(beforeSection))
            {
                AddFieldToAddressFormatList(formatList, singleList, insertPattern);
            }
            else
            {
                InsertFieldIntoAddressFormatList(formatList, singleList, insertPattern, beforeSection);
            }
        }

        /// <summary>
        /// In the long-line form the placeholder becomes a new final section; in the multi-line
        /// form it becomes a new last line of its own. FormatSegmentsIntoLine trims each formatted
        /// section, so the leading space does not reach the output.
        /// </summary>
        private void AddFieldToAddressFormatList(List<List<string>> formatList, bool singleList, string insertPattern)
        {
            var segmentPart = " " + insertPattern;
            if (singleList)
            {
                formatList[0].Add(segmentPart);
            }
            else
            {
                var newSegment = new List<string>(new[] {segmentPart});
                formatList.Add(newSegment);
            }
        }

        /// <summary>
        /// Matches sections by exact text. The multi-line sections are split from the same pattern
        /// at the same separators as the long-line ones, so the text found in the long line also
        /// appears here. Only the first match is changed, and with no match the list stays as it
        /// is.
        /// </summary>
        private void InsertFieldIntoAddressFormatList(List<List<string>> formatList, bool singleList, string insertPattern, string beforeSection)
        {
            for (int segmentIndex = 0; segmentIndex < formatList.Count; segmentIndex++)
            {
                List<string> segment = formatList[segmentIndex];
                for (int segmentPartIndex = 0; segmentPartIndex < segment.Count; segmentPartIndex++)
                {
                    var segmentPart = segment[segmentPartIndex];
                    if (segmentPart == beforeSection)
                    {
                        segmentPart = " " + insertPattern;
                        // A match that starts a multi-line line puts the region on a new line
                        // above it. Any other match inserts the region as a section just before
                        // the match, in the same list.
                        if (segmentPartIndex == 0 && !singleList)
                        {
                            var newSegment = new List<string>(new[] { segmentPart });
                            formatList.Insert(segmentIndex, newSegment);
                        }
                        else
                        {
                            segment.Insert(segmentPartIndex, segmentPart);
                        }
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Searches only the long-line sections, case-insensitively, for the field's "{n}"
        /// placeholder. A field with no entry in _fields is reported as absent instead of throwing.
        /// </summary>
        private bool FormatHasField(AddressFormat format, AddressField field)
        {
            if (_fields.ContainsKey(field))
            {
                var fieldPattern = PatternForField(field);
                return format.LongLineFormat.Exists(segment => segment.IndexOf(fieldPattern, StringComparison.OrdinalIgnoreCase) >= 0);
            }
            return false;
        }

        /// <summary>
        /// Whichever format type is chosen, the text is built from its long-line sections. An
        /// address with no matching format gives an empty string.
        /// </summary>
        private string GetFormattedString(IAddressData address, string cultureName, AddressFormatType addressType)
        {
            AddressFormat format;
            UnitNameGroup localizedUnitTypes;
            if (TryGetAddressFormat(address, cultureName, addressType, out format, out localizedUnitTypes))
            {
                var fieldStrings = GetFieldStringsToMatchFormat(address, localizedUnitTypes, format);
                return FormatSegmentsIntoLine(fieldStrings, format.LongLineFormat);
            }
            return string.Empty;
        }

        /// <summary>
        /// Each multi-line line is formatted from the same value array. Lines that come out empty
        /// are left out, so an address with no city yields fewer lines.
        /// </summary>
        protected List<string> GetLinesFormat(IAddressData address, string cultureName, AddressFormatType addressType)
        {
            var lines = new List<string>();

            AddressFormat format;
            UnitNameGroup localizedUnitTypes;
            if (TryGetAddressFormat(address, cultureName, addressType, out format, out localizedUnitTypes))
            {
                var fieldStrings = GetFieldStringsToMatchFormat(address, localizedUnitTypes, format);
                foreach (var formatLine in format.MultiLineFormat)
                {
                    var line = FormatSegmentsIntoLine(fieldStrings, formatLine);
                    if (!string.IsNullOrEmpty(line))
                    {
                        lines.Add(line);
                    }
                }
            }
            return lines;
        }

        public string GetLongLineForm(IAddressData address, string cultureName)
        {
            return GetFormattedString(address, cultureName, AddressFormatType.LongLine);
        }

        /// <summary>
        /// The result depends only on the country; cultureName is not consulted.
        /// </summary>
        public string GetCountryString(Country country, string cultureName)
        {
            return CountryToString.ToString(country);
        }

        public string GetLongLineFormWithCountry(IAddressData address, string cultureName)
        {
            return GetFormattedString(address, cultureName, AddressFormatType.LongLineWithCountry);
        }

        public string GetShortLineForm(IAddressData address, string cultureName)
        {
            return GetFormattedString(address, cultureName, AddressFormatType.ShortLine);
        }

        public string GetShortLineFormWithCity(IAddressData address, string cultureName)
        {
            return GetFormattedString(address, cultureName, AddressFormatType.ShortLineWithCity);
        }

        public string GetLocalizedUnitString(AddressUnit[] units, string cultureName)
        {
            UnitNameGroup localizedUnitTypes;
            // TryGetUnits falls back to the en-US names, so this returns empty only when even
            // en-US has no unit group.
            if (TryGetUnits(cultureName, out localizedUnitTypes))
            {
                return UnitsToLocalizedString(units, localizedUnitTypes);
            }
            return string.Empty;
        }

        public string GetLocalizedUnitString(AddressUnit[] units, Country country)
        {
            UnitNameGroup localizedUnitTypes;
            if (TryGetUnits(country, out localizedUnitTypes))
            {
                return UnitsToLocalizedString(units, localizedUnitTypes);
            }
            return string.Empty;
        }

        /// <summary>
        /// An empty array gives an empty string; otherwise each unit is localized and the results
        /// are joined with ", ".
        /// </summary>
        private string UnitsToLocalizedString(AddressUnit[] units, UnitNameGroup localizedUnitTypes)
        {
            if (units.Length == 0)
            {
                return string.Empty;
            }
            var unitStrings = ArrayUtils.ConvertAll(units, unit => unit.ToLocalizedString(localizedUnitTypes));
            return string.Join(", ", unitStrings);
        }

        /// <summary>
        /// Walks the ascending list and returns the groups of the first entry whose BeforeVersion
        /// is above clientVersion. With fallbacks before 2.0 and 3.0, a 2.5 client gets the 3.0
        /// entry and a 1.0 client gets the 2.0 entry; later clients reach the current entry, which
        /// has the largest bound.
        /// </summary>
        internal AddressFormatGroup[] GetFormatGroups(Version clientVersion)
        {
            foreach (VersionedAddressFormatData versionedAddressFormat in _versionedAddressFormats)
            {
                // The comparison is strict, so a client exactly at a bound, such as 2.0, uses the
                // next higher entry.
                if (clientVersion < versionedAddressFormat.BeforeVersion)
                {
                    return new List<AddressFormatGroup>(versionedAddressFormat.FormatGroups.Values).ToArray();
                }
            }
            return new List<AddressFormatGroup>(FormatGroups.Values).ToArray();
        }

        /// <summary>
        /// Picks the version entry the same way as GetFormatGroups, but returns unit name groups.
        /// </summary>
        internal UnitNameGroup[] GetUnitNameGroups(Version clientVersion)
        {
            foreach (VersionedAddressFormatData versionedAddressFormat in _versionedAddressFormats)
            {
                if (clientVersion < versionedAddressFormat.BeforeVersion)
                {
                    return new List<UnitNameGroup>(versionedAddressFormat.UnitNameGroups.Values).ToArray();
                }
            }
            return new List<UnitNameGroup>(UnitNameGroups.Values).ToArray();
        }

        /// <summary>
        /// Names follow _orderedFields, so position i holds the name for placeholder i.
        /// </summary>
        internal string[] GetFieldNames()
        {
            return ArrayUtils.ConvertAll(_orderedFields,
                                         field => Enum.GetName(typeof(AddressField), field));
        }

        /// <summary>
        /// Uses only the culture and its trimmed forms, with no en-US fallback; an unknown culture
        /// gives an empty sequence.
        /// </summary>
        public IEnumerable<string> GetOrderedComponents(string cultureName)
        {
            AddressFormat format;
            UnitNameGroup localizedUnitTypes;
            if (TryGetAddressFormat(cultureName, AddressFormatType.LongLineWithCountry, out format, out localizedUnitTypes))
            {
                var orderedComponents = new List<string>();
                // Each placeholder index holds its field name, so formatting a placeholder yields
                // the name instead of a value; "{2}" becomes "City" if City has index 2.
                var arguments = new object[_fields.Count];
                foreach (var field in _fields.Values)
                {
                    arguments[field.FormatIndex] = field.FieldName;
                }
                foreach (var segment in format.LongLineFormat)
                {
                    // Sections are trimmed and split at spaces and commas, so " {0} {1}" gives two
                    // components. Consecutive separators produce empty words, which are added as
                    // empty strings.
                    var words = segment.Trim().Split(' ', ',');
                    foreach (var word in words)
                    {
                        orderedComponents.Add(string.Format(word, arguments));
                    }
                }

                return orderedComponents;
            }
            return new string[0];
        }

        #endregion

        #region Config Loading

        /// <summary>
        /// LoadVersions runs first because the group loaders write into every entry of
        /// _versionedAddressFormats. Country definitions come last because ProcessCountryNode looks
        /// up groups that must already exist.
        /// </summary>
        protected void LoadConfig(XmlDocument document)
        {
            LoadVersions(document);

            LoadFormatGroups(document);
            LoadUnitNameGroups(document);
            LoadCountryDefinitions(document);
        }

        protected void ReadConfig(string configString)
        {
            try
            {
                var document = new XmlDocument();
                // With no resolver, external entities and DTDs referenced by the document are not
                // fetched.
                document.XmlResolver = null;
                document.LoadXml(configString);
                LoadConfig(document);
            }
            catch
            {
                // Any failure while parsing or loading, such as a missing element or attribute or
                // an unknown enum name, surfaces as this exception with a fixed message, without
                // the original exception attached.
                throw new ConfigurationException("The Address Formatter configuration is invalid.");
            }
        }

        /// <summary>
        /// The list gets a copy of the struct, but its dictionaries are the same instances, so
        /// filling that list entry also fills _currentAddressFormats.
        /// </summary>
        void LoadVersions(XmlDocument document)
        {
            // add the current formats which accept any version.
            _versionedAddressFormats.Add(_currentAddressFormats);

            LoadFallbackVersions(document);

            // Ascending order makes the first matching entry in GetFormatGroups the narrowest one
            // that covers a client; the current entry ends up last because of MaxVersion.
            _versionedAddressFormats.Sort(
                (x, y) => x.BeforeVersion.CompareTo(y.BeforeVersion));
        }

        /// <summary>
        /// Each child of VersionFallbacks gives a before-version bound and a set of country nodes
        /// keyed by their code attribute. An empty version entry is created for each bound and
        /// filled by the later loaders. Without a VersionFallbacks element, only the current entry
        /// exists.
        /// </summary>
        void LoadFallbackVersions(XmlDocument document)
        {
            // version/culture fallback nodes
            var fallbackVersions = document["AddressFormats"]["VersionFallbacks"];
            if (fallbackVersions != null)
            {
                foreach (XmlElement fallback in fallbackVersions.ChildNodes)
                {
                    var versionText = fallback.Attributes["before-version"].Value;
                    var versionedFallback = new VersionedXml
                                                {
                                                    BeforeVersion = new Version(versionText),
                                                    FallbacksByCulture = new Dictionary<string, XmlElement>()
                                                };
                    var versionFormats = new VersionedAddressFormatData(versionedFallback.BeforeVersion);

                    _versionedAddressFormats.Add(versionFormats);

                    foreach (XmlElement countryFormat in fallback.ChildNodes)
                    {
                        // A code repeated within one fallback keeps the last node.
                        var culture = countryFormat.Attributes["code"].Value;
                        // add fallback country node
                        versionedFallback.FallbacksByCulture[culture] = countryFormat;
                    }
                    _fallbacks.Add(versionedFallback);
                }

                // Sorted ascending so LoadCountryDefinitions picks the lowest fallback bound that
                // still covers a version entry.
                _fallbacks.Sort(
                    (x, y) => x.BeforeVersion.CompareTo(y.BeforeVersion));
            }
        }

        /// <summary>
        /// For each group, reads the Format child whose type attribute equals linePattern. Every
        /// AddressFormatType whose enum name appears as a child element there has its trimmed
        /// pattern parsed into long-line and multi-line forms. Types without an element are absent
        /// from the group.
        /// </summary>
        protected void LoadFormatGroups(XmlDocument document, string linePattern)
        {
            var formatGroupNodes = document["AddressFormats"]["FormatGroups"].ChildNodes;

            foreach (XmlElement formatGroupNode in formatGroupNodes)
            {
                var groupName = formatGroupNode.Attributes["name"].Value;
                var newFormatGroup = new Dictionary<AddressFormatType, AddressFormat>();
                var formatElement = formatGroupNode.SelectSingleNode("Format[@type='" + linePattern + "']");
                foreach (AddressFormatType addressType in Enum.GetValues(typeof(AddressFormatType)))
                {
                    var addressFormat = formatElement[Enum.GetName(typeof(AddressFormatType), addressType)];
                    if (addressFormat != null)
                    {
                        var formatText = addressFormat.InnerText.Trim();
                        newFormatGroup[addressType] = new AddressFormat
                                                          {
                                                              RawFormat = formatText,
                                                              LongLineFormat = LoadCountryTextLineFormat(formatText),
                                                              MultiLineFormat = LoadCountryMultiLineFormat(formatText)
                                                          };
                    }
                }
                foreach (VersionedAddressFormatData versionedFormats in _versionedAddressFormats)
                {
                    // Each version entry gets its own group object, so the AddCulture and
                    // AddCountry calls that ProcessCountryNode makes for one version go to a
                    // different instance than for another. A later group with the same name
                    // replaces an earlier one.
                    var formatGroupToSet = new AddressFormatGroup(groupName, newFormatGroup);

                    // always add the most recent, formats loop over all instead of retrieving
                    // the format that covers the clients version.
                    versionedFormats.FormatGroups[groupName] = formatGroupToSet;
                }
            }
        }

        /// <summary>
        /// Each child element's name is parsed case-insensitively as a UnitType, and its text is
        /// the localized name. A repeated unit type keeps the last text, and an unknown name makes
        /// Enum.Parse throw.
        /// </summary>
        protected void LoadUnitNameGroups(XmlDocument document)
        {
            var unitNameGroupNodes = document["AddressFormats"]["UnitNameGroups"].ChildNodes;
            foreach (XmlElement unitGroup in unitNameGroupNodes)
            {
                var unitNameGroupName = unitGroup.Attributes["name"].Value;
                var unitNames = new Dictionary<UnitType, string>();

                foreach (XmlElement unitName in unitGroup.ChildNodes)
                {
                    UnitType unitType = (UnitType)Enum.Parse(typeof(UnitType), unitName.Name, true);
                    string localizedName = unitName.InnerText;

                    unitNames[unitType] = localizedName;
                }
                foreach (VersionedAddressFormatData versionedFormats in _versionedAddressFormats)
                {
                    UnitNameGroup unitNameGroup = new UnitNameGroup(unitNameGroupName, unitNames);
                    versionedFormats.UnitNameGroups[unitNameGroupName] = unitNameGroup;
                }
            }
        }

        /// <summary>
        /// For every version entry, the country's node is replaced by the first fallback, in
        /// ascending order, whose bound is at or above the entry's bound and that lists the same
        /// code. With fallbacks before 2.0 and 3.0 both listing a code, the 2.0 entry uses the 2.0
        /// node, the 3.0 entry uses the 3.0 node, and the current entry uses the base node. If only
        /// the 3.0 fallback lists the code, the 2.0 entry uses that node too.
        /// </summary>
        protected void LoadCountryDefinitions(XmlDocument document, string linePattern)
        {
            var countryNodes = document["AddressFormats"]["Countries"].ChildNodes;
            foreach (XmlElement country in countryNodes)
            {
                var code = country.Attributes["code"].Value;

                foreach (var versionedFormats in _versionedAddressFormats)
                {
                    var countryNode = country;
                    foreach (var fallback in _fallbacks)
                    {
                        if (versionedFormats.BeforeVersion <= fallback.BeforeVersion &&
                            fallback.FallbacksByCulture.ContainsKey(code))
                        {
                            countryNode = fallback.FallbacksByCulture[code];
                            break;
                        }
                    }

                    ProcessCountryNode(countryNode, versionedFormats);
                }
            }
        }

        /// <summary>
        /// Reads code and name from the chosen node, so a fallback node can move a country to
        /// another group. A missing format-group becomes "simple" and a missing unit-name-group
        /// becomes "en"; naming a group that was never loaded throws KeyNotFoundException. The name
        /// attribute must parse as a Country value.
        /// </summary>
        private void ProcessCountryNode(XmlElement countryNode, VersionedAddressFormatData versionedFormats)
        {
            var code = countryNode.Attributes["code"].Value;
            var countryName = countryNode.Attributes["name"].Value;
            var formatGroup = countryNode.Attributes["format-group"] != null ? countryNode.Attributes["format-group"].Value : "simple";
            var unitNameGroup = countryNode.Attributes["unit-name-group"] != null ? countryNode.Attributes["unit-name-group"].Value : "en";
            var countryEnumValue = (Country)Enum.Parse(typeof(Country), countryName);

            // Registers the group under both the country name and the culture code, which are the
            // keys the TryGetAddressFormat and TryGetUnits overloads look up.
            versionedFormats.FormatGroups[formatGroup].AddCulture(code);
            versionedFormats.FormatGroups[formatGroup].AddCountry(countryEnumValue);
            versionedFormats.FormatGroupByCountry[countryName] = versionedFormats.FormatGroups[formatGroup];
            versionedFormats.FormatGroupByCulture[code] = versionedFormats.FormatGroups[formatGroup];

            versionedFormats.UnitNameGroups[unitNameGroup].AddCulture(code);
            versionedFormats.UnitNameGroups[unitNameGroup].AddCountry(countryEnumValue);
            versionedFormats.UnitNameByCountry[countryName] = versionedFormats.UnitNameGroups[unitNameGroup];
            versionedFormats.UnitNameByCulture[code] = versionedFormats.UnitNameGroups[unitNameGroup];
        }

        /// <summary>
        /// '|' line breaks become ordinary separators, so all lines flatten into one list of
        /// sections. If Number, Street, City, State and PostCode had indexes 0 to 4, "Number
        /// Street|City, State PostCode" gives "{0} {1}", "{2}" and " {3} {4}".
        /// </summary>
        protected List<string> LoadCountryTextLineFormat(string pattern)
        {
            var pattBuilder = new StringBuilder(pattern);
            pattBuilder.Replace('|', ',');
            var segments = new List<string>();
            segments.AddRange(ConvertPatternToFormatString(pattBuilder).Split(','));
            return segments;
        }

        /// <summary>
        /// Splits the pattern into lines at '|' and then into sections at ','; the example above
        /// gives the lines ["{0} {1}"] and ["{2}", " {3} {4}"].
        /// </summary>
        protected List<List<string>> LoadCountryMultiLineFormat(string pattern)
        {
            var lines = new List<List<string>>();
            var pattBuilder = new StringBuilder(pattern);
            var numberedBuilder = ConvertPatternToFormatString(pattBuilder);
            var formatLines = numberedBuilder.Split('|');
            foreach (var formatLine in formatLines)
            {
                var segments = new List<string>();
                segments.AddRange(formatLine.Split(','));
                lines.Add(segments);
            }
            return lines;
        }

        /// <summary>
        /// Replaces each field's enum name with its placeholder by plain, case-sensitive substring
        /// replacement in _orderedFields order. The builder passed in is changed in place. Text
        /// that is not a field name stays as literal text in the format string.
        /// </summary>
        protected string ConvertPatternToFormatString(StringBuilder pattern)
        {
            foreach (var field in _orderedFields)
            {
                pattern = pattern.Replace(field.ToString(), PatternForField(field));
            }
            return pattern.ToString();
        }

        /// <summary>
        /// Throws KeyNotFoundException for a field that has no entry in _fields.
        /// </summary>
        private string PatternForField(AddressField field)
        {
            return "{" + _fields[field].FormatIndex + "}";
        }
        #endregion

        /// <summary>
        /// Position i holds the display text for the field at position i of _orderedFields, which
        /// is the placeholder index InitFormatFields gave it, so the array can go straight to
        /// string.Format.
        /// </summary>
        private string[] GetFieldStringsToMatchFormat(IAddressData address, UnitNameGroup unitNames, AddressFormat format)
        {
            var strings = new List<string>();
            foreach (var field in _orderedFields)
            {
                strings.Add(GetDisplayStringForField(address, field, unitNames, format));
            }
            return strings.ToArray();
        }
        protected string GetDisplayStringForField(IAddressData data, AddressField field, UnitNameGroup localizedUnitTypes, AddressFormat format)
        {
            // For a StructuredAddressData, text already in LocalizedUnits is used before
            // localizing the Units array; other address types take the Units value from GetValue.
            if (field == AddressField.Units)
            {
                var structured = data as StructuredAddressData;
                if (structured != null)
                {
                    if (!string.IsNullOrEmpty(structured.LocalizedUnits))
                    {
                        return structured.LocalizedUnits;
                    }
                    return UnitsToLocalizedString(structured.Units, localizedUnitTypes);
                }
            }
            var value = GetValue(data, _fields[field].AddressField);
            // The values "0" and "-1" for Number, and "00000" for PostCode, are shown as empty.
            if (field == AddressField.Number)
            {
                if (value == "0")
                {
                    value = string.Empty;
                }
                if (value == "-1")
                {
                    value = string.Empty;
                }
            }
            if (field == AddressField.PostCode && value == "00000")
            {
                value = string.Empty;
            }

            // An empty region field that the format shows is filled with the nearest coarser
            // region the format does not show. With City empty and a format showing City and
            // State, County's value goes into the City slot if set. If County is also empty, the
            // scan reaches State, which the format shows itself, so the slot stays empty.
            var regionIndex = Array.IndexOf(__regionLevels, field);
            if (regionIndex >= 0 && string.IsNullOrEmpty(value) && FormatHasField(format, field))
            {
                regionIndex += 1;
                return GetNextUnusedRegion(data, regionIndex, format);
            }
            return value;
        }

        /// <summary>
        /// Scans coarser levels starting at regionIndex and stops with empty text at the first
        /// level the format shows, since that level prints its own value. A level missing from the
        /// address, signalled by KeyNotFoundException, is skipped.
        /// </summary>
        private string GetNextUnusedRegion(IAddressData address, int regionIndex, AddressFormat format)
        {
            for (int i = regionIndex; i < __regionLevels.Length; i++)
            {
                var field = __regionLevels[i];
                if (FormatHasField(format, field))
                {
                    return string.Empty;
                }
                try
                {
                    string value = address.Get<string>(field.ToString());
                    if (!string.IsNullOrEmpty(value))
                    {
                        return value;
                    }
                }
                catch (KeyNotFoundException)
                {
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Empty sections are skipped, and each other section is filled by string.Format and
        /// trimmed; " {3} {4}" with an empty state and "12345" gives "12345". The results pass
        /// through StringUtil.CoalesceRegions, empty ones are dropped, and the rest are joined with
        /// ", ".
        /// </summary>
        private string FormatSegmentsIntoLine(object[] fieldStrings, List<string> segments)
        {
            var formattedSegments = new List<string>();
            foreach (var segment in segments)
            {
                if (!string.IsNullOrEmpty(segment))
                {
                    var text = string.Format(segment, fieldStrings).Trim();
                    formattedSegments.Add(text);
                }
            }
            var uniqueSegments = StringUtil.CoalesceRegions(formattedSegments, false);
            uniqueSegments = ArrayUtils.FindAll(uniqueSegments, segment => !string.IsNullOrEmpty(segment));
            return string.Join(", ", new List<string>(uniqueSegments).ToArray());
        }

        /// <summary>
        /// Holds what formatting needs for clients below BeforeVersion: format and unit name groups
        /// by name, plus lookups by country name and culture code. As a struct it is copied by
        /// value, but the copies share the same dictionaries.
        /// </summary>
        protected struct VersionedAddressFormatData
        {
            internal Version BeforeVersion;
            internal Dictionary<string, AddressFormatGroup> FormatGroups;
            internal Dictionary<string, AddressFormatGroup> FormatGroupByCountry;
            internal Dictionary<string, AddressFormatGroup> FormatGroupByCulture;

            internal Dictionary<string, UnitNameGroup> UnitNameGroups;
            internal Dictionary<string, UnitNameGroup> UnitNameByCountry;
            internal Dictionary<string, UnitNameGroup> UnitNameByCulture;

            public VersionedAddressFormatData(Version version)
            {
                BeforeVersion = version;
                FormatGroups = new Dictionary<string, AddressFormatGroup>();
                FormatGroupByCountry = new Dictionary<string, AddressFormatGroup>();
                FormatGroupByCulture = new Dictionary<string, AddressFormatGroup>();
                UnitNameGroups = new Dictionary<string, UnitNameGroup>();
                UnitNameByCountry = new Dictionary<string, UnitNameGroup>();
                UnitNameByCulture = new Dictionary<string, UnitNameGroup>();
            }
        }

        /// <summary>
        /// The country nodes of one version fallback, keyed by their code attribute, kept to
        /// replace base country nodes for older version entries.
        /// </summary>
        struct VersionedXml
        {
            internal Version BeforeVersion;
            internal Dictionary<string, XmlElement> FallbacksByCulture;
        }
    }
}

/*
 * Abstract named group that ties a set of countries to a set of culture names, exposed to the JSON
 * formatter as list properties marked for serialization. The parameterless constructor lets the
 * formatter create an instance and then fill it through the Countries and Cultures setters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zennetia.GeoBase.Addresses;
using Zennetia.GeoBase.Internal;

namespace Zennetia.GeoBase.Addresses
{
    [Unobfuscated]
    [JSONSerializable]
    abstract class FormattingGroup
    {
        protected FormattingGroup(string name)
        {
            Name = name;
        }

        protected FormattingGroup(string name, IEnumerable<Country> countries, IEnumerable<string> cultures)
            : this(name)
        {
            AddCountries(countries);
            AddCultures(cultures);
        }

        // JSON Friendly Constructor
        protected FormattingGroup()
        {
        }

        #region Country
        protected Set<Country> DependentCountries = new Set<Country>();

        [Serialize]
        public string Name { get; internal set; }

        [Serialize]
        public List<Country> Countries
        {
            // The getter returns a new list each time, so changes to it do not reach the group;
            // use AddCountry or AddCountries instead.
            get { return new List<Country>(DependentCountries); }
            // Assigning replaces the whole set rather than merging with it.
            set { DependentCountries = new Set<Country>(value); }
        }

        public void AddCountry(Country country)
        {
            DependentCountries.Add(country);
        }

        public void AddCountries(IEnumerable<Country> countries)
        {
            DependentCountries.AddRange(countries);
        }

        public bool IncludesCountry(Country country)
        {
            return DependentCountries.Contains(country);
        }

        #endregion

        #region Cultures

        protected Set<string> DependentCultures = new Set<string>();
        [Serialize]
        public List<string> Cultures
        {
            // As with Countries, this is a copy; add cultures through AddCulture or AddCultures.
            get { return new List<string>(DependentCultures); }
            set { DependentCultures = new Set<string>(value); }
        }

        public void AddCulture(string culture)
        {
            DependentCultures.Add(culture);
        }

        public void AddCultures(IEnumerable<string> cultures)
        {
            DependentCultures.AddRange(cultures);
        }
        #endregion
    }
}

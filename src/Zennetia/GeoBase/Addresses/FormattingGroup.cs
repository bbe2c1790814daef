/*
 * Abstract base for named formatting groups that apply to sets of countries and cultures.
 * Countries and Cultures expose the sets as lists for serialization. Each read returns a new list,
 * so edits to it do not reach the group, and each write replaces the whole set. The Add methods
 * and IncludesCountry work on the sets directly.
 */
using System;
using System.Collections.Generic;
using Zennetia.GeoBase;
using Zennetia.GeoBase.Serialization;
using Zennetia.GeoBase.Internal;
namespace Zennetia.GeoBase.Addresses
{
    [JSONSerializable]
    [Unobfuscated]
    internal abstract class FormattingGroup
    {
        protected Set<Country> DependentCountries = new Set<Country>();
        protected Set<String> DependentCultures = new Set<String>();
        protected FormattingGroup()
        {
        }

        protected FormattingGroup(string name)
        {
            this.Name = name;
        }

        /// <summary>
        /// Sets the name first through the chained constructor, then adds the given countries and
        /// cultures.
        /// </summary>
        protected FormattingGroup(string name, IEnumerable<Country> countries, IEnumerable<string> cultures)
            :
            this(name)
        {
            AddCountries(countries);
            AddCultures(cultures);
        }

        [Serialize]
        public String Name { get; internal set; }
        [Serialize]
        public List<Country> Countries
        {
            get { return new List<Country>(DependentCountries); }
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

        [Serialize]
        public List<String> Cultures
        {
            get { return new List<string>(DependentCultures); }
            set { DependentCultures = new Set<String>(value); }
        }

        public void AddCulture(string culture)
        {
            DependentCultures.Add(culture);
        }

        public void AddCultures(IEnumerable<string> cultures)
        {
            DependentCultures.AddRange(cultures);
        }
    }
}

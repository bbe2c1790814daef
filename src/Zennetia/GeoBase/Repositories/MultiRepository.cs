using System;
using System.Collections.Generic;
using App.Geocoding;
using Zennetia.GeoBase.Internal;
using Zennetia.GeoBase.Navigation;
using Zennetia.GeoBase.Transactional;

namespace Zennetia.GeoBase.Repositories
{
    /// <summary>
    /// Several repositories used as one; each question goes to the members that have the data.
    /// </summary>
    public class MultiRepository : LocalRepository
    {
        private readonly LocalRepository[] repositories;
        private readonly bool registered;
        private bool stringBTreesForced;
        private bool disposed;

        /// <summary>
        /// Wraps a native multi-repository and the members it holds.
        /// </summary>
        internal MultiRepository(IntPtr native)
            : base(native)
        {
            var members = new List<LocalRepository>();
            int count = GeoBaseNative2.GetRepositoryCount(native);
            for (int i = 0; i < count; i++)
                members.Add(GetRepositoryByPtr(GeoBaseNative2.GetRepositoryAt(native, i)));
            repositories = members.ToArray();
            Register();
        }

        /// <summary>
        /// Combines the given repositories, in order of precedence; null entries are skipped. The
        /// members cannot be disposed while this repository uses them.
        /// </summary>
        public MultiRepository(LocalRepository[] repositories)
            : base(GeoBaseNative2.ConstructRepository())
        {
            this.repositories = Array.FindAll(repositories, r => r != null);
            foreach (LocalRepository repository in this.repositories)
            {
                repository.RegisterMultiUse();
                GeoBaseNative2.AddRepository(Native, repository.Native);
            }
            registered = true;
            Register();
        }

        private void Register()
        {
            lock (padlock)
                nativeRepositories[Native] = new WeakReference(this);
        }

        internal override Repository[] GetRepositories()
        {
            var members = new List<Repository>();
            foreach (LocalRepository repository in repositories)
                members.AddRange(repository.GetRepositories());
            return members.ToArray();
        }

        public override List<SimpleRepository> GetRepositoriesForCountry(Country country)
        {
            var result = new List<SimpleRepository>();
            foreach (LocalRepository repository in repositories)
                result.AddRange(repository.GetRepositoriesForCountry(country));
            return result;
        }

        public override Country[] GetCountriesIn(BoundingBox bb)
        {
            var countries = new List<Country>();
            foreach (LocalRepository repository in repositories)
                foreach (Country country in repository.GetCountriesIn(bb))
                    if (!countries.Contains(country))
                        countries.Add(country);
            return countries.ToArray();
        }

        internal override bool HasStreetLinkData(Country country)
        {
            return Array.Exists(repositories, r => r.HasStreetLinkData(country));
        }

        internal override bool HasStreetData(Country country)
        {
            return Array.Exists(repositories, r => r.HasStreetData(country));
        }

        internal override IGeoCoder GetGeoCoder(Country country)
        {
            foreach (LocalRepository repository in repositories)
            {
                IGeoCoder geoCoder = repository.GetGeoCoder(country);
                if (geoCoder != null)
                    return geoCoder;
            }
            return null;
        }

        internal override CountryIndex[] GetCountryIndexes(Country country)
        {
            var indexes = new List<CountryIndex>();
            foreach (LocalRepository repository in repositories)
                indexes.AddRange(repository.GetCountryIndexes(country));
            return indexes.ToArray();
        }

        internal override AutocompleteGeocoderBase[] GetCountryRecords(Country country)
        {
            var records = new List<AutocompleteGeocoderBase>();
            foreach (LocalRepository repository in repositories)
                records.AddRange(repository.GetCountryRecords(country));
            return records.ToArray();
        }

        internal override bool ForceUseOfStringBTrees
        {
            get { return stringBTreesForced; }
            set
            {
                stringBTreesForced = value;
                foreach (LocalRepository repository in repositories)
                    repository.ForceUseOfStringBTrees = value;
            }
        }

        internal override TransactionalRepository[] GetTransactionalRepositories(string newName, bool renameNamedResources, Country[] countries, BoundingBox bounds)
        {
            var result = new List<TransactionalRepository>();
            foreach (LocalRepository repository in repositories)
                result.AddRange(repository.GetTransactionalRepositories(newName, renameNamedResources, countries, bounds));
            return result.ToArray();
        }

        public override string VendorVersion
        {
            get { return JoinDistinct(r => r.VendorVersion, ", "); }
        }

        public override string CopyrightString
        {
            get { return JoinDistinct(r => r.CopyrightString, "; "); }
        }

        public override bool HasGlobalData
        {
            get { return Array.Exists(repositories, r => r.HasGlobalData); }
        }

        /// <summary>
        /// The driving side from the first member with data for the country.
        /// </summary>
        public override DrivingSide GetDrivingSide(Country country)
        {
            foreach (LocalRepository repository in repositories)
                if (repository.HasCountry(country))
                    return repository.GetDrivingSide(country);
            return DrivingSide.Unknown;
        }

        public override Country[] Countries
        {
            get
            {
                var countries = new List<Country>();
                foreach (LocalRepository repository in repositories)
                    foreach (Country country in repository.Countries)
                        if (!countries.Contains(country))
                            countries.Add(country);
                return countries.ToArray();
            }
        }

        public override string[] Regions
        {
            get
            {
                var regions = new List<string>();
                foreach (LocalRepository repository in repositories)
                    foreach (string region in repository.Regions)
                        if (!regions.Contains(region))
                            regions.Add(region);
                return regions.ToArray();
            }
        }

        public override BoundingBox[] BoundingBoxes
        {
            get
            {
                var boxes = new List<BoundingBox>();
                foreach (LocalRepository repository in repositories)
                    boxes.AddRange(repository.BoundingBoxes);
                return boxes.ToArray();
            }
        }

        private string JoinDistinct(Func<LocalRepository, string> value, string separator)
        {
            var parts = new List<string>();
            foreach (LocalRepository repository in repositories)
            {
                string part = value(repository);
                if (!string.IsNullOrEmpty(part) && !parts.Contains(part))
                    parts.Add(part);
            }
            return string.Join(separator, parts.ToArray());
        }

        protected override void Dispose(bool disposing)
        {
            // The base refuses while another multi-repository holds this one; the members are
            // released only after that check.
            base.Dispose(disposing);
            if (!disposed && registered)
                foreach (LocalRepository repository in repositories)
                    repository.UnregisterMultiUse();
            disposed = true;
        }
    }
}

using System.Collections.Generic;
using System.IO;
using Zennetia.GeoBase.Exceptions;
using Zennetia.GeoBase.Internal;
using Zennetia.GeoBase.Repositories;

namespace Zennetia.GeoBase.GeoStream.Server
{
    /// <summary>
    /// A dataset made of the data server's files, chosen by vendor and country. The files lie in
    /// DataServer under the GeoStream data folder: [vendor/]Country.gbfs for a country (named as
    /// CountryToString.GetRawName gives it) and [vendor/]global.gbfs for world data.
    /// </summary>
    [JSONSerializable]
    internal class DataServerDataSet : CachedDataSet
    {
        private readonly List<string> files = new List<string>();

        private DataServerDataSet()
        {
        }

        internal DataServerDataSet(string name)
            : base(name)
        {
        }

        internal void AddCountry(string vendor, Country country)
        {
            Add(vendor, CountryToString.GetRawName(country) + ".gbfs");
        }

        internal void SetGlobal(string vendor)
        {
            Add(vendor, "global.gbfs");
        }

        private void Add(string vendor, string fileName)
        {
            string folder = Path.Combine(GeoStreamSettings.GeoStreamDataDirectory, "DataServer");
            string path = string.IsNullOrEmpty(vendor) ? Path.Combine(folder, fileName) : Path.Combine(Path.Combine(folder, vendor), fileName);
            if (!files.Contains(path))
                files.Add(path);
        }

        protected internal override Repository CreateRepository()
        {
            var repositories = new List<LocalRepository>();
            foreach (string file in files)
            {
                if (!File.Exists(file))
                    throw new RepositoryLoadException("The data server file " + file + " of data set " + Name + " does not exist.");
                repositories.Add(new SimpleRepository(file));
            }
            return new MultiRepository(repositories.ToArray());
        }
    }
}

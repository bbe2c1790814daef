using System.Collections.Generic;
using Zennetia.GeoBase.Internal;
using Zennetia.GeoBase.Repositories;

namespace Zennetia.GeoBase.GeoStream.Server
{
    /// <summary>
    /// Several datasets offered as one; their data files are searched in the folder's order.
    /// </summary>
    [JSONSerializable]
    internal class DataFolder : CachedDataSet
    {
        private List<DataSet> dataSets;

        private DataFolder()
        {
        }

        internal DataFolder(string name, List<DataSet> dataSets)
            : base(name)
        {
            this.dataSets = dataSets;
        }

        protected internal override Repository CreateRepository()
        {
            var repositories = new List<LocalRepository>();
            foreach (DataSet dataSet in dataSets)
            {
                var local = dataSet.Repository as LocalRepository;
                if (local != null)
                    repositories.Add(local);
            }
            return new MultiRepository(repositories.ToArray());
        }
    }
}

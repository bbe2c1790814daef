using Zennetia.GeoBase.Internal;
using Zennetia.GeoBase.Repositories;

namespace Zennetia.GeoBase.GeoStream.Server
{
    /// <summary>
    /// A dataset that makes its repository once, when first asked for, and keeps it.
    /// </summary>
    [JSONSerializable]
    public abstract class CachedDataSet : DataSet
    {
        private readonly object sync = new object();
        private Repository repository;

        protected CachedDataSet()
        {
        }

        protected CachedDataSet(string name)
            : base(name)
        {
        }

        internal override Repository Repository
        {
            get
            {
                lock (sync)
                    return repository ?? (repository = CreateRepository());
            }
        }
    }
}

using Zennetia.GeoBase.Internal;
using Zennetia.GeoBase.Repositories;

namespace Zennetia.GeoBase.GeoStream.Server
{
    /// <summary>
    /// A named set of map data that a GeoStream server offers; clients see its name.
    /// </summary>
    [JSONSerializable]
    public abstract class DataSet
    {
        [Serialize]
        private string name;

        protected DataSet()
        {
        }

        protected DataSet(string name)
        {
            this.name = name;
        }

        public string Name
        {
            get { return name; }
        }

        /// <summary>
        /// The repository of the data, made when asked for.
        /// </summary>
        internal virtual Repository Repository
        {
            get { return CreateRepository(); }
        }

        protected internal abstract Repository CreateRepository();
    }
}

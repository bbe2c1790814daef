using Zennetia.GeoBase.Internal;
using Zennetia.GeoBase.Repositories;

namespace Zennetia.GeoBase.GeoStream
{
    /// <summary>
    /// The areas covered by the data files of one dataset of a GeoStream server.
    /// </summary>
    [JSONSerializable]
    internal class NameBoundingBoxPair
    {
        [Serialize]
        private string dataSetName;
        [Serialize]
        private RepositoryBoundingBoxData[] boundingBoxData;

        internal NameBoundingBoxPair(string dataSetName, RepositoryBoundingBoxData[] boundingBoxData)
        {
            this.dataSetName = dataSetName;
            this.boundingBoxData = boundingBoxData;
        }

        public string DataSetName
        {
            get { return dataSetName; }
        }

        public RepositoryBoundingBoxData[] BoundingBoxData
        {
            get { return boundingBoxData; }
        }
    }
}

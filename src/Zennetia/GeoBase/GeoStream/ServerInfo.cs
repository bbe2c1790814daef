using System.Collections.Generic;
using Zennetia.GeoBase.Internal;

namespace Zennetia.GeoBase.GeoStream
{
    /// <summary>
    /// What a GeoStream server tells about itself (settings.ashx GetServerInfo): its default
    /// dataset, the areas of its datasets and the hash of each map style it serves.
    /// </summary>
    [JSONSerializable]
    internal class ServerInfo
    {
        [Serialize]
        private string defaultDataSetName;
        [Serialize]
        private NameBoundingBoxPair[] dataSetsRepositoryData;
        [Serialize]
        private Dictionary<string, string> mapStyleHashes;

        internal ServerInfo(string defaultDataSetName, NameBoundingBoxPair[] dataSetsRepositoryData, Dictionary<string, string> mapStyleHashes)
        {
            this.defaultDataSetName = defaultDataSetName;
            this.dataSetsRepositoryData = dataSetsRepositoryData;
            this.mapStyleHashes = mapStyleHashes;
        }

        public string DefaultDataSetName
        {
            get { return defaultDataSetName; }
        }

        public NameBoundingBoxPair[] DataSetsRepositoryData
        {
            get { return dataSetsRepositoryData; }
        }

        /// <summary>
        /// The hash of the named style, empty for the default style's name or an unknown one.
        /// </summary>
        public string GetMapStyleHash(string styleName)
        {
            string hash;
            return mapStyleHashes != null && mapStyleHashes.TryGetValue(styleName ?? string.Empty, out hash) ? hash : string.Empty;
        }
    }
}

using System.Collections.Generic;
using System.Web;
using App.Geocoding;
using Zennetia.GeoBase.Internal;
using Zennetia.GeoBase.Navigation;
using Zennetia.GeoBase.Repositories;

namespace Zennetia.GeoBase.GeoStream.Server
{
    /// <summary>
    /// settings.ashx: what GeoStreamRepository asks of the server. Its version, its data sets and
    /// layers come from the server; countries, driving sides, copyright and vendor version from
    /// the repository of the request's data sets.
    /// </summary>
    public class JSONSettings : JSONHandler, IHttpHandler
    {
        /// <summary>
        /// GeoStreamConnection.TestConnection first GETs this page, with no body: it gets the version.
        /// </summary>
        public new void ProcessRequest(HttpContext context)
        {
            if (context.Request.HttpMethod != "GET")
            {
                base.ProcessRequest(context);
                return;
            }
            context.Response.ContentType = "text/plain";
            context.Response.Write(Version());
        }

        /// <summary>
        /// The protocol version this server writes, that of this assembly.
        /// </summary>
        [JsonRpcMethod("Version", true)]
        internal string Version()
        {
            return InternalJSONFormatter.CurrentVersion.ToString();
        }

        [JsonRpcMethod("GetVendorVersion", true)]
        internal string GetVendorVersion()
        {
            return Repository.CurrentThreadRepository.VendorVersion;
        }

        [JsonRpcMethod("HaveCountry", true)]
        internal bool HaveCountry(Country country)
        {
            return Repository.CurrentThreadRepository.HasCountry(country);
        }

        [JsonRpcMethod("GetDrivingSide", true)]
        internal DrivingSide GetDrivingSide(Country country)
        {
            return Repository.CurrentThreadRepository.GetDrivingSide(country);
        }

        [JsonRpcMethod("Countries", true)]
        internal Country[] Countries()
        {
            return Repository.CurrentThreadRepository.Countries;
        }

        [JsonRpcMethod("GetCopyrightString", true)]
        internal string GetCopyrightString()
        {
            return Repository.CurrentThreadRepository.CopyrightString;
        }

        [JsonRpcMethod("GetAvailableData", true)]
        internal DataSet[] GetAvailableData()
        {
            return DataSetRegistry.AllDataSets.ToArray();
        }

        [JsonRpcMethod("GetDefaultDataSet", true)]
        internal DataSet GetDefaultDataSet()
        {
            return DataSetRegistry.DefaultDataSet;
        }

        /// <summary>
        /// The default data set and the areas of every data set; the server keeps no map style hashes.
        /// </summary>
        [JsonRpcMethod("GetServerInfo", true)]
        internal ServerInfo GetServerInfo()
        {
            List<NameBoundingBoxPair> areas = DataSetRegistry.AllDataSets.ConvertAll(
                dataSet => new NameBoundingBoxPair(dataSet.Name, dataSet.Repository.BoundingBoxData));
            return new ServerInfo(DataSetRegistry.DefaultDataSet.Name, areas.ToArray(), new Dictionary<string, string>());
        }

        /// <summary>
        /// The server has no traffic feeds: no traffic type has an identifier.
        /// </summary>
        [JsonRpcMethod("GetTrafficIdMappings", true)]
        internal Dictionary<string, string> GetTrafficIdMappings()
        {
            return new Dictionary<string, string>();
        }

        [JsonRpcMethod("GetServerLayers", true)]
        internal IServerLayer[] GetServerLayers()
        {
            return Tile.ServerLayers.ToArray();
        }
    }
}

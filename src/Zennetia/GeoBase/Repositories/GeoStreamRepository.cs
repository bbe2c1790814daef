using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Net;
using System.Reflection;
using App.Geocoding;
using Zennetia.GeoBase.GeoStream;
using Zennetia.GeoBase.GeoStream.Authentication;
using Zennetia.GeoBase.GeoStream.Server;
using Zennetia.GeoBase.Internal;
using Zennetia.GeoBase.Navigation;
using Zennetia.GeoBase.Traffic;
using Zennetia.GeoBase.Util;

namespace Zennetia.GeoBase.Repositories
{
    /// <summary>
    /// GeoStreamRepository provides a repository for GeoStream server data
    /// </summary>
    public class GeoStreamRepository : Repository, IDisposable
    {
        internal delegate void RepositoryCallback(GeoStreamRepository repository);

        /// <summary>
        /// Authentication modes used when talking to a GeoStream server.
        /// </summary>
        public enum AuthenticationMode
        {
            Cookie = 1,
            Url = 2,
            UnauthenticatedTileRequests = 4,
        }

        /// <summary>
        /// Types of traffic data provided by a GeoStream server.
        /// </summary>
        [Flags]
        public enum TrafficType
        {
            None = 0,
            Live = 1,
            Historic = 2,
        }

        RepositoryCallback onDisposeAction;
        GeoStreamConnection serverHelper;
        string vendorVersion;
        int? datasetHashCode;
        string[] mapDataSetNames;
        string copyrightString;
        ServerInfo serverInfo;
        DateTime serverInfoRenewTime;
        Dictionary<TrafficType, string> trafficIdMappings;
        bool disposed;

        static GeoStreamRepository()
        {
            // On Windows the cache sits under the TEMP folder; elsewhere it uses a fixed absolute
            // path.
            DefaultDiskCacheLocation = PlatformInfo.IsWindows
                ? Path.Combine(Environment.GetEnvironmentVariable("TEMP"), "GeoStreamCache")
                : "/var/GeoStreamCache";
        }

        /// <summary>
        /// Creates a repository for the given GeoStream servers.
        /// </summary>
        public GeoStreamRepository(params String[] servers)
            : this(string.Empty, string.Empty, servers)
        {
        }

        /// <summary>
        /// Creates a repository for the given GeoStream servers using the given credentials.
        /// </summary>
        public GeoStreamRepository(String username, string password, params String[] servers)
            : this(username, password, 0, servers)
        {
        }

        /// <summary>
        /// Creates a repository for the given GeoStream servers using the given credentials and authentication mode.
        /// </summary>
        public GeoStreamRepository(String username, string password, AuthenticationMode authMode, params String[] servers)
            : this(username, password, 0, (WebProxy)null, authMode, servers)
        {
        }

        /// <summary>
        /// Creates a repository for the given GeoStream servers using the given credentials and session duration.
        /// </summary>
        public GeoStreamRepository(String username, string password, int duration, params String[] servers)
            : this(username, password, duration, (WebProxy)null, servers)
        {
        }

        /// <summary>
        /// Creates a repository for the given GeoStream servers using the given proxy.
        /// </summary>
        public GeoStreamRepository(WebProxy proxy, params String[] servers)
            : this(string.Empty, string.Empty, 0, proxy, servers)
        {
        }

        /// <summary>
        /// Creates a repository for the given GeoStream servers using the given credentials, session duration and proxy.
        /// </summary>
        public GeoStreamRepository(String username, string password, int duration, WebProxy proxy, params String[] servers)
            : this(username, password, duration, proxy, AuthenticationMode.Cookie, servers)
        {
        }

        /// <summary>
        /// Creates a repository for the given GeoStream servers using the given credentials, session duration, proxy and authentication mode.
        /// </summary>
        public GeoStreamRepository(String username, string password, int duration, WebProxy proxy, AuthenticationMode authMode, params String[] servers)
        {
            // The license is checked before any connection object is built, so an unlicensed
            // caller fails without touching the network.
            GeoBaseLicense.VerifyGeoBaseAPILicense();
            
            serverHelper = new GeoStreamConnection(this, servers, username, password, duration, authMode, true);
            serverHelper.Proxy = proxy;
            // Initialize tests the connection, authenticates and reads the server version, so a
            // constructed repository always has a known server version or the constructor has
            // thrown.
            Initialize();

            // The fetch limit is set only after Initialize succeeds; if Initialize throws, no
            // instance is returned anyway.
            maxParallelFetches = DefaultMaxParallelFetches;
        }

        internal GeoStreamRepository(String protocol, AuthenticationMode authMode, RepositoryCallback onDisposeAction, params String[] servers)
        {
            GeoBaseLicense.VerifyGeoBaseAPILicense();
            
            this.onDisposeAction = onDisposeAction;
            // The connection gets a parameterless wrapper so that it can call back with this
            // repository without knowing the RepositoryCallback shape.
            serverHelper = new GeoStreamConnection(this, servers, protocol, authMode, onDisposeActionWrapped, true);
            Initialize();

            maxParallelFetches = DefaultMaxParallelFetches;
        }

        void onDisposeActionWrapped() { onDisposeAction(this); }

        /// <summary>
        /// GeoStream server authentication token.
        /// </summary>
        public String AuthToken
        {
            get { return serverHelper.AuthToken; }
            internal set { serverHelper.AuthToken = value; }
        }

        /// <summary>
        /// Controls whether HttpWebRequests use KeepAlive connections. Default is true.
        /// </summary>
        public bool UseKeepAlive
        {
            get { return serverHelper.KeepAlive; }
            set { serverHelper.KeepAlive = value; }
        }

        /// <summary>
        /// Controls whether "expect 100-continue" on POST is used. Default is true.
        /// </summary>
        public bool Expect100Continue
        {
            get { return serverHelper.Expect100Continue; }
            set { serverHelper.Expect100Continue = value; }
        }

        /// <summary>
        /// Controls whether gzip compression occurs in JSON Http requests. Default is true.
        /// </summary>
        public bool CompressJsonResponses
        {
            get { return compressJsonResponses; }
            set { compressJsonResponses = value; }
        }

        readonly Version minGeoStreamVersion = new Version("3.0.1.0");
        readonly Version vendorVersionMinVersion = new Version("4.49.0.0");

        bool compressJsonResponses = true;
        Dictionary<Country, DrivingSide> cachedDrivingSides = new Dictionary<Country, DrivingSide>();
        object driveOnRightLock = new object();
        readonly object coreTrafficInfoLock = new object();
        readonly object tileManagerLock = new object();
        int defaultMaxTilesInMemory = 100;
        string diskCacheLocation = DefaultDiskCacheLocation;

        private void Initialize()
        {
            serverHelper.TestConnection();
            serverHelper.EnsureAuthenticated();

            fetchServerVersion();

            //Check GeoStream version against the configured or built-in minimum
            Version requiredVersion = minGeoStreamVersion;
            var minimumGeoStreamVersionElement = ConfigurationManager.OpenExeConfiguration(Assembly.GetExecutingAssembly().Location).AppSettings.Settings["MinimumGeoStreamVersion"];

            if (minimumGeoStreamVersionElement != null && minimumGeoStreamVersionElement.Value != null && minimumGeoStreamVersionElement.Value.Length > 0)
                requiredVersion = new Version(minimumGeoStreamVersionElement.Value);

            var serverVersion = new Version(ServerVersion);

            // Servers older than the required version are rejected at construction, so later
            // version checks only have to tell apart releases at or above that minimum.
            if (serverVersion < requiredVersion)
                throw new GeostreamVersionTooOldException(serverVersion, requiredVersion);
        }

        /// <summary>
        /// Gets the vendor version string
        /// </summary>
        public override string VendorVersion
        {
            get
            {
                // Servers before 4.69 are never asked and always give an empty string.
                if (serverVersionObject >= new Version(4,69))
                {
                    // The result is cached after the first call. An RPC failure is cached as an
                    // empty string, so a failed lookup is not retried for the life of this
                    // instance.
                    if (vendorVersion == null)
                    {
                        try
                        {
                            vendorVersion = (string)Invoke("settings.ashx", "GetVendorVersion");
                        }
                        catch (GeoStreamRPCException)
                        {
                            vendorVersion = string.Empty;
                        }
                    }

                    return vendorVersion;
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// Gets the dataset hashcode
        /// </summary>
        public override int DatasetHashCode
        {
            get
            {
                // The hash is fetched once and cached until UseDataSets clears it. An RPC failure
                // caches 0, so 0 also means "unknown".
                if (datasetHashCode == null)
                {
                    try
                    {
                        // The server sends the hash as hexadecimal text, for example "1A" gives 26
                        // and "FFFFFFFF" gives -1. A reply that is not hex throws FormatException,
                        // which is not caught here.
                        datasetHashCode = int.Parse((string)Invoke("geocoder.ashx", "getDatasetHashCode"),
                                                    System.Globalization.NumberStyles.HexNumber);
                    }
                    catch (GeoStreamRPCException)
                    {
                        datasetHashCode = 0;
                    }
                }

                return (int)datasetHashCode;
            }
        }
        
        /// <summary>
        /// Check whether a server has data for a given country
        /// </summary>
        /// <param name="country"></param>
        /// <returns></returns>
        public override bool HasCountry(Country country)
        {
            return (bool)Invoke("settings.ashx", "HaveCountry", country);
        }

        /// <summary>
        /// Gets the driving side for a given country
        /// </summary>
        /// <param name="country"></param>
        /// <returns></returns>
        public override DrivingSide GetDrivingSide(Country country)
        {
            var drivingSide = DrivingSide.Unknown;

            // Only the lookup and the store hold the lock. The server call runs outside it, so two
            // threads asking for the same uncached country may both call the server, and the last
            // store wins.
            lock (driveOnRightLock)
            {
                if (cachedDrivingSides.TryGetValue(country, out drivingSide))
                    return drivingSide;
            }

            // Servers before 4.53 are never asked; Unknown is returned and cached for every
            // country.
            if (serverVersionObject >= new Version(4,53))
            {
                var reply = Invoke("settings.ashx", "GetDrivingSide", country);
                // The server may answer with the enum name as a string or with a value that casts
                // to DrivingSide. An unrecognised name leaves Unknown.
                if (reply is string)
                {
                    try { drivingSide = (DrivingSide)Enum.Parse(typeof(DrivingSide), reply as string); }
                    catch (ArgumentException) { }
                }
                else if (reply != null)
                    drivingSide = (DrivingSide)reply;
            }

            lock (driveOnRightLock)
            {
                // Unknown is cached as well, so a country the server could not resolve is not
                // asked again.
                cachedDrivingSides[country] = drivingSide;
            }

            return drivingSide;
        }

        /// <summary>
        /// Gets a list of datasets available on the GeoStream server
        /// </summary>
        public DataSet[] AvailableDataSets
        {
            get
            {
                // Servers before 3.1 give null rather than an empty array.
                if (serverVersionObject >= new Version(3, 1))
                {
                    var dataSets = (object[])Invoke("settings.ashx", "GetAvailableData");

                    var dataSetArray = new DataSet[dataSets.Length];

                    // Array.Copy casts each element to DataSet and throws InvalidCastException if
                    // the server returns anything else.
                    Array.Copy(dataSets, dataSetArray, dataSets.Length);

                    return dataSetArray;
                }
                return null;
            }
        }

        /// <summary>
        /// Gets the current map data set in use
        /// </summary>
        public string[] CurrentDataSetNames
        {
            get
            {
                return mapDataSetNames;
            }
        }

        /// <summary>
        /// Gets the default dataset for the GeoStream server.
        /// </summary>
        public DataSet DefaultDataSet
        {
            get
            {
                if (serverVersionObject >= new Version(3, 1))
                {
                    return (DataSet)Invoke("settings.ashx", "GetDefaultDataSet");
                }
                return null;
                
            }
        }

        /// <summary>
        /// Sets the dataset to use
        /// </summary>
        /// <param name="datasets">The datasets to use, provided in queried order</param>
        public void UseDataSets(params DataSet[] datasets)
        {
            var datasetNames = new string[datasets.Length];
            for (int i = 0; i < datasets.Length; ++i)
                datasetNames[i] = datasets[i].Name;

            UseDataSets(datasetNames);
        }
        
        /// <summary>
        /// Sets the dataset to use
        /// </summary>
        /// <param name="datasets">The datasets to use, provided in order of precedence</param>
        public void UseDataSets(params string[] datasets)
        {
            // The caller's array is kept by reference, not copied, so later changes to it change
            // the names in use.
            mapDataSetNames = datasets;

            // Clear cached data
            datasetHashCode = null;
            copyrightString = null;
        }

        /// <summary>
        /// Gets whether the repository has world data.
        /// </summary>
        public override bool HasGlobalData
        {
            get { throw new NotImplementedException("This action is not supported in GeoStream mode"); }
        }

        /// <summary>
        /// Gets the Countries the server has data for
        /// </summary>
        public override Country[] Countries
        {
            get {
                // The server returns country names. They are parsed case-insensitively, and a name
                // with no matching Country member throws ArgumentException.
                var names = (object[])Invoke("settings.ashx", "Countries");
                var countries = new Country[names.Length];

                var i = 0;
                foreach (var se in names)
                {
                    countries[i] = (Country)Enum.Parse(typeof(Country), se.ToString(), true);
                    i++;
                }

                return countries;
            }
        }

        /// <summary>
        /// Fetches copyright information for this server's datasets
        /// </summary>
        public override string CopyrightString
        {
            get
            {
                if (copyrightString == null)
                {
                    copyrightString = (string)Invoke("settings.ashx", "GetCopyrightString");
                }
                return copyrightString;
            }
        }

        /// <summary>
        /// The default dataset only has regions implicitly.
        /// </summary>
        public override string[] Regions
        {
            get { throw new NotSupportedException("Cannot retrieve regions from a GeoStreamRepository object"); }
        }


        [Unobfuscated]
        internal ServerInfo ServerInfo
        {
            get
            {
                // The lazy load runs under the lock so that concurrent readers trigger only one
                // fetch. RefreshServerInfo itself takes no lock, so a direct call can race with
                // this.
                lock (coreTrafficInfoLock)
                {
                    if(serverInfo == null)
                        RefreshServerInfo();
                }

                return serverInfo;
            }
        }

        internal void RefreshServerInfo()
        {
            serverInfo = (ServerInfo)Invoke("settings.ashx", "GetServerInfo");
            // The time is recorded in UTC so that ServerInfoTimestamp compares the same way across
            // time zones.
            serverInfoRenewTime = DateTime.UtcNow;
        }

        internal DateTime ServerInfoTimestamp
        {
            get { return serverInfoRenewTime; }
        }

        Dictionary<TrafficType, string> TrafficIdMappings
        {
            get
            {
                if (trafficIdMappings == null)
                {
                    // Servers older than 4.49 get an empty mapping, so GetTraffic returns null for
                    // every traffic type.
                    if (new Version(ServerVersion) < vendorVersionMinVersion)
                    {
                        trafficIdMappings = new Dictionary<TrafficType, string>();
                    }
                    else
                    {
                        var idMappingsStrings = (Dictionary<string, string>) Invoke("settings.ashx", "GetTrafficIdMappings");
                        // The mapping is fetched once and cached for the life of the instance.
                        trafficIdMappings = ToTrafficNetworkIdMappings(idMappingsStrings);
                    }
                }

                return trafficIdMappings;
            }
        }

        private Dictionary<TrafficType, string> ToTrafficNetworkIdMappings(Dictionary<string, string> rawStrings)
        {
            var networkIdMappings = new Dictionary<TrafficType, string>();

            foreach (var kvPair in rawStrings)
            {
                var stringId = kvPair.Key;
                var trafficIdentifier = kvPair.Value;

                TrafficType id;
                // Keys that do not parse as a TrafficType are dropped. If two keys parse to the
                // same type, the later one overwrites the earlier.
                if (EnumLookup<Enum>.TryParse<TrafficType>(stringId, out id))
                    networkIdMappings[id] = trafficIdentifier;
            }

            return networkIdMappings;
        }

        internal GeostreamTraffic GetTraffic(TrafficType type)
        {
            string trafficIdentifier;

            // Null means the server has no identifier for this traffic type.
            if (TrafficIdMappings.TryGetValue(type, out trafficIdentifier))
                return new GeostreamTraffic(trafficIdentifier);
            
            return null;
        }

        /// <summary>
        /// Gets the bounding box data of the server's default dataset.
        /// </summary>
        /// <returns>An array of BoundingBoxData pairs</returns>
        public override RepositoryBoundingBoxData[] BoundingBoxData
        {
            get
            {
                // The default dataset is matched by name. If none matches, an empty array is
                // returned instead of null.
                foreach (NameBoundingBoxPair c in ServerInfo.DataSetsRepositoryData)
                {
                    if (c.DataSetName == ServerInfo.DefaultDataSetName)
                        return c.BoundingBoxData;
                }

                return new RepositoryBoundingBoxData[0];
            }
        }

        internal string DefaultDataSetName
        {
            get
            {
                return ServerInfo.DefaultDataSetName;
            }
        }

        internal string MapStyleHash
        {
            get
            {
                return ServerInfo.GetMapStyleHash(string.Empty);
            }
        }

        internal override void ApplyTo(Action<Repository> body)
        {
            body(this);
        }

        

        #region Tiling

        /// <summary>
        /// Gets / Sets the maximum amount of simultaneous webrequests used for retching map tiles.
        /// </summary>
        public int MaxParallelTileFetchThreads
        {
            get { return maxParallelFetches; }
            // Zero and negative values are rejected. The fetcher is built lazily with the value
            // current at that moment, so later changes do not reach an existing fetcher.
            set { if (value <= 0) throw new ArgumentException("MaxParallelTileFetchThreads must be greater than 0"); maxParallelFetches = value; }
        }

        const long DiskTileCacheSize = 52428800L;
        const int DefaultMaxParallelFetches = 8;
        const int tileRequestSize = 20;

        int maxParallelFetches;

        TileFetcher tileManager;
        TileCache geoStreamTileStore;

        internal TileFetcher Fetcher
        {
            get
            {
                // Creating the fetcher also creates the tile store, with the disk cache on, if no
                // store exists yet.
                return tileManager ?? (tileManager = new TileFetcher(this, TileCacheProvider, MaxParallelTileFetchThreads, tileRequestSize));
            }
        }

        /// <summary>
        /// The first access creates a store with the disk cache enabled. Creation and replacement
        /// run under tileManagerLock.
        /// </summary>
        internal ITileCacheProvider TileCacheProvider { get { lock (tileManagerLock) { if (geoStreamTileStore == null) CreateTileStore(true); } return geoStreamTileStore; } }

        /// <summary>
        /// Enables/Disables caching of map-tile images on the disk.
        /// </summary>
        public bool UseDiskTileCache
        {
            get
            {
                return TileCacheProvider.DiskTileStore != null;
            }
            set
            {
                // The check reads the store outside the lock. A new store is built only when the
                // requested state differs, and any tiles held in memory are lost when it is.
                if (value != UseDiskTileCache)
                    lock (tileManagerLock) CreateTileStore(value);
            }
        }

        /// <summary>
        /// The default location used as the DiskCacheLocation.
        /// </summary>
        public static string DefaultDiskCacheLocation { get; private set; }

        /// <summary>
        /// The directory used by the on disk tile store when caching is enabled.
        /// </summary>
        public string DiskCacheLocation
        {
            get
            {
                return diskCacheLocation;
            }
            set
            {
                // Normalize
                var newValue = Path.GetFullPath(value);

                // Access is checked only for a directory that already exists; a path that does not
                // exist yet is accepted without a check.
                if (Directory.Exists(newValue))
                    checkAccessRights(newValue);

                if (newValue != diskCacheLocation)
                {
                    diskCacheLocation = newValue;

                    // When the disk cache is on, a new store is built at the new location. When it
                    // is off, the new path is only stored for later use.
                    if (UseDiskTileCache)
                        lock (tileManagerLock) CreateTileStore(true);
                }
            }
        }

        /// <summary>
        /// Checks whether we have read and write access roghts to a given directory by attempting to read and write a test file in that directory.
        /// </summary>
        /// <param name="directoryPath">Directory to check</param>
        private void checkAccessRights(string directoryPath)
        {
            String testFile = Path.Combine(directoryPath, Path.GetRandomFileName());
            try {
                // Random names are drawn until one is unused, so an existing file is never
                // overwritten or deleted.
                while (File.Exists(testFile)) {
                    testFile = Path.Combine(directoryPath, Path.GetRandomFileName());
                }
                File.Create(testFile).Close();
                // Create proves write access, the read-only open proves read access, and Delete
                // proves removal.
                File.Open(testFile, FileMode.Open, FileAccess.Read).Close();
                File.Delete(testFile);
            } catch (UnauthorizedAccessException ex) {
                // Cleanup errors are ignored so that the access error reported is the one from the
                // check.
                try { File.Delete(testFile); } catch { }
                throw new UnauthorizedAccessException(String.Format("Read or write access missing for '{0}'", directoryPath), ex);
            }
        }

        #endregion

        /// <summary>
        /// The ServerURLs property returns the URLs for the 
        /// servers being used to run this repository.
        /// </summary>
        public string[] ServerURLs
        {
            get { return serverHelper.ServerUrls; }
        }

        internal GeoStreamConnection Connection
        {
            get { return serverHelper; }
            set { serverHelper = value; }
        }

        string serverVersion;
        Version serverVersionObject;

        void fetchServerVersion()
        {
            // A null or empty version reply is treated as the built-in minimum, so the Version
            // parse below always gets a parseable string and such a server passes the minimum
            // check.
            serverVersion = (string)Invoke("Settings.ashx", "Version");

            if (string.IsNullOrEmpty(serverVersion))
                serverVersion = minGeoStreamVersion.ToString();

            serverVersionObject = new Version(serverVersion);
        }

        /// <summary>
        /// Controls the total amount of time the GeoStreamRepository object 
        /// both waits for a request to be sent to a server 
        /// and for the server to respond to that request.
        /// </summary>
        public int RequestTimeoutMs
        {
            get { return serverHelper.RequestTimeout; }
            set { serverHelper.RequestTimeout = value; }
        }

        /// <summary>
        /// Controls the total amount of time the GeoStreamRepository object 
        /// both waits for a tile request to be sent to a server 
        /// and for the server to respond to that tile request.
        /// </summary>
        public int TileRequestTimeoutMs
        {
            get { return serverHelper.TileTimeout; }
            set { serverHelper.TileTimeout = value; }
        }

        /// <summary>
        /// Gets the version number of the GeoStream server.
        /// </summary>
        public String ServerVersion
        {
            get { return serverVersion; }
        }

       

        #region Invoke

        /// <summary>
        /// Invokes a GeoStream JSON method
        /// </summary>
        /// <param name="target">Target derictory URL segment</param>
        /// <param name="method">Method to invoke</param>
        /// <param name="argSets">Arguments for the calls; each array defines the arguments to pass for one of the calls</param>
        /// <returns>The return value of the methods</returns>
        internal object ExecuteBatch(string target, string method, params object[][] argSets)
        {
            return ExecuteBatch(new JSONCall(target), method, argSets);
        }
        /// <summary>
        /// Invokes a GeoStream JSON method
        /// </summary>
        /// <param name="target">Target derictory URL segment</param>
        /// <param name="method">Method to invoke</param>
        /// <param name="callsPerThread">The amount of calls each thread will process before finishing/requesting a next</param>
        /// <param name="argSets">Arguments for the calls; each array defines the arguments to pass for one of the calls</param>
        /// <returns>The return value of the methods</returns>
        internal object ExecuteBatch(string target, string method, int callsPerThread, params object[][] argSets)
        {
            return ExecuteBatch(new JSONCall(target), method, callsPerThread, argSets);
        }
        /// <summary>
        /// Invokes a GeoStream JSON method
        /// </summary>
        /// <param name="call">The JSONCall object to invoke the method with</param>
        /// <param name="method">Method to invoke</param>
        /// <param name="argSets">Arguments for the calls; each array defines the arguments to pass for one of the calls</param>
        /// <returns>The return value of the methods</returns>
        internal object ExecuteBatch(JSONCall call, string method, params object[][] argSets)
        {
            // Using the call count as the batch size sends every invocation in a single MultiCall.
            // An empty argSets throws IndexOutOfRangeException.
            return ExecuteBatch(call, method, argSets[0].Length, argSets);
        }
        /// <summary>
        /// Invokes a GeoStream JSON method
        /// </summary>
        /// <param name="call">The JSONCall object to invoke the method with</param>
        /// <param name="method">Method to invoke</param>
        /// <param name="callsPerThread">The amount of calls each thread will process before finishing/requesting a next</param>
        /// <param name="argSets">Arguments for the calls; each array defines the arguments to pass for one of the calls</param>
        /// <returns>The return value of the methods</returns>
        internal object ExecuteBatch(JSONCall call, string method, int callsPerThread, params object[][] argSets)
        {
            // argSets is grouped by parameter, not by call: argSets[j][i] is argument j of call i.
            // For example, {{a1,a2,a3},{b1,b2,b3}} gives three calls (a1,b1), (a2,b2), (a3,b3).
            // Every inner array must be at least as long as argSets[0].
            var methodInvocations = new object[argSets[0].Length];
            for (int i = 0; i < argSets[0].Length; i++)
                methodInvocations[i] = JSONCall.CreateMethodInvocation(method, ArrayUtils.ConvertAll<object[], object>(argSets, j => j[i]));
            var results = new JSONResponse[methodInvocations.Length];
            // Calls are sent in chunks of callsPerThread. For example, 5 calls with a chunk size
            // of 2 send [0,1], [2,3] and [4]. A callsPerThread of zero or less never advances i,
            // so the loop does not end.
            for (int i = 0; i < methodInvocations.Length; i += callsPerThread)
            {
                int callsInThisBatch = Math.Min(callsPerThread, (methodInvocations.Length - i));
                var thisBatch = ArrayUtils.SubArray(methodInvocations, i, callsInThisBatch);
                // Each chunk's responses are copied at that chunk's offset, so results[i] answers
                // invocation i.
                call.MultiCall(this, GeoStreamMode.NotSpecified, thisBatch).CopyTo(results, i);
            }

            return results;
        }

        /// <summary>
        /// Invokes a GeoStream JSON method
        /// </summary>
        /// <param name="target">Target derictory URL segment</param>
        /// <param name="method">Method to invoke</param>
        /// <param name="args">Arguments for the invoked method</param>
        /// <returns>The return value of the method</returns>
        [Unobfuscated]
        internal object Invoke(string target, string method, params object[] args)
        {
            var call = new JSONCall(target);
            return Invoke(call, method, args);
        }

        /// <summary>
        /// Invokes a GeoStream JSON method
        /// </summary>
        /// <param name="call">The JSONCall object to invoke this method with</param>
        /// <param name="method">Method to invoke</param>
        /// <param name="args">Arguments for the invoked method</param>
        /// <returns>The return value of the method</returns>
        [Unobfuscated]
        internal object Invoke(JSONCall call, string method, params object[] args)
        {
            return call.Invoke(this, method, GeoStreamMode.NotSpecified, args);
        }

        /// <summary>
        /// Invokes a GeoStream JSON method
        /// </summary>
        /// <param name="target">Target derictory URL segment</param>
        /// <param name="method">Method to invoke</param>
        /// <param name="geoStreamMode">A switch to force GeoStream mode to route or geocode. The default is route.</param>
        /// <param name="args">Arguments for the invoked method</param>
        /// <returns>The return value of the method</returns>
        [Unobfuscated]
        internal object Invoke(string target, string method, GeoStreamMode geoStreamMode, params object[] args)
        {
            var call = new JSONCall(target);
            return call.Invoke(this, method, geoStreamMode, args);
        }
        #endregion

        private void CreateTileStore(bool useDiskTileCache)
        {
            // The new store is built before the old one is disposed, so the field never holds a
            // disposed store. Tiles cached in the old store are dropped.
            var newTileStore = new TileCache(defaultMaxTilesInMemory);

            if (useDiskTileCache)
                // default tile cache size of 50MB
                newTileStore.DiskTileStore = new DiskCache(DiskTileCacheSize, diskCacheLocation);

            if (tileManager != null)
            {
                tileManager.Dispose();
                tileManager = null;
            }

            if (geoStreamTileStore != null)
            {
                geoStreamTileStore.Dispose();
            }
            geoStreamTileStore = newTileStore;
        }

        protected override void Dispose(bool disposing)
        {
            // Repeated Dispose calls return here, so the fetcher and tile store are disposed only
            // once.
            if (disposed)
                return;

            if (disposing)
            {
                // The fetcher is disposed before the store it reads from.
                if(tileManager != null)
                    tileManager.Dispose();

                lock (tileManagerLock)
                {
                    if (geoStreamTileStore != null)
                    {
                        geoStreamTileStore.Dispose();
                        geoStreamTileStore = null;
                    }
                }
            }

            disposed = true;

            base.Dispose(disposing);
        }
    }
}

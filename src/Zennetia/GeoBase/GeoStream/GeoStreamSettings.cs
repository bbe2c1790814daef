/*
 * Reads the application's appSettings in the static constructor into static properties covering
 * logging, tile sizes and scales, cache limits, routing and multi-call time limits, and loads
 * logging-handler and location-search plugins from DLLs beside the executing assembly. A separate
 * XML file given to TryLoadGeoStreamConfigFile rebuilds external geocoders, image underlays and
 * per-worker-pool limits; its three loaders each run, log their own failure and report it through
 * a combined boolean. Loggers are created before anything else because plugin loading and the XML
 * loaders report errors through GeoStreamLog. Extra integer and double settings are read on demand
 * and cached per key after their first read. Data, cache, stats and logs directories are resolved
 * lazily from config on first access.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Web;
using App.Geocoding;
using Zennetia.GeoBase.Diagnostics;
using Zennetia.GeoBase.Geocoding;
using Zennetia.GeoBase.Geocoding.Plugins;
using Zennetia.GeoBase.GeoStream.Logging;
using Zennetia.GeoBase.GeoStream.Server.Config;
using Zennetia.GeoBase.GeoStream.Server;
using Zennetia.GeoBase.Internal;
using Zennetia.GeoBase.Routing;
using Zennetia.GeoBase.Util;
using LogFactory = Zennetia.GeoBase.Geocoding.Plugins.LogFactory;

namespace Zennetia.GeoBase.GeoStream
{
    /// <summary>
    /// Settings used by the GeoStream assembly
    /// </summary> 
    [Unobfuscated]
    // ReSharper disable once InconsistentNaming
    class GeoStreamSettings
    {
        internal const string GeoStreamConfigKey = "GeoStreamConfig";
        public const string AuthCookieName = "auth_geostream";

        /// <summary>
        /// Multiplies the RouteHighlightTimeLimit config integer before it is assigned, so a value
        /// of "5" becomes 5000.
        /// </summary>
        private const int MillisecondsToSecondsRatio = 1000;
        private const string LocationSearchPluginsKey = "LocationSearchPlugins";
        private const string EventLoggerHandlersPluginKey = "EventLoggerHandlersPlugin";
        private const string MultiCallTimeLimitKey = "MultiCallTimeLimit";
        private const string InitialSeedingInProgressKey = "InitialSeedingInProgress";

        public const string GeocodingTimeLimitKey = "GeocodingTimeLimit";
        public const string RoutingTimeLimitKey = "RoutingTimeLimit";
        public const string RouteHighlightTimeLimitKey = "RouteHighlightTimeLimit";
        internal const string RoutingSoftTimeoutFractionKey = "RoutingSoftTimeoutFraction";
        internal const string RouteHighlightSoftTimeoutFractionKey = "RouteHighlightSoftTimeoutFraction";

        public const string VectorStyleDirectoryKey = "VectorStyleDirectory";
        public const string VectorSpriteDirectoryKey = "VectorSpriteDirectory";
        public const string DefaultVectorStyleKey = "DefaultVectorStyle";

        public static EventLogger GeoStreamLog { get; private set; }
        public static EventLogger FailedGeoCodeLogger { get; private set; }
        public static EventLogger WMSLogger { get; private set; }
        public static EventLogger GeocodingLogger { get; private set; }
        public static EventLogger RequestLogger { get; private set; }
        public static EventLogger LiveStatsLogger { get; private set; }
        public static bool LogClientInfo { get; private set; }
        
        // Total amount the TrafficSuperTile Disk Caching will be allowed to use up
        // on the hard drive
        public static int TrafficSuperTileMaxCacheSize { get; private set; }

        /// <summary>
        /// Has a public setter, so its value can be changed after the static constructor has read
        /// it from config.
        /// </summary>
        public static bool SkipTileCachePluginCheck { get; set; }
        public static bool SkipStatisticsDataSourcePluginCheck { get; set; }
        public static bool UseLegacyStyle { get; private set; }
        public static bool EnableTilesWithoutAuth { get; private set; }
        public static bool EnforceFontsInstalled { get; private set; }
        public static bool ForceStringBTreesIndexes { get; private set; }

        /// <summary>
        /// Read once at startup from the InitialSeedingInProgress app setting and never refreshed.
        /// </summary>
        internal static bool IsInitialSeedingInProgress { get; private set; }
        /// <summary>
        /// Registered with ConfigFileReloader in InitializeConfigSources and reloaded there once
        /// immediately.
        /// </summary>
        static GeoStreamSettingsByKeyString _geostreamConfig;

        /// <summary>
        /// Per-key caches filled by GetIntSetting and GetDoubleSetting; once a key is stored it is
        /// never reread from config.
        /// </summary>
        private static Dictionary<string, int> __miscConfigIntValues = new Dictionary<string, int>();
        private static Dictionary<string, double> __miscConfigDoubleValues = new Dictionary<string, double>();
        /// <summary>
        /// Guards both cache dictionaries; the config read itself happens outside the lock.
        /// </summary>
        private static object __miscConfigValueLock = new object();

        /// <summary>
        /// Holds either the handlers created by the EventLoggerHandlersPlugin DLL or, when that is
        /// absent or fails to load, a default EventLoggerHandlers.
        /// </summary>
        private static AbstractEventLoggerHandlers __eventLoggerHandlers;

        /// <summary>
        /// The Maximum amount of metatiles to cache. 0 for no limit.
        /// </summary>
        public static int MaxSuperTileCacheSize { get; private set; }

        /// <summary>
        /// The number of threads to use to render metatiles
        /// </summary>
        public static int NumberOfCachingThreads { get; private set; }
        internal static bool VectorTilesEnabled { get; private set; }

        /// <summary>
        /// Configured scale factors for base tile sizes
        /// </summary>
        private static int[] __allowedBaseTileSizes;

        /// <summary>
        /// Configured allowed scale factors
        /// </summary>
        private static int[] __allowedScales;

        public static bool AllowTileCacheFallback { get; private set; }
        /// <summary>
        /// Either 1 or 2, chosen by the UseLegacyDatasetHashes flag in the static constructor.
        /// </summary>
        public static int MaxSupportedDataSetHashVersion { get; private set; }

        /// <summary>
        /// Combined with DefaultAllowedScales, AllowedBaseTileSizes yields 300 and 600 when neither
        /// list is configured.
        /// </summary>
        private static readonly int[] DefaultAllowedBaseTileSizes = new[] { 300 };

        /// <summary>
        /// Default allowed scale factors
        /// </summary>
        private static readonly int[] DefaultAllowedScales = new[] { 1, 2 };

        /// <summary>
        /// Runs once before first use of any static member; the config readers it calls log and
        /// return defaults instead of throwing, since an exception escaping a static constructor
        /// leaves the whole type unusable through TypeInitializationException.
        /// </summary>
        static GeoStreamSettings()
        {
            // Must come first: SetupLogs creates the EventLoggers, and the plugin loading below
            // reports failures through GeoStreamLog.
            SetupLogs();

            UseLegacyStyle = IsConfigKeyTrue("UseLegacyStyle");
            
            LogClientInfo = IsConfigKeyTrue("ClientLogging");
            
            // Only ever turns watermarks off; when the key is absent Settings.WatermarksEnabled
            // keeps whatever value it already had.
            if (IsConfigKeyTrue("DisableWatermarks"))
                Settings.WatermarksEnabled = false;

            EnableTilesWithoutAuth = IsConfigKeyTrue("EnableTilesWithoutAuth");

            // The current Route.MemoryLimit is the fallback, so a missing or unparsable key leaves
            // it unchanged.
            Route.MemoryLimit = GetIntFromConfig("RoutingMemoryLimit", Route.MemoryLimit);
            
            TrafficSuperTileMaxCacheSize = GetIntFromConfig("TrafficSuperTileMaxCacheSize", 50);

            MaxSuperTileCacheSize = GetIntFromConfig("MaxSuperTileCacheSize", 0);

            NumberOfCachingThreads = GetIntFromConfig("NumberOfCachingThreads", 4);
            
            var intParser = new IntListParser();
            // A list with any unparsable item falls back to the whole default, so "256,x" gives
            // {300}, not {256}.
            __allowedBaseTileSizes = intParser.ParseConfigList("AllowedBaseTileSizes", DefaultAllowedBaseTileSizes);
            __allowedScales = intParser.ParseConfigList("AllowedScales", DefaultAllowedScales);

            // Creates empty dictionaries before config sources load, so the worker-pool properties
            // are never null even when the XML file has no WorkerPool entries.
            InitializeWorkerPoolSettings();
            InitializeConfigSources();

            // The existing RouteHighlightTimeout is the fallback; a configured "10" is stored as
            // 10000.
            Zennetia.GeoBase.GeoStream.Server.JSONRoute.RouteHighlightTimeout = GetValueFromConfig(RouteHighlightTimeLimitKey, s => MillisecondsToSecondsRatio * int.Parse(s), Zennetia.GeoBase.GeoStream.Server.JSONRoute.RouteHighlightTimeout);
            // The config value is whole seconds, so "30" gives 30 seconds; absent or unparsable
            // leaves TimeSpan.Zero.
            MultiCallTimeLimit = GetTimeSpanFromConfig(MultiCallTimeLimitKey, TimeSpan.Zero);

            SkipTileCachePluginCheck = IsConfigKeyTrue("SkipTileCachePluginCheck");
            SkipStatisticsDataSourcePluginCheck = IsConfigKeyTrue("SkipStatisticsDataSourcePluginCheck");

            EnforceFontsInstalled = IsConfigKeyTrue("EnforceFontsInstalled");

            ForceStringBTreesIndexes = IsConfigKeyTrue("ForceStringBTreesIndexes");

            IsInitialSeedingInProgress = IsConfigKeyTrue(InitialSeedingInProgressKey);

            // Enables vector tiles whenever the setting is non-empty; the directory itself is not
            // checked for existence here.
            VectorTilesEnabled = !String.IsNullOrEmpty(ConfigurationManager.AppSettings[VectorStyleDirectoryKey]);

            AllowTileCacheFallback = IsConfigKeyTrue("AllowTileCacheFallback");

            // Any value other than a case-insensitive "True" selects version 2.
            MaxSupportedDataSetHashVersion = IsConfigKeyTrue("UseLegacyDatasetHashes") ? 1 : 2;

            // A missing, zero or negative DecompressionCacheSizeMb leaves the decompression cache
            // size untouched.
            SetDecompressionCacheSizeFromConfig();

            LoadLocationSearchPlugins();

            Log.Info("GeoStream Server Initialized");
        }

        /// <summary>
        /// Sends one geocoding record whose fields travel as name/value pairs attached to the
        /// logger, not in the message text.
        /// </summary>
        public static void LogGeocodingResult(string operationType, TimeSpan time, string query, LatLon locationHint, Country[] countries, List<Pair<string, object>> otherValues)
        {
            // LocationHint is logged as null when it equals LatLon.Empty, so an unset hint does
            // not appear as a coordinate.
            var values = new List<Pair<string, object>>
                         {
                             new Pair<string, object>("GeocodeType", operationType),
                             new Pair<string, object>("Time", time.TotalMilliseconds),
                             new Pair<string, object>("Query", query),
                             new Pair<string, object>("LocationHint", locationHint != LatLon.Empty ? locationHint.ToString() : null),
                             new Pair<string, object>("Countries", ArrayUtils.ConvertAll<Country, string>(countries, CountryToString.GetRawName))
                         };
            // The five standard fields come first, then otherValues in their given order;
            // Enumerable.Concat throws if otherValues is null.
            var loggingValues = values.Concat(otherValues).ToList();

            // The message is empty because the content is carried by the pairs passed to
            // GetLogFactory.
            GeocodingLogger.GetLogFactory(loggingValues).Info(string.Empty);
        }

        /// <summary>
        /// Allowed Base Tile Sizes including their Scaled Versions.
        /// </summary>
        public static int[] AllowedBaseTileSizes
        {
            // Builds a new array on each call, iterating base sizes outer and scales inner: bases
            // {256,300} with scales {1,2} give 256, 512, 300, 600.
            get
            {
                var allowedSizes = new List<int>();
                foreach (var baseSize in __allowedBaseTileSizes)
                {
                    allowedSizes.AddRange(from allowedScale in __allowedScales
                                          select baseSize * allowedScale);
                }

                return allowedSizes.ToArray();
            }
        }

        /// <summary>
        /// Allowed Base Tile sizes without their Scaled Versions.
        /// </summary>
        public static int[] AllowedUnscaledBaseTileSizes
        {
            // Returns the stored array itself, so element changes made by a caller are seen by
            // AllowedBaseTileSizes and every other reader.
            get { return __allowedBaseTileSizes; }
        }

        /// <summary>
        /// Allowed Scale Factors
        /// </summary>
        public static int[] AllowedScales
        {
            get { return __allowedScales; }
        }

        private static string __binDir;

        public static string BinDirectory
        {
            get
            {
                if (String.IsNullOrEmpty(__binDir))
                { // set if not set
                    // Resolves the CodeBase URI to a local file path and keeps its directory,
                    // which LoadLocationSearchPlugins and SetupLogs use to locate plugin DLLs.
                    __binDir = Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().GetName().CodeBase).LocalPath);
                }
                return __binDir;
            }
        }

        /// <summary>
        /// The directory where geostream data like ImageUnderlays, CSM Pois, Stats and cached tiles are stored.
        /// </summary>
        private static string __geoStreamDataDir;

        /// <summary>
        /// The directory where geostreamdata is stored. If the app config does not have a root
        /// path specified it is prefixed with the app root.
        /// </summary>
        public static string GeoStreamDataDirectory
        {
            get
            {
                if (String.IsNullOrEmpty(__geoStreamDataDir))
                {
                    // GeoStreamDataFolder wins, then TileCacheFolder, then "tiles"; an
                    // empty-string setting is not null, so it stops the chain.
                    __geoStreamDataDir = ConfigurationManager.AppSettings["GeoStreamDataFolder"]
                        ?? ConfigurationManager.AppSettings["TileCacheFolder"] //TileCacheDirectory Legacy config value
                        ?? "tiles";

                    // A relative value is joined to the process's current directory at first
                    // access, not re-evaluated later; an empty value therefore resolves to the
                    // current directory itself.
                    if (!Path.IsPathRooted(__geoStreamDataDir))
                    {
                        __geoStreamDataDir = Path.Combine(Directory.GetCurrentDirectory(), __geoStreamDataDir);
                    }
                }
                return __geoStreamDataDir;
            }
        }

        /// <summary>
        /// Directory where GeoStream stores cached tiles.
        /// </summary>
        public static string TileCacheDirectory
        {
            // Cache, Stats and Logs subfolders are combined on every call but share the data
            // directory fixed at its first resolution.
            get { return Path.Combine(GeoStreamDataDirectory, "Cache"); }
        }

        public static string StatsDirectory
        {
            get { return Path.Combine(GeoStreamDataDirectory, "Stats"); }
        }

        public static string LogsDirectory
        {
            get { return Path.Combine(GeoStreamDataDirectory, "Logs"); }
        }

        /// <summary>
        /// Set once by the static constructor from whole seconds in config; TimeSpan.Zero when
        /// absent or unparsable.
        /// </summary>
        public static TimeSpan MultiCallTimeLimit { get; private set; }

        private static void InitializeConfigSources()
        {
            _geostreamConfig = new GeoStreamSettingsByKeyString();
            ConfigFileReloader.Instance.AddConfigSource(_geostreamConfig);
            // Loads immediately after registering so settings are available without waiting for
            // the reloader to fire.
            _geostreamConfig.TryReload();
        }

        /// <summary>
        /// Reads the key from config on first request with a fallback of 0 and caches it; later
        /// changes to the app setting are not picked up.
        /// </summary>
        internal static int GetIntSetting(string key)
        {
            int ret;
            lock (__miscConfigValueLock)
            {
                if (__miscConfigIntValues.ContainsKey(key))
                    return __miscConfigIntValues[key];
            }
            // The lock is released during the config read, so two threads missing the same key may
            // both read it and both store the same value.
            ret = GetIntFromConfig(key, 0);
            lock (__miscConfigValueLock)
            {
                __miscConfigIntValues[key] = ret;
            }
            return ret;
        }

        /// <summary>
        /// The cache is keyed only by name, so the default supplied on the first call is the one
        /// that sticks; a later call with another default still gets the cached value.
        /// </summary>
        internal static double GetDoubleSetting(string key, double defaultValue = 0)
        {
            double ret;
            lock (__miscConfigValueLock)
            {
                if (__miscConfigDoubleValues.ContainsKey(key))
                    return __miscConfigDoubleValues[key];
            }
            ret = GetDoubleFromConfig(key, defaultValue);
            lock (__miscConfigValueLock)
            {
                __miscConfigDoubleValues[key] = ret;
            }
            return ret;
        }

        private static void SetDecompressionCacheSizeFromConfig()
        {
            var size = GetIntFromConfig("DecompressionCacheSizeMb", 0);
            if (size > 0)
            {
                // Converts megabytes to bytes, e.g. 64 becomes 67108864.
                Settings.SetDecompressionCacheSize((uint) (size*1024*1024));
            }
        }

        private static void LoadLocationSearchPlugins()
        {
            string pluginNames = ConfigurationManager.AppSettings[LocationSearchPluginsKey];
            if (!string.IsNullOrEmpty(pluginNames))
            {
                // Comma-separated names, each trimmed; blank entries such as the middle of "a, ,b"
                // are skipped.
                foreach (var pluginName in pluginNames.Split(','))
                {
                    var plugin = pluginName.Trim();
                    if (!string.IsNullOrEmpty(plugin))
                    {
                        // Each name maps to "<name>.dll" in BinDirectory.
                        string plugInPath = string.Format("{0}/{1}.dll", BinDirectory, plugin);
                        // An empty argument array means the plugin type is created through its
                        // parameterless constructor; each DLL's failure is logged and the next
                        // name is still tried.
                        TryLoadPlugin<LocationSearchSource>(plugInPath, s => LocationSearch.AddSearchSource(s), new object[0]);
                    }
                }
            }
        }

        /// <summary>
        /// Uses GeoStreamLog as the logger; every TryLoadPlugin overload ends in LoadPlugin and
        /// turns any exception into a logged error.
        /// </summary>
        internal static void TryLoadPlugin<T>(string filename, Action<T> onSuccess, params object[] args)
        {
            TryLoadPlugin(filename, GeoStreamLog, onSuccess, args);
        }

        internal static void TryLoadPlugin<T>(string filename, ILogger logger, Action<T> onSuccess, params object[] args)
        {
            try
            {
                LoadPlugin(filename, logger, onSuccess, args);
            }
            catch (Exception ex)
            {
                // The error names the requested plugin type, e.g. "Unable to initialize
                // LocationSearchSource plugin".
                var pluginType = typeof(T);
                string type = pluginType.Name;
                logger.LogException(ex, "Unable to initialize {0} plugin: {1}", type, ex);
            }
        }

        internal static void TryLoadPlugin<T>(string filename, Action<T> onSuccess)
        {
            TryLoadPlugin(filename, GeoStreamLog, onSuccess);
        }

        internal static void TryLoadPlugin<T>(string filename, ILogger logger, Action<T> onSuccess)
        {
            // A null argument array makes Activator.CreateInstance use the parameterless
            // constructor.
            TryLoadPlugin(filename, logger, onSuccess, (object[])null);
        }

        internal static void LoadPlugin<T>(string filename, Action<T> onSuccess, params object[] args)
        {
            LoadPlugin(filename, GeoStreamLog, onSuccess, args);
        }

        /// <summary>
        /// Loads the DLL and instantiates only the first type that matches T, handing it to
        /// onSuccess; if no type matches, nothing is called and no error is raised.
        /// </summary>
        internal static void LoadPlugin<T>(string filename, ILogger logger, Action<T> onSuccess, params object[] args)
        {
            var pluginType = typeof (T);
            string type = pluginType.Name;
            // Throws instead of returning so the TryLoadPlugin wrappers log a clear "file not
            // found" error.
            if (!File.Exists(filename))
            {
                throw new FileNotFoundException(string.Format("{0} file not found.", filename), filename);
            }

            Assembly myDLL = Assembly.LoadFile(filename);
            foreach (var dllType in myDLL.GetTypes())
            {
                // The interface check matches by simple name only, so any interface whose name
                // equals T's name qualifies; otherwise the type must derive from T.
                if (dllType.GetInterface(type) == null && !dllType.IsSubclassOf(typeof(T))) continue;
                logger.Debug("{0} of type {1} found", typeof(T).Name, dllType.Name);
                Type activationType = dllType;
                // An open generic plugin type is closed with T's first generic argument, which
                // requires T itself to be a constructed generic type.
                if (dllType.ContainsGenericParameters)
                {
                    var castedInterfaceGenericType = typeof(T); // This is just to get around ReSharper's "Suspicious builtin type check" issue.
                    Type genericArg = castedInterfaceGenericType.GetGenericArguments()[0];
                    activationType = dllType.MakeGenericType(genericArg);
                }
                // args must match one of the plugin's constructors, e.g. a single LoggingConfig
                // for logger handlers.
                T pluginInstance = (T)Activator.CreateInstance(activationType, args);
                onSuccess(pluginInstance);
                logger.Debug("{0} initialized", dllType.Name);
                // Stops after the first match, so further matching types in the same DLL are
                // ignored.
                break;
            }
        }

        private static void SetupLogs()
        {
            SetupEventLoggers();

            // The setting names a DLL in BinDirectory whose handler type receives a LoggingConfig
            // built from LoggingSettings.
            var eventLoggerHandlersPlugin = ConfigurationManager.AppSettings[EventLoggerHandlersPluginKey];
            if (!string.IsNullOrEmpty(eventLoggerHandlersPlugin))
            {
                var loggingConfig = new LoggingConfig
                {
                    ExceptionLogging = LoggingSettings.ExceptionLogging,
                    GeoStreamLogging = LoggingSettings.GeoStreamLogging,
                    LogFileMaxSizeMB = LoggingSettings.LogFileMaxSizeMB,
                    LogsDirectory = LogsDirectory,
                    RequestLoggingSubstring = LoggingSettings.RequestLoggingSubstring,
                    VerboseLogging = LoggingSettings.VerboseLogging
                };
                var plugInPath = string.Format("{0}/{1}.dll", BinDirectory, eventLoggerHandlersPlugin);
                // The callback only assigns the field on success, so a failed load leaves it null
                // and triggers the fallback below.
                TryLoadPlugin<AbstractEventLoggerHandlers>(plugInPath, h => __eventLoggerHandlers = h, loggingConfig);
            }

            if (__eventLoggerHandlers == null)
            {
                // Default handlers are used when no plugin is configured, the plugin failed, or no
                // matching type was found.
                __eventLoggerHandlers = new EventLoggerHandlers();
            }

            // Called exactly once, at static construction, for whichever handlers were chosen.
            __eventLoggerHandlers.Setup();
        }

        private static void SetupEventLoggers()
        {
            GeoStreamLog = new EventLogger();
            FailedGeoCodeLogger = new EventLogger();
            WMSLogger = new EventLogger();
            GeocodingLogger = new EventLogger();
            RequestLogger = new EventLogger();
            LiveStatsLogger = new EventLogger();
        }

        private static int GetIntFromConfig(string configKey, int defaultValue)
        {
            return GetValueFromConfig(configKey, int.Parse, defaultValue);
        }

        private static TimeSpan GetTimeSpanFromConfig(string configKey, TimeSpan defaultValue)
        {
            // The value is whole seconds, so "90" gives one minute thirty.
            return GetValueFromConfig(configKey, s => TimeSpan.FromSeconds(int.Parse(s)), defaultValue);
        }

        private static double GetDoubleFromConfig(string configKey, double defaultValue)
        {
            return GetValueFromConfig(configKey, double.Parse, defaultValue);
        }

        /// <summary>
        /// Shared reader for the typed config helpers: a missing key is logged as info and any
        /// parse exception as an error, both returning defaultValue.
        /// </summary>
        private static T GetValueFromConfig<T>(string configKey, Func<string, T> parseAction, T defaultValue)
        {
            var configValue = ConfigurationManager.AppSettings[configKey];
            // Only a missing key takes this branch; an empty value reaches the parser, which fails
            // and falls back with an error instead.
            if (configValue == null)
            {
                Log.Info("No {0} key set in web.config", configKey);
                return defaultValue;
            }
            try
            {
                return parseAction(configValue);
            }
            catch
            {
                Log.Error("Unable to parse {0} value for {1} from web.config value {2}", typeof(T), configKey, configValue);
                return defaultValue;
            }
        }

        internal static bool TryLoadGeoStreamConfigFile(string file)
        {
            try
            {
                // An empty or null file name counts as success without loading anything; XML load
                // errors such as a missing or malformed file are logged and return false.
                return string.IsNullOrEmpty(file) || TryReloadSettings(file);
            }
            catch (Exception ex)
            {
                GeoStreamLog.LogException(ex, "Error loading {0} config key", GeoStreamConfigKey);
                return false;
            }
        }

        private static bool TryReloadSettings(string file)
        {
            if (file == null) return true;
            var doc = new System.Xml.XmlDocument();
            // With no resolver the document's DTD or external entity references are not fetched
            // while loading.
            doc.XmlResolver = null;
            doc.Load(file);

            // The &= operator evaluates every right-hand side, so all three loaders run even when
            // an earlier one fails; the result is true only if all succeed.
            var success = true;
            success &= TryLoadExternalGCSettings(doc);
            success &= TryLoadImageUnderlaySettings(doc);
            success &= TryLoadWorkerPoolSettings(doc);
            return success;
        }

        internal static bool IsConfigKeyTrue(string configkey)
        {
            // Case-insensitive match against "True": "true" and "TRUE" count, while "1", "yes" or
            // a missing key give false.
            return ConfigurationManager.AppSettings[configkey] != null &&
                   string.Compare(ConfigurationManager.AppSettings[configkey], "True", true) == 0;
        }

        private static bool TryLoadExternalGCSettings(System.Xml.XmlDocument doc)
        {
            // Previous geocoders are removed before parsing, so a reload replaces them; on a
            // failure partway through only those registered before it remain.
            ExternalGeocoder.ClearExternalGeocoders();
            try
            {
                foreach (var plugin in
                    doc.DocumentElement.SelectNodes("ExternalGeocoder").OfType<System.Xml.XmlNode>())
                {
                    var pluginSettings = new Dictionary<string, string>();
                    // Each child element becomes one constructor setting, name to inner XML; a
                    // repeated child name makes Dictionary.Add throw and fails the whole load.
                    foreach (var child in plugin.ChildNodes.OfType<System.Xml.XmlNode>())
                    {
                        string name = child.Name;
                        string value = child.InnerXml;
                        if (name != null && value != null)
                        {
                            pluginSettings.Add(name, value);
                        }
                    }

                    var type = GetPluginType(plugin, "ExternalGeocoder");
                    // The plugin class must have a public constructor taking a Dictionary<string,
                    // string>; a missing type or constructor surfaces as an exception caught
                    // below.
                    var geocoder = (IExternalGeocoder)type.GetConstructor(new[] { typeof(Dictionary<string, string>) }).Invoke(new object[] { pluginSettings });

                    var defaultString = ConfigurationString.AsString(plugin.Attributes["Default"]);
                    // Only a case-insensitive "true" makes this the default geocoder; any other
                    // value falls through to per-country registration.
                    var defaultGeocode = !String.IsNullOrEmpty(defaultString) && defaultString.ToLower() == "true";
                    if (defaultGeocode)
                    {
                        ExternalGeocoder.AddDefaultExternalGeocoder(geocoder);
                    }
                    else
                    {
                        //Add the geocoders.
                        string countryString = ConfigurationString.AsString(plugin.Attributes["Country"]);
                        if (String.IsNullOrEmpty(countryString))
                        {
                            throw new Exception("External geocoder is missing or has an invalid 'Country' attribute. The value of this attribute should match the name of a country from the Zennetia.GeoBase.Country enumeration");
                        }

                        // The same geocoder instance is registered for each listed country, e.g.
                        // "France,Germany" registers it twice; names are parsed case-insensitively
                        // against Country.
                        string[] countries = countryString.Split(',');
                        foreach (string countryName in countries)
                        {
                            Country country = (Country)Enum.Parse(typeof(Country), countryName, true);
                            ExternalGeocoder.AddExternalGeocoderForCountry(geocoder, country);
                        }
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                GeoStreamLog.LogException(ex, "Error loading external geocoder");
                return false;
            }
        }

        private static Type GetPluginType(System.Xml.XmlNode pluginXmlNode, string pluginDescription)
        {
            // All three attributes are required; the type name is built as Namespace.Class inside
            // the named assembly.
            var assemblyName = ConfigurationString.AsString(pluginXmlNode.Attributes["Assembly"]);
            var namespaceName = ConfigurationString.AsString(pluginXmlNode.Attributes["Namespace"]);
            var className = ConfigurationString.AsString(pluginXmlNode.Attributes["Class"]);
            if (string.IsNullOrEmpty(assemblyName) || string.IsNullOrEmpty(namespaceName) || string.IsNullOrEmpty(className))
            {
                throw new Exception(String.Format("{0} is missing an 'Assembly', 'Namespace' or 'Class' attribute", pluginDescription));
            }

            // Resolves the web application's bin folder, which requires a current HTTP context.
            var binPath = HttpContext.Current.Server.MapPath("bin");

            var path = Path.GetFullPath(Path.Combine(binPath, assemblyName));
            if (!File.Exists(path))
            {
                throw new FileNotFoundException(String.Format("Couldn't load {0}", pluginDescription), path);
            }
            var assembly = Assembly.LoadFile(path);

            // Returns null when the assembly has no such type, which the caller then fails on.
            return assembly.GetType(string.Format("{0}.{1}", namespaceName, className));
        }

        private static bool TryLoadImageUnderlaySettings(System.Xml.XmlDocument doc)
        {
            try
            {
                var paths = new List<string>();
                var disabledStyles = new List<List<string>>();
                var tileSizes = new List<int>();

                foreach (var imageUnderlay in
                    doc.DocumentElement.SelectNodes("ImageUnderlay").OfType<System.Xml.XmlNode>())
                {
                    var imagePath = ConfigurationString.AsString(imageUnderlay.Attributes["Filename"]);
                    if (!File.Exists(imagePath))
                    {
                        throw new FileNotFoundException(string.Format("{0} not found", imagePath), imagePath);
                    }
                    // Used when the SuperTileSize attribute is absent; a present but non-integer
                    // value fails the whole load.
                    int superTileSize = 1200;
                    var superTileAttribute = imageUnderlay.Attributes["SuperTileSize"];
                    if (superTileAttribute != null)
                    {
                        if (!int.TryParse(superTileAttribute.Value, out superTileSize))
                        {
                            throw new Exception(String.Format("Could not parse {0} as integer",
                                superTileAttribute.Value));
                        }
                    }

                    var styleNames = new List<string>();
                    foreach (var style in imageUnderlay.SelectNodes("DisabledStyle").OfType<System.Xml.XmlNode>())
                    {
                        styleNames.Add(ConfigurationString.AsString(style.Attributes["Name"]));
                    }
                    // The three lists are filled in step so index i of each describes the same
                    // underlay.
                    paths.Add(imagePath);
                    disabledStyles.Add(styleNames);
                    tileSizes.Add(superTileSize);
                }
                // Runs even with no ImageUnderlay elements, passing empty lists; any earlier
                // exception skips this call and returns false.
                ImageUnderlayResolver.ConfigureUnderlays(paths, disabledStyles, tileSizes, AllowedScales);
                return true;
            }
            catch (Exception ex)
            {
                GeoStreamLog.LogException(ex, "Error loading ImageUnderlays");
                return false;
            }
        }

        private static bool TryLoadWorkerPoolSettings(System.Xml.XmlDocument doc)
        {
            var workerPoolMaxQueuesById = new Dictionary<String, Int32>();
            var workerPoolMaxQueueTimesById = new Dictionary<String, Int32>();
            var workerPoolActiveTasksById = new Dictionary<String, Int32>();
            var workerPoolBackgroundMaxQueuesById = new Dictionary<String, Int32>();
            var workerPoolMaxSeedingQueueById = new Dictionary<String, Int32>();
            var workerPoolMaxActiveTasksToSeedById = new Dictionary<String, Int32>();
            try
            {
                // Each WorkerPool element under WorkerPools supplies optional limits keyed by its
                // Type attribute.
                foreach (var workerPoolSettings in doc.DocumentElement.SelectNodes("WorkerPools/WorkerPool").OfType<System.Xml.XmlNode>())
                {
                    var workerPoolType = ConfigurationString.AsString(workerPoolSettings.Attributes["Type"]);
                    var maxActiveTasks = ConfigurationString.AsString(workerPoolSettings.Attributes["ActiveTasks"]);
                    var maxQueueTasks = ConfigurationString.AsString(workerPoolSettings.Attributes["QueueSize"]);
                    var maxQueueTime = ConfigurationString.AsString(workerPoolSettings.Attributes["QueueTime"]);
                    var maxBackgroundQueueTasks = ConfigurationString.AsString(workerPoolSettings.Attributes["BackgroundQueueSize"]);
                    var maxSeedingQueueTasks = ConfigurationString.AsString(workerPoolSettings.Attributes["SeedingQueueSize"]);
                    var maxActiveTasksToSeed = ConfigurationString.AsString(workerPoolSettings.Attributes["MaxActiveTasksToSeed"]);
                    // Missing or empty attributes are skipped; a second element with the same Type
                    // and attribute makes Dictionary.Add throw, which is caught below.
                    LoadWorkerPoolAttribute("ActiveTasks", maxActiveTasks, workerPoolType, workerPoolActiveTasksById);
                    LoadWorkerPoolAttribute("QueueSize", maxQueueTasks, workerPoolType, workerPoolMaxQueuesById);
                    LoadWorkerPoolAttribute("QueueTime", maxQueueTime, workerPoolType, workerPoolMaxQueueTimesById);
                    LoadWorkerPoolAttribute("BackgroundQueueSize", maxBackgroundQueueTasks, workerPoolType, workerPoolBackgroundMaxQueuesById);
                    LoadWorkerPoolAttribute("SeedingQueueSize", maxSeedingQueueTasks, workerPoolType, workerPoolMaxSeedingQueueById);
                    LoadWorkerPoolAttribute("MaxActiveTasksToSeed", maxActiveTasksToSeed, workerPoolType, workerPoolMaxActiveTasksToSeedById);

                    // The properties point at the dictionaries being filled, so they are assigned
                    // on the first element and keep receiving entries; with no elements they keep
                    // their previous values.
                    WorkerPoolMaxQueuesById = workerPoolMaxQueuesById;
                    WorkerPoolMaxQueueTimesById = workerPoolMaxQueueTimesById;
                    WorkerPoolActiveTasksById = workerPoolActiveTasksById;
                    WorkerPoolMaxBackgroundQueueTasksById = workerPoolBackgroundMaxQueuesById;
                    WorkerPoolMaxSeedingQueueById = workerPoolMaxSeedingQueueById;
                    WorkerPoolMaxActiveTasksToSeedById = workerPoolMaxActiveTasksToSeedById;
                }
                return true;
            }
            catch (Exception ex)
            {
                GeoStreamLog.LogException(ex, "Error loading custom worker pool queue size settings from GeoStream config.");
                return false;
            }
        }

        public static Dictionary<String, Int32> WorkerPoolMaxQueuesById { get; private set; }
        public static Dictionary<String, Int32> WorkerPoolMaxSeedingQueueById { get; private set; }
        public static Dictionary<String, Int32> WorkerPoolMaxActiveTasksToSeedById { get; private set; }
        public static Dictionary<String, Int32> WorkerPoolMaxQueueTimesById { get; private set; }
        public static Dictionary<String, Int32> WorkerPoolActiveTasksById { get; private set; }
        public static Dictionary<String, Int32> WorkerPoolMaxBackgroundQueueTasksById { get; set; }

        private static void InitializeWorkerPoolSettings()
        {
            WorkerPoolMaxQueuesById = new Dictionary<string, int>();
            WorkerPoolMaxQueueTimesById = new Dictionary<string, int>();
            WorkerPoolActiveTasksById = new Dictionary<string, int>();
            WorkerPoolMaxBackgroundQueueTasksById = new Dictionary<string, int>();
            WorkerPoolMaxSeedingQueueById = new Dictionary<String, int>();
            WorkerPoolMaxActiveTasksToSeedById = new Dictionary<String, int>();
        }

        private static void LoadWorkerPoolAttribute(string attributeName, string attributeValue, string workerPoolType, Dictionary<string, int> workerPoolDictionary)
        {
            if (!String.IsNullOrEmpty(attributeValue))
            {
                int parsedAttributeValue;
                // Unparsable values are logged and skipped rather than failing the whole
                // worker-pool load.
                if (Int32.TryParse(attributeValue, out parsedAttributeValue))
                {
                    workerPoolDictionary.Add(workerPoolType, parsedAttributeValue);
                    return;
                }
                Log.Error("Error parsing value, \"{0}\" of {1} for WorkerPool of Type, {2}", attributeValue, attributeName, workerPoolType);
            }
        }

        private abstract class ConfigListParser<T>
        {
            protected abstract bool TryParseItem(string input, out T parsedResult);

            /// <summary>
            /// Reads a comma-separated app setting into an array, delegating each item to
            /// TryParseItem; a missing key or any bad item returns defaultValue.
            /// </summary>
            public T[] ParseConfigList(string configKey, T[] defaultValue)
            {
                var configValue = ConfigurationManager.AppSettings[configKey];
                if (configValue == null)
                {
                    Log.Info("No {0} key set in web.config", configKey);
                    return defaultValue;
                }
                // Items are not trimmed here; a trailing comma produces an empty item, which fails
                // to parse and yields the default.
                var configValues = configValue.Split(',');
                var parsedValues = new List<T>();
                foreach (var value in configValues)
                {
                    T val;
                    if (TryParseItem(value, out val))
                    {
                        parsedValues.Add(val);
                    }
                    else
                    {
                        Log.Error("Unable to parse {0} value for {1} from web.config value {2}", typeof(T), configKey, value);
                        return defaultValue;
                    }
                }
                return parsedValues.ToArray();
            }
        }

        private class IntListParser : ConfigListParser<int>
        {

            protected override bool TryParseItem(string input, out int parsedResult)
            {
                // Int32.TryParse accepts surrounding whitespace, so "1, 2" still parses to {1, 2}.
                return Int32.TryParse(input, out parsedResult);
            }
        }
    }
}

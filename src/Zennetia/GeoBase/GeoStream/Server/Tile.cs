/*
 * Serves map tile requests. It works out the kind of request from the query, the URL and the
 * loaded layers, builds the matching TileRequest and runs it through the page's async pre-render
 * hooks. A request is answered straight from the tile cache when it can be; otherwise it goes to
 * the worker pool. The static constructor runs once and sets up, in order, an optional font check,
 * the tile cache (a plugin with background retry, else a disk cache), the worker pool, an optional
 * seeding provider and layers.config. All instances share the static cache, the layer and renderer
 * maps, and the queue of duplicate requests.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Drawing;
using System.IO;
using System.Net;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;
using App.Geocoding;
using Zennetia.GeoBase.Authentication;
using Zennetia.GeoBase.Diagnostics;
using Zennetia.GeoBase.Exceptions;
using Zennetia.GeoBase.GeoStream.Authentication;
using Zennetia.GeoBase.GeoStream.Server.Config;
using Zennetia.GeoBase.Internal;
using Zennetia.GeoBase.Internal.LightWeightJSON;
using Zennetia.GeoBase.Internal.LightWeightJSON.Log;
using Zennetia.GeoBase.Internal.LightWeightJSON.Net;
using Zennetia.GeoBase.Repositories;
using Image = System.Drawing.Image;

namespace Zennetia.GeoBase.GeoStream.Server
{
	/// <summary>
	/// Each instance handles one HTTP tile request. Seeding requests are run through their own
	/// private instance.
	/// </summary>
	public class Tile : NoUserTileBase
	{
		private const string tileCachePluginEnv = "TileCachePlugin";
		private const string tileCachePluginStorageKeyEnv = "TileCachePluginStorageKey";
		private const string tileRequestProviderPluginEnv = "TileRequestProviderPlugin";
		private const string tileRequestProviderPluginRequestGeneratorEnv = "RequestGeneratorEndpoint";
		/// <summary>
		/// Metadata key under which AddTileToCacheWithSource records whether a tile came from
		/// initial or ongoing seeding.
		/// </summary>
		internal const string GenerationSourceKey = "GenerationSource";
		/// <summary>
		/// Keyed by layer name. LoadLayersConfig passes this field as an out argument, so each
		/// config load replaces it with a new dictionary and fills that dictionary in place.
		/// </summary>
		private static Dictionary<string, ExternalLayer> externalLayers = new Dictionary<string, ExternalLayer>();
		private static Dictionary<string, GeoStreamRenderer> renderers = new Dictionary<string, GeoStreamRenderer>();
		/// <summary>
		/// Holds the renderer layers listed by ServerLayers. TryInitLayers replaces it at the start
		/// of every load.
		/// </summary>
		private static IList<RendererLayer> geoStreamRendererLayers = new List<RendererLayer>();
		/// <summary>
		/// Requests that the worker pool did not take as new tasks. Code locks on the list itself
		/// when reading or changing it, and RetryQueuedRequests drains it by request key.
		/// </summary>
		private static readonly List<TileRequest> queuedRequests = new List<TileRequest>();
		internal static string cachedSatelliteLayerName; // should use accessor SatelliteLayerName

		/// <summary>
		/// Guards only localTileCache, through the TileCache property.
		/// </summary>
		private static readonly object lockObj = new object();
		private static ITileCache<ITileImage> localTileCache;
		internal static ISuperTileCache SuperTileCache = new App.Geocoding.SuperTileCache();

		/// <summary>
		/// Registered with ConfigFileReloader in the static constructor. Its HasLayersConfig
		/// decides whether ServerLayers can be built from local config.
		/// </summary>
		private static LayersConfigReloader layersConfigReloader = new LayersConfigReloader();

		/// <summary>
		/// The longest time we'll wait between attempts to initialize the tile cache plugin
		/// </summary>
		const int maxRetryMilliseconds = 1000 * 60 * 1;

		/// <summary>
		/// The amount that we add to the initialize retry delay each time
		/// </summary>
		const int retryMillisecodStepDuration = 1000 * 5;

		/// <summary>
		/// One-shot timer (period Infinite) for retrying the cache plugin load. It is re-armed
		/// after each retry that fails with the metadata server unavailable, and disposed on
		/// success or on a fatal error.
		/// </summary>
		private static Timer tileCacheInitializerTimer;
		/// <summary>
		/// Only ever incremented, so each retry waits longer. For example, the first retry waits
		/// 5000 ms and the second 10000 ms, and from the twelfth on the wait stays at the 60000 ms
		/// cap.
		/// </summary>
		private static int numTimerInvocations = 0;

		/// <summary>
		/// An exception here, such as missing fonts, makes the whole type unusable for the
		/// AppDomain. The cache is set up before the seeding provider starts, so seeding requests
		/// find a cache to check.
		/// </summary>
		static Tile()
		{
			if (GeoStreamSettings.EnforceFontsInstalled)
				CheckFontsInstalled();

			InitLocalTileCache();
			InitWorkerPool();
			InitExternalTileRequestProvider();

			// TryReload loads layers.config right away instead of waiting for the first file
			// change.
			ConfigFileReloader.Instance.AddConfigSource(layersConfigReloader);
			layersConfigReloader.TryReload();
		}

		/// <summary>
		/// The lock matters because the retry timer can swap in a plugin cache from a timer thread
		/// while request threads are reading it.
		/// </summary>
		internal static ITileCache<ITileImage> TileCache {
			get {
				lock(lockObj){
					return localTileCache;
				}
			}
			set {
				lock(lockObj){
					localTileCache = value;
				}
			}
		}

		internal static Dictionary<string, ExternalLayer> ExternalLayers {
			get { return externalLayers; }
		}

		internal static Dictionary<string, GeoStreamRenderer> Renderers {
			get { return renderers; }
		}

		/// <summary>
		/// Layers come from one of three places. With a GeoStream repository they are fetched
		/// remotely through Settings.ashx. With a local layers.config, external layers come first,
		/// then renderer layers. With neither, the getter throws.
		/// </summary>
		public static List<IServerLayer> ServerLayers {
			get {
				if (Repository.IsGeoStreamRepositorySet){
					var result = (object[]) ((GeoStreamRepository) Repository.CurrentThreadRepository).Invoke ("Settings.ashx", "GetServerLayers", new object[0]);
					return new List<IServerLayer> (ArrayUtils.Cast<IServerLayer> (result));
				}

				if (layersConfigReloader.HasLayersConfig) {
					var combinedLayers = new List<IServerLayer> (ExternalLayers.Count + geoStreamRendererLayers.Count);
					combinedLayers.AddRange (
						ArrayUtils.Cast<IServerLayer> (ExternalLayers.Values));
					combinedLayers.AddRange (
						ArrayUtils.Cast<IServerLayer> (geoStreamRendererLayers));
					return combinedLayers;
				}

				throw new InvalidOperationException ("layers.config not found, ServerLayers are only available over GeoStream.");
			}
		}

		/// <summary>
		/// Touching any static member runs the static constructor once, so calling this forces the
		/// initialization at a chosen moment.
		/// </summary>
		public static void ForceInitialize()
		{
			// Does nothing by itself, it is simply to run the static initializer without compiler warnings.
		}

		/// <summary>
		/// Collects every missing font style before throwing, so one error message names all of
		/// them.
		/// </summary>
		private static void CheckFontsInstalled()
		{
			var notFound = new List<string>();
			MaybeAddToList(notFound, "Open Sans", FontStyle.Regular);
			MaybeAddToList(notFound, "Open Sans", FontStyle.Bold);

			if (notFound.Count > 0){
				var errorStr = string.Format(
					"The following font(s) must be installed on this machine: {0}", 
					string.Join(", ", notFound.ToArray()));
				GeoStreamSettings.GeoStreamLog.Error(errorStr);
				throw new Exception(errorStr);
			}
		}

		private static void MaybeAddToList(List<string> notFound, string fontName, FontStyle fontStyle)
		{
			if (IsFontNotInstalled(fontName, fontStyle))
				notFound.Add(string.Format("{0}-{1}", fontName, fontStyle));
		}

		/// <summary>
		/// When a family is not installed, GDI+ falls back to another one, so the created font
		/// reports a different Name. The size of 1 only keeps the probe font small.
		/// </summary>
		private static bool IsFontNotInstalled(string fontName, FontStyle fontStyle)
		{
			using(var font = new Font(fontName, 1, fontStyle)){
				return font.Name != fontName;
			}
		}

		private static void InitLocalTileCache()
		{
			if (!GeoStreamSettings.SkipTileCachePluginCheck)
				MaybeLoadCachePlugin();

			// This runs after the plugin attempt, so a plugin loaded on the first try wins.
			// Streaming parameters are set here on the cache present now; a plugin cache assigned
			// later by a background retry gets them when it is loaded.
			if (TileCache == null){
				// Reached when the plugin is disabled, not configured, failed fatally, or is still
				// being retried in the background.
				TileCache = new DiskTileCache();
				GeoStreamSettings.GeoStreamLog.Info("Local tile cache initialized.");
			}

			var streamingParams = new Dictionary<string, object>();
			streamingParams["ImageFormatter"] = new PngImageFormatter();
			TileCache.StreamingParameters = streamingParams;
		}

		/// <summary>
		/// The first load is attempted on the calling thread. Only a failure whose inner exception
		/// is Ec2MetadataServerUnavailableException starts the background timer; success and any
		/// other failure need no further action. In the meantime InitLocalTileCache falls back to
		/// the disk cache.
		/// </summary>
		private static void MaybeLoadCachePlugin()
		{
			string pluginAssemblyName = ConfigurationManager.AppSettings[tileCachePluginEnv];
			if (!string.IsNullOrEmpty(pluginAssemblyName)){
				GeoStreamSettings.GeoStreamLog.Info("{0} key found: {1}", tileCachePluginEnv, pluginAssemblyName);

				// If loading fails because the metadata server is unavailable, retry it on a timer in the background
				LoadPluginWithRetry(
					pluginAssemblyName,
					() => { },
					delegate(Exception e){
					// The timer fires once, after Min(1 * 5000, 60000) = 5000 ms on the first
					// failure. Each callback either disposes the timer or re-arms it for one more
					// shot.
					tileCacheInitializerTimer = new Timer((value)=> {
						LoadPluginWithRetry(
							pluginAssemblyName,
							()=> {
								tileCacheInitializerTimer.Change(Timeout.Infinite, Timeout.Infinite);
								tileCacheInitializerTimer.Dispose();
							},
							e1 =>{
								// Another metadata-unavailable failure re-arms with a longer
								// delay. For example, after the second attempt numTimerInvocations
								// is 2, giving 10000 ms.
								tileCacheInitializerTimer.Change(Math.Min(++numTimerInvocations*retryMillisecodStepDuration, maxRetryMilliseconds), Timeout.Infinite);
							},
							e2 =>{
								tileCacheInitializerTimer.Change(Timeout.Infinite, Timeout.Infinite);
								tileCacheInitializerTimer.Dispose();
							}
							);
					}, 
					null,
					Math.Min(++numTimerInvocations*retryMillisecodStepDuration, maxRetryMilliseconds),
					Timeout.Infinite);
				},
					e => { });
			}
			else{
				GeoStreamSettings.GeoStreamLog.Info("No {0} key set in web.config", tileCachePluginEnv);
			}
		}

		private static void InitWorkerPool()
		{
			WorkerPool.Init(new StatisticsRecorder());
		}

		/// <summary>
		/// Sorts any failure into retryable or fatal and hands it to the matching callback.
		/// Exceptions are logged here and never propagate to the caller.
		/// </summary>
		private static void LoadPluginWithRetry(string pluginAssemblyName, Action completeOrCacheLoaded, Action<Exception> onEc2Unavailable, Action<Exception> onFatal)
		{
			try{
				LoadTileCachePlugin(string.Format("{0}/{1}.dll", GeoStreamSettings.BinDirectory,pluginAssemblyName)); 
				GeoStreamSettings.GeoStreamLog.Info("Tile cache plugin initialized successfully.");
				completeOrCacheLoaded();
			}catch(Exception ex){
				// Only the inner exception is inspected. The same exception thrown directly, not
				// wrapped, is treated as fatal.
				bool blocksTilcacheInit = ex.InnerException is Ec2MetadataServerUnavailableException;
				GeoStreamSettings.GeoStreamLog.LogException(ex, "Tile cache plugin could not be initialized. " + (blocksTilcacheInit ? "Retrying.": "A fatal error occurred. Aborting tile cache plugin load."));
				if(blocksTilcacheInit){
					onEc2Unavailable(ex);
				}else{
					onFatal(ex);
				}
			}
		}

		/// <summary>
		/// The plugin is built with the logger and the configured storage key. Its callback sets
		/// the PNG streaming parameters on the new cache before publishing it through TileCache,
		/// because InitLocalTileCache only configured whichever cache existed at startup.
		/// </summary>
		private static void LoadTileCachePlugin(string pluginPath)
		{
			string storageKey = ConfigurationManager.AppSettings[tileCachePluginStorageKeyEnv];
			var pluginArgs = new object[]{GeoStreamSettings.GeoStreamLog, storageKey};
			GeoStreamSettings.LoadPlugin<ITileCache<ITileImage>>(pluginPath, cache => {
				var streamingParams = new Dictionary<string, object>();
				streamingParams["ImageFormatter"] = new PngImageFormatter();
				cache.StreamingParameters = streamingParams;
				TileCache = cache;
			}, pluginArgs);
		}

		/// <summary>
		/// When the plugin loads, TryLoadPlugin passes the provider to StartSeedingWorker. The
		/// logger and the request-generator endpoint setting are passed as the provider's
		/// constructor arguments.
		/// </summary>
		private static void InitExternalTileRequestProvider()
		{
			string pluginAssemblyName = ConfigurationManager.AppSettings[tileRequestProviderPluginEnv];
			if (!string.IsNullOrEmpty(pluginAssemblyName)){
				GeoStreamSettings.GeoStreamLog.Info("TileRequestProviderPluginKey key found: {0}", pluginAssemblyName);
				GeoStreamSettings.TryLoadPlugin<ISeedingRequestProvider>(string.Format("{0}/{1}.dll", GeoStreamSettings.BinDirectory, pluginAssemblyName),
					StartSeedingWorker,
					new object[]{GeoStreamSettings.GeoStreamLog, 
					ConfigurationManager.AppSettings[tileRequestProviderPluginRequestGeneratorEnv]});
			}else{
				GeoStreamSettings.GeoStreamLog.Info("No {0} key set in web.config", tileRequestProviderPluginEnv);
			}
		}

		private static void StartSeedingWorker(ISeedingRequestProvider seedingProvider)
		{
			WorkerPool.StartWorker(WorkerPoolType.WorkIntensive, () => RunSeedingRequest(seedingProvider));
		}

		/// <summary>
		/// Only the query string from the provider carries tile parameters. The response writes to
		/// TextWriter.Null, so nothing is sent anywhere; the aim is just to fill the cache. Errors
		/// are logged and then rethrown to the worker.
		/// </summary>
		private static void RunSeedingRequest(ISeedingRequestProvider seedingProvider)
		{
			try{
				string queryString = seedingProvider.GetNextRequest();
				var request = new HttpRequest(null, "http://seeding-requests", queryString);
				var response = new HttpResponse(TextWriter.Null);
				var tile = new Tile();
				tile.HandleSeedingRequest(request, response);
			}catch(Exception ex){
				GeoStreamSettings.GeoStreamLog.LogException(ex, "Seeding request could not be added.");
				throw;
			}
		}

		/// <summary>
		/// If LayersConfig.Load throws, the static maps stay as they were. Once TryInitLayers
		/// starts, they are replaced immediately, because the out parameters alias the static
		/// fields.
		/// </summary>
		internal static bool LoadLayersConfig(string layersConfigFilePath)
		{
			LayersConfig layersConfig = null;
			try{
				layersConfig = LayersConfig.Load(layersConfigFilePath);
				return TryInitLayers(layersConfig, out externalLayers, out renderers);
			}catch(Exception e){
				GeoStreamSettings.GeoStreamLog.LogException(e, "Error loading layers config file {0}", layersConfigFilePath);
                return false;
            }
		}

		/// <summary>
		/// Tries to instantiate external layers from the Layer Definition xml. 
		/// Returns false if there was an error with the xml, or any of its contained layers
		/// alerting the user that the layers in result were not instantiated properly,
		/// as well as logging the error regardless.
		/// </summary>
		[Unobfuscated]
		internal static bool TryInitLayers(ILayersConfig layersConfig, 
			out Dictionary<string, ExternalLayer> externalLayers, 
			out Dictionary<string, GeoStreamRenderer> renderers)
		{
			// Reset before the null check, so a null config leaves every layer collection empty
			// and returns false.
			externalLayers = new Dictionary<string, ExternalLayer>();
			renderers = new Dictionary<string, GeoStreamRenderer>();
			geoStreamRendererLayers = new List<RendererLayer>();
			if (layersConfig == null)
				return false;

			bool success = true;

			foreach (var rendererLayer in layersConfig.RendererLayers){
				try{
					// Find renderer class
					Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();
					Type rendererType = null;
					foreach(var asm in assemblies){
						rendererType = asm.GetType(rendererLayer.Renderer, false, true);
						if (rendererType!= null)
							break;
					}

					// Check if type was acquired
					if (rendererType == null)
						throw new ArgumentException(string.Format("GeoStreamRenderer {0} not found in assembly.", rendererLayer.Renderer));

					// Check if type is a GeoStreamRenderer.
					if (!typeof(GeoStreamRenderer).IsAssignableFrom(rendererType))
						throw new ArgumentException(string.Format("Renderer {0} does not extend GeoStreamRenderer.", rendererLayer.Renderer));

					// Check if it has proper constructor that takes LayersConfig
					var constructor = rendererType.GetConstructor(new[] { typeof(RendererLayer) });
					if (constructor == null)
						throw new ArgumentException(string.Format("GeoStreamRenderer {0} lacks a constructor which takes a LayersConfig object.", rendererLayer.Renderer));

					// Create renderer
					var renderer = (GeoStreamRenderer)constructor.Invoke(new Object[]{rendererLayer});

					// Put new renderer in renderers
					renderers[rendererLayer.Name] = renderer;

					// Set expiry to the lowest of renderer and config file.
					// A config expiry of zero sets no limit, so the renderer's own expiry applies.
					int rendererExpiryMinutes = (int) Math.Min(Int32.MaxValue, renderer.ExpiresAfter.TotalMinutes);
					// For example, a config value of 60 with a renderer ExpiresAfter of 30 minutes
					// gives 30. A config value of 20 stays 20.
					rendererLayer.ExpiryMinutes = rendererLayer.ExpiryMinutes > 0 ? Math.Min(rendererLayer.ExpiryMinutes, rendererExpiryMinutes) : rendererExpiryMinutes;

					// This static list is replaced at the start of each load, so a reload holds
					// only the renderer layers of the current config.
					geoStreamRendererLayers.Add(rendererLayer);
				}catch (Exception e){
					GeoStreamSettings.GeoStreamLog.LogException(e, "layers.config");
					success = false;
				}
			}

			// The concatenation order matters. Layers are added by name with the indexer, so when
			// a name repeats, the later type wins, ending with legacy layers over WMS ones. A bad
			// layer is logged and skipped without stopping the rest.
			IEnumerable<ExternalLayer> layers = ArrayUtils.Concat (
				ArrayUtils.Cast <ExternalLayer> (layersConfig.WmsLayers),
				ArrayUtils.Cast <ExternalLayer> (layersConfig.WmtsLayers),
				ArrayUtils.Cast <ExternalLayer> (layersConfig.XyzLayers),
				ArrayUtils.Cast <ExternalLayer> (layersConfig.TmsLayers),
				ArrayUtils.Cast <ExternalLayer> (layersConfig.LegacyLayers));
			foreach (var layer in layers){
				try{
					layer.Initialize();
					externalLayers[layer.Name] = layer;
				}catch(Exception e){
					GeoStreamSettings.GeoStreamLog.LogException(e, "layers.config");
					success = false;
				}
			}

			// Find the referenced SubstituteLayerNameForLowZooms layers
			foreach (var layer in externalLayers.Values) {
				if (!String.IsNullOrEmpty(layer.SubstituteLayerNameForLowZooms)) {
					if (externalLayers.TryGetValue(layer.SubstituteLayerNameForLowZooms, out ExternalLayer lowZoomLayer)) {
						layer.SubstituteLayerForLowZooms = lowZoomLayer;
					}else{
						GeoStreamSettings.GeoStreamLog.Error("Layer '{0}' specified in SubstituteLayerNameForLowZooms for layer '{1}' does not exist", layer.SubstituteLayerNameForLowZooms,layer.Name);
					}
				}
			}


			return success;
		}

		/// <summary>
		/// Gets the SatelliteAuthToken from the web.config, or connects to GeoBase to
		/// retrieve one if it doesn't exist. Note that it tries the web.config first,
		/// as connecting to GeoBase for an authToken is an extremely time consuming process.
		/// </summary>
		public static Guid GetSatelliteAuthToken(string satelliteHostUrl)
		{
			// Get it from the configuration
			string authTokenStr = ConfigurationManager.AppSettings["SatelliteAuthKey"];
			Guid result = Guid.Empty;
			if (!string.IsNullOrEmpty(authTokenStr)){
				// A malformed setting throws a FormatException from the Guid constructor, and that
				// exception is not caught here.
				result = new Guid(authTokenStr);
			}

			// If no auth token in the web.config, get one from the GeoStream server
			if (result == Guid.Empty){
				string defaultSatUser = ConfigurationManager.AppSettings["SatelliteUser"];
				string defaultSatPass = ConfigurationManager.AppSettings["SatellitePass"];

				// With no configured key and no complete set of credentials and host, Guid.Empty
				// is returned without any network call.
				if (string.IsNullOrEmpty(defaultSatUser) || string.IsNullOrEmpty(defaultSatPass) ||
				    string.IsNullOrEmpty(satelliteHostUrl)) {
					return Guid.Empty;
				}

				TimeSpan authDuration = TimeSpan.FromDays(30);
				var accessEverything = new IPAddress(new byte[]{255,255,255,254});
				// A WebException leaves result as Guid.Empty. Other exceptions propagate to the
				// caller.
				try{
					result = Authenticator.GetAuthToken(satelliteHostUrl, defaultSatUser, defaultSatPass, accessEverything, 16, authDuration);
				}catch(WebException ex){
					if (ex.Response != null) {
						var code = ((HttpWebResponse) ex.Response).StatusCode;
					}
				}
			}

			return result;
		}

		protected override void DoRequest(AuthenticatedUser user, TileParams tileParams, bool debug)
		{
			// Only tileParams is used here. The actual work happens later, in BeginPreRenderAsync
			// and EndPreRenderAsync.
			var request = GetMainRequest(tileParams);
			HandleAsyncRequest(request);
		}

		/// <summary>
		/// Handles the GeoBase map tile asynchronously.
		/// </summary>
		private void HandleAsyncRequest(TileRequest mainRequest)
		{
			// Stored on the request so the later, off-thread processing stages can reach the
			// repository of the thread that received it.
			mainRequest.ThreadRepository = Repository.CurrentThreadRepository as LocalRepository;
			AddOnPreRenderCompleteAsync(BeginPreRenderAsync, EndPreRenderAsync, mainRequest);
			
		}

		/// <summary>
		/// Cache hits are processed right away; everything else is queued. Any exception becomes an
		/// error response, and Done is called so the end handler still runs. The returned
		/// ThreadResult holds the page's callback and completes when the request finishes.
		/// </summary>
		internal static IAsyncResult BeginPreRenderAsync(object sender, EventArgs e, AsyncCallback cb, object data)
		{
			// Under Mono the data comes wrapped in the PageAsyncTask that was registered.
			if (data is System.Web.UI.PageAsyncTask)
				data = ((System.Web.UI.PageAsyncTask) data).State;
			var mainRequest = (TileRequest) data;
			mainRequest.Response.AsyncResult = new ThreadResult(cb, data);
			try{           
                if (CanServeFromCache(mainRequest)) {
                    mainRequest.Process();
                } else {
                    QueueMainRequest(mainRequest);
                }
            }catch (Exception ex){
				HandleTileError(mainRequest, ex);
				mainRequest.Response.AsyncResult.Done();
			}

			return mainRequest.Response.AsyncResult;
		}

		private static bool CanServeFromCache(TileRequest request)
		{
			// Requests with IgnoreCache set, and all traffic tiles, always bypass the cache
			// lookup.
			bool cacheable = !request.Parameters.IgnoreCache && !(request.TileRequestType == TileRequestType.Traffic);
			return cacheable && request.TryCompleteFromCache();
		}

		/// <summary>
		/// An earlier error message and status are never overwritten; only the first error decides
		/// the response. The error counter is incremented on every call.
		/// </summary>
		internal static void SetNoContentError(TileRequest request, Exception ex)
		{
			if (string.IsNullOrEmpty(request.Response.ErrorMessage)){
				request.Response.ErrorMessage = StringUtil.GetErrorMessage(ex);
				request.Response.HttpStatusCode = HttpStatusCode.NoContent;
			}
			request.StatsRecorder.IncrementErrors();
		}

		/// <summary>
		/// Same first-error-wins rule as SetNoContentError, but it logs the exception and uses 500
		/// instead of 204.
		/// </summary>
		internal static void HandleTileError(TileRequest request, Exception ex)
		{
			request.Logger.LogException(ex, "Tile request failed. {0}.", request);
			if (string.IsNullOrEmpty(request.Response.ErrorMessage)){
				request.Response.ErrorMessage = StringUtil.GetErrorMessage(ex);
				request.Response.HttpStatusCode = HttpStatusCode.InternalServerError;
			}
			request.StatsRecorder.IncrementErrors();
		}

		public static string SatelliteLayerName{
			get{
				// Read once per process. A missing setting gives "WMSSatellite", while an empty
				// setting is kept as the empty string.
				if (cachedSatelliteLayerName == null){
					string satLayerName = ConfigurationManager.AppSettings["WMSSatelliteLayer"];
					cachedSatelliteLayerName = (satLayerName == null) ? "WMSSatellite" : satLayerName;
				}

				return cachedSatelliteLayerName;
			}
		}

		/// <summary>
		/// Derives the type of request from the query string. Both Traffic and WMS
		/// require the query string.
		/// </summary>
		private TileRequest GetMainRequest(TileParams tileParams)
		{
			// Vector tiles always use the "vector" style. Raster tiles take the style from the "s"
			// query parameter and fall back to the default style when it is absent.
			string requestStyleId = tileParams.TileType == TileType.Vector ? "vector" : InternalRequest["s"];
			MapStyle requestStyle;
			if (string.IsNullOrEmpty(requestStyleId)){
				requestStyle = MapStyleResolver.GetDefaultStyle(); 
			}else{
				requestStyle = MapStyleResolver.GetStyle(requestStyleId);
				// A style is looked up in MapStyleResolver first, then in StyleCache. An unknown
				// id counts as a bad request and fails with 400.
				if (requestStyle == null && !StyleCache.TryGetValue(requestStyleId, out requestStyle)) {
					StatsRecorder.IncrementBadRequests();
					throw new HttpException(400, String.Format("Invalid style: {0}", requestStyleId));
				}
			}

			string satellite;
			bool isWmsSatelliteRequest;
			GeoStreamRenderer renderer;

			TileRequestType requestType = GetRequestType(InternalRequest, tileParams, requestStyleId, out satellite, out isWmsSatelliteRequest, out renderer);
            // Checked after the type is chosen. For example, a vector tile with a layer parameter
            // resolves to External and is rejected with 501.
            if (tileParams.IsVectorTile && requestType != TileRequestType.VectorGBMap) {
                throw new HttpException(501, "Vector tiles only supported for base map tiles.");
            }

			TileRequest mainRequest;
			switch(requestType){
				case TileRequestType.Traffic:
					GeoBaseLicense.AssertTrafficLicense();
					// Traffic take presendence for special hack reasons.
					mainRequest = new TrafficTileRequest(this, tileParams, Logger);
					break;
				case TileRequestType.External:
					// Checks licenses before the request object is built, so an unlicensed call
					// fails before any work is queued.
					HandleSateliteRequest(InternalRequest);
					if (isWmsSatelliteRequest)
						mainRequest = new WmsUnderlayRequest(this, tileParams, Logger, satellite, requestStyle);
					else
						mainRequest = new WmsOverlayTileRequest(this, tileParams, Logger, satellite);
					break;
				case TileRequestType.GSRenderer:
					mainRequest = new GeoStreamRendererRequest(this, renderer, tileParams, Logger);
					break;
				case TileRequestType.GBMap:
					mainRequest = new BaseMapRequest(this, tileParams, Logger, requestStyle);
					break;					
                case TileRequestType.VectorGBMap:
                    mainRequest = new VectorBasemapTileRequest(this, tileParams, Logger, requestStyle);
                    break;
                case TileRequestType.ImageUnderlay:
					mainRequest = new ImageUnderlayTileRequest(this, tileParams, Logger, requestStyle, requestStyleId);
					break;
				default:
					throw new TileRequestException(500, "An Internal error occured");
			}
            
			mainRequest.StatsRecorder = StatsRecorder;
			return mainRequest;
		}

		private static void HandleSateliteRequest(HttpRequest request)
		{
			// The value Always needs the full satellite license. Every other value needs only the
			// query license.
			var satelliteParam = SatelliteResolver.ParseSatParam(request["satellite"]);
			if (satelliteParam == SatelliteResolver.SatelliteKind.Always)
				GeoBaseLicense.AssertSatelliteLicense();
			else
				GeoBaseLicense.AssertSatelliteQueryLicense();	
		}

		private TileRequestType GetRequestType(HttpRequest request, TileParams tileParams, string styleId, 
			out string satelliteString, out bool isWmsSatelliteRequest, out GeoStreamRenderer renderer) 
		{
			// If the query contains no satellite param, use defaults.
			// If there is a wms satellite layer, then they can request satellite on/off
			// If there's no wms satellite layer, default to normal satellite without a layer.
			bool hasWmsSat = ExternalLayers.ContainsKey(SatelliteLayerName);
			satelliteString = request["layer"] ?? "";
			isWmsSatelliteRequest = false;
			// A Tile subclass that is itself a GeoStreamRenderer always counts as a renderer
			// request. Otherwise the "layer" value is looked up among the configured renderers.
			renderer = this as GeoStreamRenderer;
			bool isGeoStreamRenderer = renderer != null || Renderers.TryGetValue(satelliteString, out renderer); // If type of Tile does not derive from renderer, it must be a RendererLayer if it exists.
			bool isTrafficOverlay = request.Url.LocalPath.EndsWith("/trafficoverlay.aspx");
			// A non-empty layer counts as external when it is a known external layer or is not a
			// renderer. For example, layer=foo with no renderer named foo is routed as External.
			bool hasExternalLayer = !(String.IsNullOrEmpty(satelliteString)) && (ExternalLayers.ContainsKey(satelliteString) || !isGeoStreamRenderer);
			var wmsSatParamValue = SatelliteResolver.ParseSatParam(request["satellite"]);
			switch(wmsSatParamValue){
				// Forcing satellite needs the configured WMS satellite layer, and that layer's
				// name is put in front of the layer list.
				case SatelliteResolver.SatelliteKind.Always:
					if (!hasWmsSat)
						throw new TileRequestException(400, "Satellite imagery is not supported with external (WMS, WMTS or XYZ) layers on this server.");
					hasExternalLayer = true;
					isWmsSatelliteRequest = true;
					satelliteString = AppendStringIfNotExists(satelliteString, SatelliteLayerName);
					break;
				case SatelliteResolver.SatelliteKind.WithBase:
					hasExternalLayer = true;
					isWmsSatelliteRequest = true;
					// Here the raw satellite parameter value, not SatelliteLayerName, is added to
					// the layer list.
					satelliteString = AppendStringIfNotExists(satelliteString, request["satellite"]);
					break;
				default:
					isWmsSatelliteRequest = false;
					break;
			}

			// More than one kind flagged means an ambiguous request. For example,
			// trafficoverlay.aspx together with a layer parameter gives 400. Otherwise the checks
			// that follow set the priority: traffic, renderer, external, vector, image underlay,
			// base map.
			if(ArrayUtils.Count(new[]{isTrafficOverlay, hasExternalLayer, isGeoStreamRenderer},b => b) > 1){
				throw new TileRequestException(400, "Traffic tiles, Layer tiles, and GeoStreamRenderer tiles must be requested separately.");
			}else if(isTrafficOverlay){
				return TileRequestType.Traffic;
			}else if(isGeoStreamRenderer){
				return TileRequestType.GSRenderer;
			}else if(hasExternalLayer){
				return TileRequestType.External;
			}else if(tileParams.IsVectorTile){
                return TileRequestType.VectorGBMap;
            }else if(ImageUnderlayResolver.IsImageUnderlayRoad(tileParams.MapScale, tileParams.DisplayScale, styleId)){
				return TileRequestType.ImageUnderlay;
            }else{
				return TileRequestType.GBMap;
			}
		}

		/// <summary>
		/// Adds the value to the front of the list, not the end, and only if it is not already a
		/// whole comma-separated item (one space after a comma is allowed). For example,
		/// ("roads","WMSSatellite") gives "WMSSatellite,roads", while ("roads,
		/// WMSSatellite","WMSSatellite") is returned unchanged.
		/// </summary>
		private static string AppendStringIfNotExists(string toAppendTo, string toAppend)
		{
			string result;
			if (string.IsNullOrEmpty(toAppendTo)){
				result = toAppend;
			}else{
				// Regex.Escape makes characters such as dots in layer names match literally.
				var regex = new Regex(string.Format("(^|,) ?{0}(,|$)", Regex.Escape(toAppend)));
				if (regex.IsMatch(toAppendTo)){
					result = toAppendTo;
				}else{
					result = String.Format("{0},{1}", toAppend, toAppendTo);
				}
			}
			return result;
		}

		#region Tile Seeding Methods

		/// <summary>
		/// Invalid parameters are counted and rethrown. Out-of-bounds tiles, or a missing "data"
		/// key, are counted and dropped silently. Validation runs without a user.
		/// </summary>
		private void HandleSeedingRequest(HttpRequest request, HttpResponse response)
		{
			InitializeRequest(request, response, () => "ForSeeding");
			StatsRecorder = TileStatisticsProvider.Default;
			TileParams tileParams;
			try{
				tileParams = GetTileParams();
			}catch(Exception){
				GeoStreamStatistics.IncrementBadRequests();
				throw;
			}

			if (tileParams.AreOutOfBounds || string.IsNullOrEmpty(GetRequestKey("data"))){
				GeoStreamStatistics.IncrementBadRequests();
				return;
			}

			ValidateRequest(null, tileParams);
			HandleSeedingTileRequest(GetMainRequest(tileParams));
		}

		private void HandleSeedingTileRequest(TileRequest request)
		{
			request.ThreadRepository = Repository.CurrentThreadRepository as LocalRepository;
			// This completion callback counts a cached serve only for requests marked completed.
			// It measures the time from QueuedTime until completion.
			request.Response.AsyncResult = new ThreadResult(result => {
				var completedRequest = (TileRequest) result.AsyncState;
				if (completedRequest.IsCompleted)
					completedRequest.StatsRecorder.IncrementCachedServes(DateTime.UtcNow - request.QueuedTime);
			}, request);

			try{
				if (!request.ExistsInCache()){
					QueueSeedingRequest(request);
				}else{
					request.IsCompleted = true;
					request.Response.AsyncResult.Done();
				}
			}catch (Exception ex){
				HandleTileError(request, ex);
				request.Response.AsyncResult.Done();
			}
		}

		/// <summary>
		/// A request that goes into a low priority queue for seeding.
		/// </summary>
	    private void QueueSeedingRequest(TileRequest mainRequest)
	    {
            try{
                mainRequest.IsSeedingRequest = true;
                // A zero queue timeout plus the seeding queue keep this work behind normal tile
                // requests. When the pool is busy, the request is only logged and dropped.
                mainRequest.QueueTimeout = TimeSpan.Zero;
                WorkerPool.AddTaskToSeedingQueue(mainRequest);
            }
            catch (GeoStreamServerBusyException){
                mainRequest.Logger.Error("Seeding request rejected due to large WorkerPool request queue.");
            }
	    }

		#endregion //Tile Seeding Methods

		/// <summary>
		/// Runs after the async result completes. Any error message is written first, then the tile
		/// image if one exists.
		/// </summary>
		internal static void EndPreRenderAsync(IAsyncResult result)
		{
			var request = (TileRequest)result.AsyncState;
			if (request.Response.ErrorMessage != null)
				request.RequestedTile.RespondErrorMessage(request.Response.ErrorMessage, request.Response.HttpStatusCode);

			var tileImage = request.Response.TileImage;
			if (tileImage != null){
				int responseSize;

				// Don't allow another thread to modify response stream while we are using it.
				lock(tileImage){
					tileImage.WriteToResponse(request.RequestedTile.Response, out responseSize);
				}

				ServedTile(request, responseSize);
			}else if (request.RequestedTile.StatusCode == (int)HttpStatusCode.OK){
				throw new GeoBaseInternalException("Expected to return either the requested tile or an error tile, neither were found.", InternalExceptions.TileRequestError);
			}
		}

		#region Queued Request Methods

		/// <summary>
		/// When TryAddTask refuses the request, it is recorded in queuedRequests before Process is
		/// called, so RetryQueuedRequests can find it by key. A busy pool gives 503 at once.
		/// </summary>
		private static void QueueMainRequest(TileRequest request)
		{
			try{
				if (!WorkerPool.TryAddTask(request)){
					lock(queuedRequests){
						queuedRequests.Add(request);
					}
					request.Process();
				}
			}catch (GeoStreamServerBusyException){
				SetServerBusy(request);
				request.StatsRecorder.IncrementRejections();
				request.Logger.Error("Request rejected due to large WorkerPool request queue.");
			}
		}

		private static void SetServerBusy(TileRequest request)
		{
			request.Response.HttpStatusCode = HttpStatusCode.ServiceUnavailable;
			request.Response.ErrorMessage = "Server busy. Please try again later.";
			// Done lets EndPreRenderAsync run and write the 503 response.
			request.Response.AsyncResult.Done();
		}

		/// <summary>
		/// Hands the finished request's state to every queued duplicate. Each duplicate is
		/// requeued, finished with the copied error, or run with DoJob. For example, a finished
		/// RetryCount of 99 gives a duplicate 100, which is reset to 0 and requeued.
		/// </summary>
		internal static void RetryQueuedRequests(TileRequest completedRequest)
		{
			var dupeQueued = GetDuplicateRequestsFromQueue(completedRequest);
			foreach(var queuedRequest in dupeQueued){
				queuedRequest.CopyStateFrom(completedRequest);
				queuedRequest.RetryCount = completedRequest.RetryCount + 1;
				if (queuedRequest.RetryCount >= 100){
					queuedRequest.RetryCount = 0;
					QueueMainRequest(queuedRequest);
				}else if (queuedRequest.Response.HttpStatusCode != HttpStatusCode.OK){
					queuedRequest.FinishRequest();
				}else{
					queuedRequest.DoJob();
				}
			}
		}

		private static List<TileRequest> GetDuplicateRequestsFromQueue(TileRequest request)
		{
			lock(queuedRequests){
				// Finding and removing under the same lock ensures each queued duplicate is
				// returned to exactly one caller.
				var result = queuedRequests.FindAll(r => r.RequestKey == request.RequestKey);
				queuedRequests.RemoveAll(r => r.RequestKey == request.RequestKey);
				return result;
			}
		}

		#endregion //Queued Request Methods

		public static void ServedTile(TileRequest request, int imageSizeBytes)
		{
			// IsCompleted separates cached serves from newly produced ones. Both record the time
			// since the request was queued.
			var downtime = DateTime.UtcNow - request.QueuedTime;
			if (request.IsCompleted)
				request.StatsRecorder.IncrementCachedServes(downtime);
			else
				request.StatsRecorder.IncrementServes(downtime);

			if (request.TileRequestType == TileRequestType.External){
				request.StatsRecorder.IncrementExternalTileServes();
				if (request is WmsUnderlayRequest)
					request.StatsRecorder.IncrementWMSSatServes();
			}

			request.StatsRecorder.IncrementByteThroughput(imageSizeBytes);
		}

		internal static void AddTileToCache(string superTileKey, int tileX, int tileY, BasemapLayer basemapLayer, DateTime generationTime, ITileImage tileImage)
		{
			AddTileToCacheWithSource(superTileKey, tileX, tileY, basemapLayer, generationTime, tileImage, false, false);
		}

		internal static void AddTileToCacheWithSource(string superTileKey, int tileX, int tileY, BasemapLayer basemapLayer, DateTime generationTime, ITileImage tileImage, bool isOngoingSeeding, bool isVector)
		{
			string tileKey = BuildTileKey(superTileKey, tileX, tileY, basemapLayer, isVector);
			try{
                Dictionary<string, string> metaData = null;
                // Initial seeding takes precedence over the ongoing-seeding flag. With neither,
                // the metadata passed to the cache is null.
                if (GeoStreamSettings.IsInitialSeedingInProgress)
                {
                    metaData = new Dictionary<string, string>();
                    metaData.Add(GenerationSourceKey, TileGenerationSource.InitialSeeding.ToString());
                }
                else if(isOngoingSeeding)
                {
                    metaData = new Dictionary<string, string>();
                    metaData.Add(GenerationSourceKey, TileGenerationSource.OngoingSeeding.ToString());
                }
				TileCache.Put(tileKey, generationTime, tileImage, metaData);
			}catch(Exception e){
				GeoStreamStatistics.IncrementCacheWriteErrors();
				GeoStreamSettings.GeoStreamLog.LogException(e, "Exception adding tile to cache");
			}
		}

		internal static bool TryGetTileFromCache(string superTileKey, int tileX, int tileY, BasemapLayer basemapLayer, bool isVector, out ITileImage result)
		{
			string tileKey = BuildTileKey(superTileKey, tileX, tileY, basemapLayer, isVector);
			try{
				bool requestedForSeeding;
				bool foundInCache = TileCache.TryGet(
					tileKey,
					data =>
					{
					    // Stored bytes are decoded by format: vector data becomes a VectorImage,
					    // and anything else is loaded as a Bitmap.
					    return isVector ? (ITileImage) new VectorImage(data)
					    		: new RasterImage((Image)new Bitmap(data));
					},
					out result, // set when found
					out requestedForSeeding);

				// If the tile was found and flagged, schedule a tag task unless initial seeding is running.
				if (foundInCache & requestedForSeeding && !GeoStreamSettings.IsInitialSeedingInProgress) {
					TileTagProcessTask.ScheduleTask(
						tileKey, 
						superTileKey); 
				}
			

				return foundInCache;
			}catch(Exception ex){
				GeoStreamStatistics.IncrementCacheReadErrors();
				GeoStreamSettings.GeoStreamLog.LogException(ex, "Exception retrieving tile at {0} from cache.", tileKey);
				result = null;
				return false;
			}
		}

		public static bool ExistsInCache(string superTileKey, int tileX, int tileY, BasemapLayer basemapLayer, bool isVector)
		{
			string tileKey = BuildTileKey(superTileKey, tileX, tileY, basemapLayer, isVector);
			try{
				return TileCache.Contains(tileKey);
			}catch(Exception ex){
				GeoStreamStatistics.IncrementCacheReadErrors();
				GeoStreamSettings.GeoStreamLog.LogException(ex, "Exception checking cache for tile");
				return false;
			}
		}

		internal static string BuildTileKey(string superTileKey, int tileX, int tileY, BasemapLayer basemapLayer, bool isVector)
		{
			// The developer suffix for a non-default offset URL overrides the non-release suffix.
			// For example, ("st", 3, 4, a non-auxiliary layer, release build, default URL, raster)
			// gives "st/3.4_flat.png", and a non-release build gives "st/3.4_flat_URV.png".
			string layer = basemapLayer.IsAuxiliaryLayer ? string.Format("_{0}", basemapLayer.AuxiliaryLayer) : "_flat";
			string optDeveloperSuffix = Settings.IsRelease ? string.Empty : "_URV";
			if (!Settings.IsDefaultOffsetUrl)
				optDeveloperSuffix = "_UNOB";
			return string.Format("{0}/{1}.{2}{3}{4}.{5}", 
				superTileKey, tileX, tileY, layer, optDeveloperSuffix, (isVector ? "mvt" : "png"));
		}
	}
}

/*
 * Serves map tile requests as the base of an ASP.NET page. Page_Load binds the request and
 * response, checks the license, and parses the tile parameters from the "t" key. Out-of-bounds
 * tiles are answered right away; otherwise the user is authenticated when needed, the thread's
 * repository is set, and any dataset hash is checked before the derived DoRequest runs. Exceptions
 * raised in that sequence are logged and turned into a no-cache response with a status code and an
 * "Error" header. Helpers build and render super tiles with a cloned style and produce cache keys.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Drawing;
using System.IO;
using System.Net;
using System.Runtime.CompilerServices;
using System.Web;
using System.Web.UI;

using App.Geocoding;
using Zennetia.GeoBase.Diagnostics;
using Zennetia.GeoBase.Exceptions;
using Zennetia.GeoBase.GeoStream.Authentication;
using Zennetia.GeoBase.ImageUtils;
using Zennetia.GeoBase.Internal;
using Zennetia.GeoBase.Map;
using Zennetia.GeoBase.Repositories;

namespace Zennetia.GeoBase.GeoStream.Server {
	/// <summary>
	/// Derived pages supply DoRequest and may override AuthenticationRequired, the request
	/// accessors and SetupRepository.
	/// </summary>
	public abstract class TileBase : Page, ITile {

		protected internal const string DEFAULT_STYLE_FILENAME = "tileserve";

		internal static Dictionary<string, MapStyle> StyleCache = new Dictionary<string, MapStyle>();

		/// <summary>
		/// Static, so one value is shared by all instances, starting as Guid.Empty.
		/// </summary>
		protected static Guid satelliteAuthToken = Guid.Empty;

		/// <summary>
		/// Avoid locking on "this"; use a dummy object.
		/// </summary>
		protected static object lockForAuthToken = new object();
		/// <summary>
		/// A new Guid is assigned on each InitializeRequest and tags every log line for the
		/// request.
		/// </summary>
		private Guid requestId;

		/// <summary>
		/// Null until InitializeRequest runs, which is why Page_Load's catch falls back to
		/// GeoStreamSettings.GeoStreamLog.
		/// </summary>
		protected ILogger Logger;

		/// <summary>
		/// These wrappers read InternalResponse and InternalRequest, so they are only usable after
		/// InitializeRequest has set them.
		/// </summary>
		public bool ResponseIsClientConnected {
			get { return InternalResponse.IsClientConnected; }
		}

		public string ResponseCacheControl {
			get { return InternalResponse.CacheControl; }
			set { InternalResponse.CacheControl = value; }
		}

		public int ResponseExpires {
			get { return InternalResponse.Expires; }
			set { InternalResponse.Expires = value; }
		}

		public string ResponseContentType {
			get { return InternalResponse.ContentType; }
			set { InternalResponse.ContentType = value; }
		}

		public int StatusCode {
			get { return InternalResponse.StatusCode; }
			set { InternalResponse.StatusCode = value; }
		}

		public HttpCachePolicy ResponseCaching {
			get { return InternalResponse.Cache; }
		}

		public NameValueCollection RequestParams {
			get { return InternalRequest.Params; }
		}

		/// <summary>
		/// Write a sequence of bytes to the response
		/// </summary>
		public void ResponseWriteToOutput(byte[] imageBytes, int offset, int count) {
			InternalResponse.OutputStream.Write(imageBytes, offset, count);
		}

		/// <summary>
		/// Add another HTTP response header
		/// </summary>
		public void ResponseAppendHeader(string name, string value) {
			InternalResponse.AppendHeader(name, value);
		}

		/// <summary>
		/// Transmit the given file to the response
		/// </summary>
		public void ResponseTransmitFile(string filename) {
			// Relative paths resolve against the application root when hosted, and against the
			// process working directory otherwise.
			InternalResponse.TransmitFile(Path.IsPathRooted(filename) ? filename : Path.Combine(HttpRuntime.AppDomainAppPath ?? Directory.GetCurrentDirectory(), filename));
		}

		protected Guid RequestId {
			get { return requestId; }
			private set { requestId = value; }
		}

		/// <summary>
		/// Set by InitializeRequest; the overload taking explicit objects lets them differ from
		/// Page.Request and Page.Response.
		/// </summary>
		internal HttpResponse InternalResponse {
			get;
			set;
		}

		internal HttpRequest InternalRequest {
			get;
			set;
		}

		/// <summary>
		/// Created in Page_Load after the tile type is known; ValidateRequest records to it, so it
		/// must be set before validation.
		/// </summary>
		internal StatsRecorder2 StatsRecorder {
			get;
			set;
		}

		/// <summary>
		/// When false, a user is still authenticated if the "data" key or the "dsh" key is missing.
		/// </summary>
		protected virtual bool AuthenticationRequired {
			get { return true; }
		}

		/// <summary>
		/// Called last in Page_Load; user is null when authentication was skipped.
		/// </summary>
		protected abstract void DoRequest(AuthenticatedUser user, TileParams tileParams, bool debug);

		/// <summary>
		/// Ensures that the tile cache location exists.
		/// </summary>
		static TileBase() {
			// Runs once per app domain, before the first use of the class.
			if(!Directory.Exists(DataSetRegistry.TileCachePath)) {
				Directory.CreateDirectory(DataSetRegistry.TileCachePath);
			}
		}

		#region protected methods

		protected void Page_Load(object sender, EventArgs e) {
			try {
				InitializeRequest();

				//This will throw an exception if the license has expired or was invalid;
				GeoBaseLicense.CheckLicenseFile();

				Logger.Trace("Enter Page_Load");

				TileParams tileParams;
				// False means the out-of-bounds tile is already written, so no stats recorder,
				// authentication or DoRequest follow.
				if(!TryGetTileParams(out tileParams)) {
					return;
				}

				// Vector requests on a server with vector tiles off get 415 Unsupported Media
				// Type.
				if(tileParams.TileType == TileType.Vector && !GeoStreamSettings.VectorTilesEnabled) {
					throw new GeoStreamException("Vector tiles not enabled on this server.", HttpStatusCode.UnsupportedMediaType);
				}

				StatsRecorder = StatsRecorderFactory.CreateRequestInstance(tileParams.TileType);

				string[] datasets = GetDatasets();
				string datasetHashCode = GetRequestKey("dsh");
				// Example: AuthenticationRequired false, data=a,b and dsh=X gives a null user, so
				// SetupRepository uses DataSetRegistry instead of the user.
				bool setupAuthenticatedUser = AuthenticationRequired || datasets == null || String.IsNullOrEmpty(datasetHashCode);
				AuthenticatedUser user = setupAuthenticatedUser ? GetAuthenticatedUser(Logger) : null;
				ValidateRequest(user, tileParams);

				// Only the presence of "d" matters, not its value.
				bool isDebugRequest = GetRequestKey("d") != null;
				DoRequest(user, tileParams, isDebugRequest);

				Logger.Trace("Exit TileBase.Page_Load params: {0}", tileParams.ToString());
			}
			catch(Exception ex) {
				(Logger ?? GeoStreamSettings.GeoStreamLog).LogException(ex);
				HandleException(ex);
			}
		}

		internal virtual void InitializeRequest() {
			InitializeRequest(Request, Response, GetRequestUrl);
		}

		/// <summary>
		/// Request and response are bound first, then a fresh RequestId so the logger can carry it.
		/// </summary>
		internal void InitializeRequest(HttpRequest httpRequest, HttpResponse httpResponse, RequestStringDelegate requestUrl) {
			InternalRequest = httpRequest;
			InternalResponse = httpResponse;

			RequestId = Guid.NewGuid();
			Logger = GeoStreamSettings.RequestLogger.WithRequest(RequestId.ToString(), requestUrl);

			// Cross-origin headers and the statistics request are set only when hosted in an HTTP
			// context.
			if(HttpContext.Current != null) {
				CrossOriginHandler.SetAllowCrossSiteRequestOrigin(HttpContext.Current, true);

				Statistics.CurrentRequest = httpRequest;
			}
		}

		/// <summary>
		/// Tries to get tileParams from request. If the request is out of bounds for the TilePyramid,
		/// then an OutOfBoundsTile is returned and this method returns false. If the TilePyramid is in bounds, 
		/// then the tileParams is retrieved.
		/// </summary>
		internal bool TryGetTileParams(out TileParams tileParams) {
			try {
				tileParams = GetTileParams();
			}
			catch(ArgumentException ex) {
				Logger.LogException(ex);
				GeoStreamStatistics.RecordInvalidRequest();
				throw new GeoStreamException(ex.Message, HttpStatusCode.BadRequest);
			}

			if(tileParams.AreOutOfBounds) {
				RespondWithOutOfBoundsTile(tileParams.TileSize, tileParams.IsVectorTile);
				return false;
			}
			return true;
		}

		internal void ValidateRequest(AuthenticatedUser authUser, TileParams tileParams) {
			string[] datasets = GetDatasets();
			string datasetHashCode = GetRequestKey("dsh");

			string repositoryVersion = GetRequestKey("dshv");
			
			// Missing, non-numeric or below-1 "dshv" all mean version 1; for example "dshv=0"
			// becomes 1, while "dshv=3" stays 3.
			int hashCodeVersion;
			if(!Int32.TryParse(repositoryVersion, out hashCodeVersion) || hashCodeVersion < 1) {
				hashCodeVersion = 1;
			}
			
			try {
				SetupRepository(datasets, authUser);
			}
			catch(RepositoryLoadException ex) {
				Logger.LogException(ex);
				throw new GeoStreamException("Repository could not be found", HttpStatusCode.InternalServerError);
			}
			catch(Exception ex) {
				Logger.LogException(ex);
				StatsRecorder.RecordInvalidRequest();
				throw new GeoStreamException("Repository was not set properly", HttpStatusCode.BadRequest);
			}

			// Checked only when "dsh" is given; it passes if it equals the repository-wide string
			// under version 1 or the hash computed from the tile's bounding boxes for the given
			// version.
			if(!String.IsNullOrEmpty(datasetHashCode) && !IsHashcodeVersion1(datasetHashCode, hashCodeVersion) && !IsHashcodeVersion2(datasetHashCode, tileParams, hashCodeVersion)) {
				StatsRecorder.RecordInvalidRequest();
				throw new GeoStreamException("Specified dataset hash is out-of-date or invalid", HttpStatusCode.BadRequest);
			}
		}

		private bool IsHashcodeVersion1(string datasetHashCode, int hashCodeVersion) {
			// Relies on SetupRepository having set the current thread's repository.
			return hashCodeVersion == 1 && datasetHashCode == Repository.CurrentThreadRepository.DatasetHashCodeString;
		}

		private bool IsHashcodeVersion2(string datasetHashCode, TileParams tileParams, int hashCodeVersion) {
			return datasetHashCode == Repository.CurrentThreadRepository.GetDatasetHashCodeFromAreas(tileParams.BoundingBoxes, hashCodeVersion);
		}

		protected TileParams GetTileParams() {
			string paramsString = GetRequestKey("t");

			if(String.IsNullOrEmpty(paramsString)) {
				throw new ArgumentException("Tile params argument, t, cannot be null or empty");
			}

			return new TileParams(paramsString, GetRequestKey("auxlayer"), GetRequestKey("ignorecache"));
		}

		private string[] GetDatasets() {
			// "data=a,b" yields ["a","b"]; a missing key yields null, while "data=" yields one
			// empty entry.
			return GetRequestKey("data") != null ? GetRequestKey("data").Split(',') : null;
		}

		private AuthenticatedUser GetAuthenticatedUser(ILogger requestLogger) {
			requestLogger.Trace("Validating the user");

			// "a" takes precedence over "auth_geostream".
			string auth = GetRequestKey("a") ?? GetRequestKey("auth_geostream");
			AuthenticatedUser authUser = ServerAuthenticator.GetAuthenticatedUser(auth, GetRequestUserHostAddress());

			if(authUser.AccountExpired()) {
				throw new UserExpiredException();
			}

			return authUser;
		}

		protected virtual string GetRequestUrl() {
			return InternalRequest.Url.ToString();
		}

		protected virtual string GetRequestUserHostAddress() {
			return InternalRequest.UserHostAddress;
		}

		/// <summary>
		/// Overridable so that request values can come from somewhere other than InternalRequest.
		/// </summary>
		protected virtual string GetRequestKey(string key) {
			return InternalRequest[key];
		}

		protected virtual void SetupRepository(string[] datasets, AuthenticatedUser user) {
			if(user == null) {
				DataSetRegistry.SetCurrentRepository(datasets);
			}
			else {
				user.SetCurrentRepository(datasets);
			}
		}
		#endregion

		#region Methods available to derived classes

		/// <summary>
		/// Derived classes can override this to change the error response; the default marks it
		/// no-cache.
		/// </summary>
		protected virtual void HandleException(Exception ex) {
			InternalResponse.CacheControl = "no-cache";
			RespondErrorMessage(ex);
		}

		/// <summary>
		/// Vector requests share one fixed tile and ignore size; raster tiles are built square,
		/// size by size.
		/// </summary>
		protected void RespondWithOutOfBoundsTile(int size, bool isVector) {
			ITileImage tileImage;
			if(isVector) {
				tileImage = VectorImage.OutOfBoundsTile;
			}
			else {
				tileImage = RasterImage.GetOutOfBoundsTile(size, size);
			}

			tileImage.WriteToResponse(InternalResponse);
		}

		/// <summary>
		/// Integer division maps every tile of one super tile to the same key. Example: type
		/// TileServe, X=5, Y=9, TilesPerSuperTile=4, Zoom=3, TileSize=256, hash 255 gives
		/// "TileServe_1-2-3-1024-FF". The type name keeps keys of different derived pages apart.
		/// </summary>
		protected string GetCacheKey(TileParams tileParams) {
			return String.Format("{0}_{1}-{2}-{3}-{4}-{5}", this.GetType().Name, 
				tileParams.X / tileParams.TilesPerSuperTile, tileParams.Y / tileParams.TilesPerSuperTile, tileParams.Zoom, tileParams.TileSize * tileParams.TilesPerSuperTile,
				Repository.CurrentThreadRepository.DatasetHashCode.ToString("X"));
		}

		public SuperTile GenerateSuperTile(TileParams tileParams, MapStyle style,
			Dictionary<string, float> parameters, TileRequestType reqT, string wmsLayer, MapType mapType,
			IMapRenderer renderer, TileCacheSettings cacheSettings) {

			SuperTile superTile;
			
			SuperTileParams stParams = new SuperTileParams(tileParams);
			// Any request type other than External, ImageUnderlay or VectorGBMap falls through to
			// CountryLookup; only the External tile receives IgnoreCache.
			if(reqT == TileRequestType.External) {
				superTile = new ExternalWmsSuperTile(stParams, wmsLayer, renderer, mapType, cacheSettings, tileParams.IgnoreCache);
			}
			else if(reqT == TileRequestType.ImageUnderlay) {
				superTile = new ImageUnderlaySuperTile(stParams, mapType, renderer, cacheSettings);
			}
			else if(reqT == TileRequestType.VectorGBMap) {
				superTile = new LocalMapVectorSuperTile(stParams, mapType, renderer, cacheSettings);
			}
			else {
				superTile = new CountryLookup(stParams, mapType, renderer, cacheSettings);
			}

			// Assigned before rendering so render statistics go to this request's recorder.
			superTile.StatsRecorder = StatsRecorder;
			RenderSuperTileWithStyle(superTile, style, parameters);
			return superTile;
		}

		public SuperTile GenerateSuperTile(MapStyle style, TileCacheSettings cacheSettings, params SuperTile[] superTiles) {
			// Combines the given super tiles into one and renders it without style parameters.
			SuperTile superTile = new MultiSuperTile(cacheSettings, superTiles);
			superTile.StatsRecorder = StatsRecorder;
			RenderSuperTileWithStyle(superTile, style, null);
			return superTile;
		}

		private void RenderSuperTileWithStyle(SuperTile superTile, MapStyle style, Dictionary<string, float> parameters) {
			if(style == null) {
				superTile.Render(null);
				return;
			}

			// Parameters are applied to the clone, not to the style that was passed in.
			MapStyle clonedMapStyle = style.Clone();

			if(parameters != null) {
				foreach(KeyValuePair<string, float> parameter in parameters) {
					try {
						// Each parameter is cleared before it is set; one that raises
						// ArgumentOutOfRangeException is skipped and the rest still apply.
						clonedMapStyle.ClearParameter(parameter.Key);
						clonedMapStyle.SetParameter(parameter.Key, parameter.Value);
					}
					catch(ArgumentOutOfRangeException) {
						//ignore
					}
				}
			}

			superTile.Render(clonedMapStyle);
		}

		#endregion

		#region ITile Members

		/// <summary>
		/// Respond to the request with an error message and default http status code
		/// </summary>
		public void RespondErrorMessage(Exception ex) {
			GeoStreamException gsEx = ex as GeoStreamException;
			// Exceptions other than GeoStreamException map to 500 Internal Server Error.
			HttpStatusCode statusCode = gsEx == null ? HttpStatusCode.InternalServerError : gsEx.StatusCode;
			RespondErrorMessage(ex.Message, statusCode);
		}

		/// <summary>
		/// Respond to the request with an error message and http status code
		/// </summary>
		public void RespondErrorMessage(string message, HttpStatusCode httpStatusCode) {
			InternalResponse.CacheControl = "no-cache";
			InternalResponse.StatusCode = (int) httpStatusCode;
			// The message travels only in the "Error" header; no body is written here.
			InternalResponse.AddHeader("Error", message);
		}

		public void SetCacheability(HttpCacheability cacheability) {
			InternalResponse.Cache.SetCacheability(cacheability);
		}

		public void SetMaxAge(TimeSpan responseMaxAge) {
			InternalResponse.Cache.SetMaxAge(responseMaxAge);
		}

		public void WriteGIFToResponse(Bitmap bmp, Color color) {
			ASPGraphicsUtils.WriteToOutputAsGIF(bmp, color, InternalResponse);
		}


		#endregion

		#region ITile Members


		/// <summary>
		/// Explicit ITile implementations return the bound request and response rather than the
		/// Page properties.
		/// </summary>
		HttpRequest ITile.Request {
			get { return InternalRequest; }
		}

		HttpResponse ITile.Response {
			get { return InternalResponse; }
		}

		#endregion
	}
}

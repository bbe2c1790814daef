/*
 * Abstract worker-pool job that produces one tile image and fills the shared Response. DoJob runs
 * on a worker thread. It returns early if the client has gone, builds a fallback image for
 * fallback requests, and otherwise calls GenerateTileImage. That method tries the super-tile cache
 * under RequestKey, then the on-demand tile cache, and then renders a super tile through the
 * subclass's GetSuperTile and slices this tile out of it. Out-of-memory errors during these steps
 * are retried after discarding cached super tiles. FinishRequest sets the HTTP caching headers and
 * signals Response.Completion, and the path taken picks which statistic DoJob records.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using System.Configuration;
using System.Runtime.InteropServices;
using App.Geocoding;
using Zennetia.GeoBase.Repositories;
using Zennetia.GeoBase.Diagnostics;

namespace Zennetia.GeoBase.GeoStream.Server
{	

	public abstract class TileRequest : WorkerPoolTask
	{
		
		/// <summary>
		/// Passed to the worker-pool base as the job timeout.
		/// </summary>
		private const int JobTimeoutSeconds = 60;
		public bool IsFallback = false;
		/// <summary>
		/// Used as the Cache-Control max age unless a fallback or error resets it to zero.
		/// </summary>
		static readonly TimeSpan DefaultResponseMaxAge = TimeSpan.FromDays(200);
		protected static readonly bool GroupCacheFoldersByLayerType;
		TimeSpan _responseMaxAge;
		

		public abstract TileRequestType TileRequestType { get; }
		public abstract string WorkerPoolId { get; }

		protected abstract MapType MapType { get; }

		protected abstract SuperTile GetSuperTile();

		/// <summary>
		/// The tile's offset inside its super tile is its index minus the super tile's first index;
		/// for example, X 13, SuperX 3 and 4 tiles per super tile give _superTileX = 13 - 12 = 1.
		/// </summary>
		protected TileRequest( ITile requestPage, TileParams tileParams, ILogger logger, MapStyle style )
		    : base( WorkerPoolType.WorkIntensive, logger, TimeSpan.FromSeconds( JobTimeoutSeconds ) )
		{
		    RequestedTile = requestPage;
		    Parameters = tileParams;
		    _style = style;

		    _superTileParams = new SuperTileParams( Parameters );

		    _superTileX = Parameters.X - this._superTileParams.SuperX * Parameters.TilesPerSuperTile;
		    _superTileY = Parameters.Y - this._superTileParams.SuperY * Parameters.TilesPerSuperTile;
			_layer = Parameters.BasemapLayer;

			ResponseMaxAge = DefaultResponseMaxAge;
		}
		
		static TileRequest() {
			// bool.TryParse yields false when the setting is missing or unparsable, so grouping is
			// off by default.
			bool.TryParse( ConfigurationManager.AppSettings["GroupCacheFoldersByLayerType"], out GroupCacheFoldersByLayerType );
		}
		
		protected TimeSpan ResponseMaxAge {
			get {
				return _responseMaxAge;
			}
			set {
				_responseMaxAge = value;
			}
		}

		private StatsRecorder2 _statsRecorder;
		internal StatsRecorder2 StatsRecorder {
			get {
				return _statsRecorder;
			}
			set {
				_statsRecorder = value;
			}
		}
		
		/// <summary>
		/// TryCompleteFromCache, Fail and FinishRequest all call Done on Response.Completion, so it
		/// must be assigned before any of them run.
		/// </summary>
		internal TileResponse Response = new TileResponse();
		internal int RetryCount;
		internal bool IsCompleted;
		internal ITile RequestedTile;
		internal TileParams Parameters;
		private bool _hadFromCacheResult;
		private bool _hadFromOnDemandGenerateResult;
		private bool _hadSuperTileGenerated;
		private bool _hadFallback;
		private SuperTile _superTile;
		internal LocalRepository ThreadRepository;
		
	    internal string BasePath {
			get { return _basePath; }
	    }
	    internal virtual string TileTypeName {
	        get {
	            return TileRequestType.ToString();
	        }
	    }
	
	    /// <summary>
	    /// Copies only the fallback flag, error text, status code and max age; the image and
	    /// completion handle stay this request's own.
	    /// </summary>
	    internal void CopyStateFrom( TileRequest other ) {
	        IsFallback =  other.IsFallback;
	        Response.ErrorMessage = other.Response.ErrorMessage;
	        Response.StatusCode = other.Response.StatusCode;
	        _responseMaxAge = other._responseMaxAge;
		}

		/// <summary>
		/// On a hit, the headers are set and the image stored before completion is signalled, so a
		/// waiter sees a full response; a miss leaves the state untouched.
		/// </summary>
		internal bool TryCompleteFromCache() {
			ITileImage image;
			if( TryGetTileFromOnDemandCache( out image ) ) {
				SetCacheResponseSettings();
				Response.TileImage = image;
				Response.Completion.Done();
				IsCompleted = true;
				return true;
			}
			return false;
		}

		internal bool ExistsInCache() {
			return Tile.ExistsInCache( RequestKey, _superTileX, _superTileY, _layer, Parameters.IsVectorTile );
		}
		/// <summary>
		/// The result goes through captured locals because an out parameter cannot be used inside
		/// an anonymous method.
		/// </summary>
		bool TryGetTileFromOnDemandCache( out ITileImage tile ) {
			bool hadTile = false;
			ITileImage theTile = null;
			AttemptWithOutOfMemoryRecovery( delegate {
				hadTile = Tile.TryGetTileFromCache( RequestKey, _superTileX, _superTileY, _layer, Parameters.IsVectorTile, out theTile );
			}, "Ran out of memory while trying load tile from cache" );
			tile = theTile;
			return hadTile;
		}
		

		/// <summary>
		/// The order is: cached super tile by request key, then the on-demand tile cache, then a
		/// freshly rendered super tile, with a blank tile when rendering returns null; the flags
		/// set here drive the statistics in DoJob.
		/// </summary>
		internal ITileImage GenerateTileImage() {
			ITileImage image = null;
			try
			{
				_hadFromCacheResult = TryGeneratingTileFromCacheOrSuperTileCache( out image );
				if( !_hadFromCacheResult ) {
					// try get tile from cache
					bool shouldIgnoreCache = !Parameters.IgnoreCache && TileRequestType != TileRequestType.Traffic;
					
					// The on-demand cache is used only when Parameters.IgnoreCache is false and
					// the request is not Traffic.
					if( shouldIgnoreCache && TryGetTileFromOnDemandCache( out image ) ) {
						_hadFromOnDemandGenerateResult = true;
					} else {
						AttemptWithOutOfMemoryRecovery( GenerateSuperTile, "Ran out of memory while trying to generate SuperTile" );

						SuperTile tempSuperTile = null;
						if( _superTile == null ) {
							image = GenerateBlankTile();
						} else if( Tile.SuperTileCache.TryGetSuperTile( _superTile.superTileKey, out tempSuperTile ) ) {
							_superTile = tempSuperTile;
							image = GenerateImageFromSuperTile( _superTile );
							_hadFromOnDemandGenerateResult = true;
						} else {
							AttemptWithOutOfMemoryRecovery( delegate {
								image = GenerateImageFromSuperTile( _superTile );
							}, "Ran out of memory while trying to slice tile image from SuperTile" );
							
							Tile.SuperTileCache.Add( _superTile );
						}
					}
				}
				// Fallback content from upstream disables caching; the error message set here also
				// forces NoCache in SetCacheResponseSettings.
				_hadFallback = _superTile != null && _superTile.HadFallback;
				if( _hadFallback )
				{
					ResponseMaxAge = TimeSpan.Zero;
					Response.ErrorMessage = "Upstream imagery provider returned fallback content.";
					StatsRecorder.OnUpstreamFallback();
				}
			}
			catch( Exception ex )
			{
				Logger.LogException( ex );
				ResponseMaxAge = TimeSpan.Zero;
				// Without a fallback factory the exception propagates to DoJob's error handling;
				// with one, the request is answered with the fallback image and the exception
				// text.
				if( FallbackImageFactory == null )
				{
					throw ex;
				}
				image = GenerateFallbackImage();
				Response.ErrorMessage = ex.Message;
			}
			return image;
		}
		
		private bool TryGeneratingTileFromCacheOrSuperTileCache( out ITileImage image ) {
			if( Tile.SuperTileCache.TryGetSuperTile( RequestKey, out _superTile ) ) {
				image = GenerateImageFromSuperTile( _superTile );
				return true;
			}
			
			image = null;
			return false;
		}

		private ITileImage GenerateImageFromSuperTile( SuperTile superTile ) {
			// Also records whether the super tile had to generate the slice, which DoJob uses to
			// tell cache hits from generation.
			return superTile.GetTile( _superTileX, _superTileY, _layer, out _hadSuperTileGenerated );
		}
		
		public override string ToString()
		{
			return string.Format( "Type {0} at {1},{2} zoom {3} layer {4}",
				TileTypeName, Parameters.X, Parameters.Y, Parameters.Zoom, _layer.Index );
		}
		
		/// <summary>
		/// Callers check FallbackImageFactory for null first, because this invokes it directly.
		/// </summary>
		ITileImage GenerateFallbackImage() {
			Logger.Warn("Failed to generate tile with details '{0}'. Falling back to default tile.", this);
			WorkerPool.DoForCurrentTask(t => t.Status = RequestStatus.GettingFallbackTile);
			IsFallback = true;
			StatsRecorder.OnFallbackTileGeneratedDirectly();
			return FallbackImageFactory();
		}

		/// <summary>
		/// The base returns null, so fallback images are off unless a subclass overrides this.
		/// </summary>
		internal virtual Func<ITileImage> FallbackImageFactory {
			get { return null; }
		}

		private ITileImage GenerateBlankTile() {
			ITileImage image = null;

			AttemptWithOutOfMemoryRecovery( delegate {
				if( Parameters.IsVectorTile ) {
					image = new VectorImage();
				} else {
					// A raster blank tile is square, with TileSize on both sides.
					image = new RasterImage( Parameters.TileSize, Parameters.TileSize );
				}
			}, "Ran out of memory while trying to generate blank tile" );

			return image;
		}

		/// <summary>
		/// Makes up to 20 tries, and each out-of-memory failure discards one cached super tile
		/// before the next try. The error is rethrown on the 20th failure or when nothing can be
		/// discarded. For example, a first failure followed by a successful discard logs "Attempts
		/// left: 19".
		/// </summary>
		private void AttemptWithOutOfMemoryRecovery( Action attempt, string errorMessage ) {
			for( int attempts = 1; attempts <= 20; attempts++ ) {
				try {
					attempt();
					break;
				}
				catch( OutOfMemoryException ex ) {
					if( attempts == 20 || !Tile.SuperTileCache.DiscardOneSuperTile() ) {
						throw ex;
					}
					Logger.Debug( "{0}, discarded existing SuperTile and retrying. Attempts left: {1}", errorMessage, 20 - attempts );
				}
			}
		}
		
		protected override void Cull()
		{
			base.Cull();
			StatsRecorder.OnCulled();
		}

		protected SuperTile GetSuperTile( TileCacheSettings cacheSettings, params SuperTile[] superTiles ) {
		    return RequestedTile.GenerateSuperTile( _style, cacheSettings, superTiles );
		}
		protected SuperTile GetSuperTile( Dictionary<string, float> parameters, string wmsLayer, IMapRenderer renderer, TileCacheSettings cacheSettings ) {
			return RequestedTile.GenerateSuperTile( Parameters, _style, parameters, TileRequestType, wmsLayer, MapType, renderer, cacheSettings );
		}

		/// <summary>
		/// Looks up countries over this tile's super-tile area using default cache settings.
		/// </summary>
		public Country[] GetTileCountries() {
			CountryLookup countryLookup = new CountryLookup( _superTileParams, new TileCacheSettings() );
			return countryLookup.GetCountries();
		}
		
		/// <summary>
		/// Stores the message and signals completion, so the response carries the failure text.
		/// </summary>
		public override void Fail( string message ) {
			base.Fail( message );
			Response.ErrorMessage = message;
			Response.Completion.Done();
		}

	    /// <summary>
	    /// Turns query parameters prefixed "param_" into a map without the prefix; for example,
	    /// "param_alpha=0.5" gives alpha → 0.5. A value that float.Parse cannot read throws.
	    /// </summary>
	    protected Dictionary<string, float> GetRequestParameters()
		{
			string prefix = "param_";
			Dictionary<string, float> parameters = new Dictionary<string, float>();
			foreach( string key in RequestedTile.RequestParams.AllKeys ) { // AllKeys: Mono fills Params while its Keys are enumerated
				if( key != null && key.StartsWith( prefix ) ) {
					parameters[ key.Substring( prefix.Length ) ] = float.Parse( RequestedTile.RequestParams[ key ] );
				}
			}
			return parameters;
		}
		
		/// <summary>
		/// Each pair adds "_key_value" with four decimals; for example, alpha 0.5 gives
		/// "_alpha_0.5000". The order follows dictionary enumeration.
		/// </summary>
		protected string GetParameterString( Dictionary<string, float> parameters )
		{
			StringBuilder paramKey = new StringBuilder();
			foreach( KeyValuePair<string, float> pair in parameters ) {
				paramKey.AppendFormat( "_{0}_{1:0.0000}", pair.Key, pair.Value );
			}
			return paramKey.ToString();
		}
		
		
		protected MapStyle _style;
		protected string _basePath;
		private string _requestKey;
		SuperTileParams _superTileParams;
		int _superTileX;
		int _superTileY;
		BasemapLayer _layer;
		bool _shouldDiscard;
		bool _isSeedingRequest;

		/// <summary>
		/// Computed on first use from _basePath and kept afterwards, so _basePath must already be
		/// set when the key is first read.
		/// </summary>
		public override string RequestKey {
			get {
				if( string.IsNullOrEmpty( _requestKey ) ) {
					_requestKey = GetKey( _basePath );
				}
				return _requestKey;
			}
		}

		public override void DoJob() {
			try {
				bool clientDisconnected = false;
				JobScheduler.TraceMethod( delegate {
					ITileImage tile = null;
					// Binds this request's repository to the worker thread; DatasetHash and other
					// repository users on this thread depend on it.
					GeoBase.Repositories.Repository.CurrentThreadRepository = ThreadRepository;

					WorkerPool.DoForCurrentTask( t => t.Status = RequestStatus.Processing );
					
					if( !RequestedTile.ResponseIsClientConnected ) {
						clientDisconnected = true;
						return;
					}

					if( IsFallback ) {
						ResponseMaxAge = TimeSpan.Zero;
						if( FallbackImageFactory != null ) {
							tile = GenerateFallbackImage();
						}
						if( tile == null ) {
							throw new Exception( "Failed to generate fallback image." );
						}
					} else {
					    tile = GenerateTileImage();
					}
					Response.TileImage = tile;
				}, delegate( TimeSpan timeTaken ) {
					if( clientDisconnected ) {
						StatsRecorder.OnJobEndWithoutGeneratingResult();
					} else if( _hadFromOnDemandGenerateResult ) {
						StatsRecorder.OnJobEndFromOnDemandCache( timeTaken );
					} else if( _hadFromCacheResult ) {
						if( _hadSuperTileGenerated ) {
							StatsRecorder.OnJobEndWithSuperTileGenerated( timeTaken );
						} else {
							StatsRecorder.OnJobEndFromSuperTileCache( timeTaken );
						}
					} else {
						StatsRecorder.OnJobEndWithTileGenerated( timeTaken );
					}
				} );
				return;
			}
			catch( Exception jobException )
			{
				// Missing upstream imagery is reported as no content; every other error goes to
				// the general tile error handler.
				if( jobException.InnerException is ExternalImageryDataUnavailableException ) {
					Tile.SetNoContentError( this, jobException );
				} else {
					Tile.HandleTileError( this, jobException );
				}
				_shouldDiscard = true;
				return;
			}
			finally
			{
				// Runs on success, on error and on disconnect, so headers are set, completion is
				// signalled and queued requests are retried in every case.
				FinishRequest();
				Tile.RetryQueuedRequests( this );
			}
		}

		internal void FinishRequest() {
			SetCacheResponseSettings();
			Response.Completion.Done();
		}

		/// <summary>
		/// For example, base path "roads", 4 tiles per super tile, size 256 and DisplayScale 2 give
		/// "roads-4-256-2" before hashing; a scale of 1 adds no suffix.
		/// </summary>
		protected string GetKey( string basePath ) {
			string tileKey = string.Format( "{0}-{1}-{2}",
				basePath, Parameters.TilesPerSuperTile, Parameters.TileSize );
			if( Parameters.DisplayScale != 1 ) {
				tileKey += string.Format( "-{0}", Parameters.DisplayScale );
			}

			return KeyHasher.GetKey( tileKey, _superTileParams );
		}
		
		void SetCacheResponseSettings() {
			// Any error text or a zero max age makes the response non-cacheable; otherwise it is
			// public with the max age.
			if( ResponseMaxAge == TimeSpan.Zero || Response.ErrorMessage != null ) {
				RequestedTile.SetCacheability( HttpCacheability.NoCache );
				return;
			}

			RequestedTile.SetMaxAge( ResponseMaxAge );
			RequestedTile.SetCacheability( HttpCacheability.Public );
		}

		protected string FolderPrefix {
			get {
				return string.Format( "{0}/{1}", BaseFolder, KeyPrefix() );
			}
		}

		internal bool IsSeedingRequest {
			get {
				return _isSeedingRequest;
			}
			set {
				_isSeedingRequest = value;
			}
		}

		private void GenerateSuperTile() {
			_superTile = GetSuperTile();
		}

		protected string DatasetHash {
			get {
				var repository = GeoBase.Repositories.Repository.CurrentThreadRepository;
				// Reads the repository that DoJob bound to the current thread, so it is meaningful
				// only inside the job.
				return repository.GenerateDatasetHashVersion2( _superTileParams.BoundingBox, GeoStreamSettings.MaxSupportedDataSetHashVersion );
			}
		}

		protected string KeyPrefix() {
			// Takes (SuperX + SuperY) mod 100 as two digits and reverses them; for example, 3 + 4
			// gives "07" and then "70", and 135 gives "35" and then "53".
			return ReverseString( ( ( ( _superTileParams.SuperX + _superTileParams.SuperY ) % 100 ).ToString( "D2" ) ) );
		}

		static string ReverseString( string initialValue ) {
			char[] charArray = initialValue.ToCharArray();
			Array.Reverse( charArray );

			return new string( charArray );
		}

		protected abstract string BaseFolder { get; }
	}
}

/*
 * Wraps a native geodata repository handle for managed code. A native reference is taken on
 * construction and released on disposal, under a static lock that also guards a map from native
 * pointers to weak references. GetRepositoryByPtr returns a live wrapper from that map, or builds
 * a MultiRepository or SimpleRepository when none is found. Multi-repositories that use this one
 * are counted through RegisterMultiUse and UnregisterMultiUse; while that count is positive,
 * disposal throws and finalization is suppressed. Point lookups for street links and streets go
 * through two bounded per-instance caches, each with its own lock, and the data query itself runs
 * outside the lock.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using App.Geocoding;
using Zennetia.GeoBase.Exceptions;
using Zennetia.GeoBase.Transactional;
using Zennetia.GeoBase.Internal;
using Zennetia.GeoBase.Normalization;

namespace Zennetia.GeoBase.Repositories
{
	public abstract class LocalRepository : Repository, IDisposable
	{
		#region Fields
		/// <summary>
		/// Stays zero when the parameterless constructor is used, and is reset to zero once Dispose
		/// releases the handle.
		/// </summary>
		IntPtr nativePtr;

		object _streetLinksCacheSyncLock = new object();
		object _streetsCacheSyncLock = new object();

		/// <summary>
		/// Number of multi-repositories currently using this instance. It is changed with
		/// Interlocked, and Dispose refuses to run while it is above zero.
		/// </summary>
		protected internal int numMultis;
		/// <summary>
		/// Filled on the first read of DatasetHashCode. ClearCaches does not reset it.
		/// </summary>
		int? cachedDataSetHash;
		bool disposed;

		#region Const
		const int MaxCacheSize = 100;
		#endregion
		#endregion

		#region Constructor
		internal LocalRepository()
		{
		}

		protected LocalRepository(IntPtr native)
		{
			this.Native = native;
			// A zero handle takes no native reference, which matches Dispose releasing only
			// non-zero handles.
			if (native != IntPtr.Zero) GeoBaseNative2.AddRepositoryReference(Native);
		}
		#endregion

		#region Properties
		/// <summary>
		/// Shared by all instances. It serialises access to nativeRepositories and the release of
		/// native handles.
		/// </summary>
		protected internal static Object padlock = new Object();
		protected internal static Dictionary<IntPtr, WeakReference> nativeRepositories =
						new Dictionary<IntPtr, WeakReference>();


		internal IntPtr Native
		{
			get { return nativePtr; }
			private set { nativePtr = value; }
		}

		/// <summary>
		/// Gets the hash of the currently loaded dataset. 
		/// </summary>
		public override int DatasetHashCode
		{
			get
			{
				// Only the first read calls into the native side. Later reads return the stored
				// value, even after Dispose has zeroed Native.
				if (!cachedDataSetHash.HasValue)
				{
					cachedDataSetHash = GeoBaseNative2.GetDatasetHashCode(Native);
				}
				return cachedDataSetHash.Value;
			}
		}
		#endregion

		#region Disposal
		/// <summary>
		/// Disposes this instance. The repository will no longer be available for use and queries.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			// This check comes before the disposed check, so an instance still in use throws every
			// time. For example, with numMultis = 2 the message ends with "2 multi-repositories".
			if (numMultis > 0)
				throw new UnableToDisposeRepositoryException("Cannot dispose this repository as it is currently in use by " + numMultis + ((numMultis > 1) ? " multi-repositories" : " multi-repository"));

			if (disposed)
				return;

			lock (padlock)
			{
				// The entry is removed under the same lock GetRepositoryByPtr uses, so a lookup
				// cannot return this wrapper while its handle is being released.
				nativeRepositories.Remove(Native);
				if (Native != IntPtr.Zero)
				{
					GeoBaseNative2.ReleaseRepository(Native);

					// Zeroing the handle means a later call cannot release it a second time.
					Native = IntPtr.Zero;
				}
			}
			disposed = true;

			base.Dispose(disposing);
		}
		#endregion

		#region Query helpers

		/// <summary>
		/// Determines whether the Repository contains data for the specified country.
		/// </summary>
		public override bool HasCountry(Country country)
		{
			// Array.IndexOf compares with Equals and returns -1 when no element matches.
			return Array.IndexOf(this.Countries, country) != -1;
		}

		internal virtual bool IsCountryFullyLoaded(Country country)
		{
			var repos = GetRepositoriesForCountry(country);
			// If the list is empty, the loop never runs and the method reports the country as
			// fully loaded.
			foreach (SimpleRepository repo in repos)
			{
				if (!repo.IsCountryFullyLoaded(country))
					return false;
			}
			return true;
		}
		#endregion

		#region Reference handling
		internal void AddReference() { GeoBaseNative2.SetThreadCurrentRepository(Native); }

		internal void RegisterMultiUse()
		{
			// While a multi-repository holds this instance, its finalizer must not release the
			// native handle. UnregisterMultiUse re-enables finalization once the count is back to
			// zero.
			GC.SuppressFinalize(this);
			if (disposed)
				throw new ObjectDisposedException("LocalRepository");
			System.Threading.Interlocked.Increment(ref numMultis);
		}

		internal void UnregisterMultiUse()
		{
			System.Threading.Interlocked.Decrement(ref numMultis);
			if (this.numMultis == 0)
				GC.ReRegisterForFinalize(this);
		}

		protected internal static LocalRepository GetRepositoryByPtr(IntPtr ptr)
		{
			LocalRepository repo = null;
			lock (padlock)
			{
				WeakReference wr;
				if (nativeRepositories.TryGetValue(ptr, out wr))
				{
					// Target is null if the wrapper has been garbage collected. In that case a new
					// wrapper is built below.
					repo = (LocalRepository)wr.Target;
				}
				if (repo == null)
				{
					// The native side decides the wrapper type: a non-zero result means a
					// multi-repository.
					if (IsMultiRepository(ptr))
					{
						repo = new MultiRepository(ptr);
					}
					else
					{
						repo = new SimpleRepository(ptr);
					}
				}
			}
			return repo;
		}

		private static Boolean IsMultiRepository(IntPtr intPtr)
		{
			return GeoBaseNative2.IsMultiRepository(intPtr) != 0;
		}

		[Unobfuscated]
		internal virtual NormalizationProfile GetNormalizationProfile(Country country)
		{
			// Normalization data is not stored in the multis but rather in each repo, so we look for one to ask.
			var repos = GetRepositoriesForCountry(country);
			// The first simple repository that has a string B-tree geocoder for the country
			// supplies the profile. If none has one, DataProblemException is thrown.
			foreach(SimpleRepository repo in repos)
			{
				if (repo.HasStringBTreeGeocoder(country))
				{
					return repo.GetNormalizationProfile(country);
				}
			}
			throw new DataProblemException("This repository does not have normalization data for " + CountryToString.GetRawName(country));
		}

		[Unobfuscated]
		internal void QueryBTree(String filename, UInt64 key, BTreeResultCallback bTreeResult)
		{
			GeoBaseNative2.QueryBTree(Native, filename, key, bTreeResult);
		}

		internal void QueryNativeIndex(String filename, IntPtr buffer, out int count)
		{
			GeoBaseNative2.GetAllBTreeKeysAndPages(Native, filename, buffer, out count);
		}
		#endregion

		#region Abstract methods
		public abstract List<SimpleRepository> GetRepositoriesForCountry(Country country);

		public abstract Country[] GetCountriesIn(BoundingBox bb);

		internal abstract bool HasStreetLinkData(Country country);
		internal abstract bool HasStreetData(Country country);
		internal abstract IGeoCoder GetGeoCoder(Country country);
		internal abstract CountryIndex[] GetCountryIndexes(Country country);
		internal abstract AutocompleteGeocoderBase[] GetCountryRecords(Country country);

		[Unobfuscated]
		internal abstract Boolean ForceUseOfStringBTrees { get; set; }
		#endregion

		#region Internal methods

		internal abstract TransactionalRepository[] GetTransactionalRepositories(String newName, Boolean renameNamedResources, Country[] countries, BoundingBox bounds);

		internal TransactionalRepository[] GetTransactionalRepositories(String newName, Boolean renameNamedResources)
		{
			// Passing null for both countries and bounds leaves the selection to the abstract
			// overload.
			return GetTransactionalRepositories(newName, renameNamedResources, null, null);
		}

		internal void ClearCaches()
		{
			// Each cache is cleared under its own lock. The next lookup creates it again, empty.
			lock (_streetLinksCacheSyncLock)
				_latLonToStreetLinksCache = null;
			lock (_streetsCacheSyncLock)
				_latLonToStreetsCache = null;
		}

		internal virtual StreetLink[] GetStreetLinks(LatLon location)
		{
			lock (_streetLinksCacheSyncLock)
			{
				// The cache is created lazily, with room for MaxCacheSize (100) entries.
				if (_latLonToStreetLinksCache == null)
					_latLonToStreetLinksCache = new BoundedCache<LatLon, StreetLink[]>(MaxCacheSize);
				if (_latLonToStreetLinksCache.ContainsKey(location))
					return _latLonToStreetLinksCache[location];
			}
			// The query runs outside the lock, so two threads asking for the same location may
			// both query. The last one to finish writes the cache entry.
			StreetLink[] links = DataQuery.QueryLinks(new BoundingBox(new LatLon[] { location }));
			lock (_streetLinksCacheSyncLock)
				if (_latLonToStreetLinksCache != null)
					_latLonToStreetLinksCache[location] = links;
			return links;
		}
		BoundedCache<LatLon, StreetLink[]> _latLonToStreetLinksCache = null;

		BoundedCache<LatLon, Street[]> _latLonToStreetsCache = null;
		internal virtual Street[] GetStreets(LatLon location)
		{
			lock (_streetsCacheSyncLock)
			{
				if (_latLonToStreetsCache == null)
					_latLonToStreetsCache = new BoundedCache<LatLon, Street[]>(MaxCacheSize);
				if (_latLonToStreetsCache.ContainsKey(location))
					return _latLonToStreetsCache[location];
			}
			// This follows the same cache pattern as GetStreetLinks, querying streets of every
			// StreetType at the single point.
			Street[] streets = DataQuery.QueryStreets(new LatLon[] { location}, StreetType.ALL);
			lock (_streetsCacheSyncLock)
				if (_latLonToStreetsCache != null)
					_latLonToStreetsCache[location] = streets;
			return streets;
		}
		#endregion

		/// <summary>
		/// Cdecl signature for the native callback that QueryBTree passes on to
		/// GeoBaseNative2.QueryBTree.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		[NativeType("BTreeResultHandler")]
		internal delegate void BTreeResultCallback(IntPtr btree, IntPtr userData, IntPtr obj);
	}
}

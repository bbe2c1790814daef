/*
 * Gives managed code access to a native routing and geodata library, and lets managed code act as
 * a repository that the native side queries. ReachableAreaNative wraps native entry points that
 * compute a reachable network, produce convex or concave polygons, and iterate street links; every
 * wrapper first rethrows any stored library load error and then checks the error code the native
 * call reports. NativeBackedRepository registers callbacks with a native user repository, so a
 * native rectangle or nearest query reaches the abstract QueryTable or QueryNearby methods through
 * TableQuery and comes back as native feature arrays. NullRepository fills that contract by
 * throwing on every member, WithRepository swaps the current thread's repository for the length of
 * a using block, RegexReplacer applies one regex substitution, and CompositeSmbPathRewriter
 * returns the first non-null rewrite from an ordered list.
 */
namespace App.Geocoding
{
	/// <summary>
	/// Static thunks over native reachable-area functions; each public method takes the raw
	/// pointers and handles the native side expects and turns a reported native error into a
	/// managed exception.
	/// </summary>
	[GeneratedNative]
	internal class ReachableAreaNative
	{
		/// <summary>
		/// Each delegate field is bound to the named export of the native library through its
		/// NativeImport attribute and is invoked with the Cdecl calling convention.
		/// </summary>
		[NativeImport("geobase", EntryPoint="_interop_ReachableAreaComputeNetwork", CallingConvention=System.Runtime.InteropServices.CallingConvention.Cdecl)]
		private static ComputeNetworkFunc s_computeNetwork;
		[NativeImport("geobase", EntryPoint="_interop_ReachableAreaComputeConcavePolygon", CallingConvention=System.Runtime.InteropServices.CallingConvention.Cdecl)]
		private static ComputeConcavePolygonFunc s_computeConcavePolygon;
		[NativeImport("geobase", EntryPoint="_interop_ReachableAreaComputeConvexPolygon", CallingConvention=System.Runtime.InteropServices.CallingConvention.Cdecl)]
		private static ComputeConvexPolygonFunc s_computeConvexPolygon;
		[NativeImport("geobase", EntryPoint="_interop_ReachableAreaDeletePolygon", CallingConvention=System.Runtime.InteropServices.CallingConvention.Cdecl)]
		private static DeletePolygonFunc s_deletePolygon;
		[NativeImport("geobase", EntryPoint="_interop_ReachableAreaCreateStreetLinkIterator", CallingConvention=System.Runtime.InteropServices.CallingConvention.Cdecl)]
		private static CreateStreetLinkIteratorFunc s_createStreetLinkIterator;
		[NativeImport("geobase", EntryPoint="_interop_ReachableAreaDeleteStreetLinkIterator", CallingConvention=System.Runtime.InteropServices.CallingConvention.Cdecl)]
		private static DeleteStreetLinkIteratorFunc s_deleteStreetLinkIterator;
		[NativeImport("geobase", EntryPoint="_interop_ReachableAreaStreetLinkIteratorNext", CallingConvention=System.Runtime.InteropServices.CallingConvention.Cdecl)]
		private static StreetLinkIteratorNextFunc s_streetLinkIteratorNext;
		/// <summary>
		/// Runs before any static member of this class is first used, so the native library load is
		/// attempted before any of the delegate fields are called.
		/// </summary>
		static ReachableAreaNative()
		{
			NativeMethods.EnsureLoaded();
		}
		public ReachableAreaNative()
		{
		}
		/// <summary>
		/// Computes the network reachable from start under the given link cost and strategy; start
		/// is a pointer to an unmanaged route stop and router and strategy are native handles.
		/// </summary>
		internal static unsafe void ComputeNetwork(System.IntPtr router, Zennetia.GeoBase.Routing.RouteStopFullUnmanaged* start, Zennetia.GeoBase.Routing.LinkCost cost, System.IntPtr strategy)
		{
			// When the library failed to load, the stored load exception is rethrown instead of
			// calling into native code; every wrapper below follows the same check.
			if (Zennetia.GeoBase.Settings.LoadError == null)
			{
				try
				{
					void* startPtr;
					Zennetia.GeoBase.Internal.GBError error;
					System.IntPtr errorMessage;
					// The typed pointer is widened to void* because the delegate signature takes
					// an untyped pointer.
					startPtr = start;
					try
					{
						s_computeNetwork(router, startPtr, cost, strategy, out error, out errorMessage);
					}
					finally
					{
					}
					// The error code and message are checked only after the native call returns,
					// so any failure surfaces as an exception before the caller uses results.
					NativeErrorHandler.CheckError(error, errorMessage);
				}
				finally
				{
				}
			}
			else
			{
				throw Zennetia.GeoBase.Settings.LoadError;
			}
		}
		/// <summary>
		/// Computes a concave outline of the reachable area; polygon is passed by reference and
		/// receives the native point array, and size receives its point count.
		/// </summary>
		internal static unsafe void ComputeConcavePolygon(System.IntPtr router, Zennetia.GeoBase.Routing.LinkCost cost, IntCallback progress, ref Zennetia.GeoBase.LatLon* polygon, out uint size)
		{
			if (Zennetia.GeoBase.Settings.LoadError == null)
			{
				try
				{
					void* polygonPtr;
					Zennetia.GeoBase.Internal.GBError error;
					System.IntPtr errorMessage;
					// The caller's pointer is copied into an untyped local so it can be passed by
					// ref to the native function, then copied back out after the error check.
					polygonPtr = polygon;
					try
					{
						s_computeConcavePolygon(router, cost, progress, ref polygonPtr, out size, out error, out errorMessage);
					}
					finally
					{
					}
					NativeErrorHandler.CheckError(error, errorMessage);
					// Writes the native result back only when CheckError did not throw, so on
					// failure the caller's polygon variable keeps its previous value.
					polygon = (Zennetia.GeoBase.LatLon*)polygonPtr;
				}
				finally
				{
				}
			}
			else
			{
				throw Zennetia.GeoBase.Settings.LoadError;
			}
		}
		/// <summary>
		/// Same flow as ComputeConcavePolygon but calls the convex hull export; progress is
		/// marshaled as a native function pointer.
		/// </summary>
		internal static unsafe void ComputeConvexPolygon(System.IntPtr router, Zennetia.GeoBase.Routing.LinkCost cost, IntCallback progress, ref Zennetia.GeoBase.LatLon* polygon, out uint size)
		{
			if (Zennetia.GeoBase.Settings.LoadError == null)
			{
				try
				{
					void* polygonPtr;
					Zennetia.GeoBase.Internal.GBError error;
					System.IntPtr errorMessage;
					polygonPtr = polygon;
					try
					{
						s_computeConvexPolygon(router, cost, progress, ref polygonPtr, out size, out error, out errorMessage);
					}
					finally
					{
					}
					NativeErrorHandler.CheckError(error, errorMessage);
					polygon = (Zennetia.GeoBase.LatLon*)polygonPtr;
				}
				finally
				{
				}
			}
			else
			{
				throw Zennetia.GeoBase.Settings.LoadError;
			}
		}
		/// <summary>
		/// Passes a polygon pointer back to native code; the delegate declares the same native
		/// point type that the two polygon computations return.
		/// </summary>
		internal static unsafe void DeletePolygon(Zennetia.GeoBase.LatLon* polygon)
		{
			if (Zennetia.GeoBase.Settings.LoadError == null)
			{
				try
				{
					void* polygonPtr;
					Zennetia.GeoBase.Internal.GBError error;
					System.IntPtr errorMessage;
					polygonPtr = polygon;
					try
					{
						s_deletePolygon(polygonPtr, out error, out errorMessage);
					}
					finally
					{
					}
					NativeErrorHandler.CheckError(error, errorMessage);
				}
				finally
				{
				}
			}
			else
			{
				throw Zennetia.GeoBase.Settings.LoadError;
			}
		}
		/// <summary>
		/// Creates a native street-link iterator and returns its handle; that handle is the value
		/// StreetLinkIteratorNext and DeleteStreetLinkIterator take.
		/// </summary>
		internal static System.IntPtr CreateStreetLinkIterator(System.IntPtr router, Zennetia.GeoBase.Routing.LinkCost cost, IntCallback progress)
		{
			System.IntPtr handle;
			Zennetia.GeoBase.Internal.GBError error;
			System.IntPtr errorMessage, result;
			if (Zennetia.GeoBase.Settings.LoadError == null)
			{
				try
				{
					// Initialized so the variable has a value on every path even though the native
					// call assigns it.
					handle = default(System.IntPtr);
					try
					{
						handle = s_createStreetLinkIterator(router, cost, progress, out error, out errorMessage);
					}
					finally
					{
					}
					NativeErrorHandler.CheckError(error, errorMessage);
					result = handle;
				}
				finally
				{
				}
			}
			else
			{
				throw Zennetia.GeoBase.Settings.LoadError;
			}
			return result;
		}
		/// <summary>
		/// Passes an iterator handle to the native delete export and checks the reported error.
		/// </summary>
		internal static void DeleteStreetLinkIterator(System.IntPtr iterator)
		{
			if (Zennetia.GeoBase.Settings.LoadError == null)
			{
				try
				{
					Zennetia.GeoBase.Internal.GBError error;
					System.IntPtr errorMessage;
					try
					{
						s_deleteStreetLinkIterator(iterator, out error, out errorMessage);
					}
					finally
					{
					}
					NativeErrorHandler.CheckError(error, errorMessage);
				}
				finally
				{
				}
			}
			else
			{
				throw Zennetia.GeoBase.Settings.LoadError;
			}
		}
		/// <summary>
		/// Advances the native iterator and returns its integer result unchanged; street, link
		/// number, category, point pointer and point count come straight from the native out
		/// parameters.
		/// </summary>
		internal static int StreetLinkIteratorNext(System.IntPtr iterator, out Zennetia.GeoBase.FeatureInfo street, out uint linkNo, out int category, out System.IntPtr points, out uint pointCount)
		{
			int next;
			Zennetia.GeoBase.Internal.GBError error;
			System.IntPtr errorMessage;
			int result;
			if (Zennetia.GeoBase.Settings.LoadError == null)
			{
				try
				{
					next = 0;
					try
					{
						next = s_streetLinkIteratorNext(iterator, out street, out linkNo, out category, out points, out pointCount, out error, out errorMessage);
					}
					finally
					{
					}
					NativeErrorHandler.CheckError(error, errorMessage);
					result = next;
				}
				finally
				{
				}
			}
			else
			{
				throw Zennetia.GeoBase.Settings.LoadError;
			}
			return result;
		}
		/// <summary>
		/// Managed signatures of the native exports; NativeType attributes record the native
		/// parameter types, and every export reports failure through a trailing error code and
		/// message pointer.
		/// </summary>
		private unsafe delegate void ComputeConvexPolygonFunc([NativeType("GeoBase::Routing::Router*")] System.IntPtr routing, [NativeType("GeoBase::Routing::LinkCost")] Zennetia.GeoBase.Routing.LinkCost cost, [Marshaling(System.Runtime.InteropServices.UnmanagedType.FunctionPtr)] IntCallback progress, [NativeType("uint_point*")] ref void* _convexHullPtr, out uint hullSize, out Zennetia.GeoBase.Internal.GBError delegateError, out System.IntPtr delegateErrorMessage);
		private unsafe delegate void ComputeConcavePolygonFunc([NativeType("GeoBase::Routing::Router*")] System.IntPtr routing, [NativeType("GeoBase::Routing::LinkCost")] Zennetia.GeoBase.Routing.LinkCost cost, [Marshaling(System.Runtime.InteropServices.UnmanagedType.FunctionPtr)] IntCallback progress, [NativeType("uint_point*")] ref void* _convexHullPtr, out uint hullSize, out Zennetia.GeoBase.Internal.GBError delegateError, out System.IntPtr delegateErrorMessage);
		private delegate int StreetLinkIteratorNextFunc(System.IntPtr iHandle, out Zennetia.GeoBase.FeatureInfo street, out uint linkNo, out int cat, out System.IntPtr points, out uint nbPoint, out Zennetia.GeoBase.Internal.GBError delegateError, out System.IntPtr delegateErrorMessage);
		private unsafe delegate void ComputeNetworkFunc([NativeType("GeoBase::Routing::Router*")] System.IntPtr routing, void* _start, [NativeType("GeoBase::Routing::LinkCost")] Zennetia.GeoBase.Routing.LinkCost cost, [NativeType("RoutingStrategy*")] System.IntPtr UnmanagedStrategy, out Zennetia.GeoBase.Internal.GBError delegateError, out System.IntPtr delegateErrorMessage);
		private delegate System.IntPtr CreateStreetLinkIteratorFunc([NativeType("GeoBase::Routing::Router*")] System.IntPtr routing, [NativeType("GeoBase::Routing::LinkCost")] Zennetia.GeoBase.Routing.LinkCost cost, [Marshaling(System.Runtime.InteropServices.UnmanagedType.FunctionPtr)] IntCallback progress, out Zennetia.GeoBase.Internal.GBError delegateError, out System.IntPtr delegateErrorMessage);
		private unsafe delegate void DeletePolygonFunc([NativeType("uint_point*")] void* _polygon, out Zennetia.GeoBase.Internal.GBError delegateError, out System.IntPtr delegateErrorMessage);
		private delegate void DeleteStreetLinkIteratorFunc(System.IntPtr iHandle, out Zennetia.GeoBase.Internal.GBError delegateError, out System.IntPtr delegateErrorMessage);
	}
}
namespace Zennetia.GeoBase.Repositories
{
	using Zennetia.GeoBase;
	using Zennetia.GeoBase.Internal;
	/// <summary>
	/// Managed view of a native table query handed to repository callbacks; it reads the requested
	/// feature mask and table name and writes result features back into the same native structure.
	/// </summary>
	public class TableQuery
	{
		private string tableName;
		private unsafe NativeTableQuery* native;
		/// <summary>
		/// Holds the native pointer without copying, so the object is only usable while that native
		/// query stays valid.
		/// </summary>
		internal unsafe TableQuery(NativeTableQuery* nativeQuery)
		{
			native = nativeQuery;
		}
		/// <summary>
		/// Bitfield determining what types of feature are requested.
		/// e.g. [(FeatureTypeMask &amp; FeatureType.Point) != 0] indicates that Points are requested.
		/// </summary>
		public unsafe FeatureType FeatureTypeMask
		{
			get
			{
				// Read directly from native memory on every access, so each Want* property
				// reflects the current native mask.
				return (*native).m_featureMask;
			}
		}
		/// <summary>[ (this.FeatureTypeMask &amp; FeatureType.Polygon) != 0 ]</summary>
		public bool WantPolygons
		{
			get
			{
				return ((FeatureTypeMask & FeatureType.Polygon) != 0);
			}
		}
		/// <summary>[ (this.FeatureTypeMask &amp; FeatureType.Line) != 0 ]</summary>
		public bool WantLines
		{
			get
			{
				return ((FeatureTypeMask & FeatureType.Line) != 0);
			}
		}
		/// <summary>[ (this.FeatureTypeMask &amp; FeatureType.Point) != 0 ]</summary>
		public bool WantPoints
		{
			get
			{
				return ((FeatureTypeMask & FeatureType.Point) != 0);
			}
		}
		/// <summary>The name of the table that is requested.</summary>
		public unsafe string TableName
		{
			get
			{
				// The native string is converted once and cached; later calls return the cached
				// string without reading native memory again.
				if (tableName == null)
				{
					tableName = StringUtil.PtrToString((*native).m_tableName);
				}
				return tableName;
			}
		}
		/// <summary>
		/// Writes features into the native query: allocates a pointer array with the query's own
		/// allocator and stores one native feature per element, e.g. three features on a 64-bit
		/// process allocate 24 bytes.
		/// </summary>
		internal unsafe void SetFeatures(System.Collections.Generic.IEnumerable<GISObject> features)
		{
			System.Collections.Generic.IList<GISObject> list;
			int i;
			// A sequence that is not already a list is copied into one so its count is known
			// before allocation and the sequence is enumerated only once.
			list = features as System.Collections.Generic.IList<GISObject>;
			if (list == null)
			{
				list = new System.Collections.Generic.List<GISObject>(features);
			}
			(*native).m_features = (GBMarshalHelper.NativeFeature**)GBMarshalHelper.Alloc((*native).m_alloc, sizeof(System.IntPtr) * list.Count);
			(*native).m_numFeatures = list.Count;
			// Each feature is converted with the same allocator as the array, so the array and its
			// entries come from one native allocator; an empty list allocates zero bytes and skips
			// this loop.
			for (i = 0; i < (*native).m_numFeatures; i++)
			{
				(*native).m_features[i] = list[i].ToNative((*native).m_alloc);
			}
		}
	}
}
namespace App.Geocoding
{
	using System;
	using System.Collections.Generic;
	using System.Text.RegularExpressions;
	using Zennetia.GeoBase;
	using Zennetia.GeoBase.Internal;
	/// <summary>
	/// Applies a single regex replacement; Pattern must be set before Apply because that setter is
	/// the only place the Regex is built.
	/// </summary>
	internal class RegexReplacer
	{
		private string pattern;
		private Regex regex;
		private string replaceWith;
		public RegexReplacer()
		{
		}
		public string Pattern
		{
			get
			{
				return pattern;
			}
			set
			{
				pattern = value;
				// Compiling in the setter means an invalid pattern throws here rather than on the
				// first Apply.
				regex = new Regex(pattern);
			}
		}
		public string ReplaceWith
		{
			get
			{
				return replaceWith;
			}
			set
			{
				replaceWith = value;
			}
		}
		/// <summary>
		/// Replaces every match of the compiled pattern in input with ReplaceWith, which may use
		/// the substitution syntax of Regex.Replace.
		/// </summary>
		public string Apply(string input)
		{
			return regex.Replace(input, ReplaceWith);
		}
	}
}
namespace App.Geocoding
{
	using System;
	using System.Collections.Generic;
	using Zennetia.GeoBase;
	using Zennetia.GeoBase.Exceptions;
	using Zennetia.GeoBase.Navigation;
	using Zennetia.GeoBase.Repositories;
	using Zennetia.GeoBase.Transactional;
	/// <summary>
	/// Repository placeholder where every overridden member throws RepositoryNotSetException, so
	/// any use without a real repository fails at once.
	/// </summary>
	internal class NullRepository : NativeBackedRepository
	{
		public NullRepository()
		{
		}
		/// <summary>
		/// Creating this instance runs the NativeBackedRepository constructor, which creates a
		/// native user repository and registers callbacks that reach the throwing query methods.
		/// </summary>
		public static NullRepository Instance = new NullRepository();
		public override IEnumerable<GISObject> QueryTable(TableQuery query, BoundingBox box)
		{
			throw new RepositoryNotSetException();
		}
		public override IEnumerable<GISObject> QueryNearby(TableQuery query, LatLon center, ref double distance)
		{
			throw new RepositoryNotSetException();
		}
		public override Country[] GetCountriesIn(BoundingBox bb)
		{
			throw new RepositoryNotSetException();
		}
		internal override bool HasStreetData(Country country)
		{
			throw new RepositoryNotSetException();
		}
		public override List<SimpleRepository> GetRepositoriesForCountry(Country Country)
		{
			throw new RepositoryNotSetException();
		}
		public override DrivingSide GetDrivingSide(Country country)
		{
			throw new RepositoryNotSetException();
		}
		internal override bool HasStreetLinkData(Country country)
		{
			throw new RepositoryNotSetException();
		}
		internal override AutocompleteGeocoderBase[] GetCountryRecords(Country country)
		{
			throw new RepositoryNotSetException();
		}
		/// <summary>
		/// Both the getter and the setter throw, so even assigning this flag on the placeholder
		/// fails.
		/// </summary>
		internal override bool ForceUseOfStringBTrees
		{
			get
			{
				throw new RepositoryNotSetException();
			}
			set
			{
				throw new RepositoryNotSetException();
			}
		}
		internal override Zennetia.GeoBase.Internal.IGeoCoder GetGeoCoder(Country country)
		{
			throw new RepositoryNotSetException();
		}
		internal override CountryIndex[] GetCountryIndexes(Country country)
		{
			throw new RepositoryNotSetException();
		}
		internal override TransactionalRepository[] GetTransactionalRepositories(string path, bool readOnly, Country[] countries, BoundingBox bounds)
		{
			throw new RepositoryNotSetException();
		}
		public override string VendorVersion
		{
			get
			{
				throw new RepositoryNotSetException();
			}
		}
		public override bool HasGlobalData
		{
			get
			{
				throw new RepositoryNotSetException();
			}
		}
		public override string CopyrightString
		{
			get
			{
				throw new RepositoryNotSetException();
			}
		}
		public override Country[] Countries
		{
			get
			{
				throw new RepositoryNotSetException();
			}
		}
		public override string[] Regions
		{
			get
			{
				throw new RepositoryNotSetException();
			}
		}
	}
}
namespace App.Geocoding
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Runtime.InteropServices;
	using Zennetia.GeoBase;
	using Zennetia.GeoBase.Internal;
	using Zennetia.GeoBase.Repositories;
	using Zennetia.GeoBase.Transactional;
	/// <summary>
	/// Repository whose data comes from managed overrides: the native repository created in the
	/// constructor forwards rectangle and nearest queries to QueryTable and QueryNearby, and the
	/// other members report no countries, regions, indexes or global data.
	/// </summary>
	internal abstract class NativeBackedRepository : LocalRepository
	{
		private string copyright;
		private RectangleQueryHandler rectangleQuery;
		private NearestQueryHandler nearestQuery;
		public abstract IEnumerable<GISObject> QueryTable(TableQuery query, BoundingBox box);
		public abstract IEnumerable<GISObject> QueryNearby(TableQuery query, LatLon center, ref double distance);
		/// <summary>
		/// The native user repository is created first and passed to the base class, and the
		/// callbacks are then registered on it through Native.
		/// </summary>
		public unsafe NativeBackedRepository()
			: base(GeoBaseNative2.CreateUserRepository())
		{
			copyright = "";
			// Callback delegates are kept in fields so they stay reachable for as long as this
			// object lives while native code holds them as function pointers.
			rectangleQuery = new RectangleQueryHandler(OnRectangleQuery);
			GeoBaseNative2.SetUserRectangleQuery(Native, rectangleQuery);
			nearestQuery = new NearestQueryHandler(OnNearestQuery);
			GeoBaseNative2.SetUserNearestQuery(Native, nearestQuery);
		}
		/// <summary>
		/// Each call returns a new empty list or array, here and in the members below, so callers
		/// may modify the result.
		/// </summary>
		public override List<SimpleRepository> GetRepositoriesForCountry(Country Country)
		{
			return new List<SimpleRepository>();
		}
		internal override bool HasStreetLinkData(Country country)
		{
			return false;
		}
		internal override IGeoCoder GetGeoCoder(Country country)
		{
			return null;
		}
		internal override CountryIndex[] GetCountryIndexes(Country country)
		{
			return new CountryIndex[0];
		}
		internal override TransactionalRepository[] GetTransactionalRepositories(string path, bool readOnly, Country[] countries, BoundingBox bounds)
		{
			return new TransactionalRepository[0];
		}
		public override bool HasGlobalData
		{
			get
			{
				return false;
			}
		}
		public override string CopyrightString
		{
			get
			{
				return copyright;
			}
		}
		public void SetCopyright(string value)
		{
			copyright = value;
		}
		public override Country[] Countries
		{
			get
			{
				return new Country[0];
			}
		}
		public override string[] Regions
		{
			get
			{
				return new string[0];
			}
		}
		/// <summary>
		/// Native rectangle callback: wraps the native query, asks the subclass for features inside
		/// the box, and writes them back into the native query.
		/// </summary>
		private unsafe void OnRectangleQuery(NativeTableQuery* nativeQuery, ref Rectangle box)
		{
			TableQuery query;
			query = new TableQuery(nativeQuery);
			query.SetFeatures(QueryTable(query, new BoundingBox(box)));
		}
		/// <summary>
		/// Native nearest callback; distance is passed by ref to QueryNearby, so any value the
		/// override assigns is what native code sees after the callback.
		/// </summary>
		private unsafe void OnNearestQuery(NativeTableQuery* nativeQuery, LatLon center, ref double distance)
		{
			TableQuery query;
			query = new TableQuery(nativeQuery);
			query.SetFeatures(QueryNearby(query, center, ref distance));
		}
	}
}
namespace Zennetia.GeoBase.Repositories
{
	using System;
	using System.Collections.Generic;
	using System.Threading;
	/// <summary>
	/// Scope guard for the current thread's repository: construction installs repo and Dispose
	/// restores the earlier one, so it is meant for a using block on the same thread.
	/// </summary>
	public class WithRepository : IDisposable
	{
		private Repository previous;
		private Repository repository;
		private Thread thread;
		public WithRepository(Repository repo)
		{
			thread = Thread.CurrentThread;
			// The previous repository is read before the new one is assigned so Dispose can put it
			// back.
			previous = Repository.ThreadRepository;
			Repository.CurrentThreadRepository = repository = repo;
		}
		/// <summary>
		/// Nested scopes unwind correctly only when disposed in reverse order of creation.
		/// </summary>
		public void Dispose()
		{
			Repository.CurrentThreadRepository = previous;
		}
	}
}
namespace Zennetia.GeoBase.Repositories
{
	using System;
	using System.Collections.Generic;
	/// <summary>
	/// Tries several SMB path rewriters in array order and uses the first answer any of them gives.
	/// </summary>
	public class CompositeSmbPathRewriter : ISmbPathRewriter
	{
		private ISmbPathRewriter[] rewriters;
		private CompositeSmbPathRewriter(ISmbPathRewriter[] rewriters)
		{
			Rewriters = rewriters;
		}
		private ISmbPathRewriter[] Rewriters
		{
			get
			{
				return rewriters;
			}
			set
			{
				rewriters = value;
			}
		}
		public static CompositeSmbPathRewriter FromArray(ISmbPathRewriter[] rewriters)
		{
			return new CompositeSmbPathRewriter(rewriters);
		}
		/// <summary>
		/// Stops at the first rewriter that returns non-null, so order matters: with rewriters A
		/// returning null and B returning a path, B's path is returned and later rewriters are not
		/// called.
		/// </summary>
		public string Rewrite(string smbPath)
		{
			foreach (ISmbPathRewriter rewriter in Rewriters)
			{
				string rewritten = rewriter.Rewrite(smbPath);
				if (rewritten != null)
				{
					return rewritten;
				}
			}
			// Null means no rewriter handled the path, including when the array is empty.
			return null;
		}
	}
}

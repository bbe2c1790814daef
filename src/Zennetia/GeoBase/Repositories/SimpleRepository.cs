/*
 * Wraps a native GBFS repository handle and builds, from the files stored inside it, the managed
 * state that geocoding, routing and name formatting code asks for. Construction opens or adopts
 * the native repository. Init then reads manifest.xml: it checks the signature, then loads vendor
 * text, bounding boxes, feature flags, custom tables, per-country profiles, region names and
 * postcode patterns. For a first instance it also compiles C# extension sources from the
 * repository and registers the geocoders they contain. A static table of weak references keyed by
 * repository Id lets a later wrapper with the same Id copy the earlier one's geocoders instead of
 * compiling again. Country indexes, autocomplete geocoders, normalization profiles and state
 * mappings are created lazily per country and cached until ForceUseOfStringBTrees changes or the
 * object is disposed. Validate separately rehashes the file on disk and compares the result with
 * the digest stored in its last 16 bytes.
 */
using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using System.Collections.Generic;
using System.Collections;
using System.Globalization;
using System.Reflection;
using System.Security.Cryptography;
using Microsoft.CSharp;
using System.CodeDom.Compiler;
using App.Geocoding;
using Zennetia.GeoBase.Transactional;
using Zennetia.GeoBase.Routing;
using Zennetia.GeoBase.Navigation;
using Zennetia.GeoBase.Internal;
using Zennetia.GeoBase.Addresses;
using Zennetia.GeoBase.Database;
using Zennetia.GeoBase.Normalization;
using Zennetia.GeoBase.Util;
using Zennetia.GeoBase.Exceptions;

namespace Zennetia.GeoBase.Repositories
{
	public class SimpleRepository : LocalRepository, IDisposable
	{
		/// <summary>
		/// Passed to OpenDesktopRepository in the argument positions that CreateFailoverRepository
		/// fills with its retry count and retry interval.
		/// </summary>
		private const uint httpTimeOutTime = 32u;
		private const uint httpBreathingRoomTime = 100u;
		/// <summary>
		/// Optional file in the repository root listing fixedbox network builders;
		/// LoadLinkClassifications reads it only when HasFile reports it present.
		/// </summary>
		private const string NETWORK_BUILDERS_FILE_NAME = "networkbuilders.xml";
		/// <summary>
		/// Base64 text of the CSP key blob that ValidateManifest imports to verify manifest
		/// signatures.
		/// </summary>
		private const string ManifestPublicKey = "MANIFEST_PUBLIC_KEY_PLACEHOLDER";

		/// <summary>
		/// Built lazily by CreateRegionNamesForCountries under regionNamesLock; null means it has
		/// not been built yet.
		/// </summary>
		private Dictionary<Country, List<string>> countryRegionNames;
		/// <summary>
		/// Holds the profile most recently created by GetNormalizationProfile; lookups go through
		/// the normalizationProfiles cache instead.
		/// </summary>
		private NormalizationProfile normalizationProfile;
		private Dictionary<Country, NormalizationProfile> normalizationProfiles = new Dictionary<Country, NormalizationProfile>();
		private string fileName;
		private uint id;
		/// <summary>
		/// One slot per native route flag, sized in Init(bool) from GetRouteFlagCount and filled
		/// lazily by GetRouteFlag(int).
		/// </summary>
		private RouteFlag[] routingFlags;
		/// <summary>
		/// Areas the data covers; a single whole-world box when hasGlobalData was true while the
		/// manifest loaded.
		/// </summary>
		private List<BoundingBox> boundingBoxs;
		/// <summary>
		/// Inner text of the manifest's region elements, returned by Regions.
		/// </summary>
		private List<string> nameTriers;
		private string copyRightString;
		private FeatureSupport supports;
		private bool hasGlobalData;
		/// <summary>
		/// When true, IsCountryFullyLoaded reports false for every country, so indexes and
		/// autocomplete use the ddgc database classes.
		/// </summary>
		internal bool stringBTreesForced;
		private bool isDisposed;
		private object regionNamesLock = new object();
		/// <summary>
		/// Anchored, case-insensitive postcode patterns per country, filled by LoadCountryPostCodes
		/// and, when that leaves it empty, by LoadManifestShapeFileGeocoders.
		/// </summary>
		private Dictionary<Country, Regex> countryToPostCodeRegexDict = new Dictionary<Country, Regex>();
		/// <summary>
		/// One ProfileSettings per country element in the manifest; its keys decide which countries
		/// this repository reports through Countries and HasCountry lookups.
		/// </summary>
		private Dictionary<Country, ProfileSettings> countriesAndDataLists = new Dictionary<Country, ProfileSettings>();
		/// <summary>
		/// State abbreviation maps cached per country by GetStateMapping.
		/// </summary>
		private Dictionary<Country, Dictionary<string, string>> mapperDicts = new Dictionary<Country, Dictionary<string, string>>();
		/// <summary>
		/// Country to IGeoCoder; copied from a live repository with the same Id rather than rebuilt
		/// from extensions.
		/// </summary>
		internal Hashtable geoCoders = new Hashtable();
		/// <summary>
		/// Transactional repositories opened from files inside this one, keyed by lower-cased inner
		/// file name and disposed with this object.
		/// </summary>
		private Dictionary<string, TransactionalRepository> handlesFileDictionary = new Dictionary<string, TransactionalRepository>();
		private object advanceRepositoryLock = new object();
		/// <summary>
		/// Custom tables from the manifest keyed by lower-cased table name; custom indexes are
		/// attached to these entries.
		/// </summary>
		private Dictionary<string, CustomTable> customMaps = new Dictionary<string, CustomTable>();
		private Set<Feature> features = new Set<Feature>();
		/// <summary>
		/// Weak cache of RouteFlag wrappers per native flag pointer, guarded by
		/// LocalRepository.padlock.
		/// </summary>
		private Dictionary<IntPtr, WeakReference> flagWeakReferenceDict = new Dictionary<IntPtr, WeakReference>();
		private string vendorName = string.Empty;
		private string vendorVersion = string.Empty;
		private string postProcessingInfo = string.Empty;
		/// <summary>
		/// Cache for FileInfo, filled on first read.
		/// </summary>
		private string fileInfo = string.Empty;
		private Dictionary<Country, CountryIndex> countryIndexes = new Dictionary<Country, CountryIndex>();
		private readonly object countryIndexesLock = new object();
		private Dictionary<Country, AutocompleteGeocoderBase> autocompleteGeocoders = new Dictionary<Country, AutocompleteGeocoderBase>();
		private readonly object autocompleteGeocodersLock = new object();
		private Dictionary<Country, StreetNormalizationProfile> nameIndexes = new Dictionary<Country, StreetNormalizationProfile>();
		private Dictionary<Country, NameParsing> stringBTreeIndexes = new Dictionary<Country, NameParsing>();

		#region Statics

		/// <summary>
		/// Maps repository Id to the live managed wrapper, shared by all instances and guarded by
		/// LocalRepository.padlock; weak references let wrappers be collected while their entries
		/// remain.
		/// </summary>
		private static Dictionary<uint, WeakReference> handleWeakReferenceDict = new Dictionary<uint, WeakReference>();

		/// <summary>
		/// Gets a repository from the static list of repositories by its handle.
		/// If it doesn't exist there, it returns a new one from the native dll.
		/// </summary>
		internal static SimpleRepository GetRepository(uint handle)
		{
			lock (LocalRepository.padlock)
			{
				WeakReference reference;
				// A hit counts only when the target is still alive; a collected wrapper falls
				// through to creating a new one.
				if (handleWeakReferenceDict.TryGetValue(handle, out reference))
				{
					var repository = (SimpleRepository)reference.Target;
					if (repository != null)
						return repository;
				}
				// The new wrapper's Init replaces the dictionary entry for this Id, so the next
				// call finds it.
				return new SimpleRepository(GeoBaseNative2.FindRepository((int)handle));
			}
		}

		/// <summary>
		/// Compiled extension assemblies shared by all instances, keyed by repository file name,
		/// references and source hash codes; a null result from the fallback path is cached as
		/// well.
		/// </summary>
		static Dictionary<string, Assembly> ExtensionDictionary = new Dictionary<string, Assembly>();
		static Set<Country> supportedGeocoders = new Set<Country>
		{
			Country.Anguilla,
			Country.AntiguaandBarbuda,
			Country.Australia,
			Country.Bahamas,
			Country.Bangladesh,
			Country.Barbados,
			Country.Bermuda,
			Country.Bhutan,
			Country.Botswana,
			Country.Brunei,
			Country.CaymanIslands,
			Country.CookIslands,
			Country.Cyprus,
			Country.Dominica,
			Country.EastTimor,
			Country.FalklandIslands,
			Country.FijiIslands,
			Country.Grenada,
			Country.GuernseyandAlderney,
			Country.Guyana,
			Country.HongKong,
			Country.India,
			Country.Indonesia,
			Country.Ireland,
			Country.Jamaica,
			Country.Japan,
			Country.Jersey,
			Country.Kenya,
			Country.Kiribati,
			Country.Lesotho,
			Country.Macau,
			Country.Malawi,
			Country.Malaysia,
			Country.Maldives,
			Country.Malta,
			Country.Mauritius,
			Country.Montserrat,
			Country.Mozambique,
			Country.Namibia,
			Country.Nauru,
			Country.Nepal,
			Country.NewZealand,
			Country.Niue,
			Country.NorfolkIsland,
			Country.Pakistan,
			Country.PapuaNewGuinea,
			Country.SaintHelena,
			Country.SaintKittsandNevis,
			Country.SaintLucia,
			Country.SaintVincentandTheGrenadines,
			Country.Samoa,
			Country.Seychelles,
			Country.Singapore,
			Country.SolomonIslands,
			Country.SouthAfrica,
			Country.SriLanka,
			Country.Suriname,
			Country.Swaziland,
			Country.Tanzania,
			Country.Thailand,
			Country.Tokelau,
			Country.Tonga,
			Country.TrinidadTobago,
			Country.TurksandCaicosIslands,
			Country.Tuvalu,
			Country.Uganda,
			Country.UK,
			Country.VirginIslandsoftheUnitedStates,
			Country.Zambia,
			Country.Zimbabwe,
		};

		/// <summary>
		/// Initializes a SimpleRepository with the specified GBFS file.
		/// </summary>
		/// <param name="gbfsFile">The path of the GBFS file to load.</param>
		public SimpleRepository(string gbfsFile)
			: base(nativeCreateRepository(gbfsFile))
		{
			// Init reads Native, which the base constructor has just set from the opened handle.
			Init();
		}

		/// <summary>
		/// Initializes a repository from an already opened native repository.
		/// </summary>
		/// <param name="native">The native repository handle.</param>
		internal SimpleRepository(IntPtr native)
			: base(native)
		{
			Init();
		}

		/// <summary>
		/// Sets only the Id; Init does not run, so manifest-derived fields such as boundingBoxs,
		/// nameTriers and routingFlags stay null.
		/// </summary>
		internal SimpleRepository(uint id)
		{
			Id = id;
		}

		[Unobfuscated]
		internal virtual uint Id
		{
			get
			{
				// After Dispose every caller reaching native data through Id fails here instead of
				// passing on a released id.
				if (isDisposed)
					throw new ObjectDisposedException("This repository has already been disposed!");
				return id;
			}
			private set { id = value; }
		}

		public string FileName
		{
			get { return fileName; }
		}

		private static IntPtr nativeCreateRepository(string gbfsFile)
		{
            lock (LocalRepository.padlock)
			{
				// The path is made absolute before the native call, so a relative name is resolved
				// against the current directory at this moment; a one-element array with count 1
				// gives no failover locations.
				return GeoBaseNative2.OpenDesktopRepository(new[]{Path.GetFullPath(gbfsFile)}, 1, httpTimeOutTime, httpBreathingRoomTime);
			}
		}

		/// <summary>
		/// Returns a repository that will use the locations in the failoverDirectories if it can't load the gbfsBasename
		/// </summary>
		public static SimpleRepository CreateFailoverRepository(string gbfsBaseame, uint nbRetry, uint retryInterval, params string[] failoverDirectories)
		{
			// Each failover directory contributes the same base file name, so the native side
			// receives one full candidate path per directory in the order given; an empty params
			// array passes a count of zero.
			var paths = ArrayUtils.ConvertAll<string, string>(failoverDirectories, directory => Path.GetFullPath(Path.Combine(directory, gbfsBaseame)));
            lock (LocalRepository.padlock)
            {
                var native = GeoBaseNative2.OpenDesktopRepository(paths, paths.Length, nbRetry, retryInterval);
                return new SimpleRepository(native);
            }
		}

		private void Init()
		{
            lock (LocalRepository.padlock)
			{
				// Id and file name are read from the native repository first because the parent
				// lookup below is keyed by Id.
				Id = GeoBaseNative2.GetRepositoryId(Native);
				fileName = NativeMemory.GeoBaseStringPtrToString(GeoBaseNative2.GetRepositoryFilename(Native));
				SimpleRepository parentRepository = null;
				WeakReference parentWr = null;
				// A live wrapper already registered under this Id acts as the parent: its geocoder
				// table is shallow-copied and Init(true) skips extension compilation, so both
				// wrappers share the same geocoder objects.
				if (handleWeakReferenceDict.TryGetValue(Id, out parentWr))
					parentRepository = parentWr.Target as SimpleRepository;
				if (parentRepository != null)
					geoCoders = parentRepository.geoCoders.Clone() as Hashtable;
				Init(parentRepository != null);
				// Registration happens after loading, so a manifest failure throws before this
				// instance replaces an existing entry; nativeRepositories is keyed by the native
				// pointer instead.
				handleWeakReferenceDict[Id] = new WeakReference(this);
				nativeRepositories[Native] = new WeakReference(this);
			}
		}

		public override string ToString()
		{
			return Path.GetFileNameWithoutExtension(fileName);
		}

		/// <summary>
		/// Returns every country of the repository when any bounding box intersects bb, and an
		/// empty array otherwise; the test is not made per country.
		/// </summary>
		public override Country[] GetCountriesIn(Zennetia.GeoBase.BoundingBox bb)
		{
			foreach (var bbox in boundingBoxs)
			{
				if (bbox.Intersects(bb))
					return this.Countries;
			}
			return new Country[0];
		}

		/// <summary>
		/// The bounding boxes that the repositories data covers.
		/// </summary>
		public override BoundingBox[] BoundingBoxes
		{
			get { return boundingBoxs.ToArray(); }
		}

		/// <summary>
		/// Returns null rather than throwing when the country has no postcode pattern.
		/// </summary>
		internal Regex FindPostcodeRegex(Country country)
		{
			Regex re = null;
			if (countryToPostCodeRegexDict.TryGetValue(country, out re))
				return re;
			return null;
		}

		internal Regex GetProfilePostcodeRegex(Country country)
		{
			return GetNormalizationProfile(country).PostcodeRegex;
		}

		/// <summary>
		/// PostalCodePattern is where LoadHighWayRegex stores the highway pattern, so this returns
		/// that regex; a country without a manifest entry throws KeyNotFoundException.
		/// </summary>
		internal Regex GetHighwayRegex(Country country)
		{
			return countriesAndDataLists[country].PostalCodePattern;
		}

		private void Init(bool clone)
		{
			int countryCount = GeoBaseNative2.GetRouteFlagCount(Native);

			routingFlags = new RouteFlag[countryCount];

			// Set before LoadManifest because LoadBoundingBoxesAndRegions reads it to choose the
			// whole-world box.
			hasGlobalData = HasFile("globalpoly0.gbd");

			try
			{
				LoadManifest(clone);
			}
			catch (XmlException exc)
			{
				// XML parse errors are rethrown as InvalidGBFSException naming the inner file that
				// failed.
				throw new InvalidGBFSException(fileName + " is corrupted.", exc, "manifest.xml");
			}

			// Runs after LoadManifest because LoadLinkClassifications reads PostProcessingInfo,
			// which the manifest load fills.
			if (HasNetworkBuildersFile())
			{
				try
				{
					LoadLinkClassifications();
				}
				catch (XmlException exc)
				{
					throw new InvalidGBFSException(fileName + " is corrupted.", exc, NETWORK_BUILDERS_FILE_NAME);
				}
			}

			hasGlobalData = HasFile("globalpoly0.gbd");
		}

		public string Version { get; private set; }
		public string Name { get; private set; }

		private string GetNodeText(XmlDocument xmlDoc, string xpath)
		{
			// Missing nodes give an empty string, so absent manifest elements leave the vendor
			// fields empty rather than null.
			XmlNode node = xmlDoc.SelectSingleNode(xpath);
			if (node == null)
				return string.Empty;
			else
				return node.InnerText;
		}

		private bool HasNetworkBuildersFile()
		{
			return HasFile(NETWORK_BUILDERS_FILE_NAME);
		}

		private void LoadLinkClassifications()
		{
			XmlDocument doc = new XmlDocument();
			using (var stream = new GBFSStream(Native, NETWORK_BUILDERS_FILE_NAME))
			{
				doc.Load(stream);

				// Sort the fixedbox elements by radius
				var radiusToIndexBoxes = new SortedList<int, string>();
				foreach (XmlNode node in doc.SelectNodes("networkbuilders/fixedbox"))
				{
					// Parsing uses the current culture; a missing radius or index attribute throws
					// NullReferenceException, and a repeated radius makes SortedList.Add throw
					// ArgumentException.
					int radius = Int32.Parse(node.Attributes.GetNamedItem("radius").Value);
					string index = node.Attributes.GetNamedItem("index").Value;
					radiusToIndexBoxes.Add(radius, index);
				}

				// Link classification is switched on for every builder when any post-process name
				// contains this text.
				bool hasLinkClassification = PostProcessingInfo.IndexOf("LinkClassification") != -1;
				// Builders are registered smallest radius first, with the count argument going
				// from Count-1 down to 0; radii 500, 1000 and 2000 receive 2, 1 and 0.
				int remaining = radiusToIndexBoxes.Count;
				foreach (var kvp in radiusToIndexBoxes)
				{
					GeoBaseNative2.RegisterFixedBoxNetworkBuilder(Native, kvp.Value, kvp.Key, --remaining, hasLinkClassification);
				}
			}
		}

		private void LoadManifest(bool clone)
		{
			XmlDocument mXmlDoc = new XmlDocument();

			// The manifest is read from inside the repository through the native handle.
			using (GBFSStream stream = new GBFSStream(Native, "manifest.xml"))
			{
				mXmlDoc.Load(stream);
			}

			// Validation comes first, so a bad signature throws before any manifest value is
			// stored. Later steps depend on this order: bounding boxes need hasGlobalData from
			// Init(bool), and the shape-file postcode step looks at what LoadManifestCountries
			// left in countriesAndDataLists and countryToPostCodeRegexDict.
			ValidateManifest(mXmlDoc);
			LoadManifestVendorInfo(mXmlDoc);
			LoadBoundingBoxesAndRegions(mXmlDoc);
			LoadManifestSupports(mXmlDoc);
			LoadManifestFeatures(mXmlDoc);
			LoadManifestCustomization(mXmlDoc);
			LoadManifestCountries(mXmlDoc, clone);
			LoadManifestNetworkBuilders(mXmlDoc);
			LoadManifestShapeFileGeocoders(mXmlDoc);

			// Clones already hold the parent's geocoders, so compiling and registering extensions
			// again is skipped.
			if (!clone)
			{
				//Load Extensions
				LoadExtensions(mXmlDoc);
			}
		}
		private void LoadManifestVendorInfo(XmlDocument mXmlDoc)
		{
			Name = GetNodeText(mXmlDoc, "/manifest/dataset");
			copyRightString = GetNodeText(mXmlDoc, "/manifest/copyright");
			Version = GetNodeText(mXmlDoc, "/manifest/version");
			vendorName = GetNodeText(mXmlDoc, "/manifest/vendorname");
			vendorVersion = GetNodeText(mXmlDoc, "/manifest/vendorversion");

			List<string> postProcessorInfo = new List<string>();
			XmlNode postProcessInfoNode = mXmlDoc.SelectSingleNode("/manifest/postprocessinginfo");
			if (postProcessInfoNode != null)
			{
				foreach (XmlNode node in postProcessInfoNode.SelectNodes("postprocess"))
				{
					XmlAttribute nameAttr = node.Attributes["postprocessname"];
					if (nameAttr != null)
						postProcessorInfo.Add(nameAttr.Value);
				}
			}
			// Names are joined with '|', so post-processes A and B give "A|B"; with none the
			// result is an empty string.
			postProcessingInfo = string.Join("|", postProcessorInfo.ToArray());
		}

		/// <summary>
		/// Reference assembly names used to compile extensions; elements without a name attribute
		/// are skipped.
		/// </summary>
		private static ArrayList ReadManifestDependencies(XmlDocument mXmlDoc)
		{
			ArrayList returnArray = new ArrayList();
			foreach (XmlElement node in mXmlDoc.SelectNodes("/manifest/extension/reference"))
			{
				if (node.Attributes["name"] != null)
					returnArray.Add(node.Attributes["name"].Value);
			}
			return returnArray;
		}

		/// <summary>
		/// A candidate newer than the running library is rejected outright. Otherwise it is
		/// accepted when no candidate with its basefilename has been kept yet, or when it is
		/// strictly newer than the kept one. With library 2.5 and candidates 2.0, 2.4 and 3.0 of
		/// one base file, 2.4 is kept and 3.0 fails the first test.
		/// </summary>
		static bool IsVersionOkay(Dictionary<string, XmlNode> existingEntries, XmlElement node, Version geoBaseVersion)
		{
			Version readVersion = new Version(node.Attributes["version"].Value);
			if (geoBaseVersion.CompareTo(readVersion) < 0)
				return false;

			XmlNode existingNode;
			if (!existingEntries.TryGetValue(node.Attributes["basefilename"].Value, out existingNode))
				return true;

			Version existingVersion = new Version(existingNode.Attributes["version"].Value);
			return readVersion.CompareTo(existingVersion) > 0;
		}

		/// <summary>
		/// Returns a list of file names to use for extension assemblies.
		/// </summary>
		[Unobfuscated]
		internal static ArrayList ReadManifestExtensionFiles(XmlDocument manifest, Version geoBaseVersion)
		{
			ArrayList returnArray = new ArrayList();
			// Plain extension file names come first, in document order.
			foreach (XmlElement node in manifest.SelectNodes("/manifest/extension/file"))
			{
				if (node.Attributes["name"] != null)
					returnArray.Add(node.Attributes["name"].Value);
			}

			// To make life easier, we will pick the newest version of each extension.
			var filesAvailable = new Dictionary<string, XmlNode>();
			var extensions = manifest.SelectNodes("/manifest/extensionVersions/file");
			foreach (XmlElement node in extensions)
			{
				if (IsVersionOkay(filesAvailable, node, geoBaseVersion))
					filesAvailable[node.Attributes["basefilename"].Value] = node;
			}

			// A kept versioned file replaces a plain entry with the same base name in place,
			// keeping its position; otherwise its name is appended. A plain list [geo.cs] and a
			// kept node with basefilename geo.cs and name geo_2.cs give [geo_2.cs].
			foreach (var node in filesAvailable.Values)
			{
				if (returnArray.Contains(node.Attributes["basefilename"].Value))
					returnArray[returnArray.IndexOf(node.Attributes["basefilename"].Value)] = node.Attributes["name"].Value;
				else
					returnArray.Add(node.Attributes["name"].Value);
			}

			return returnArray;
		}

		private void LoadManifestShapeFileGeocoders(XmlDocument mXmlDoc)
		{
			// Runs only when no country element supplied its own postcode pattern.
			if (countryToPostCodeRegexDict.Count == 0)
			{
				XmlNode node = mXmlDoc.SelectSingleNode("/manifest/postcode");
				String postCodeRegex = node != null ? node.InnerText.Trim() : string.Empty;

				// A USA dataset without a top-level pattern gets a ZIP pattern: five digits, then
				// optionally a hyphen and two or four more digits, so "12345-6789" gives prefix
				// 12345 and suffix 6789.
				if (postCodeRegex.Length == 0 && countriesAndDataLists.ContainsKey(Country.USA))
					postCodeRegex = "(?<prefix>[0-9]{5})(-?(?<suffix>[0-9]{2}([0-9]{2})?))?";

				Country country = Country.Unknown;
				// Takes whichever key the dictionary enumerates first; with no countries the
				// pattern is stored under Country.Unknown.
				foreach (var key in countriesAndDataLists.Keys)
				{
					country = key;
					break;
				}

				if (postCodeRegex.Length > 0)
					AddRegexForCountry(country, postCodeRegex);
				else
					countryToPostCodeRegexDict[country] = DefaultProfiles.AnyRegex;
			}
		}

		/// <summary>
		/// Collects the inner text of each region element, in document order, for Regions.
		/// </summary>
		private void LoadManifestNetworkBuilders(XmlDocument mXmlDoc)
		{
			nameTriers = new List<string>();
			foreach (XmlNode node in mXmlDoc.SelectNodes("/manifest/regions/region"))
			{
				nameTriers.Add(node.InnerText);
			}
		}

		/// <summary>
		/// Transposes a flat index: member = row * matrixCount + column becomes column *
		/// dimensionSize + row. With 8 rows of 6, member 1 maps to 8, member 7 maps to 9 and member
		/// 47 stays 47, so 0..47 is permuted onto itself.
		/// </summary>
		static private int Matrixify(int member, int dimensionSize, int matrixCount)
		{
			int startMatrix = member / matrixCount;
			int matrix = member % matrixCount;
			
			// Read down the columns
			return matrix * dimensionSize + startMatrix;
		}

		private unsafe void ReadSpeedProfileFromManifest(ProfileSettings addressInformation, bool clone)
		{
			var manifest = new RepositoryRoutingManifest();

			// The native side fills the struct for this country; the clone flag is passed through
			// to it.
			GeoBaseNative2.InitRoutingManifest(this.Native, addressInformation.Country, &manifest, clone);

			addressInformation.Side = manifest.Side;
			addressInformation.SpeedUnits = manifest.SpeedUnit;
			addressInformation.SpeedLimits = new SpeedLimitTable(addressInformation.SpeedUnits);

			double[] speeds = new double[48];

			// The 48 native speeds arrive in 8-by-6 order and are stored column by column; each is
			// converted from metres per second to miles per hour and then doubled.
			for (int i = 0; i < 48; i++)
			{
				var index = Matrixify(i, 8, 6);
				speeds[index] = MathUtil.ConvertUnits((&manifest.Speeds.First)[i], SpeedUnit.MetersPerSecond, SpeedUnit.MilesPerHour)*2d;
			}

			// Speed limits are keyed by the road-class characters '1' through '8', one per native
			// entry.
			char roadClassChar = '1';
			for (int i = 0; i < 8; i++)
				addressInformation.SpeedLimits[roadClassChar++] = (&manifest.SpeedLimits.First)[i];

			// The profile keeps the native profile pointer alongside the managed speeds; Dispose
			// releases each country's profile.
			addressInformation.Profile = new RoutingProfile(speeds, SpeedUnit.MilesPerHour, manifest.UnmanagedProfile);
		}

		private void LoadManifestCountries(XmlDocument mXmlDoc, bool clone)
		{
			// Each country element runs every step in this order; a country listed twice reuses
			// its ProfileSettings, so later values overwrite earlier ones.
			foreach (XmlNode node in mXmlDoc.SelectNodes("/manifest/country"))
			{
				var addressInformation = CreateAddressInformation(node);
				ReadSpeedProfileFromManifest(addressInformation, clone);
				LoadSignDirections(node, addressInformation);
				LoadAliases(node, addressInformation);
				LoadHighWayRegex(node, addressInformation);
				LoadCountryPostCodes(node, addressInformation);
			}
		}

		private ProfileSettings CreateAddressInformation(XmlNode node)
		{
			// Country names are parsed case-insensitively; an unknown name or a missing name
			// attribute throws, while absent optional attributes leave their defaults.
			Country c = (Country)Enum.Parse(typeof(Country), node.Attributes["name"].Value, true);
			var addressInformation = GetCreateAddressInformation(c);

			XmlAttribute convention = node.Attributes["addressconvention"];
			if (convention != null)
				addressInformation.Convention = (AddressConvention)Enum.Parse(typeof(AddressConvention), convention.Value, true);

			XmlAttribute units = node.Attributes["units"];
			if (units != null)
				addressInformation.Units = (UnitSystem)Enum.Parse(typeof(UnitSystem), units.Value, true);

			return addressInformation;
		}

		private void LoadCountryPostCodes(XmlNode node, ProfileSettings addressInformation)
		{
			XmlNode postCodeNode = node.SelectSingleNode("postcode");
			String postCodeRegex = postCodeNode != null ? postCodeNode.InnerText.Trim() : string.Empty;
			// Only non-blank patterns are stored, so an empty postcode element still lets the
			// shape-file fallback run.
			if (!string.IsNullOrEmpty(postCodeRegex))
				AddRegexForCountry(addressInformation.Country, postCodeRegex);
		}

		private void AddRegexForCountry(Country country, string postCodeRegex)
		{
			// Anchored at both ends, so a five-digit pattern matches "12345" but not "12345X".
			countryToPostCodeRegexDict[country] = new Regex("^" + postCodeRegex + "$", Repository.REGEX_OPTIONS | RegexOptions.IgnoreCase);
		}

		private static void LoadHighWayRegex(XmlNode node, ProfileSettings addressInformation)
		{
			XmlNode hwNode = node.SelectSingleNode("ddgc_highwayregex");

			String hwRegex = hwNode != null ? hwNode.InnerText.Trim() : string.Empty;
			// Default highway pattern; it is anchored only at the start, so "I-95 North" matches
			// with hwyno 95 and the rest is ignored.
			if (hwRegex.Length == 0)
				hwRegex = @"(SR|I|hwy|highway|fwy|co hwy|cohwy) *\-? *(?<hwyno>[0-9]+)";

			addressInformation.PostalCodePattern = new Regex("^" + hwRegex, Repository.REGEX_OPTIONS | RegexOptions.IgnoreCase);
		}

		private void LoadAliases(XmlNode countryNode, ProfileSettings addressInformation)
		{
			String aliasFileName = "lexicon.alias.xml";
			// A lexicon.alias.xml in the repository root takes precedence over the per-country
			// aliases and is read again for each country element.
			if (HasAlias(aliasFileName))
			{
				using (var aliasFileStream = GetFileStream(aliasFileName))
				{
					addressInformation.LocaleFormat = new AddressFormat(new AliasStreamReader(aliasFileStream));
				}
			}
			else
			{
				addressInformation.LocaleFormat = new AddressFormat(new XmlAliasSource(countryNode));
			}
		}

		private static void LoadSignDirections(XmlNode countryNode, ProfileSettings addressInformation)
		{
			XmlNode signDirections = countryNode.SelectSingleNode("signdirections");

			if (signDirections != null)
			{
				foreach (XmlNode node in signDirections.ChildNodes)
				{
					// Values other than the four compass words map to NONE; only the first entry
					// for each direction is kept.
					AddressEx.HeadingEnum parsedDirection = AddressEx.HeadingEnum.NONE;
					switch (node.Attributes["direction"].Value)
					{
						case "North":
							parsedDirection = AddressEx.HeadingEnum.NORTH;
							break;
						case "South":
							parsedDirection = AddressEx.HeadingEnum.SOUTH;
							break;
						case "East":
							parsedDirection = AddressEx.HeadingEnum.EAST;
							break;
						case "West":
							parsedDirection = AddressEx.HeadingEnum.WEST;
							break;
					}
					if (!addressInformation.HeadingNames.ContainsKey(parsedDirection))
						addressInformation.HeadingNames.Add(parsedDirection, node.Attributes["dironsign"].Value);
				}
			}
		}

		/// <summary>
		/// Gets or Creates the ProfileSettings element for the specified country
		/// </summary>
		/// <param name="country">The Country name.</param>
		/// <returns>The ProfileSettings object for the specified Country</returns>
		private ProfileSettings GetCreateAddressInformation(Country country)
		{
			ProfileSettings addressInformation;
			// Creates and stores an entry on first use, so calling this for a new country adds
			// that country to Countries.
			if (!countriesAndDataLists.TryGetValue(country, out addressInformation))
			{
				addressInformation = new ProfileSettings { Country = country };
				countriesAndDataLists[country] = addressInformation;
			}
			return addressInformation;
		}

		private static void ValidateManifest(XmlDocument mXmlDoc)
		{
			// A manifest without a signature is accepted only when it declares no extension files,
			// so extension sources are compiled only from signed manifests.
			string signatureText = mXmlDoc.DocumentElement.GetAttribute("signature");
			if (string.IsNullOrEmpty(signatureText) && mXmlDoc.SelectSingleNode("/manifest/extension/file|/manifest/extensionVersions/file") != null)
				throw new InvalidGBFSException("The GBFS Manifest is invalid.", "manifest.xml");
			if (!string.IsNullOrEmpty(signatureText))
			{
				RSACryptoServiceProvider rsa = new RSACryptoServiceProvider();
				byte[] pubKey = Convert.FromBase64String(ManifestPublicKey);
				rsa.ImportCspBlob(pubKey);

				RSAPKCS1SignatureDeformatter rsaDeformatter = new RSAPKCS1SignatureDeformatter(rsa);
				rsaDeformatter.SetHashAlgorithm("SHA1");
				HashAlgorithm hash = new SHA1CryptoServiceProvider();
				using (hash)
				{
					// The signed data is the SHA-1 hash of the root element's inner XML, encoded
					// as UTF-16 little-endian, checked as a PKCS#1 signature; any change inside
					// the root element makes verification fail.
					byte[] hashBytes = hash.ComputeHash(new UnicodeEncoding().GetBytes(mXmlDoc.DocumentElement.InnerXml));

					if (!rsaDeformatter.VerifySignature(hashBytes, Convert.FromBase64String(signatureText)))
						throw new InvalidGBFSException("The GBFS Manifest is invalid.", "manifest.xml");
				}
			}
		}

		internal bool HasCountryData(Country country)
		{
			ProfileSettings addressInformation;
			return countriesAndDataLists.TryGetValue(country, out addressInformation) && addressInformation.UseKilometres;
		}

		internal AddressFormat GetAliasTable(Country country)
		{
			// Throws KeyNotFoundException for a country without a manifest entry.
			return countriesAndDataLists[country].LocaleFormat;
		}

		private string GetExecutingPath()
		{
			// Location is empty when the assembly was loaded without a file. The file is then
			// looked for near the native library, at the assembly path, next to the entry assembly
			// and in the current directory, in that order.
			string executingPath = Assembly.GetExecutingAssembly().Location;

			if (string.IsNullOrEmpty(executingPath))
			{
				var pathCandidates = GetAssemblyPathCandidates();
				var targetFileName = GetExecutingAssemblyFileName();
				executingPath = GetPathForExecutableUsingCriteria(pathCandidates, targetFileName);

				if (string.IsNullOrEmpty(executingPath))
					throw new RepositoryLoadException(string.Format("Failed to find {0}", targetFileName));
			}
			return executingPath;
		}

		static private string GetPathForExecutableUsingCriteria(List<string> pathCandidates, string targetFileName)
		{
			foreach (var candidatePath in pathCandidates)
			{
				if (!String.IsNullOrEmpty(candidatePath))
				{
					var possibleFile = candidatePath;
					// A candidate that is not a directory is taken as a file path and replaced by
					// its directory.
					if (!Directory.Exists(possibleFile))
						possibleFile = Path.GetDirectoryName(possibleFile);
					possibleFile = Path.Combine(possibleFile, targetFileName);
					if (File.Exists(possibleFile))
						return possibleFile;
				}
			}
			return null;
		}

		static private string GetExecutingAssemblyFileName()
		{
			// Used only when the assembly reports no name.
			var retVal = "geobase.net.dll";
			var assemblyName = Assembly.GetExecutingAssembly().GetName();
			if (assemblyName != null && !String.IsNullOrEmpty(assemblyName.Name))
				retVal = assemblyName.Name + ".dll";
			return retVal;
		}

		static private List<string> GetAssemblyPathCandidates()
		{
			var pathCandidates = new List<string>();
			pathCandidates.Add(GbInit.nativePath);
			pathCandidates.Add(NativeImportAttribute.GetAssemblyPath());
			if (Assembly.GetEntryAssembly() != null)
				pathCandidates.Add(Assembly.GetEntryAssembly().Location);
			pathCandidates.Add(Environment.CurrentDirectory);
			return pathCandidates;
		}

		private void LoadExtensions(XmlDocument mXmlDoc)
		{
			Version version = Assembly.GetExecutingAssembly().GetName().Version;
			ArrayList fileExtensions = ReadManifestExtensionFiles(mXmlDoc, version);
			if (fileExtensions.Count > 0)
			{
				ArrayList refs = ReadManifestDependencies(mXmlDoc);

				LoadExtensions(refs, fileExtensions);
			}
		}

		private void LoadExtensions(ArrayList References, ArrayList extensions)
		{
			// Touching AssemblyResolver runs its static constructor, so the resolve handler is
			// installed before compiled code asks for this assembly.
			SimpleRepository.AssemblyResolver.EnsureLoaded();

			string[] sourceStrings = GetExtensionSources(extensions);

			// The cache key has one line each for the repository file name, every reference and
			// every source's hash code, so the same sources in the same repository reuse one
			// compiled assembly within the process.
			StringBuilder str = new StringBuilder();
			str.AppendLine(FileName);
			foreach (string reference in References)
				str.AppendLine(reference);
			foreach (string sourceFile in sourceStrings)
				str.AppendLine(sourceFile.GetHashCode().ToString());

			string key = str.ToString();


			Assembly assembly;

			// Compilation runs inside the lock, so concurrent loads with the same key compile only
			// once.
			lock (ExtensionDictionary)
			{
				if (!ExtensionDictionary.TryGetValue(key, out assembly))
				{
					CompilerParameters parms = CreateExtensionCompilerParameters(References, sourceStrings);
					assembly = ExtensionDictionary[key] = BuildExtension(sourceStrings, parms);
				}
			}
			// A null assembly registers nothing; otherwise every type is offered to
			// TryCreateGeocoder.
			if (assembly != null)
				foreach (var type in assembly.GetTypes())
					TryCreateGeocoder(type, fileName);
		}

		private Assembly BuildExtension(string[] sourceStrings, CompilerParameters parameters)
		{
			Assembly assembly = null;
			try
			{
				var provider = new CSharpCodeProvider();

				CompilerResults results = provider.CompileAssemblyFromSource(parameters, sourceStrings);

				CheckResultsForErrors(results);

				assembly = results.CompiledAssembly;
			}
			catch (FileLoadException)
			{
				// When compilation throws FileLoadException, an already loadable type named
				// ShapeFileImport.<Country>HmmGeocoder for any repository country is used and its
				// assembly taken; with none found the result is null.
				foreach (Country country in Countries)
				{
					string typename = string.Format("ShapeFileImport.{0}HmmGeocoder", country);
					Type findType = Type.GetType(typename);
					if (findType != null)
					{
						assembly = findType.Assembly;
						break;
					}
				}
			}
			return assembly;
		}

		private void CheckResultsForErrors(CompilerResults results)
		{
			if (results.Errors.HasErrors)
			{
				StringBuilder str = new StringBuilder();
				// The message lists the repository file, the error count and each error as
				// file:line - text.
				str.AppendFormat("Error building extension in {0}\r\n{1} Errors:", fileName, results.Errors.Count);
				foreach (CompilerError err in results.Errors)
				{
					str.AppendFormat("\r\n{0}:{1} - {2}", err.FileName, err.Line, err.ErrorText);
				}
				throw new RepositoryLoadException(str.ToString());
			}
		}

		private CompilerParameters CreateExtensionCompilerParameters(ArrayList references, string[] sourceStrings)
		{
			CompilerParameters parms = new CompilerParameters();
			// To add additional features to the compiler, just be sure to add new symbols
			// here and in the corresponding extensions.
			parms.CompilerOptions =
				"/define:TypeMapProviderSupported"
				+ ";StateMapProviderSupported"
				+ ";FieldValidationSupported"
				+ ";SubregionsSupported"
				+ ";FileExistsSupported"
				+ ";ConfidenceProfileSupported"
				+ ";TokenComparatorSupported";

			parms.ReferencedAssemblies.Add("System.dll");
			parms.ReferencedAssemblies.Add("mscorlib.dll");
			// The running library is referenced by the path GetExecutingPath finds, so extensions
			// can use its types.
			parms.ReferencedAssemblies.Add(GetExecutingPath());
			foreach (string reference in references)
				parms.ReferencedAssemblies.Add(reference);

			// Nothing is written to disk; the result is kept only through ExtensionDictionary.
			parms.GenerateInMemory = true;
			return parms;
		}

		private string[] GetExtensionSources(ArrayList extensions)
		{
			string[] sourceStrings = new string[extensions.Count];
			int i = 0;
			foreach (string filename in extensions)
			{
				// Opened by repository file name and inner file name; each source may be stored
				// gzipped and is decompressed when it is.
				using (var stream = new GBFSStream(fileName, filename))
				{
					bool isGZipped;
					sourceStrings[i] = new StreamReader(StreamDecoder.GetDeGZippedStream(stream, out isGZipped)).ReadToEnd();
					i++;
				}
			}
			return sourceStrings;
		}

		private void TryCreateGeocoder(Type type, string fileName)
		{
			// A constructor taking the repository file name is preferred, then a parameterless
			// one; types with neither, or whose instance is not an IGeoCoder, register nothing.
			ConstructorInfo cnstr = type.GetConstructor(new Type[] { typeof(string) });
			object instance = null;
			if (cnstr != null)
				instance = cnstr.Invoke(new object[] { fileName });
			else
			{
				cnstr = type.GetConstructor(Type.EmptyTypes);
				if (cnstr != null)
					instance = cnstr.Invoke(new object[0]);
			}
			if (instance is IGeoCoder)
				RegisterGeoCoder(instance as IGeoCoder);
		}

		internal void RegisterGeoCoder(IGeoCoder geoCoder)
		{
			// Registering the same geocoder type again replaces the earlier instance, while a
			// different type for a country that already has one throws.
			if (geoCoders[geoCoder.Country] != null && !geoCoders[geoCoder.Country].GetType().Equals(geoCoder.GetType()))
			{
				throw new TooManyGeocodersException("Too many geocoders found for " + CountryToString.GetRawName(geoCoder.Country));
			}
			geoCoders[geoCoder.Country] = geoCoder;
		}

		internal override IGeoCoder GetGeoCoder(Country country)
		{
			// Null when no geocoder is registered for the country.
			return (IGeoCoder)geoCoders[country];
		}

		internal override TransactionalRepository[] GetTransactionalRepositories(string centralFile, bool doNotCache, Country[] countries, BoundingBox bbox)
		{
			// Returns an empty array when countries are given and none is held, or when bbox
			// misses every bounding box.
			if (!IsDataForCountryInRepository(countries) || (bbox != null && GetCountriesIn(bbox).Length == 0))
				return new TransactionalRepository[0];
			lock (advanceRepositoryLock)
			{
				TransactionalRepository repo;
				// Keys are lower-cased, so "Central.gbd" and "central.gbd" share one instance; the
				// "file!inner" form names a file inside this repository.
				if (!handlesFileDictionary.TryGetValue(centralFile.ToLower(), out repo))
				{
					if (HasFile(centralFile))
					{
						repo = new TransactionalRepository(FileName + "!" + centralFile, doNotCache, FileAccess.Read);
						handlesFileDictionary[centralFile.ToLower()] = repo;
					}
					else
						return new TransactionalRepository[0];
				}
				return new[] { repo };
			}
		}

		private bool IsDataForCountryInRepository(Country[] countries)
		{
			// A null or empty list means no filter and counts as a match.
			var retVal = ArrayUtils.IsNullOrEmpty(countries);
			if (!retVal)
			{
				foreach (var country in countries)
					if (HasCountry(country))
					{
						retVal = true;
						break;
					}
			}
			return retVal;
		}

		private void LoadIndexNormalizers(CustomIndex customIndex, XmlElement indexNode)
		{
			// Each normalizer element becomes a match and replace pair added in document order; a
			// missing attribute throws.
			foreach (XmlElement normalizerNode in indexNode.SelectNodes("normalizer"))
			{
				var cn = new RegexReplacer
				{
					Pattern = normalizerNode.Attributes["match"].Value,
					ReplaceWith = normalizerNode.Attributes["replacewith"].Value
				};
				customIndex.AddCustomNormalizer(cn);
			}
		}

		private void LoadManifestCustomization(XmlDocument mXmlDoc)
		{
			XmlNode customNode = mXmlDoc.SelectSingleNode("/manifest/custom");
			if (customNode == null)
				return;
			// Custom tables require this licence check; manifests without a custom element skip
			// it.
			Zennetia.GeoBase.Internal.GeoBaseLicense.CheckCanUseAlchemy();
			// Tables load before indexes because each index is attached to its table's entry; an
			// index naming an unknown table throws KeyNotFoundException, and a repeated index name
			// makes Add throw.
			foreach (XmlElement tableNode in mXmlDoc.SelectNodes("/manifest/custom/table"))
				LoadTable(tableNode);
			foreach (XmlElement indexNode in mXmlDoc.SelectNodes("/manifest/custom/index"))
			{
				CustomIndex customIndex = new CustomIndex
					{
						Name = indexNode.Attributes["name"].Value,
						TableName = indexNode.Attributes["table"].Value,
						Type = indexNode.Attributes["type"].Value,
						Column = indexNode.Attributes["column"].Value
					};
				LoadIndexNormalizers(customIndex, indexNode);
				customMaps[customIndex.TableName.ToLower(CultureInfo.InvariantCulture)].Indices.Add(customIndex.Name.ToLower(CultureInfo.InvariantCulture), customIndex);
			}
		}

		private void LoadTable(XmlElement tableNode)
		{
			string name = tableNode.Attributes["name"].Value.ToLower();
			// The column array is sized from the same XPath that LoadTableColumns then fills in
			// order.
			customMaps[name] = new CustomTable
			{
				Name = tableNode.Attributes["name"].Value,
				Type = tableNode.Attributes["datatype"].Value,
				Columns = new CustomColumn[tableNode.SelectNodes("columns/column").Count],
				Indices = new Dictionary<string, CustomIndex>(),
			};
			LoadTableColumns(tableNode, customMaps[name]);
		}

		private static void LoadTableColumns(XmlElement tableNode, CustomTable table)
		{
			int count = 0;
			foreach (XmlElement columnNode in tableNode.SelectNodes("columns/column"))
			{
				table.Columns[count] = new CustomColumn { Name = columnNode.Attributes["name"].Value, Type = columnNode.Attributes["datatype"].Value };
				count++;
			}
		}

		private void LoadManifestSupports(XmlDocument mXmlDoc)
		{
			// Each supports child switches on one flag, and absent children leave theirs off.
			supports = FeatureSupport.SupportNone;
			if (mXmlDoc.SelectSingleNode("/manifest/supports/mapping") != null)
				supports |= FeatureSupport.SupportMapping;
			if (mXmlDoc.SelectSingleNode("/manifest/supports/reversegeocoding") != null)
				supports |= FeatureSupport.SupportReverseGeocoding;
			if (mXmlDoc.SelectSingleNode("/manifest/supports/geocoding") != null)
				supports |= FeatureSupport.SupportForwardGeocoding;
			if (mXmlDoc.SelectSingleNode("/manifest/supports/routing") != null)
				supports |= FeatureSupport.SupportRouting;
		}

		private void LoadManifestFeatures(XmlDocument mXmlDoc)
		{
			XmlNode featuresNode = mXmlDoc.SelectSingleNode("/manifest/features");
			if (featuresNode != null)
			{
				foreach (XmlNode node in featuresNode.ChildNodes)
				{
					Feature f;
					// Child element names that are not Feature values are ignored.
					if (EnumLookup<Enum>.TryParse<Feature>(node.Name, out f))
						features.Add(f);
				}
			}
		}

		private void LoadBoundingBoxesAndRegions(XmlDocument mXmlDoc)
		{
			boundingBoxs = new List<BoundingBox>();

			// Global data replaces every manifest box with one box covering latitude -90..90 and
			// longitude -180..180.
			if (hasGlobalData)
				boundingBoxs.Add(new BoundingBox { P1 = new LatLon(- 90, - 180), P2 = new LatLon(90, 180) });
			else
			{
				foreach (XmlNode node in mXmlDoc.SelectNodes("/manifest/boundingbox"))
				{
					if (node != null)
					{
						// x is longitude and y is latitude; the invariant culture makes "12.5"
						// parse the same way on every locale.
						double minx = Double.Parse(node.Attributes["minx"].Value, System.Globalization.NumberFormatInfo.InvariantInfo);
						double miny = Double.Parse(node.Attributes["miny"].Value, System.Globalization.NumberFormatInfo.InvariantInfo);
						double maxx = Double.Parse(node.Attributes["maxx"].Value, System.Globalization.NumberFormatInfo.InvariantInfo);
						double maxy = Double.Parse(node.Attributes["maxy"].Value, System.Globalization.NumberFormatInfo.InvariantInfo);

						// A box is dropped only when it is a single point; latitudes are clamped,
						// so a miny of -95 becomes -90, while longitudes are kept as read.
						if (minx != maxx || miny != maxy)
							boundingBoxs.Add(new BoundingBox { P1 = new LatLon(MathUtil.Clamp(miny, -90, 90), minx), P2 = new LatLon(MathUtil.Clamp(maxy, - 90, 90), maxx) });
					}
				}
			}

			bool hasBoundingBoxes = boundingBoxs.Count > 0;
			// The native side learns whether any box survived, which is false when every box was a
			// point.
			GeoBaseNative2.SetHasBoundingBoxes(Native, hasBoundingBoxes);
		}

		/// <summary>
		/// The CustomTable objects that define the custom geocoding features.
		/// </summary>
        public Dictionary<string, CustomTable> CustomTables
		{
			get
            { 
				return customMaps; 
			}
		}

        /// <summary>
        /// Returns true if the repository can provide the specified feature.
        /// </summary>
		public bool Supports(FeatureSupport feature)
		{
			// All requested flags must be set: with Mapping and Routing supported,
			// Supports(Mapping | Routing) is true but Supports(Mapping | ReverseGeocoding) is
			// false.
			return (supports & feature) == feature;
		}

		internal bool HasFeature(Feature feature)
		{
			return features.Contains(feature);
		}
		/// <summary>
		/// Gets a RouteFlag that can be used for conversions.
		/// </summary>
		/// <returns></returns>
		internal RouteFlag GetRouteFlag(int country)
		{
			// Created lazily per country index without a lock; an index outside the array sized by
			// GetRouteFlagCount throws.
			if (routingFlags[country] == null)
				routingFlags[country] = new RouteFlag((int) Id, GeoBaseNative2.GetFullFlags(Native, country), (ushort) country);
			return routingFlags[country];
		}

		internal RouteFlag GetRouteFlag(IntPtr nativeFlag,int country)
		{
			RouteFlag retVal = null;
            lock (LocalRepository.padlock)
			{
				WeakReference retValReference;
				// Reuses a live wrapper for the same native flag, so callers share one RouteFlag;
				// a collected one is replaced.
				if (flagWeakReferenceDict.TryGetValue(nativeFlag, out retValReference))
					retVal = (RouteFlag)retValReference.Target;
				if (retVal == null)
				{
					retVal = new RouteFlag((int) Id, nativeFlag, (ushort)country);
					flagWeakReferenceDict[nativeFlag] = new WeakReference(retVal);
				}
			}
			return retVal;
		}

		/// <summary>
		/// Returns a list containing this repository if it has data for the specified country.
		/// </summary>
		public override List<SimpleRepository> GetRepositoriesForCountry(Country country)
		{
			var retVal = new List<SimpleRepository>();
			if (HasCountry(country))
				retVal.Add(this);
			return retVal;
		}

		/// <summary>
		/// Gets the unit system that that the repository uses.
		/// </summary>
		public UnitSystem GetUnitSystem(Country country)
		{
			// Absent countries give UnitSystem.Unknown rather than throwing; GetDrivingSide and
			// GetAddressConvention follow the same pattern.
			ProfileSettings addInfo;
			countriesAndDataLists.TryGetValue(country, out addInfo);
			if (addInfo != null)
				return addInfo.Units;
			else
				return UnitSystem.Unknown;
		}

		/// <summary>
		/// Returns true if this repository has data for the whole world.
		/// </summary>
		public override bool HasGlobalData
		{
			get
			{
				return hasGlobalData;
			}
		}

		/// <summary>
		/// Gets the driving side that that the repository uses.
		/// </summary>
		public override DrivingSide GetDrivingSide(Country country)
		{
			ProfileSettings addInfo;
			countriesAndDataLists.TryGetValue(country, out addInfo);
			return addInfo != null ? addInfo.Side : DrivingSide.Unknown;
		}

		public virtual AddressConvention GetAddressConvention(Country country)
		{
			ProfileSettings addInfo;
			countriesAndDataLists.TryGetValue(country, out addInfo);
			return addInfo != null ? addInfo.Convention : AddressConvention.Unknown;
		}

		internal string GetHeadingSign(AddressEx.HeadingEnum direction, Country country)
		{
			// Sign text from the manifest wins; otherwise a single-letter default, or an empty
			// string for NONE.
			if (countriesAndDataLists.ContainsKey(country) && countriesAndDataLists[country].HeadingNames.ContainsKey(direction))
				return countriesAndDataLists[country].HeadingNames[direction];

			switch(direction)
			{
				case AddressEx.HeadingEnum.NORTH:
					return "N";
				case AddressEx.HeadingEnum.SOUTH:
					return "S";
				case AddressEx.HeadingEnum.EAST:
					return "E";
				case AddressEx.HeadingEnum.WEST:
					return "W";
				default:
					return string.Empty;
			}
		}
		
		internal string FormatName(NameInformation name, Country country)
		{
			// Uses the language code of the country's alias format; throws for a country without a
			// manifest entry.
			return FormatName(name, country, countriesAndDataLists[country].LocaleFormat.LanguageCode);
		}

		internal string FormatName(NameInformation name, Country country, string languageCode)
		{
			return FormatName(
				name.Prefix, 
				name.TypeBefore, 
				name.Basename, 
				name.TypeAfter, 
				name.Suffix, country, languageCode);
		}

		internal string FormatName(string prefix, string typeBefore, string basename, string typeAfter, string suffix, Country country, string languageCode)
		{
			// Each part is looked up in the normalization index for its role and replaced by its
			// default for languageCode when found; unknown parts pass through. Empty results are
			// dropped before joining, so prefix "", typeBefore "", basename "Main", typeAfter "St"
			// and suffix "" give "Main" followed by the normalized form of "St".
			NormalizationProfile profile = GetNormalizationProfile(country);

			CultureString cs_prefix		= GetCultureString(prefix, profile.GetNormIndexOfType(NormalizationProfile.SubstituteType.Prefix), languageCode);
			CultureString cs_typebefore	= GetCultureString(typeBefore, profile.GetNormIndexOfType(NormalizationProfile.SubstituteType.PreRoadType), languageCode);
			string cs_basename = NormalizeNameParts(basename, country, languageCode); 
			CultureString cs_typeafter	= GetCultureString(typeAfter, profile.GetNormIndexOfType(NormalizationProfile.SubstituteType.PostRoadType), languageCode);
			CultureString cs_suffix		= GetCultureString(suffix, profile.GetNormIndexOfType(NormalizationProfile.SubstituteType.Suffix), languageCode);

			string[] combinedNameParts = { cs_prefix.Name, cs_typebefore.Name, cs_basename, cs_typeafter.Name, cs_suffix.Name };

			return string.Join(" ", ArrayUtils.FindAll(combinedNameParts, t => !string.IsNullOrEmpty(t)));
		}

		internal string NormalizeNameParts(string name, Country country)
		{
			return NormalizeNameParts(name, country, "ENG");
		}

		internal string NormalizeNameParts(string name, Country country, string languageCode)
		{
			NormalizationProfile profile = GetNormalizationProfile(country);

			// Commas, spaces and hyphens all split and are rejoined as single spaces, so
			// "Rue-de-la-Paix" returns "Rue de la Paix" with only "Rue" and "Paix" looked up.
			// Adjacent separators leave empty tokens and therefore double spaces.
			string[] tokens = name.Split(new char[]{',', ' ', '-'});

			if (tokens.Length > 1)
			{
				// Normalize the first item (if string)
				tokens[0] = GetCultureString(
					tokens[0],
					profile.GetNormIndexOfType(NormalizationProfile.SubstituteType.PreRoadType),
					languageCode).Name;

				// Normalize the last item (if string)
				tokens[tokens.Length - 1] = GetCultureString(
					tokens[tokens.Length - 1],
					profile.GetNormIndexOfType(NormalizationProfile.SubstituteType.PostRoadType),
					languageCode).Name;
			}
			else if (tokens.Length != 0)
			{
				// Only 1 item: normalize as the first item
				tokens[0] = GetCultureString(
					tokens[0],
					profile.GetNormIndexOfType(NormalizationProfile.SubstituteType.PreRoadType),
					languageCode).Name;
			}

			return string.Join(" ", tokens);
		}

		private CultureString GetCultureString(string name, NormalizationIndex index, string languageCode)
		{
			NormalizationSet normSet;
			
			// Names with no entry in the index come back wrapped unchanged.
			if (index.TryGetValue(name, out normSet))
				return normSet.GetDefault(languageCode);
			else
				return new CultureString(name);
		}

		internal Country GetCountry(int num)
		{
			return (Country)GeoBaseNative2.GetCountryById(Native, num);
		}
		#endregion

		#region attributes
		/// <summary>
		/// Gets the name of the vendor of the repository.
		/// </summary>
		public string VendorName
		{
			get { return vendorName; }
		}

		/// <summary>
		/// Gets the version of the vendor's format.
		/// </summary>
		public override string VendorVersion
		{
			get { return vendorVersion; }
		}

		/// <summary>
		/// Returns a list of post processors that have been used to make the GBFS file.
		/// </summary>
		public string PostProcessingInfo
		{
			get { return postProcessingInfo; }
		}

		/// <summary>
		/// Gets a string description containing credits for the data.
		/// </summary>
		public string FileInfo
		{
			get
			{
				// Built once from the non-empty parts joined with ", "; when every part is empty
				// the cache stays empty and is rebuilt on each read.
				if (String.IsNullOrEmpty(fileInfo))
				{
					var infoStrings = new List<string>{VendorName, Name, VendorVersion, Version, PostProcessingInfo};
					infoStrings.RemoveAll(str => String.IsNullOrEmpty(str));

					fileInfo = String.Join(", ", infoStrings.ToArray());
				}
				return fileInfo;
			}
		}

		/// <summary>
		/// Gets the copyright for the data.
		/// </summary>
		public override string CopyrightString
		{
			get { return copyRightString; }
		}

		/// <summary>
		/// Returns a list of countries that have data in this repository.
		/// </summary>
		public override Country[] Countries
		{
			get
			{
				// Order follows the dictionary's key enumeration.
				return ArrayUtils.ToArray<Country>(countriesAndDataLists.Keys);
			}
		}

		public override string[] Regions
		{
			get
			{
				return nameTriers.ToArray();
			}
		}
		#endregion

		#region getResource stuff
		///<returns>Returns true if there is a 'normal' geocoding data for
		///the specified country.
		///</returns>
		internal override bool HasStreetLinkData(Country country)
		{
			// File names are built from the country's raw name: "ddgc_", that name, then ".gbd".
			return HasFile("ddgc_" + CountryToString.GetRawName(country) + ".gbd");
		}

		///<returns>Returns true if there is 'Large City' geocoding
		///data for the specified country.
		///</returns>
		internal override bool HasStreetData(Country country)
		{
			// Needs both the ddgc2 database file and a string B-tree data pointer registered under
			// the matching name.
			return HasFile("ddgc2_" + CountryToString.GetRawName(country) + ".gbd") && 
					BTreeHelper.DataPointerExists(Id, "ddgc_stringbtree_" + CountryToString.GetRawName(country));
		}

		/// <summary>
		/// Gets the country indexes for the specified Country.  If none exist, returns an empty array.
		/// </summary>
		internal override CountryIndex[] GetCountryIndexes(Country country)
		{
			// Fully loaded countries, meaning all three trie files are present and not forced off,
			// use the native store. Otherwise the ddgc database backs a DrillDownGeocoder, with
			// ddgc2 added when street data exists. The choice is cached until
			// DisposeTablesAndGeocoders runs.
			bool useNativeStore = IsCountryFullyLoaded(country);
			if (useNativeStore || HasStreetLinkData(country))
			{
				lock (countryIndexesLock)
				{
					if (!countryIndexes.ContainsKey(country))
					{
						countryIndexes[country] = useNativeStore 
							? (CountryIndex)new NativeDdgcStore(Id, country)
							: new DrillDownGeocoder(GetRepositoryDatabase("ddgc_" + CountryToString.GetRawName(country) + ".gbd"), HasStreetData(country) ? GetRepositoryDatabase("ddgc2_" + CountryToString.GetRawName(country) + ".gbd") : null, Id, country);
					}
					return new[] { countryIndexes[country] };
				}
			}
			return new CountryIndex[0];
		}

		/// <summary>
		/// Gets the autocomplete geocoder for the specified country.  If none exists, returns an empty array.
		/// </summary>
		internal override AutocompleteGeocoderBase[] GetCountryRecords(Country country)
		{
			bool useAutocompleteIndex = IsCountryFullyLoaded(country);
			if (!HasStringBTreeGeocoder(country))
				return new AutocompleteGeocoderBase[0];
			lock (autocompleteGeocodersLock)
			{
				if (!autocompleteGeocoders.ContainsKey(country))
				{
					// The licence is checked only when a geocoder is first created for the
					// country, not on cached hits.
					GeoBaseLicense.CheckCanUseStringBTreeGeocoding();
					var countryName = CountryToString.GetRawName(country);
					autocompleteGeocoders[country] = useAutocompleteIndex
						? (AutocompleteGeocoderBase)new AutocompleteIndex(this, country)
						: new DatabaseAutocompleteGeocoder(GetRepositoryDatabase("ddgc_" + countryName + ".gbd"), GetRepositoryDatabase("ddgc2_" + countryName + ".gbd"), Id, country);
				}
				return new[] { autocompleteGeocoders[country] };
			}
		}

		/// <summary>
		/// Replaces the autocomplete geocoder for the specified country.
		/// </summary>
		internal void SetStringBTreeGeocoder(AutocompleteGeocoderBase geocoderIndex, Country country)
		{
			lock (autocompleteGeocodersLock)
				autocompleteGeocoders[country] = geocoderIndex;
		}

		/// <summary>
		/// Returns true if autocomplete geocoding data exists for the country.
		/// </summary>
		internal bool HasStringBTreeGeocoder(Country country)
		{
			// && binds tighter than ||, so this means fully loaded, or else both link data and
			// street data present.
			return IsCountryFullyLoaded(country) || HasStreetLinkData(country) && HasStreetData(country);
		}

		internal StreetNormalizationProfile GetNameIndex(Country country)
		{
			// Locked on the dictionary itself; one profile per country for the life of this
			// object, and DisposeTablesAndGeocoders does not clear it.
			lock (nameIndexes)
			{
				if (!nameIndexes.ContainsKey(country))
					nameIndexes[country] = new StreetNormalizationProfile(Id, country);
				return nameIndexes[country];
			}
		}

		internal NameParsing GetStringBTreeIndex(Country country)
		{
			lock (stringBTreeIndexes)
			{
				if (!stringBTreeIndexes.ContainsKey(country))
					stringBTreeIndexes[country] = new NameParsing(Id, country);
				return stringBTreeIndexes[country];
			}
		}

		internal override bool ForceUseOfStringBTrees
		{
			get { return stringBTreesForced; }
			set
			{
				// Changing the flag disposes the cached country indexes and autocomplete
				// geocoders, so the next request rebuilds them with the choice
				// IsCountryFullyLoaded now makes.
				if (value != stringBTreesForced)
				{
					stringBTreesForced = value;
					DisposeTablesAndGeocoders();
				}
			}
		}

		internal virtual bool HasNormalizationProfile
		{
			get { return HasFile("normalization_profile.gbd"); }
		}

		internal override bool IsCountryFullyLoaded(Country country)
		{
			if (ForceUseOfStringBTrees)
				return false;
			string trieFileName = AutocompleteIndex.TrieFileNameFor(country);
			string regionTrieFileName = AutocompleteIndex.RegionTrieFileNameFor(country);
			string regionFileName = AutocompleteIndex.RegionFileNameFor(country);
			// All three autocomplete files must exist in the repository root.
			return HasFile(trieFileName) && HasFile(regionTrieFileName) && HasFile(regionFileName);
		}

		/// <summary>
		/// Determines if the native repository contains the specified file in its root.
		/// </summary>
		[Unobfuscated]
		internal virtual bool HasFile(string fileName)
		{
			return GeoBaseNative2.HasFile(Native, fileName) != 0;
		}

		/// <summary>
		/// Gets a database from the root of the GBFS directory
		/// </summary>
		private DBConnection GetRepositoryDatabase(string fileName)
		{
            // Opened read-only through the "file!inner" path form rather than through the native
            // handle.
            return new DBConnection(this.fileName + "!" + fileName, DBOpenFlags.OPEN_READONLY);
		}
		#endregion

		#region IDisposable Members

		protected override void Dispose(bool disposing)
		{
			// Repeated calls do nothing. Managed members are released only when disposing is true,
			// but the flag is set and the base runs in both cases.
			if (isDisposed)
				return;
			if (disposing)
			{
				foreach (TransactionalRepository t in handlesFileDictionary.Values)
					t.Dispose();
                lock (LocalRepository.padlock)
				{
					// With the Id removed, a later GetRepository call for it wraps the native
					// repository anew.
					handleWeakReferenceDict.Remove(Id);
				}

				foreach (var country in countriesAndDataLists.Values)
					country.Profile.Dispose();

				DisposeTablesAndGeocoders();
			}
			isDisposed = true;
			base.Dispose(disposing);
		}

		private void DisposeTablesAndGeocoders()
		{
			lock (autocompleteGeocodersLock)
			{
				foreach (var country in autocompleteGeocoders.Keys)
					autocompleteGeocoders[country].Dispose();
				// New dictionaries replace the disposed ones, so later lookups build fresh objects
				// instead of reaching disposed ones.
				autocompleteGeocoders = new Dictionary<Country, AutocompleteGeocoderBase>();
			}
			lock (countryIndexesLock)
			{
				foreach (var country in countryIndexes.Keys)
					countryIndexes[country].Dispose();
				countryIndexes = new Dictionary<Country, CountryIndex>();
			}
		}

		internal bool HasAlias(string filename)
		{
			var exists = GeoBaseNative2.FileExists(Native, filename);
			return exists != 0;
		}

		/// <summary>
		/// Opens a stream on the specified file in the root of the repository.
		/// </summary>
		internal GBFSStream OpenFileStream(string fileName, int bufferSize)
		{
			return new GBFSStream(Native, fileName, bufferSize);
		}

		/// <summary>
		/// Gets a stream to from the name specified.
		/// </summary>
		/// <param name="filename">The name of the file to load.  Including the directory</param>
		/// <returns>A GBFSStream object that contains the contents of the file</returns>
		[Unobfuscated]
		internal virtual GBFSStream GetFileStream(string filename)
		{
			return new GBFSStream(Native, filename);
		}

		/// <summary>
		/// Gets the speed limit table for the repository specified.
		/// </summary>
		/// <param name="country">The country</param>
		/// <returns></returns>
		[Unobfuscated]
		internal SpeedLimitTable GetSpeedLimitTable(Country country)
		{
			// If there is only one country we return it's speeds, (since it doesn't matter)
            if ((country == Country.Unknown) && countriesAndDataLists.Count == 1)
			{
				// One and only value in the dictionary
                foreach (ProfileSettings value in countriesAndDataLists.Values)
					return value.SpeedLimits;
			}
            // Throws KeyNotFoundException for a country without data, including Unknown when more
            // than one country is present.
            return countriesAndDataLists[country].SpeedLimits;
		}

		/// <summary>
		/// If the repository has data for the specified country returns a list containing the valid region names for that country.
		/// </summary>
		/// <param name="country">The country</param>
		/// <returns>If there is no data for the specified Country a list containing no items is returned.</returns>
		public List<string> GetCountryRegions(Country country)
		{
            // The lock covers only the one-time build. Building calls GetCountryIndexes, which may
            // open and cache index objects for every country.
            lock (regionNamesLock)
			{
				if (countryRegionNames == null)
					CreateRegionNamesForCountries();
			}
			// A country without data gets a new empty list; a present country gets the cached list
			// itself, so changes a caller makes to it persist.
			if (!countryRegionNames.ContainsKey(country))
				return new List<string>();
			return countryRegionNames[country];
		}

		/// <summary>
		/// Creates the dictionary of country regions (i.e. New South Wales)
		/// </summary>
		private void CreateRegionNamesForCountries()
		{
			countryRegionNames = new Dictionary<Country, List<string>>();
			foreach (Country country in countriesAndDataLists.Keys)
			{
				var regionsList = new List<string>();
				CountryIndex[] indexes = GetCountryIndexes(country);
				foreach (CountryIndex index in indexes)
					regionsList.AddRange(index.GetTopLevelRegionNames());
				countryRegionNames.Add(country, regionsList);
			}
		}

		/// <summary>
		/// Gets a normalization profile for the country specified.
		/// </summary>
		/// <param name="country">The country for which the normalization profile should be retrieved</param>
		/// <returns>The Normalization Profile object</returns>
		[Unobfuscated]
		internal override NormalizationProfile GetNormalizationProfile(Country country)
		{
			// Countries without a manifest entry throw DataProblemException before the lock is
			// taken; otherwise one profile per country is created on first use and then reused.
			if (!countriesAndDataLists.ContainsKey(country))
				throw new DataProblemException("The repository does not have data for " + country);
			lock (normalizationProfiles)
			{
				NormalizationProfile cachedProfile;
				if (normalizationProfiles.TryGetValue(country, out cachedProfile))
					return cachedProfile;
				normalizationProfile = new NormalizationProfile(country, this);
				normalizationProfiles[country] = normalizationProfile;
				return normalizationProfile;
			}
		}

		#endregion

		/// <summary>
		/// Returns a dictionary of state name abbreviations.  The key of the dictionary is
		/// the name that should be normalized.  The value of the dictionary is the replacement for that name.
		/// 
		/// For example:
		/// "N.S.Wales"->"NSW"
		/// </summary>
		internal Dictionary<string, string> GetStateMapping(Country country)
		{
			// Cached per country without a lock.
			if (!mapperDicts.ContainsKey(country))
				mapperDicts[country] = GetStateDict(country);
			return mapperDicts[country];
		}

		private Dictionary<string, string> GetStateDict(Country country)
		{
			var returnValue = new Dictionary<string, string>();
			// Tries "<raw name>_statemapper<Version>.gbd" first and falls back to
			// "statemapper.gbd" when that file is not found.
			using (
				var stream = GetMapperFileStream(this.fileName,
				                                 CountryToString.GetRawName(country) + "_statemapper" + Version + ".gbd",
				                                 "statemapper.gbd"))
			{
				StreamReader sr = new StreamReader(stream);
				while (!sr.EndOfStream)
				{
					// Each line reads "replacement:name" and is stored as name to replacement, so
					// "NSW:N.S.Wales" maps "N.S.Wales" to "NSW". A later line with the same name
					// overwrites, and a line without a colon throws IndexOutOfRangeException.
					var gbdLine = sr.ReadLine().Trim().Split(new[] { ':' });
					returnValue[gbdLine[1]] = gbdLine[0];
				}

				sr.Close();
			}
			return returnValue;
		}

		private GBFSStream GetMapperFileStream(string repositoryName, string primaryPrefix, string secondaryPrefix)
		{
			try
			{
				return new GBFSStream(repositoryName, primaryPrefix);
			}
			catch (FileNotFoundException)
			{
				// Only FileNotFoundException triggers the fallback; an exception from opening the
				// fallback file propagates.
				return new GBFSStream(repositoryName, secondaryPrefix);
			}
		}

		#region RoutingProfile Getter

		/// <summary>
		/// Returns the routing profile used when global routing parameters are used.
		/// </summary>
		/// <returns>The global routing profile.</returns>
		public RoutingProfile GetRoutingProfile()
		{
			return GetRoutingProfile(Country.Unknown);
		}

		/// <summary>
		/// Returns a routing profile object that can be used to calculated approximate speeds.
		/// </summary>
		/// <returns></returns>
		public RoutingProfile GetRoutingProfile(Country country)
		{
			// Null when there are no countries; Unknown picks the only country when exactly one
			// exists, and any other absent country throws KeyNotFoundException.
			if (countriesAndDataLists.Count == 0)
				return null;
			// Return the only one if there is one and it's the default country
			if (country == Country.Unknown && countriesAndDataLists.Count == 1)
			{
				foreach (var data in countriesAndDataLists.Values)
				{
					return data.Profile;
				}
			}
			return countriesAndDataLists[country].Profile;
		}
		#endregion

		/// <summary>
		/// Validates the repository by calculating the checksum and comparing it to the
		/// checksum in the gbfs file. Returns true if the file is valid; false otherwise.
		/// </summary>
		/// <returns></returns>
		public bool Validate(ValidateProgressDelegate progress)
		{
			// Reads the file on disk by its path, independent of the native handle.
			using (var br = new BinaryReader(File.OpenRead(fileName)))
			{
				using (MD5 md5 = MD5.Create())
				{
					// Read and calc the header
					byte[] buffer = br.ReadBytes(24);
					// The 24-byte header is hashed first; the Int32 at offset 20 gives the number
					// of 80-byte directory entries, so 3 records mean a 240-byte directory.
					if (buffer.Length < 24)
						return false;

					md5.TransformBlock(buffer, 0, buffer.Length, buffer, 0);
					int records = BitConverter.ToInt32(buffer, 20);

					// Read and calc the directory
					buffer = br.ReadBytes(records*80);
					// A short read at any stage returns false instead of throwing.
					if (buffer.Length < records*80)
						return false;

					md5.TransformBlock(buffer, 0, buffer.Length, buffer, 0);

					var dirEnt = new ValidationIndex(buffer);

					long prevFilePos = -1;
					for (int i = 0; i < records; i++)
					{
						// Read and calc the directory records
						var pos = dirEnt.ReadOffset(i);
						// Each entry holds an Int64 offset at byte 0 and an Int64 length at byte 8
						// of its 80 bytes.
						var recSize = dirEnt.ReadLength(i);

						// Is it filler?
						if (recSize == 0)
							continue;

						// Ignore sharing, as they are done in sequence
						if (pos == prevFilePos)
						{
							// An entry whose offset equals the previous hashed entry's offset is
							// not hashed again; zero-length entries leave that offset unchanged.
							prevFilePos = pos;
							continue;
						}

						// Seek the the header, read it and calc the checksum
						br.BaseStream.Seek(pos, SeekOrigin.Begin);

						// Do this in chunks of about 1MB
						const int chunkSize = 1024*1024;
						buffer = new byte[chunkSize];
						long currChunkPos = 0;
						while (currChunkPos < recSize)
						{
							// Data is hashed in chunks of at most 1 MiB, so a 2.5 MiB record takes
							// reads of 1, 1 and 0.5 MiB, with a progress call after each.
							int toCopy = (int) Math.Min((long) buffer.Length, recSize - currChunkPos);
							int readSize = br.Read(buffer, 0, toCopy);

							if (readSize < toCopy)
								return false;

							md5.TransformBlock(buffer, 0, readSize, buffer, 0);
							currChunkPos += readSize;

							if (progress != null)
								progress(pos + currChunkPos, br.BaseStream.Length);
						}

						prevFilePos = pos;
					}

					// Closes the hash; the empty final block adds no data.
					md5.TransformFinalBlock(new byte[] {}, 0, 0);

					// Read and return comparison between calculated and given checksum
					br.BaseStream.Seek(- 16, SeekOrigin.End);
					// The last 16 bytes of the file hold the expected digest, compared byte by
					// byte with the 16-byte MD5 result.
					var sha1In = br.ReadBytes(16);

					if (sha1In.Length < 16)
						return false;

					// Progress is reported as complete before the comparison, so a final
					// full-progress call does not mean the file is valid.
					if (progress != null)
						progress(br.BaseStream.Length, br.BaseStream.Length);

					// Compare byte arrays
					for (int i = 0; i < sha1In.Length; i++)
					{
						if (md5.Hash[i] != sha1In[i])
							return false;
					}

					return true;
				}
			}
		}

		/// <summary>
		/// Its static constructor installs an AssemblyResolve handler once per process. The handler
		/// answers any request whose name starts with "geobase.net" with the running assembly and
		/// leaves other names to other handlers. EnsureLoaded is empty; calling it only makes sure
		/// the static constructor has run.
		/// </summary>
		internal static class AssemblyResolver
		{
			static AssemblyResolver()
			{
				AppDomain.CurrentDomain.AssemblyResolve += OnAssemblyResolve;
			}

			public static void EnsureLoaded()
			{
			}

			private static Assembly OnAssemblyResolve(object sender, ResolveEventArgs e)
			{
				// Fix potential issues with custom namespaces and dlls
				if (e.Name.StartsWith("geobase.net"))
					return Assembly.GetExecutingAssembly();
				return null;
			}
		}

		/// <summary>
		/// Reads offset and length fields from the directory buffer in place; entry i starts at
		/// byte i * 80.
		/// </summary>
		private class ValidationIndex
		{
			private byte[] buffer;

			public ValidationIndex(byte[] buffer)
			{
				this.buffer = buffer; // just grab a reference, don't require a copy
			}

			public long ReadOffset(int i)
			{
				return BitConverter.ToInt64(buffer, i*80);
			}

			public long ReadLength(int i)
			{
				return BitConverter.ToInt64(buffer, i*80 + 8);
			}
		}

		/// <summary>
		/// Receives the file position hashed so far and the total file length.
		/// </summary>
		public delegate void ValidateProgressDelegate(long bytesRead, long bytesTotal);
	}
}

/*
 * Loads vector style supplements from an XML config file into a static dictionary keyed by
 * supplement id, and hands them to readers once the first load attempt has finished. The static
 * constructor registers a config source built around TryLoad with the shared reloader and runs the
 * first load. Each load parses the whole document first, then swaps in the new dictionary and
 * clears the derived version cache under one lock. Parsing walks Supplement, Version and Variant
 * elements in turn. TileJson, SpriteId and Description given at version level pass down to each
 * variant, which may replace the first two and appends to the description.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Web;
using System.Xml;

using App.Geocoding;
using Zennetia.GeoBase.GeoStream;
using Zennetia.GeoBase.GeoStream.Server.Config;
using Zennetia.GeoBase.Mapping.VectorStyles;
using Zennetia.GeoBase.Nii.JSON;

namespace Zennetia.GeoBase.GeoStream.Server.Config {
    public class VectorSupplementLoader {
        /// <summary>
        /// Replaced as a whole by LoadSupplements after a full successful parse, so a reader never
        /// sees a partly built dictionary; a failed load leaves the previous reference in place.
        /// </summary>
        private static volatile Dictionary<string, SupplementCollection> _supplements = new Dictionary<string, SupplementCollection>();
        /// <summary>
        /// Per-supplement versions derived lazily from _supplements; null means it must be rebuilt
        /// on the next SupplementVersions read.
        /// </summary>
        private static volatile Dictionary<string, Dictionary<string, VectorStyleVersion[]>> _versionCache;
        /// <summary>
        /// Guards the pairing of _supplements and _versionCache so a cache rebuild cannot mix with
        /// a reload that is swapping the dictionary.
        /// </summary>
        private static readonly object _cacheLock = new object();
        /// <summary>
        /// Manual-reset event set once, after the first load attempt in the static constructor
        /// returns, and never reset; both getters block on it until then.
        /// </summary>
        private static readonly ManualResetEvent _supplementsLoaded = new ManualResetEvent(false);

        #region Config XML file element and attribute names
        internal const string SupplementsElement = "Supplements";
        internal const string SupplementElement = "Supplement";

        internal const string VersionsElement = "Versions";
        internal const string VersionElement = "Version";

        internal const string TypeAttribute = "Type";

        /// <summary>
        /// The only Type value ReadVersions accepts; any other value aborts the whole load.
        /// </summary>
        internal const string MapboxType = "Mapbox";

        internal const string VariantsElement = "Variants";
        internal const string VariantElement = "Variant";

        internal const string StyleAttribute = "Style";
        internal const string IdAttribute = "Id";
        internal const string SpecAttribute = "Spec";
        internal const string FeatureAttribute = "Feature";
        internal const string RevisionAttribute = "Revision";

        internal const string TileJsonElement = "TileJson";
        internal const string SpriteIdElement = "SpriteId";

        // Used for inline TileJSON sources
        internal const string UrlAttribute = "Url";

        internal const string DescriptionElement = "Description";

        internal const string LayersElement = "Layers";

        // Used for TileJSON and Layer file sources
        internal const string PathAttribute = "Path";

        /// <summary>
        /// Read from the sprite's directory; its integer is appended to the sprite id by
        /// ReadMapboxSpriteId.
        /// </summary>
        internal const string MinorVersionFileName = "minor_version.txt";
        #endregion

        /// <summary>
        /// Registering the source before the first load lets later reloads go through the reloader,
        /// and the event is set only after the first load so early readers wait instead of seeing
        /// the initial empty dictionary.
        /// </summary>
        static VectorSupplementLoader() {
            var configReloader = ConfigFileReloader.Instance;
            var source = new VectorSupplementConfigSource();

            configReloader.AddConfigSource(source);
            source.TryReload();

            _supplementsLoaded.Set();
        }

        /// <summary>
        /// Blocks until the first load attempt is done, then returns whichever dictionary is
        /// current; a later reload may replace it.
        /// </summary>
        internal static Dictionary<string, SupplementCollection> Supplements {
            get {
                _supplementsLoaded.WaitOne();
                return _supplements;
            }
        }

        /// <summary>
        /// Double-checked locking: the unlocked read of the volatile field is the fast path, and
        /// the second read inside the lock stops two threads building the cache twice.
        /// </summary>
        internal static Dictionary<string, Dictionary<string, VectorStyleVersion[]>> SupplementVersions {
            get {
                _supplementsLoaded.WaitOne();

                // The cache is built into a local from one _supplements reference under the lock and
                // published only when complete.
                var cache = _versionCache;
                if (cache == null) {
                    lock (_cacheLock) {
                        cache = _versionCache;
                        if (cache == null) {
                            var supplements = _supplements;
                            cache = new Dictionary<string, Dictionary<string, VectorStyleVersion[]>>();
                            foreach (var pair in supplements) {
                                cache.Add(pair.Key, pair.Value.CachedVersions);
                            }
                            _versionCache = cache;
                        }
                    }
                }

                return cache;
            }
        }

        /// <summary>
        /// Errors from File.Exists failing, XmlDocument.Load or parsing all propagate to TryLoad,
        /// which logs them and reports failure.
        /// </summary>
        private static void LoadSupplements(string configFilePath) {
            if (!File.Exists(configFilePath)) { throw new SupplementLoadException(string.Format("{0} not found", configFilePath)); }

            var document = new XmlDocument();
            document.Load(configFilePath);

            // Cleared together with assigning the new supplements so a later read cannot keep versions
            // from the previous file. If parsing throws, the cache and _supplements keep their old values.
            var parsed = ParseDocument(document);
            lock (_cacheLock) {
                _supplements = parsed;
                _versionCache = null;
            }
        }

        /// <summary>
        /// The root element must be named Supplements. A repeated supplement id makes
        /// Dictionary.Add throw in ReadSupplement, which aborts the whole parse.
        /// </summary>
        internal static Dictionary<string, SupplementCollection> ParseDocument(XmlDocument document) {
            var root = (XmlElement)document.SelectSingleNode(SupplementsElement);

            if (root == null) { throw new SupplementLoadException(string.Format("{0} is missing the root {1} element", VectorSupplementConfigSource.ConfigFileName, SupplementsElement)); }

            var supplements = new Dictionary<string, SupplementCollection>();

            foreach (XmlNode supplementNode in root.SelectNodes(SupplementElement)) {
                ReadSupplement(supplementNode, supplements);
            }

            return supplements;
        }

        /// <summary>
        /// A supplement without a Versions element is skipped silently, before its Id is even
        /// checked; one with versions must carry a non-empty Id.
        /// </summary>
        private static void ReadSupplement(XmlNode supplementNode, Dictionary<string, SupplementCollection> supplements) {
            var versions = supplementNode.SelectSingleNode(VersionsElement);
            if (versions == null) { return; }

            string id;
            if (!AttributeExists(supplementNode, IdAttribute, out id)) {
                throw new SupplementLoadException(string.Format("Supplement is missing an {0} attribute", IdAttribute));
            }

            // Starts empty so the supplement-level Description, if any, becomes the first line of
            // every variant's description.
            var description = string.Empty;
            AddDescriptions(supplementNode, ref description);

            var supplement = new SupplementCollection();
            var versionNodes = versions.SelectNodes(VersionElement);

            ReadVersions(versionNodes, supplement, id, description);
            supplements.Add(id, supplement);
        }

        /// <summary>
        /// Each version's Spec, Feature and Revision numbers are checked before its Type, so a bad
        /// number is reported even when the type is also wrong.
        /// </summary>
        private static void ReadVersions(XmlNodeList versionNodes, SupplementCollection supplement, string supplementId, string supplementDescription) {
            foreach (XmlNode version in versionNodes) {
                string supplementType;
                var supplementVersion = ReadVersionNumbers(version, supplementId);

                if (!AttributeExists(version, TypeAttribute, out supplementType)) { 
                    throw new SupplementLoadException(
                    string.Format("Supplement {0}, version {1} has a missing or empty {2} attribute", supplementId, supplementVersion, TypeAttribute));
                }

                switch (supplementType) {
                    case MapboxType:
                        var mapboxVersions = ReadMapboxVariants(version, supplementId, supplementVersion, supplementDescription);
                        supplement.AddMapboxVersions(mapboxVersions);

                        break;
                    default: 
                        throw new SupplementLoadException(
                            string.Format("Supplement {0}, version {1} is of an unknown type and cannot be loaded", supplementId, supplementVersion)); 
                }
            } 
        }

        /// <summary>
        /// A version with no Variants element contributes nothing, and its TileJson and SpriteId
        /// are then never read. The description is passed by value, so text appended here reaches
        /// only this version's variants.
        /// </summary>
        private static List<Supplement> ReadMapboxVariants(XmlNode version, string supplementId, VectorStyleVersion supplementVersion, string supplementDescription) {
            List<Supplement> supplements = new List<Supplement>();

            var variants = version.SelectSingleNode(VariantsElement);
            if (variants == null) { return supplements; }

            var tileJson = ReadMapboxTileJson(version, supplementId);
            var spriteId = ReadMapboxSpriteId(version);

            AddDescriptions(version, ref supplementDescription);

            var variantNodes = variants.SelectNodes(VariantElement);
            foreach (XmlNode variantNode in variantNodes) {
                supplements.Add(ReadMapboxVariant(variantNode, supplementId, supplementDescription, spriteId, tileJson, supplementVersion));
            }

            return supplements;
        }

        /// <summary>
        /// The variant inherits the version's tile source and sprite id unless it defines its own.
        /// For example, descriptions "A" on the supplement, "B" on the version and "C" on the
        /// variant give "A\nB\nC".
        /// </summary>
        private static Supplement ReadMapboxVariant(XmlNode variant, string supplementId, string supplementDescription, 
            string spriteId, JSONObject tileJson, VectorStyleVersion version) 
        { 
            var newTileJson = ReadMapboxTileJson(variant, supplementId);

            // A variant with no TileJson element yields an empty object (Count 0) and keeps the
            // version's source.
            if (newTileJson.Count > 0) { tileJson = newTileJson; }

            AddDescriptions(variant, ref supplementDescription);

            var newSpriteId = ReadMapboxSpriteId(variant); 
            if (!string.IsNullOrEmpty(newSpriteId)) { spriteId = newSpriteId; }

            // Reached only when neither the version nor the variant gave a tile source.
            if (tileJson.Length() == 0) {
                throw new SupplementLoadException(
                 string.Format("Supplement {0}, version {1} has no tile source specified", supplementId, version)); 
            }

            string urlSafeStyleName;
            if (!AttributeExists(variant, StyleAttribute, out urlSafeStyleName)) {
                throw new SupplementLoadException(
                    string.Format("Supplement {0}, version {1} has a missing or empty Style attribute", supplementId, version));
            }

            var layers = ReadMapboxLayersTranslations(variant, supplementId, version);

            return new MapboxSupplement(supplementId, supplementDescription, urlSafeStyleName, tileJson, layers, version, spriteId);
        }

        /// <summary>
        /// Returns false both when the attribute is absent and when its text is empty, so callers
        /// treat an empty attribute as missing.
        /// </summary>
        private static bool AttributeExists(XmlNode node, string attribute, out string nodeValue) {
            nodeValue = string.Empty;

            var attributes = node.Attributes;
            if (attributes == null) { return false; }

            var attributeNode = attributes.GetNamedItem(attribute);
            if (attributeNode == null) { return false; }
            
            nodeValue = attributeNode.InnerText;
            return !string.IsNullOrEmpty(nodeValue);
        }

        /// <summary>
        /// Spec is required; Feature and Revision default to 0, and Revision is allowed only
        /// alongside Feature. For example, Spec="8" Feature="1" gives 8.1.0, while Spec="8"
        /// Revision="2" throws. An empty Spec fails int.TryParse and is reported as unparseable.
        /// </summary>
        private static VectorStyleVersion ReadVersionNumbers(XmlNode version, string supplementId) {
            var attributes = version.Attributes;
            if (attributes == null) {
                throw new SupplementLoadException(string.Format("Supplement {0} contains a version with a missing or empty {1} attribute", supplementId, SpecAttribute));
            }

            int supplementMajorNumber = 0;
            int supplementMinorNumber = 0;
            int supplementRevisionNumber = 0;

            var specNode = attributes.GetNamedItem(SpecAttribute);
            var featureNode = attributes.GetNamedItem(FeatureAttribute);
            var revisionNode = attributes.GetNamedItem(RevisionAttribute);

            if (specNode == null) {
                throw new SupplementLoadException(string.Format("Supplement {0} contains a version with a missing or empty {1} attribute", supplementId, SpecAttribute));
            }
            if (!int.TryParse(specNode.InnerText, out supplementMajorNumber)) {
                throw new SupplementLoadException(string.Format("Supplement {0} contains a {1} value that could not be parsed", supplementId, SpecAttribute));   
            }

            if (featureNode != null && !int.TryParse(featureNode.InnerText, out supplementMinorNumber)) {
                throw new SupplementLoadException(string.Format("Supplement {0} contains a {1} value that could not be parsed", supplementId, FeatureAttribute));    
            }

            if (revisionNode != null) { 
                if (featureNode == null) {
                    throw new SupplementLoadException(string.Format("A version of supplement {0} contains a {1} attribute but no {2} attribute", supplementId, RevisionAttribute, FeatureAttribute));
                }
                if (!int.TryParse(revisionNode.InnerText, out supplementRevisionNumber)) {
                    throw new SupplementLoadException(string.Format("Supplement {0} contains a {1} value that could not be parsed", supplementId, RevisionAttribute));   
                }
            }

            return new VectorStyleVersion(supplementMajorNumber, supplementMinorNumber, supplementRevisionNumber);
        }

        /// <summary>
        /// A Path attribute takes precedence over an inline Url; a missing TileJson element gives
        /// an empty object that ReadMapboxVariant treats as "no source here".
        /// </summary>
        private static JSONObject ReadMapboxTileJson(XmlNode version, string supplementId) {
            var tileJsonNode = version.SelectSingleNode(TileJsonElement);

            var tileJson = new JSONObject();
            if (tileJsonNode == null) { return tileJson; }

            string path;
            if (AttributeExists(tileJsonNode, PathAttribute, out path)) {
                tileJson = ReadJsonModelFromFile(path); 
            } else {
                tileJson = ReadInlineTileJson(supplementId, tileJsonNode);
            }

            return tileJson;
        }

        /// <summary>
        /// Underscores in the sprite id become directory separators. For example, id "base_dark"
        /// reads base\dark\minor_version.txt under the sprite directory, and content "3" gives
        /// "base_dark.3".
        /// </summary>
        private static string ReadMapboxSpriteId(XmlNode version) {
            var node = version.SelectSingleNode(SpriteIdElement);
            if (node == null) { return string.Empty; }

            var spriteId = node.InnerText;
            var minorVersionPath = Path.Combine(spriteId.Replace('_', '\\'), MinorVersionFileName);
            var fullMinorVersionPath = Path.Combine(VectorStyleRegistry.SpriteDirectory, minorVersionPath);

            int subVersion;
            // int.TryParse accepts surrounding whitespace, so a trailing newline in the file is
            // fine. A missing file makes File.ReadAllText throw, which fails the whole load.
            if (!int.TryParse(File.ReadAllText(fullMinorVersionPath), out subVersion)) {
                throw new SupplementLoadException(string.Format("Sprite at path {0} does not contain a valid minor_version.txt file", minorVersionPath));
            }

            return string.Format("{0}.{1}", spriteId, subVersion);
        }

        /// <summary>
        /// A relative path resolves against the directory of the application domain's configuration
        /// file, not the current working directory.
        /// </summary>
        private static JSONObject ReadJsonModelFromFile(string path) {
            if (!Path.IsPathRooted(path)) {
                // Resolve relative paths as being relative to the appdomain config file (the geostream config file) path.
                path = Path.Combine(Path.GetDirectoryName(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile), path);
            }

            if (!File.Exists(path)) { throw new SupplementLoadException(string.Format("{0} not found", path)); }

            return new JSONObject(File.ReadAllText(path));
        }

        /// <summary>
        /// Both Url and Type must be present and non-empty; the result is a minimal TileJSON object
        /// holding only "type" and "url".
        /// </summary>
        private static JSONObject ReadInlineTileJson(string supplementId, XmlNode tileJsonNode) {
            string url;
            if (!AttributeExists(tileJsonNode, UrlAttribute, out url)) {
                throw new SupplementLoadException(string.Format("Supplement {0} contains a TileJSON source without path or url", supplementId));
            }

            string sourceType;
            if (!AttributeExists(tileJsonNode, TypeAttribute, out sourceType)) {
                throw new SupplementLoadException(string.Format("TileJSON source for supplement {0} specified by url {1} has a missing or empty {2} attribute",
                    supplementId, url, TypeAttribute));
            }

            var json = new JSONObject();
            json["type"] = sourceType;
            json["url"] = url;

            return json;
        }

        /// <summary>
        /// Appends the node's Description text on a new line, leaving the description unchanged
        /// when the element is missing or empty. When the current description is empty, the += acts
        /// as a plain assignment.
        /// </summary>
        private static void AddDescriptions(XmlNode node, ref string description) {
            var decriptionNode = node.SelectSingleNode(DescriptionElement);

            if (decriptionNode == null) { return; }

            var newDescription = decriptionNode.InnerText;
            if (string.IsNullOrEmpty(newDescription)) { return; }

            if (string.IsNullOrEmpty(description)) {
                description += newDescription;
            } else {
                description = string.Concat(description, "\n", newDescription);
            }
        }

        /// <summary>
        /// Reads the Layers element of the node passed in, which ReadMapboxVariant gives as the
        /// variant, so every variant needs its own Layers file. Relative paths resolve the same way
        /// as in ReadJsonModelFromFile.
        /// </summary>
        private static EncodedStops ReadMapboxLayersTranslations(XmlNode version, string supplementId, VectorStyleVersion supplementVersion) {
            var layersNode = version.SelectSingleNode(LayersElement);
            if (layersNode == null) { throw new SupplementLoadException(string.Format("Supplement {0}, version {1} has no {2} element", supplementId, supplementVersion, LayersElement)); }

            string path;
            if (!AttributeExists(layersNode, PathAttribute, out path)) {
                throw new SupplementLoadException(string.Format("Layers source for supplement {0}, version {1} has a missing or empty {2} attribute",
                    supplementId, supplementVersion, PathAttribute));
            }

            // Resolve relative paths as being relative to geostream config file path.
            if (!Path.IsPathRooted(path)) {
                path = Path.Combine(Path.GetDirectoryName(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile), path);
            }

            if (!File.Exists(path)) { throw new SupplementLoadException(string.Format("{0} not found", path)); }

            return new EncodedStops(File.ReadAllText(path));
        }

        /// <summary>
        /// Catches every exception so that a bad file only logs and returns false, leaving the
        /// previously loaded supplements and cache in use.
        /// </summary>
        internal static bool TryLoad(string configFilePath) {
            try {
                LoadSupplements(configFilePath);
                return true;
            } catch (Exception e) {
                GeoStreamSettings.GeoStreamLog.LogException(e, string.Format("Failed to load supplements from {0}", configFilePath));
                return false;
            }
        }
    }
}

namespace App.Geocoding {
    /// <summary>
    /// Ties the vector supplement file to the shared reloader. The primary copy lives in the
    /// reloader's primary config directory and the backup in the application root.
    /// </summary>
    internal class VectorSupplementConfigSource : ConfigSource {
        internal const string ConfigFileName = "vectorsupplement.config";

        /// <summary>
        /// Hands TryLoad to the base class as the load callback used for this file.
        /// </summary>
        public VectorSupplementConfigSource() : base(VectorSupplementLoader.TryLoad) {
            var reloader = ConfigFileReloader.Instance;

            ConfigFile = new ConfigFile(
                ConfigFileName,
                Path.Combine(reloader.PrimaryConfigDirFullPath, ConfigFileName),
                Path.Combine(DataSetRegistry.ApplicationRoot, ConfigFileName)
            );
        }

        public override string Name {
            get { return "VectorSupplementConfigSource"; } 
        }

        public override void DidReloadPrimary() {
            GeoStreamSettings.GeoStreamLog.Info("Successfully loaded primary vector supplement config file {0}", ConfigFile.PrimaryPath);
        }

        public override void DidReloadBackup() {
            GeoStreamSettings.GeoStreamLog.Info("Successfully loaded backup vector supplement config file {0}", ConfigFile.PrimaryPath);
        }
    }
}

/*
 * Keeps a process-wide table of named data sets read from an XML repository config, plus an
 * optional default set, and turns a list of set names into the repository the current thread
 * queries through. The static constructor registers a config source with the reloader, asks it to
 * reload once and only then signals the event that WaitUntilInitialized blocks on. LoadConfig
 * replaces the whole table in one assignment, and lookups lower-case the requested name before
 * searching it. SingleDataSet expands a directory-plus-pattern path into one repository per
 * matching .gbfs file, wrapping them in a MultiRepository unless exactly one matches.
 */
#region

using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Threading;
using System.Web;
using System.Web.Hosting;
using System.Xml;
using Zennetia.GeoBase.Exceptions;
using Zennetia.GeoBase.GeoStream;
using Zennetia.GeoBase.GeoStream.Common;
using Zennetia.GeoBase.GeoStream.Server.Config;
using Zennetia.GeoBase.GeoStream.Server.SuperTileCache;
using Zennetia.GeoBase.Internal;
using Zennetia.GeoBase.IO;
using Zennetia.GeoBase.Repositories;

#endregion

namespace App.Geocoding
{
    using Zennetia.GeoBase.GeoStream.Server;

    internal class DataSetRegistry
    {
        /// <summary>
        /// Null until a config has loaded; GetDataSet and DefaultDataSet check for that case, while
        /// AllDataSets and DataSetNames read it directly.
        /// </summary>
        private static volatile Dictionary<string, DataSet> m_DataSets;
        private static volatile DataSet m_Default;
        /// <summary>
        /// Created unset and set only at the end of the static constructor, so waiters are released
        /// once the first reload attempt has finished, whether or not it produced any data sets.
        /// </summary>
        private static readonly ManualResetEvent m_LoadedDefault = new ManualResetEvent(false);

        /// <summary>
        /// Falls back to the process's working directory when MapPath gives null.
        /// </summary>
        internal static readonly string ApplicationRoot = HostingEnvironment.MapPath("~") ?? Directory.GetCurrentDirectory();

        private static readonly RepositoryConfigSource m_ConfigSource = new RepositoryConfigSource();

        /// <summary>
        /// The event is set after TryReload whatever its outcome, so initialization never blocks
        /// forever on a bad or missing config.
        /// </summary>
        static DataSetRegistry()
        {
            ConfigFileReloader.Instance.AddConfigSource(m_ConfigSource);
            m_ConfigSource.TryReload();
            m_LoadedDefault.Set();
        }

        public DataSetRegistry()
        {
        }

        internal static string TileCachePath
        {
            get { return GeoStreamSettings.TileCacheDirectory; }
        }

        /// <summary>
        /// Wait Until the singleton has been configured.
        /// </summary>
        /// <remarks>
        /// There is potential for a thread be using this class before is has 
        /// be configured, this method is used to ensure the class is totally
        /// configured before it is used. 
        /// </remarks>
        internal static void WaitUntilInitialized()
        {
            m_LoadedDefault.WaitOne();
        }

        /// <summary>
        /// Gets the default <see cref="DataSet"/>.
        /// </summary>
        internal static DataSet DefaultDataSet
        {
            get
            {
                // Tells apart the two ways of having no default: no config loaded at all, or a
                // loaded config whose Default attribute names no loaded set.
                if (m_Default == null)
                {
                    if (m_DataSets == null)
                        throw new RepositoryLoadException("Valid repository.config could not be loaded.");
                    throw new RepositoryLoadException("No default data set specified.");
                }
                return m_Default;
            }
        }

        /// <summary>
        /// Gets all <see cref="DataSet"/>s which are currently loaded
        /// </summary>
        internal static List<DataSet> AllDataSets
        {
            // Hands out a new list, so callers can add or remove items without touching the
            // registry.
            get { return new List<DataSet>(m_DataSets.Values); }
        }

        internal static List<string> DataSetNames
        {
            get { return new List<string>(m_DataSets.Keys); }
        }

        /// <summary>
        /// Gets a loaded <see cref="DataSet"/> by name.
        /// </summary>
        /// <param name="name">The <see cref="DataSet"/> to locate.</param>
        /// <returns>A <see cref="DataSet"/></returns>
        internal static DataSet GetDataSet(string name)
        {
            if (m_DataSets == null)
                throw new RepositoryLoadException("No repository.config found on server");

            DataSet result;
            // The name is lower-cased before lookup, so "Roads" and "roads" find the same entry; a
            // null name throws here.
            if (m_DataSets.TryGetValue(name.ToLower(), out result))
                return result;
            throw new RepositoryLoadException("No such data set: " + name);
        }

        internal static void LoadConfig(string configPath)
        {
            // A missing file throws before any state changes, so the sets loaded earlier stay in
            // use.
            if (!File.Exists(configPath))
                throw new Exception("repository.config not found");

            XmlDocument document = new XmlDocument();
            document.Load(configPath);
            XmlElement root = (XmlElement) document.SelectSingleNode("/DataSets");
            // The config's own directory is passed as the base for the paths the loader resolves;
            // the new table replaces the old one in a single reference assignment.
            m_DataSets = new RepositoryLoader().LoadRepository(root, Path.GetDirectoryName(configPath));
            // The Default attribute is lower-cased to match the lookup rule; an unknown name
            // leaves the default null rather than keeping the previous one.
            if (m_DataSets.ContainsKey(root.GetAttribute("Default").ToLower()))
                m_Default = m_DataSets[root.GetAttribute("Default").ToLower()];
            else
                m_Default = null;
        }

        /// <summary>
        /// Never throws: any failure is logged with the path and reported as false.
        /// </summary>
        internal static bool TryLoadConfig(string configPath)
        {
            try
            {
                LoadConfig(configPath);
                return true;
            }
            catch (Exception ex)
            {
                GeoStreamSettings.GeoStreamLog.LogException(ex, "Failed to load data sets from {0}", configPath);
                return false;
            }
        }

        /// <summary>
        /// Null or empty names are skipped, but an unknown name throws from GetDataSet, so one bad
        /// entry fails the whole call.
        /// </summary>
        internal static DataSet[] GetDataSets(string[] names)
        {
            List<DataSet> output = new List<DataSet>();

            foreach (string name in names)
            {
                if (string.IsNullOrEmpty(name))
                    continue;

                DataSet test = GetDataSet(name);
                if (test != null)
                    output.Add(test);
            }

            return output.ToArray();
        }

        internal static void SetCurrentRepository(string[] names)
        {
            SetCurrentRepository(GetDataSets(names));
        }

        /// <summary>
        /// Each set's repository is cast to LocalRepository, so any other repository type becomes a
        /// null entry in the array.
        /// </summary>
        internal static void SetCurrentRepository(DataSet[] dataSets)
        {
            LocalRepository[] repositories = new LocalRepository[dataSets.Length];
            for (int i = 0; i < dataSets.Length; i++)
                repositories[i] = dataSets[i].Repository as LocalRepository;

            MultiRepository multi = new MultiRepository(repositories);
            multi.ForceUseOfStringBTrees = GeoStreamSettings.ForceStringBTreesIndexes;
            // Installs the combined repository for the calling thread only, so each thread must
            // call this before it queries.
            Repository.CurrentThreadRepository = multi;
        }
    }
}

namespace Zennetia.GeoBase.GeoStream.Server
{
    #region DataSets

    /// <summary>
    /// Represents a single GeoBase repository file.
    /// </summary>
    [JSONSerializable]
    internal class SingleDataSet : CachedDataSet
    {
        /// <summary>
        /// A path whose directory part is listed and whose file-name part is used as the search
        /// pattern.
        /// </summary>
        private string m_fileGlob;

        private SingleDataSet()
        {
        }

        internal SingleDataSet(string name, string fileGlob) : base(name)
        {
            m_fileGlob = fileGlob;
        }

        protected LocalRepository CreateRepositoryFromFileName(string fileName)
        {
            // The extension test is exact and case-sensitive, so "x.GBFS" is rejected with a load
            // exception.
            if (Path.GetExtension(fileName) == ".gbfs")
                return new SimpleRepository(fileName);
            throw new RepositoryLoadException("The filename " + fileName +
                                              " does not contain a valid geobase repository file " + "extension.");
        }

        /// <summary>
        /// Creates the appropriate type of repository.
        /// </summary>
        protected internal override Repository CreateRepository()
        {
            // No path configured gives an empty MultiRepository instead of an error.
            if (string.IsNullOrEmpty(m_fileGlob))
                return new MultiRepository(new LocalRepository[0]);

            // For example "data/roads*.gbfs" searches the directory "data" with the pattern
            // "roads*.gbfs".
            DirectoryInfo dirInfo = new DirectoryInfo(Path.GetDirectoryName(m_fileGlob));
            FileInfo[] files = dirInfo.GetFiles(Path.GetFileName(m_fileGlob));
            var repositories = new List<LocalRepository>();
            foreach (FileInfo file in files)
                repositories.Add(CreateRepositoryFromFileName(file.FullName));

            // One match is returned unwrapped; zero or several matches go into a MultiRepository.
            if (repositories.Count == 1)
                return repositories[0];
            return new MultiRepository(repositories.ToArray());
        }
    }

    #endregion
}

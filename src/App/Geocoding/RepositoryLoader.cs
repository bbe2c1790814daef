/*
 * Loads a geocoding repository from an XML element into a dictionary of data sets keyed by
 * lower-cased name. Top-level DataSet or DataSource children become entries keyed by their own
 * name. Each DataFolder becomes a DataFolder entry holding its own data sets plus those it reaches
 * through DataSetReference elements. LoadRepository runs the steps in a fixed order: read,
 * validate references, expand folder-to-folder references, then build the result. The basePath
 * field set at its start is read later when file data sets resolve their paths, so the other
 * readers see an empty base unless LoadRepository has run first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using App.Geocoding;
using Zennetia.GeoBase;
using Zennetia.GeoBase.Exceptions;
using Zennetia.GeoBase.GeoStream;
using Zennetia.GeoBase.GeoStream.Server;

namespace App.Geocoding
{
    class RepositoryLoader
    {
        /// <summary>
        /// Not read by the shown code; ReadPluginDataSet uses a literal 1 for the local default.
        /// </summary>
        const int DefaultLocalCheckTimeSpan = 1;
        const int DefaultServerCheckTimeSpan = 15;

        /// <summary>
        /// Root directory for relative file paths; only LoadRepository assigns it, and
        /// ReadFileDataSet reads it.
        /// </summary>
        string basePath = string.Empty;

        public RepositoryLoader()
        {
        }

        public Dictionary<string, DataSet> LoadRepository(XmlElement repositoryElement, string rootPath)
        {
            basePath = rootPath;

            // Top-level sets get an empty prefix, so their keys are their bare names, which is
            // what DataSetReference names are matched against.
            Dictionary<string, DataSet> dataSets = ReadDataSets(repositoryElement.SelectNodes("DataSet|DataSource"), string.Empty);

            Dictionary<string, Set<DataSetEntry>> folderMapping;
            Dictionary<string, DataSet> dataSetsInFolders;

            ReadDataFolders(repositoryElement.SelectNodes("DataFolder"), out folderMapping, out dataSetsInFolders);

            // Must run before expansion, because ResolveFolderReferences and BuildResult index the
            // dictionaries directly and would fail on a name that does not exist.
            ValidateReferences(folderMapping, dataSets);

            ResolveFolderReferences(folderMapping);

            return BuildResult(folderMapping, dataSetsInFolders, dataSets);
        }

        /// <summary>
        /// Folder-local sets are stored under "folder/name" keys in dataSetsInFolders, and each
        /// folder's entry set records those keys as Local and its DataSetReference names as
        /// Reference. A folder named "US" holding a set "streets" yields folder key "us" and set
        /// key "us/streets".
        /// </summary>
        internal void ReadDataFolders(XmlNodeList folderNodes, out Dictionary<string, Set<DataSetEntry>> folderMapping, out Dictionary<string, DataSet> dataSetsInFolders)
        {
            folderMapping = new Dictionary<string, Set<DataSetEntry>>();
            dataSetsInFolders = new Dictionary<string, DataSet>();
            foreach (XmlElement folder in folderNodes)
            {
                string folderName = GetRequiredName(folder);
                if (folderMapping.ContainsKey(folderName))
                {
                    throw new RepositoryLoadException("Multiple DataFolders named " + folderName + " found.");
                }

                Set<DataSetEntry> dataSets = new Set<DataSetEntry>();
                foreach (KeyValuePair<string, DataSet> dataSet in ReadDataSets(folder.SelectNodes("DataSet|DataSource"), folderName))
                {
                    dataSets.Add(new DataSetEntry(dataSet.Key, DataSetEntry.DataSetEntryKind.Local));
                    dataSetsInFolders.Add(dataSet.Key, dataSet.Value);
                }

                foreach (XmlElement refNode in folder.SelectNodes("DataSetReference"))
                {
                    string name = GetRequiredName(refNode);
                    dataSets.Add(new DataSetEntry(name, DataSetEntry.DataSetEntryKind.Reference));
                }

                folderMapping.Add(folderName, dataSets);
            }
        }

        /// <summary>
        /// A node yielding null throws here. For plugin nodes this includes any exception
        /// ReadPluginDataSet caught and logged. Duplicate keys within one level are rejected.
        /// </summary>
        internal Dictionary<string, DataSet> ReadDataSets(XmlNodeList nodes, string prefix)
        {
            Dictionary<string, DataSet> dataSets = new Dictionary<string, DataSet>();
            foreach (XmlElement element in nodes)
            {
                DataSet set = element.LocalName == "DataSet" ? ReadFileDataSet(element) : ReadPluginDataSet(element);
                if (set == null)
                {
                    throw new RepositoryLoadException("A " + element.LocalName + " node could not be loaded.");
                }

                string key = CombineName(prefix, set.Name);
                if (dataSets.ContainsKey(key))
                {
                    throw new RepositoryLoadException("More than one data set named " + set.Name + " exists at the same level.");
                }

                dataSets.Add(key, set);
            }

            return dataSets;
        }

        string GetRequiredName(XmlElement element)
        {
            // Lower-casing makes folder and reference names match regardless of case in the XML.
            string result = element.GetAttribute("Name").ToLower();
            if (string.IsNullOrEmpty(result))
            {
                throw new RepositoryLoadException("A " + element.LocalName + " node has missing or empty Name attribute.");
            }

            return result;
        }

        string CombineName(string prefix, string name)
        {
            return string.IsNullOrEmpty(prefix) ? name : string.Format("{0}/{1}", prefix, name);
        }

        /// <summary>
        /// A folder may not share a name with a top-level set, since both end up as keys of one
        /// result dictionary. A Reference entry must name either a top-level set or another folder.
        /// </summary>
        internal void ValidateReferences(Dictionary<string, Set<DataSetEntry>> folderMapping, Dictionary<string, DataSet> dataSets)
        {
            foreach (string key in folderMapping.Keys)
            {
                if (dataSets.ContainsKey(key))
                {
                    throw new RepositoryLoadException("More than one data set named " + key + " exists at the same level.");
                }

                foreach (DataSetEntry dataSetReference in folderMapping[key])
                {
                    bool isValidReference = dataSetReference.Type == DataSetEntry.DataSetEntryKind.Reference && (dataSets.ContainsKey(dataSetReference.Name) || folderMapping.ContainsKey(dataSetReference.Name));
                    bool isLocalDataSet = dataSetReference.Type == DataSetEntry.DataSetEntryKind.Local;
                    if (!isValidReference && !isLocalDataSet)
                    {
                        throw new RepositoryLoadException("Invalid reference to data set " + dataSetReference.Name + " in folder " + key);
                    }
                }
            }
        }

        internal void ResolveFolderReferences(Dictionary<string, Set<DataSetEntry>> folderMapping)
        {
            // The keys are copied into an array first because ExpandFolder changes the mapping's
            // values while this loop runs.
            string[] folderNames = new string[folderMapping.Keys.Count];
            folderMapping.Keys.CopyTo(folderNames, 0);
            foreach (string folderName in folderNames)
            {
                ExpandFolder(folderName, folderMapping);
            }
        }

        void ExpandFolder(string folderName, Dictionary<string, Set<DataSetEntry>> folderMapping)
        {
            ExpandFolder(folderName, folderMapping, new Set<string>());
        }

        /// <summary>
        /// Depth-first expansion. The visited set is shared along one recursion path, so a folder
        /// seen twice on that path is a cycle. A folder leaves the set when its expansion ends, so
        /// separate paths to the same folder are accepted.
        /// </summary>
        void ExpandFolder(string folderName, Dictionary<string, Set<DataSetEntry>> folderMapping, Set<string> visited)
        {
            if (visited.Contains(folderName))
            {
                throw new RepositoryLoadException("Recursive reference found in " + folderName);
            }

            visited.Add(folderName);

            // The loop walks a copy because the live set is changed inside it. The referenced
            // folder is expanded first, so its contents are already flattened when they are merged
            // in. If folder "a" references folder "b", and "b" holds Local "b/x" and a Reference
            // to top-level "y", then "a" ends with "b/x" and "y" in place of its reference to "b".
            Set<DataSetEntry> entries = new Set<DataSetEntry>(folderMapping[folderName]);
            foreach (DataSetEntry entry in entries)
            {
                if (entry.Type == DataSetEntry.DataSetEntryKind.Reference && folderMapping.ContainsKey(entry.Name))
                {
                    folderMapping[folderName].Remove(entry);
                    ExpandFolder(entry.Name, folderMapping, visited);
                    folderMapping[folderName].AddRange(folderMapping[entry.Name]);
                }
            }

            visited.Remove(folderName);
        }

        /// <summary>
        /// After expansion, every remaining Reference entry names a top-level set and every Local
        /// entry names a folder-local key. That is why the lookups into dataSets and
        /// dataSetsInFolders find their keys. Folder entries are added to a copy of the top-level
        /// dictionary.
        /// </summary>
        Dictionary<string, DataSet> BuildResult(Dictionary<string, Set<DataSetEntry>> folderMapping, Dictionary<string, DataSet> dataSetsInFolders, Dictionary<string, DataSet> dataSets)
        {
            Dictionary<string, DataSet> result = new Dictionary<string, DataSet>(dataSets);

            foreach (string folderName in folderMapping.Keys)
            {
                List<DataSet> folderDataSets = new List<DataSet>();
                foreach (DataSetEntry entry in folderMapping[folderName])
                {
                    if (entry.Type == DataSetEntry.DataSetEntryKind.Reference)
                    {
                        folderDataSets.Add(dataSets[entry.Name]);
                    }
                    else
                    {
                        folderDataSets.Add(dataSetsInFolders[entry.Name]);
                    }
                }

                result[folderName] = new DataFolder(folderName, folderDataSets);
            }

            return result;
        }

        /// <summary>
        /// Any exception here, including a missing required attribute or a non-numeric time span,
        /// is logged and turned into null, which ReadDataSets reports as a load failure. The plugin
        /// is looked up as "&lt;Type&gt;.dll" in GeoStreamSettings.BinDirectory.
        /// </summary>
        internal DataSet ReadPluginDataSet(XmlElement element)
        {
            try
            {
                string name = GetRequiredAttribute(element, "Type");
                string path = GetRequiredAttribute(element, "Path");
                string s3Bucket = GetRequiredAttribute(element, "S3Bucket");
                string accessKeyId = element.GetAttribute("AccessKey");
                string secretAccessKey = element.GetAttribute("SecretAccessKey");
                string localCheckTimeSpanString = element.GetAttribute("LocalCheckTimeSpan");
                int local = string.IsNullOrEmpty(localCheckTimeSpanString) ? 1 : int.Parse(localCheckTimeSpanString);
                string serverCheckTimeSpanString = element.GetAttribute("ServerCheckTimeSpan");
                int server = string.IsNullOrEmpty(serverCheckTimeSpanString) ? DefaultServerCheckTimeSpan : int.Parse(serverCheckTimeSpanString);
                string formattedDataFileName = string.Format("{0}/{1}.dll", GeoStreamSettings.BinDirectory, name);

                // Order matters here because these values go to TryLoadPlugin as a positional
                // array.
                List<object> constructorSettings = new List<object>
				{
					path,
					local,
					server,
					s3Bucket,
					accessKeyId,
					secretAccessKey,
					GeoStreamSettings.GeoStreamLog
				};

                Dictionary<string, string> extraOptions = GetExtraOptions(element);
                if (extraOptions.Count > 0)
                {
                    // The options dictionary is appended only when non-empty, so the array has
                    // seven items or eight.
                    constructorSettings.Add(extraOptions);
                }

                DataSet result = null;
                // result stays null unless the callback is invoked, which again leads ReadDataSets
                // to throw.
                GeoStreamSettings.TryLoadPlugin<DataSet>(formattedDataFileName, loaded => result = loaded, constructorSettings.ToArray());

                return result;
            }
            catch (Exception ex)
            {
                GeoStreamSettings.GeoStreamLog.LogException(ex);

                return null;
            }
        }

        /// <summary>
        /// Collects every attribute whose name is not one of the standard ones, passing
        /// plugin-specific settings through by name and value.
        /// </summary>
        private Dictionary<string, string> GetExtraOptions(XmlElement element)
        {
            Dictionary<string, string> result = new Dictionary<string, string>();
            Set<string> standardAttributes = new Set<string>
			{
				"Name",
				"Type",
				"Path",
				"S3Bucket",
				"AccessKey",
				"SecretAccessKey",
				"LocalCheckTimeSpan",
				"ServerCheckTimeSpan"
			};
            foreach (XmlAttribute attribute in element.Attributes)
            {
                if (!standardAttributes.Contains(attribute.Name))
                {
                    result.Add(attribute.Name, attribute.Value);
                }
            }

            return result;
        }

        /// <summary>
        /// The directory is found from the parent element's Path chain, not the DataSet's own, and
        /// is then joined with basePath. A set with DataServerFiles children becomes a
        /// DataServerDataSet; otherwise it becomes a SingleDataSet pointing at the file.
        /// </summary>
        internal DataSet ReadFileDataSet(XmlElement element)
        {
            string fileName = element.GetAttribute("FileName");
            XmlNodeList serverFileNodes = element.SelectNodes("DataServerFiles");
            ValidateFileSettings(fileName, serverFileNodes);
            string name = GetDataSetName(element, fileName);
            string path = Path.Combine(basePath, ResolvePath(element.ParentNode as XmlElement));
            return serverFileNodes != null && serverFileNodes.Count > 0 ? ReadDataServerDataSet(serverFileNodes, name) : new SingleDataSet(name, Path.Combine(path, fileName));
        }

        /// <summary>
        /// Exactly one of FileName and DataServerFiles must be present; both or neither throws.
        /// </summary>
        void ValidateFileSettings(string fileName, XmlNodeList serverFileNodes)
        {
            if (serverFileNodes != null && serverFileNodes.Count > 0 && !string.IsNullOrEmpty(fileName))
            {
                throw new RepositoryLoadException("Cannot set both FileName and DataServerFiles on a DataSet");
            }

            if ((serverFileNodes == null || serverFileNodes.Count == 0) && string.IsNullOrEmpty(fileName))
            {
                throw new RepositoryLoadException("Must set either FileName or DataServerFiles on a DataSet");
            }
        }

        string GetDataSetName(XmlElement element, string fileName)
        {
            string result = element.GetAttribute("Name");
            if (string.IsNullOrEmpty(result))
            {
                // Falls back to the file name without extension, so FileName="roads.dat" gives the
                // name "roads".
                result = Path.GetFileNameWithoutExtension(fileName);
            }

            result = result.ToLower();

            return result;
        }

        /// <summary>
        /// Builds a directory by joining Path attributes from the outermost element inward,
        /// stopping early at any element whose Path is rooted. The repository element's parent is
        /// the document rather than an element, so recursion ends there. An element without Path
        /// contributes an empty segment and leaves its parent's path unchanged. Repository
        /// Path="data" with folder Path="us" resolves to "data/us".
        /// </summary>
        internal string ResolvePath(XmlElement element)
        {
            XmlElement parent = element.ParentNode as XmlElement;
            if (parent != null && !Path.IsPathRooted(element.GetAttribute("Path")))
            {
                string parentPath = ResolvePath(element.ParentNode as XmlElement);
                return Path.Combine(parentPath, element.GetAttribute("Path"));
            }

            return element.GetAttribute("Path");
        }

        DataServerDataSet ReadDataServerDataSet(XmlNodeList serverFileNodes, string name)
        {
            DataServerDataSet dataSet = new DataServerDataSet(name);
            foreach (XmlElement element in serverFileNodes)
            {
                ReadDataServerFile(dataSet, element);
            }

            return dataSet;
        }

        void ReadDataServerFile(DataServerDataSet dataSet, XmlElement element)
        {
            // A missing Vendor stays null and is passed through as such to AddCountry and
            // SetGlobal.
            string vendor = element.HasAttribute("Vendor") ? element.GetAttribute("Vendor") : null;
            if (element.HasAttribute("Countries"))
            {
                AddCountries(dataSet, element, vendor);
            }

            // Countries and Global are independent, so one element can add countries and also mark
            // the vendor global; "True" and "TRUE" also count.
            if (element.HasAttribute("Global") && element.GetAttribute("Global").ToLower() == "true")
            {
                dataSet.SetGlobal(vendor);
            }
        }

        void AddCountries(DataServerDataSet dataSet, XmlElement element, string vendor)
        {
            string countries = element.GetAttribute("Countries");
            // Each comma-separated part is parsed on its own, and an unknown name stops the whole
            // load.
            foreach (string countryName in countries.Split(','))
            {
                Country country = ParseCountry(countryName);
                dataSet.AddCountry(vendor, country);
            }
        }

        Country ParseCountry(string countryName)
        {
            try
            {
                // Enum.Parse is case-sensitive here, so names must match the Country members
                // exactly.
                return (Country)Enum.Parse(typeof(Country), countryName);
            }
            catch (ArgumentException)
            {
                throw new RepositoryLoadException("Could not parse country " + countryName);
            }
        }

        string GetRequiredAttribute(XmlElement element, string attributeName)
        {
            if (element.HasAttribute(attributeName))
            {
                return element.GetAttribute(attributeName);
            }

            // Throws ArgumentException instead of RepositoryLoadException. ReadPluginDataSet
            // catches it, logs it and returns null.
            throw new ArgumentException(string.Format("Missing attribute {0}", attributeName));
        }
    }
}

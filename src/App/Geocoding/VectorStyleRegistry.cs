using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using static Zennetia.GeoBase.GeoStream.GeoStreamSettings;
using Zennetia.GeoBase.GeoStream.Server.Config;
using Zennetia.GeoBase.Mapping.VectorStyles;

namespace App.Geocoding
{
    /// <summary>
    /// The structure that stores the definitions from vector styles in vector
    /// style folders for lookup from predetermined names.
    /// </summary>
    internal class VectorStyleRegistry
    {
        private static Dictionary<string, VectorStyle> _styles = new Dictionary<string, VectorStyle>();
        private static Dictionary<string, VectorStyleVersion[]> _styleVersionDictionary;
        private static readonly object _lock = new object();

        /// <summary>
        /// Gets the sprite directory, located here for convenience.
        /// </summary>
        public static string SpriteDirectory { get; private set; }
        public static string Default { get; private set; }

        /// <summary>
        /// Builds a dictionary of strings -> int[] of the exposed style name
        /// and versions available. A new dictionary is created on every call.
        /// </summary>
        [Obsolete]
        public static Dictionary<string, int[]> VersionNumbersByStyle
        {
            get
            {
                // Add throws on a duplicate name, which cannot occur because _styles is keyed by
                // the same Name.
                Dictionary<string, int[]> dictionary = new Dictionary<string, int[]>();
                foreach (VectorStyle style in _styles.Values)
                    dictionary.Add(style.Name, style.Versions);
                return dictionary;
            }            
        }

        /// <summary>
        /// This stores a cache in a dictionary of strings -> VectorStyleVersion[] of the 
        /// exposed style name and versions available. The dictionary is generated
        /// once, on first access.
        /// </summary>
        public static Dictionary<string, VectorStyleVersion[]> VersionsByStyle
        {
            get
            {
                lock (_lock)
                {
                    // Built once from whatever _styles holds at first access; a later
                    // InitializeStyles that replaces _styles does not rebuild this cache.
                    if (_styleVersionDictionary == null)
                    {
                        _styleVersionDictionary = new Dictionary<string, VectorStyleVersion[]>();
                        foreach (VectorStyle style in _styles.Values)
                            _styleVersionDictionary.Add(style.Name, style.VersionsV2);
                    }
                    return _styleVersionDictionary;
                }
            }
        }

        /// <summary>
        /// This returns styles that can be supplemented.
        /// </summary>
        public static Dictionary<string, Dictionary<string, VectorStyleVersion[]>> Supplements
        {
            get
            {
                return VectorSupplementLoader.SupplementVersions;
            }
        }

        static VectorStyleRegistry()
        {
            try
            {
                // An empty or missing VectorStyleDirectory setting skips style loading entirely,
                // leaving _styles empty and Default null, so every style lookup fails rather than
                // the type failing to initialize.
                string styleDir = GetDirectoryAppSetting("VectorStyleDirectory");
                if (!string.IsNullOrEmpty(styleDir))
                {
                    string defaultStyle = ConfigurationManager.AppSettings["DefaultVectorStyle"];
                    InitializeStyles(styleDir, defaultStyle);
                }
                SpriteDirectory = GetDirectoryAppSetting("VectorSpriteDirectory");
            }
            catch (Exception e)
            {
                GeoStreamLog.LogException(e, "Failed to load vector definitions");
            }
        }


        /// <summary>
        /// This is the entry point; this is where we find the styles. 
        /// </summary>
        /// <exception cref="StyleLoadException">An error occurred while
        /// attempting to load the styles.</exception>
        internal static void InitializeStyles(string styleDirectory,
            string defaultStyle)
        {
            if(string.IsNullOrEmpty(defaultStyle))
                throw new VectorStyleLoadException("A vector style directory was set without a default style.");
            
            
            // Styles are built into a new dictionary and only published once the default is known
            // to exist, so a failed load leaves the previous _styles and Default in place.
            Dictionary<string, VectorStyle> dictionary = GetSubdirectoryStyles(styleDirectory);
            // The default must be among the loaded styles because TryGetSupplementVersion falls
            // back to it.
            if (dictionary.ContainsKey(defaultStyle))
            {
                _styles = dictionary;
                Default = defaultStyle;                
            }
            else
            {
                throw new VectorStyleLoadException("The default vector style does not exist, or contains no versions which could be parsed.");
            }
        }

        /// <summary>
        /// This reads all of the folders in a single style directory.
        /// </summary>
        /// <param name="styleDirectory"></param>
        /// <returns></returns>
        private static Dictionary<string, VectorStyle>  GetSubdirectoryStyles(string styleDirectory)
        {
            string[] subdirectories = Directory.GetDirectories(styleDirectory);

            Dictionary<string,VectorStyle> dictionary = new Dictionary<string, VectorStyle>();

            foreach (string directory in subdirectories)
            {
                VectorStyle style = LoadStyle(directory, Path.GetFileName(directory));
                // A folder whose files all failed to parse is left out, so an unusable style reads
                // as not found rather than as having no versions.
                if (style.Versions.Length == 0)
                {
                    GeoStreamLog.Warn("No versions of style {0} could be parsed.", style.Name);
                }
                else
                {
                    // The key is the folder name, which is unique within one directory.
                    dictionary[style.Name] = style;
                }
            }

            return dictionary;
        }


        /// <summary>
        /// This collects all of the styles of a directory into a style object.
        /// </summary>
        /// <param name="directory">The directory to grab files from.</param>
        /// <param name="styleName">The name of the directory.</param>
        /// <returns></returns>
        internal static VectorStyle LoadStyle(string directory, 
            string styleName)
        {
            VectorStyle style = new VectorStyle()
            {
                Name = styleName,
            };
            
            // Each file is one candidate version; a file that fails to load is logged and skipped
            // so that one bad file does not drop the whole style.
            foreach (string file in Directory.GetFiles(directory))
            {
                    try
                    {
                        style.AddStyleFile(file);
                    }
                    catch (Exception e)
                    {
                        GeoStreamLog.LogException(e, "Could not load version of style {0} from {1}",
                            styleName, file);
                    }
            }

             
            return style;
        }


        /// <summary>
        /// Get the directory from the configuration.
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        private static string GetDirectoryAppSetting(string path)
        {
            string folder = ConfigurationManager.AppSettings[path];
            if (string.IsNullOrEmpty(folder))
                return string.Empty;
            
            // Relative paths are resolved against the folder of the application's configuration
            // file, not the process working directory. For example, "Styles" with the config at
            // C:\App\web.config becomes C:\App\Styles.
            if (!Path.IsPathRooted(folder))
            {
                folder = Path.Combine(
                    Path.GetDirectoryName(
                    AppDomain.CurrentDomain.SetupInformation.ConfigurationFile), folder);
            }

            // A setting that names a missing folder is treated as a configuration error, while an
            // unset value returns an empty string and is ignored by the caller.
            if (!Directory.Exists(folder))
                throw new VectorStyleLoadException(string.Format("{0} set to non-existent directory {1}", path, folder));

            return folder;
        }

        /// <summary>
        /// Gets a version for the given styleName that meets the given minimum version.
        /// </summary>
        /// <param name="styleName">The name of the style.</param>
        /// <param name="mapMin">The minimum version required.</param>
        /// <param name="style">The resulting style.</param>
        /// <param name="error">An error message.</param>
        /// <returns>Whether or not the selection was successful.</returns>
        public static bool TryGetStyleVersion(string styleName, VectorStyleVersion mapMin, out ResolvedStyle style, out string error)
        {
            VectorStyle foundStyle;

            // _styles is keyed with the default comparer, so names are matched case-sensitively. A
            // null styleName makes TryGetValue throw ArgumentNullException.
            if (!_styles.TryGetValue(styleName, out foundStyle))
            {
                style = null;
                error = string.Format("No style {0} could be found", styleName);
                return false;
            }

            if (!foundStyle.TryGetVersion(mapMin, out style))
            {
                style = null;
                error = string.Format("No version of style {0} exists which meets the given requirements", styleName);
                return false;
            }
           
            error = string.Empty;
            return true;
        }

        public static bool TryGetStyleVersion(string styleName, int MajorDeviceVersion, int MinorDeviceVersion, out ResolvedStyle style, out string error)
        {
            VectorStyle foundStyle;

            if (!_styles.TryGetValue(styleName, out foundStyle))
            {
                error = string.Format("No style {0} could be found", styleName);
                style = null;
                return false;
            }

            // This overload selects by device version rather than by a minimum style version.
            if (!foundStyle.TryGetVersionForDevice(MajorDeviceVersion, MinorDeviceVersion, out style))
            {
                error = string.Format("No version of style {0} exists which meets the given requirements", styleName);
                return false;
            }

            error = string.Empty;
            return true;
        }

        /// <summary>
        /// Gets a version of the given supplement for the given style, falling back to the default style.
        /// </summary>
        /// <param name="name">The name of the supplement.</param>
        /// <param name="style">The name of the style the supplement was created for.</param>
        /// <param name="mapMin">The minimum version required.</param>
        /// <param name="supplement">The supplement</param>
        /// <param name="error">An error message.</param>
        /// <returns>Whether or not the selection was successful.</returns>
        public static bool TryGetSupplementVersion(string name, string style, VectorStyleVersion mapMin, out Supplement supplement, out string error)
        {
            SupplementCollection foundSupplements;

            if (!VectorSupplementLoader.Supplements.TryGetValue(name, out foundSupplements))
            {
                supplement = null;
                error = string.Format("No supplement {0} could be found", name);
                return false;
            }

            // The style-specific supplement is tried first and the default style is used only when
            // it has no suitable version. The second call's out value overwrites the first, so a
            // failure leaves whatever the last attempt produced.
            if (!foundSupplements.TryGetSupplementVersion(style, mapMin, out supplement) &&
                !foundSupplements.TryGetSupplementVersion(Default, mapMin, out supplement))
            {
                error = string.Format("No version of supplement {0} exists which meets the given requirements", name);
                return false;
            }
            
            error = string.Empty;
            return true;
        }
    }
}

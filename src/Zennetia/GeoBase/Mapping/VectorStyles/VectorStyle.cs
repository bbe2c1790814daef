using System.Collections.Generic;
using System.IO;
using Zennetia.GeoBase.Nii.JSON;

namespace Zennetia.GeoBase.Mapping.VectorStyles
{
    /// <summary>
    /// The versions of one style: one file per version in the style's folder, named by the version
    /// ("1.2.0.json").
    /// </summary>
    internal class VectorStyle
    {
        private readonly List<ResolvedStyle> versions = new List<ResolvedStyle>();

        public string Name { get; set; }

        /// <summary>
        /// The distinct major versions, in order.
        /// </summary>
        public int[] Versions
        {
            get
            {
                var majors = new List<int>();
                foreach (VectorStyleVersion version in VersionsV2)
                {
                    if (!majors.Contains(version.Major))
                        majors.Add(version.Major);
                }
                return majors.ToArray();
            }
        }

        public VectorStyleVersion[] VersionsV2
        {
            get
            {
                VectorStyleVersion[] result = versions.ConvertAll(v => v.Version).ToArray();
                System.Array.Sort(result);
                return result;
            }
        }

        /// <summary>
        /// Reads one version from its file; the file name without extension is the version.
        /// </summary>
        public void AddStyleFile(string file)
        {
            VectorStyleVersion version;
            if (!VectorStyleVersion.TryParse(Path.GetFileNameWithoutExtension(file), out version))
                throw new VectorStyleLoadException(string.Format("The name of style file {0} is not a version", file));
            if (versions.Exists(v => v.Version.Equals(version)))
                throw new VectorStyleLoadException(string.Format("Version {0} of style {1} is given twice", version, Name));
            versions.Add(new ResolvedStyle(Name, version, new JSONObject(File.ReadAllText(file))));
        }

        /// <summary>
        /// The newest version that meets mapMin (same major version, not older).
        /// </summary>
        public bool TryGetVersion(VectorStyleVersion mapMin, out ResolvedStyle style)
        {
            return TryGetNewest(v => v.Meets(mapMin), out style);
        }

        /// <summary>
        /// The newest version whose major version lies from minMajor to maxMajor.
        /// </summary>
        public bool TryGetVersionForDevice(int minMajor, int maxMajor, out ResolvedStyle style)
        {
            return TryGetNewest(v => v.Major >= minMajor && v.Major <= maxMajor, out style);
        }

        private bool TryGetNewest(System.Predicate<VectorStyleVersion> fits, out ResolvedStyle style)
        {
            style = null;
            foreach (ResolvedStyle candidate in versions)
            {
                if (fits(candidate.Version) && (style == null || candidate.Version.CompareTo(style.Version) > 0))
                    style = candidate;
            }
            return style != null;
        }
    }
}

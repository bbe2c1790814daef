using System;
using Zennetia.GeoBase.Internal;

namespace Zennetia.GeoBase.Mapping.VectorStyles
{
    /// <summary>
    /// A style or supplement version "major.minor.revision" (spec, feature, revision).
    /// </summary>
    [JSONSerializable]
    public class VectorStyleVersion : IComparable<VectorStyleVersion>
    {
        public VectorStyleVersion()
        {
        }

        public VectorStyleVersion(int major, int minor, int revision)
        {
            Major = major;
            Minor = minor;
            Revision = revision;
        }

        [Serialize]
        public int Major { get; set; }

        [Serialize]
        public int Minor { get; set; }

        [Serialize]
        public int Revision { get; set; }

        /// <summary>
        /// Reads "a.b.c" of three non-negative numbers; anything else gives false.
        /// </summary>
        public static bool TryParse(string text, out VectorStyleVersion version)
        {
            version = null;
            if (string.IsNullOrEmpty(text))
                return false;
            string[] parts = text.Split('.');
            int major, minor, revision;
            if (parts.Length != 3 || !int.TryParse(parts[0], out major) || !int.TryParse(parts[1], out minor)
                || !int.TryParse(parts[2], out revision) || major < 0 || minor < 0 || revision < 0)
                return false;
            version = new VectorStyleVersion(major, minor, revision);
            return true;
        }

        /// <summary>
        /// True when this version can stand for the required one: the same major version and not older.
        /// </summary>
        public bool Meets(VectorStyleVersion required)
        {
            return Major == required.Major && CompareTo(required) >= 0;
        }

        public int CompareTo(VectorStyleVersion other)
        {
            if (Major != other.Major)
                return Major.CompareTo(other.Major);
            return Minor != other.Minor ? Minor.CompareTo(other.Minor) : Revision.CompareTo(other.Revision);
        }

        public override bool Equals(object obj)
        {
            var other = obj as VectorStyleVersion;
            return other != null && CompareTo(other) == 0;
        }

        public override int GetHashCode()
        {
            return (Major * 397 ^ Minor) * 397 ^ Revision;
        }

        public override string ToString()
        {
            return string.Format("{0}.{1}.{2}", Major, Minor, Revision);
        }
    }
}

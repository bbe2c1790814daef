using System;

namespace Zennetia.GeoBase.GeoStream.Server
{
    /// <summary>
    /// Represents a custom tag that can be part of the Property Inspector stats
    /// </summary>
    public abstract class StatsTag // IMPORTANT abstract with a protected constructor, so that the set of tags is fixed. Do not remove!
    {
        public readonly string DisplayText;
        public readonly string Id;

        protected StatsTag(string displayText)
        {
            DisplayText = displayText;
            Id = GetCamelCaseTag(displayText);
        }

        public override string ToString()
        {
            return DisplayText;
        }

        public override int GetHashCode()
        {
            // Just in case people implement == indepedantly of GetHashCode:
            return Id.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            var tag = obj as StatsTag;
            return tag != null && tag.GetType() == GetType() && tag.Id == Id;
        }

        public static bool operator ==(StatsTag tag1, StatsTag tag2)
        {
            return (object)tag1 == null ? (object)tag2 == null : tag1.Equals(tag2);
        }

        public static bool operator !=(StatsTag tag1, StatsTag tag2)
        {
            return !(tag1 == tag2);
        }

        public static string GetCamelCaseTag(string tag)
        {
            if (string.IsNullOrEmpty(tag))
            {
                return String.Empty;
            }

            var words = tag.Split(new char[] { }, StringSplitOptions.RemoveEmptyEntries);

            var firstWord = words[0].ToLower();
            for (var j = 1; j < words.Length; ++j)
            {
                firstWord += words[j].Substring(0, 1).ToUpper() + words[j].Substring(1).ToLower();
            }

            return firstWord;
        }
    }
}

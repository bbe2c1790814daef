using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using Zennetia.GeoBase;
using Zennetia.GeoBase.Repositories;

namespace App.Geocoding
{
    /// <summary>
    /// Postcode handling for one country of one repository: parsing and splitting typed postcodes
    /// with the country's postcode regex (groups "prefix" and "suffix"), and centroid and fake-zip
    /// lookups through the native postcode reader.
    /// </summary>
    internal class DefaultProfiles : IDisposable
    {
        /// <summary>Used for countries without a postcode pattern: an alphanumeric first word with a digit (the
        /// lookahead sits inside the prefix group, so the prefix pattern alone takes no plain word).</summary>
        internal static readonly Regex AnyRegex = new Regex(@"^(?<prefix>(?=[0-9a-z]*[0-9])[0-9a-z]+)(?:[ -](?<suffix>[0-9a-z]+))?$",
            RegexOptions.Compiled | RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

        private const int MaxFakeZips = 4096;
        private readonly int fileNo;
        private readonly Country country;
        private readonly Regex postcodeRegex;
        private readonly Regex prefixRegex;
        private IntPtr reader;

        public DefaultProfiles(Country country)
            : this(-1, country)
        {
        }

        /// <summary>fileNo is the repository (data file) handle; -1 takes the current repository.</summary>
        public DefaultProfiles(int fileNo, Country country)
        {
            this.fileNo = fileNo;
            this.country = country;
            postcodeRegex = FindRegex(fileNo, country);
            prefixRegex = BuildPrefixRegex(postcodeRegex);
        }

        ~DefaultProfiles()
        {
            Dispose(false);
        }

        public bool IsPrefixMatchingSupported
        {
            get { return prefixRegex != null && postcodeRegex.GroupNumberFromName("suffix") >= 0; }
        }

        /// <summary>New Zealand postcodes are often typed without their leading zero.</summary>
        public bool IsNZStyledPostCodeOneBreaker
        {
            get { return country == Country.NewZealand; }
        }

        public bool IsValidPostCode(string text)
        {
            return !string.IsNullOrEmpty(text) && postcodeRegex.IsMatch(text.Trim());
        }

        /// <summary>A whole postcode, or its leading part (e.g. the outward code "sw1a").</summary>
        public bool IsValidPostCodePrefix(string text)
        {
            return IsValidPostCode(text) || (!string.IsNullOrEmpty(text) && prefixRegex != null && prefixRegex.IsMatch(text.Trim()));
        }

        /// <summary>Whether the last part of a query can restart the search as a postcode.</summary>
        public bool IsValidPostCodeRestart(string text)
        {
            return IsValidPostCode(text) || (IsPrefixMatchingSupported && IsValidPostCodePrefix(text));
        }

        /// <summary>
        /// Parses data as a postcode: true for a whole postcode (isValid) or its leading part.
        /// </summary>
        public bool TryParsePostcode(string data, Country searchCountry, out string postcodeText, out bool isValid, out string originalText)
        {
            string text = data.Trim();
            originalText = text.ToLower();
            isValid = IsValidPostCode(text);
            if (isValid || IsValidPostCodePrefix(text))
            {
                postcodeText = text;
                return true;
            }
            postcodeText = string.Empty;
            return false;
        }

        /// <summary>Splits a postcode into its locality (prefix) part and the rest.</summary>
        public void SplitPostcode(string postcode, out string locality, out string rest)
        {
            ProcessMask(postcode, out locality, out rest);
        }

        /// <summary>Like SplitPostcode; true when the postcode has a non-empty suffix part.</summary>
        public bool ProcessMask(string postcode, out string prefix, out string suffix)
        {
            string text = (postcode ?? string.Empty).Trim();
            prefix = text;
            suffix = string.Empty;
            Match match = postcodeRegex.Match(text);
            if (match.Success && match.Groups["prefix"].Success)
            {
                prefix = match.Groups["prefix"].Value;
                suffix = match.Groups["suffix"].Success ? match.Groups["suffix"].Value : string.Empty;
            }
            return suffix.Length > 0;
        }

        /// <summary>The centroid of the postcode, or LatLon.Empty when the data does not know it.</summary>
        public LatLon GetPostcodeLocation(string postcode)
        {
            LatLon location = LatLon.Empty;
            if (string.IsNullOrEmpty(postcode) || Reader == IntPtr.Zero)
                return location;
            IntPtr text = StringUtil.ANSIStringToIntPtr(postcode.Trim());
            try
            {
                NativeMethods.GetLocation(Reader, text, ref location);
            }
            finally
            {
                Marshal.FreeHGlobal(text);
            }
            return location;
        }

        public LatLon GetLocation(string postcode)
        {
            return GetPostcodeLocation(postcode);
        }

        public LatLon QueryPostcode(string postcode)
        {
            return GetPostcodeLocation(postcode);
        }

        /// <summary>The fake zips (region ids) of the postcodes starting with prefix.</summary>
        public int[] FindPostcodes(string prefix, Country searchCountry)
        {
            if (string.IsNullOrEmpty(prefix) || Reader == IntPtr.Zero)
                return new int[0];
            IntPtr text = StringUtil.ANSIStringToIntPtr(prefix.Trim());
            IntPtr buffer = Marshal.AllocHGlobal(MaxFakeZips * sizeof(uint));
            try
            {
                uint count = MaxFakeZips;
                NativeMethods.GetFeatureAttribute(Reader, text, buffer, ref count);
                int[] result = new int[Math.Min(count, MaxFakeZips)];
                Marshal.Copy(buffer, result, 0, result.Length);
                return result;
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
                Marshal.FreeHGlobal(text);
            }
        }

        public int[] CityIDsFromPostcode(string postcode)
        {
            return FindPostcodes(postcode, country);
        }

        /// <summary>The postcode as shown to users: upper case, prefix and suffix separated by a space.</summary>
        internal static string GetLocalizedName(uint repositoryId, Country country, string postcode, int streetNumber, string[] names)
        {
            if (postcode == null)
                return null;
            return Format(FindRegex((int)repositoryId, country), postcode);
        }

        internal static string FormatPostcode(uint fileNo, Country country, string postcode, int streetNumber, string[] names)
        {
            return GetLocalizedName(fileNo, country, postcode, streetNumber, names);
        }

        /// <summary>
        /// Completes a stored postcode (e.g. a district "ab12") with the text typed after it, from
        /// the full postcodes on the named streets. completionIndex is the street that gave it.
        /// </summary>
        internal static string CompleteName(uint repositoryId, Country country, string name, string remainder, string[] names,
            out bool isAmbiguous, out int completionIndex)
        {
            isAmbiguous = false;
            completionIndex = -1;
            Regex regex = FindRegex((int)repositoryId, country);
            string typed = Compact(name + remainder);
            string found = null;
            for (int i = 0; names != null && i < names.Length && !isAmbiguous; i++)
            {
                foreach (string postcode in GetPostcodesOnStreet(repositoryId, country, name, names[i]))
                {
                    if (!Compact(postcode).StartsWith(typed, StringComparison.Ordinal))
                        continue;
                    if (found == null)
                    {
                        found = postcode;
                        completionIndex = i;
                    }
                    else if (Compact(found) != Compact(postcode))
                    {
                        isAmbiguous = true;
                        break;
                    }
                }
            }
            return Format(regex, found ?? name);
        }

        private static List<string> GetPostcodesOnStreet(uint repositoryId, Country country, string prefix, string street)
        {
            List<string> postcodes = new List<string>();
            GBMarshalHelper.SendBackPostcodeDelegate collect = delegate(IntPtr postcode) { postcodes.Add(StringUtil.IntPtrToANSIString(postcode)); };
            IntPtr prefixText = StringUtil.ANSIStringToIntPtr(prefix);
            IntPtr streetText = StringUtil.ANSIStringToIntPtr(street);
            try
            {
                NativeMethods.ApplyFilter(prefixText, streetText, (int)repositoryId, (int)country, collect);
            }
            finally
            {
                Marshal.FreeHGlobal(prefixText);
                Marshal.FreeHGlobal(streetText);
                GC.KeepAlive(collect);
            }
            postcodes.RemoveAll(string.IsNullOrEmpty);
            return postcodes;
        }

        private static string Compact(string postcode)
        {
            return postcode.Replace(" ", string.Empty).Replace("-", string.Empty).ToLowerInvariant();
        }

        private static string Format(Regex regex, string postcode)
        {
            string text = postcode.Trim();
            Match match = regex.Match(text);
            if (match.Success && match.Groups["prefix"].Success && match.Groups["suffix"].Success && match.Groups["suffix"].Length > 0)
                text = match.Groups["prefix"].Value + " " + match.Groups["suffix"].Value;
            return text.ToUpperInvariant();
        }

        private static Regex FindRegex(int fileNo, Country country)
        {
            Regex regex = null;
            if (fileNo >= 0)
            {
                regex = SimpleRepository.GetRepository((uint)fileNo).FindPostcodeRegex(country);
            }
            else
            {
                LocalRepository repository = Repository.CurrentThreadRepository as LocalRepository;
                if (repository != null)
                    foreach (SimpleRepository simple in repository.GetRepositoriesForCountry(country))
                        if ((regex = simple.FindPostcodeRegex(country)) != null)
                            break;
            }
            return regex ?? AnyRegex;
        }

        /// <summary>The "prefix" group of the postcode regex on its own, anchored; null without one.</summary>
        private static Regex BuildPrefixRegex(Regex regex)
        {
            string source = regex.ToString();
            int start = source.IndexOf("(?<prefix>", StringComparison.Ordinal);
            if (start < 0)
                return null;
            int depth = 0;
            bool inClass = false;
            for (int i = start; i < source.Length; i++)
            {
                char c = source[i];
                if (c == '\\')
                    i++;
                else if (inClass)
                    inClass = c != ']';
                else if (c == '[')
                    inClass = true;
                else if (c == '(')
                    depth++;
                else if (c == ')' && --depth == 0)
                    return new Regex("^(?:" + source.Substring(start, i + 1 - start) + ")$", regex.Options);
            }
            return null;
        }

        private IntPtr Reader
        {
            get
            {
                if (reader == IntPtr.Zero)
                    reader = NativeMethods.OpenDataset(fileNo, (int)country);
                return reader;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (reader != IntPtr.Zero)
            {
                NativeMethods.CloseHandle4(reader);
                reader = IntPtr.Zero;
            }
        }
    }
}

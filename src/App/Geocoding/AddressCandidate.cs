/*
 * Builds address substitution candidates by splitting an input string into words at separator
 * characters and passing runs of consecutive words to the profile's substitute detector.
 * GetCandidates runs every word position value through GetCandidatesAtPosition, which uses
 * GetWordStartIndexes to find span boundaries. Candidates compare equal by start, length and text.
 */
using System;
using System.Collections.Generic;
namespace App.Geocoding
{
    internal class AddressCandidate
    {
        
        public int Start;
        
        public int Length;
        
        public string Text;
        
        public bool IsFlagged;
        
        private const char CommaSeparator = ',';
        
        public AddressMatcher2.MatchContext Options = new AddressMatcher2.MatchContext();
        
        /// <summary>
        /// The separator set is DrillDownGeoCoder.SplitChars with a comma appended, so commas
        /// always split words.
        /// </summary>
        internal static readonly char[] SeparatorChars = Zennetia.GeoBase.ArrayUtils.Concat< char>(new IEnumerable< char>[] {
                    Zennetia.GeoBase.DrillDownGeoCoder.SplitChars,
                    new char[] {
                            CommaSeparator}});
        public override bool Equals(object obj)
        {
            AddressCandidate a = (obj as AddressCandidate);
            return (  (a != null)
                        && ((this.Start == a.Start) 
                            && ((this.Length == a.Length) 
                            && (this.Text == a.Text))));
        }
        
        public override int GetHashCode()
        {
            // Hashes the concatenated start, text and length, so candidates that are equal under
            // Equals always get equal hashes.
            return string.Concat(this.Start, this.Text, this.Length).GetHashCode();
        }

		public int End
		{
			get
			{
				return this.Start + this.Length;
			}
		}
		

		
		/// <summary>
		/// A word starts at any non-separator character that opens the string or follows a
		/// separator. For example, "a,,b" gives [0, 3], and empty input gives an empty list.
		/// </summary>
		public static List< int> GetWordStartIndexes(string input)
		{
			List<int> list = new List<int>();
			bool flag = true;
			for (int i = 0; i < input.Length; i++)
			{
				if (Array.IndexOf<char>(AddressCandidate.SeparatorChars, input[i]) == -1)
				{
					if (flag)
					{
						list.Add(i);
					}
					flag = false;
				}
				else
				{
					flag = true;
				}
			}
			return list;
		}

		public static List< AddressCandidate> GetCandidates(string input, Zennetia.GeoBase.Normalization.NormalizationProfile profile)
		{
			List<AddressCandidate> list = new List<AddressCandidate>();
			foreach (Zennetia.GeoBase.Normalization.NormalizationProfile.WordPosition position in Enum.GetValues(typeof(Zennetia.GeoBase.Normalization.NormalizationProfile.WordPosition)))
			{
				list.AddRange(AddressCandidate.GetCandidatesAtPosition(input, position, profile));
			}
			return list;
		}

		private static List< AddressCandidate> GetCandidatesAtPosition(string input, Zennetia.GeoBase.Normalization.NormalizationProfile.WordPosition position, Zennetia.GeoBase.Normalization.NormalizationProfile profile)
		{
			List<AddressCandidate> list = new List<AddressCandidate>();
			List<int> list2 = AddressCandidate.GetWordStartIndexes(input);
			int count = list2.Count;
			// Position Any tries spans of up to min(word count, the profile's maximum address word
			// count) words, while every other position tries single words only.
			int num = (position == Zennetia.GeoBase.Normalization.NormalizationProfile.WordPosition.Any) ? Math.Min(count, profile.GetMaxWordCountOfType(Zennetia.GeoBase.Normalization.NormalizationProfile.SubstituteType.Address)) : 1;
			for (int i = 1; i <= num; i++)
			{
				for (int j = 0; j <= count - i; j++)
				{
					int num2 = list2[j];
					// A span ends one character before the next word start, and the last span runs
					// to the end of input. For starts [0, 3] in "a,,b", j=0 and i=1 give "a,",
					// which is trimmed to "a".
					int length = (j == count - i) ? input.Length : list2[j + i] - 1;
					string text = input.Substring(num2, length - num2).TrimEnd(new char[]
					{
						','
					});
					list.AddRange(profile.SubstituteDetector.FindSubstitutions(text, num2, text.Length, j == count - i, false, Zennetia.GeoBase.Normalization.NormalizationProfile.SubstituteType.Address, position, true));
					if (position == Zennetia.GeoBase.Normalization.NormalizationProfile.WordPosition.Any || position == Zennetia.GeoBase.Normalization.NormalizationProfile.WordPosition.Suffix)
					{
						// For Any or Suffix, the lookup repeats on the text with trailing split
						// characters removed, but only if trimming changed it. The untrimmed
						// length is still passed.
						string text2 = text.TrimEnd(Zennetia.GeoBase.DrillDownGeoCoder.SplitChars);
						if (text2.Length != text.Length)
						{
							list.AddRange(profile.SubstituteDetector.FindSubstitutions(text2, num2, text.Length, false, false, Zennetia.GeoBase.Normalization.NormalizationProfile.SubstituteType.Address, position, false));
						}
					}
				}
			}
			return list;
		}
    }
}

/*
 * Turns raw autocomplete input into a primary query (the text before the first comma),
 * comma-separated region parts, street number and unit candidates, and postcode variants. The
 * constructors first run MileMarkerIndex.StripHashSign, which may set DistanceBias. When it does,
 * most analysis is skipped and the stripped text becomes the primary query. Otherwise Init sets
 * format flags, country and postcoder, and AnalyzeQuery then either builds a query graph with
 * number, unit, exclusion and cross-street matches, or does a simple street parse.
 * PreProcessQueryString then tests the primary query as a postcode, or restarts from region parts
 * to add variants or graph search queries. Several getters throw until format flags are nonzero,
 * so Init or the flags constructor must run before them.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Zennetia.GeoBase;
using Zennetia.GeoBase.Geocoding;
using Zennetia.GeoBase.Addresses;
using Zennetia.GeoBase.Normalization;
using Zennetia.GeoBase.Repositories;

namespace App.Geocoding {
	internal class AutocompleteQuery {
		/// <summary>
		/// Each variant pairs a list of normalized region parts with a postcode. Index 0 is the
		/// variant built from the comma-separated regions; restart handling appends further
		/// variants after it.
		/// </summary>
		public List<QueryVariant> QueryVariants = new List<QueryVariant>();
		/// <summary>
		/// Street text that ParseStreetAddress matches against. It starts as the text before the
		/// first comma; AtOffset replaces it with the part before the chosen offset.
		/// </summary>
		private string mStreetPart;
		
		/// <summary>
		/// -1 is the "no bias" marker: HasDistanceBias compares against exactly -1, and
		/// StripHashSign may overwrite this field through its ref argument.
		/// </summary>
		public double DistanceBias = -1d;
		public bool IsPlainStreetQuery;
		public AutocompleteGeocoder.ResultType ResultFilter;
		string mOriginalInput;
		string mOriginalPrimaryQuery;
		
		string mNormalizedRegions;
		string mNormalizedPrimaryQuery;
		
		PostcodeInfo mCurrentPostcode;
		AutocompleteGeocoder.ExcludedResults mExcludedResults;
		AddressFormatFlags mCurrentAddressFormatFlags;
		
		Country mCountry;
		AddressRange mSubStreet;
		DefaultProfiles mPostcoder;
		LocalRepository mRepository;
		AddressMatcher2 mQueryGraph;
		List<StreetNumberMatch> mPossibleStreetNumbers;
		List<ExclusionMatch> mExclusionRegexMatches;
		List<CrossStreetMatch> mCrossStreets;
		List<AddressUnitDetector.UnitMatch> mPossibleUnits;
		List<PrimaryQuery2> mPossiblePrimaryQueries;
		bool mSupportsPostCodePrefixMatching;
		
		/// <summary>
		/// A lazy querystart runs up to the first comma, and regions keeps that comma and
		/// everything after it. For example, "12 Main St, Springfield, 4000" gives querystart "12
		/// Main St" and regions ", Springfield, 4000".
		/// </summary>
		static readonly Regex TrimFormattedAddressRegex = new Regex(@"^(?<querystart>[^,]*?)(?<regions>,.*)?$", RegexOptions.Compiled);
		
		#region StreetNumberRegex 
		/// <summary>
		/// minNumber is digits plus optional letters, and the lookahead keeps an ordinal suffix
		/// from counting as the letter part. The repeated dash group matches ranges such as
		/// "12-14"; with several dashes, maxNumber keeps its last capture.
		/// </summary>
		static readonly string StreetNumberRegexString = @"\s*(?<minNumber>[0-9]+(?!(st|nd|rd|th))[a-z]*)(?:\s*-\s*(?<maxNumber>[0-9]+(?!(st|nd|rd|th))[a-z]*))*";
		/// <summary>
		/// Matches a number at the start or after whitespace, a comma or a slash, and requires
		/// whitespace after it. This is the pattern for house-number-first formats without the
		/// advanced numbering flag.
		/// </summary>
		static readonly Regex StreetNumberRestartRegex = new Regex(string.Format(@"(^|(?<=[\s,/])){0}(?=\s)", StreetNumberRegexString), RegexOptions.Compiled | RegexOptions.IgnoreCase);
		/// <summary>
		/// Same as the previous pattern but also accepts a comma right after the number.
		/// FindStreetNumbers uses it for house-number-first formats with
		/// NormalizeAdvancedHouseNumberingScheme.
		/// </summary>
		static readonly Regex StreetNumberEndRestartRegex = new Regex(string.Format(@"(^|(?<=[\s,/])){0}(?=[\s,])", StreetNumberRegexString), RegexOptions.Compiled | RegexOptions.IgnoreCase);
		/// <summary>
		/// Number-after-street pattern: the number must follow a character plus slash, or a
		/// non-space, non-comma character plus a space, so it trails a word.
		/// </summary>
		static readonly Regex StreetNumberRestartEndRegex = new Regex(string.Format(@"(?<=(./|[^\s,]\s)){0}", StreetNumberRegexString), RegexOptions.Compiled | RegexOptions.IgnoreCase);
		/// <summary>
		/// Like the previous pattern, but the character before the space may be a comma. This is
		/// chosen when two-number schemes are supported.
		/// </summary>
		static readonly Regex StreetNumberRestartEndNoSlashRegex = new Regex(string.Format(@"(?<=(./|[^\s]\s)){0}", StreetNumberRegexString), RegexOptions.Compiled | RegexOptions.IgnoreCase);
		#endregion
		
		/// <summary>
		/// Removes each " [...]" segment, leading space included, lazily up to the first closing
		/// bracket. For example, "Main St [VIC]" becomes "Main St".
		/// </summary>
		static readonly Regex StateRegex = new Regex(@" \[.*?\]", RegexOptions.Compiled);
		/// <summary>
		/// Optional leading number, then a street that starts with a non-space and runs to the end
		/// without a comma. This is used when the house number comes before the street.
		/// </summary>
		static readonly Regex RegularAddressTypedQueryRegex = new Regex(string.Format(@"^({0}\s)?\s*(?<street>[^\s][^,]*)$", StreetNumberRegexString), RegexOptions.Compiled | RegexOptions.IgnoreCase);
		/// <summary>
		/// A lazy street, then an optional whitespace-plus-number tail in afterstreet. For example,
		/// "M1 120" gives street "M1" and afterstreet " 120", with minNumber "120".
		/// </summary>
		static readonly Regex MotorwayAddressTypedQueryRegex = new Regex(string.Format(@"^(?<street>[^,]*?)(?<afterstreet>(\s{0})?)\s*$", StreetNumberRegexString), RegexOptions.Compiled | RegexOptions.IgnoreCase);
		
		/// <summary>
		/// RawQuery keeps the input with only leading spaces and commas trimmed; the hash-stripped
		/// text is used only as PrimaryQuery, and only when a distance bias was found.
		/// </summary>
		public AutocompleteQuery(string anOriginalInput, AutocompleteGeocoder.ExcludedResults anAlternativeQueries)
		{
			mExcludedResults = anAlternativeQueries;
			mOriginalInput = anOriginalInput.TrimStart(new char[] { ' ', ',' });

			anOriginalInput = MileMarkerIndex.StripHashSign(anOriginalInput, ref DistanceBias);
			
			if (HasDistanceBias)
			{
				PrimaryQuery = anOriginalInput;
			}
		}

		/// <summary>
		/// Runs the full Init without a query graph and without a result-count override, using the
		/// repository's profile for the country.
		/// </summary>
		public AutocompleteQuery(string anOriginalInput, AutocompleteGeocoder.ExcludedResults anAlternativeQueries, LocalRepository aRepository, Country aCountry) : this(anOriginalInput, anAlternativeQueries)
		{
			NormalizationProfile aNormalizationProfile = aRepository.GetNormalizationProfile(aCountry);
			Init(aRepository, aCountry, false, null, aNormalizationProfile);
		}
		
		/// <summary>
		/// No repository or postcoder is set, so AnalyzeQuery takes the simple path and
		/// PreProcessQueryString never runs; CurrentPostcoder stays null.
		/// </summary>
		internal AutocompleteQuery(string anOriginalInput, AutocompleteGeocoder.ExcludedResults anAlternativeQueries, AddressFormatFlags anAddressFormatFlags) : this(anOriginalInput, anAlternativeQueries)
		{
			FormatFlags = anAddressFormatFlags;
			AnalyzeQuery(NormalizationProfile.GetDefaultNormalizationProfile(), false);
		}
		
		/// <summary>
		/// QueryVariants and the SubStreet range get new copies, but the analysis lists and the
		/// query graph are assigned by reference, so copies share them with the source.
		/// </summary>
		public AutocompleteQuery(AutocompleteQuery aQuery)
		{
			QueryVariants = aQuery.QueryVariants.ConvertAll(delegate(QueryVariant aVariant) { return aVariant.Clone(); });
			IsPlainStreetQuery = aQuery.IsPlainStreetQuery;
			DistanceBias = aQuery.DistanceBias;
			SupportsPostCodePrefixMatching = aQuery.SupportsPostCodePrefixMatching;
			CurrentRepository = aQuery.CurrentRepository;
			mOriginalInput = aQuery.mOriginalInput;
			mNormalizedPrimaryQuery = aQuery.mNormalizedPrimaryQuery;
			mStreetPart = aQuery.mStreetPart;
			mNormalizedRegions = aQuery.mNormalizedRegions;
			mOriginalPrimaryQuery = aQuery.mOriginalPrimaryQuery;

			mSubStreet = new AddressRange(aQuery.mSubStreet);
			mCurrentAddressFormatFlags = aQuery.mCurrentAddressFormatFlags;
			mCurrentPostcode = aQuery.mCurrentPostcode;

			mCountry = aQuery.mCountry;
			mExcludedResults = aQuery.mExcludedResults;
			CurrentPostcoder = aQuery.CurrentPostcoder;
			QueryGraph = aQuery.QueryGraph;
			PossibleStreetNumbers = aQuery.PossibleStreetNumbers;
			ExclusionRegexMatches = aQuery.ExclusionRegexMatches;
			CrossStreets = aQuery.CrossStreets;
			PossibleUnits = aQuery.PossibleUnits;
			PossiblePrimaryQueries = aQuery.PossiblePrimaryQueries;
		}
		
		/// <summary>
		/// A negative offset returns a plain clone. Otherwise the text of QueryStart from the
		/// offset on is normalized and prepended to every variant's parts, and the text before it
		/// becomes the street part. For example, "12 Main St Springfield" at offset 11 moves
		/// "Springfield" into the parts and leaves "12 Main St". An offset past QueryStart's length
		/// makes Substring throw.
		/// </summary>
		public AutocompleteQuery AtOffset(int aStartIndex)
		{
			AutocompleteQuery aNewQuery = Clone();
			if (aStartIndex >= 0)
			{
				aNewQuery.SetNormalizedQueryString(AutocompleteGeocoder.NormalizeQueryString(aNewQuery.QueryStart.Substring(aStartIndex), AutocompleteGeocoder.NormalizationLevel.ACGCStringBTree));
				aNewQuery.mStreetPart = aNewQuery.QueryStart.Substring(0, aStartIndex).TrimEnd();
				// Street parsing needs format flags, because the SubStreet getter throws while
				// they are zero; postcode preprocessing needs a postcoder.
				if (aNewQuery.FormatFlags != 0)
				{
					aNewQuery.ParseStreetAddress();
				}
				if (aNewQuery.CurrentPostcoder != null)
				{
					aNewQuery.PreProcessQueryString();
				}
			}
			return aNewQuery;
		}

		/// <summary>
		/// Because every variant now has at least one part, any later ParseStreetAddress also
		/// computes IsPlainStreetQuery as false.
		/// </summary>
		void SetNormalizedQueryString(string aString)
		{
			foreach (QueryVariant aVariant in QueryVariants)
			{
				aVariant.Parts.Insert(0, aString);
			}
			IsPlainStreetQuery = false;
		}

		/// <summary>
		/// Postcode texts of all variants, with empty ones dropped and duplicates merged by Set.
		/// </summary>
		internal Set<string> NonEmptyVariants
		{
			get
			{
				List<string> aList = QueryVariants.ConvertAll(delegate(QueryVariant aVariant) { return aVariant.Postcode.PostcodeText; });
				aList.RemoveAll(delegate(string aString){return string.IsNullOrEmpty(aString);});
				return new Set<string>(aList);
			}
		}
		
		/// <summary>
		/// Works on a copy so the processor's removals and inserts never touch the caller's list,
		/// which during TryRestart is the FirstVariant parts list being iterated. The edited copy
		/// becomes a new variant.
		/// </summary>
		void PostProcessQueryStrings(PostcodeInfo aPostcode, List<string> aOriginalQueryStrings, Action<List<string>> aProcessor)
		{
			List<string> aQueryStrings = new List<string>(aOriginalQueryStrings);
			aProcessor(aQueryStrings);
			AddQueryData(aQueryStrings, aPostcode);
		}
		
		internal void Init(LocalRepository aRepository, Country aCountry, bool buildQueryGraph)
		{
			Init(aRepository, aCountry, buildQueryGraph, null, aRepository.GetNormalizationProfile(aCountry));
		}

		/// <summary>
		/// QueryGraph is cleared so later restart logic takes the non-graph branches. Units are
		/// pulled out of RawQuery into mSubStreet before the remaining text is split, so mSubStreet
		/// must already exist.
		/// </summary>
		void InitSimpleQuery(AddressUnitDetector anUnitDetector)
		{
			QueryGraph = null;
			if (anUnitDetector != null)
			{
				string aQueryString;
				mSubStreet.Units.AddRange(anUnitDetector.ExtractUnits(RawQuery, out aQueryString));
				CreatePrimaryAndPrefixData(aQueryString, AutocompleteGeocoder.NormalizationLevel.ACGCStringBTree, false);
			}
			else
			{
				CreatePrimaryAndPrefixData(RawQuery, AutocompleteGeocoder.NormalizationLevel.ACGCStringBTree, false);
			}
			ParseStreetAddress();
			CrossStreets = new List<CrossStreetMatch>();
		}

		/// <summary>
		/// Skipped under a distance bias. The regex follows the HouseNumberBeforeStreet flag. For
		/// example, "12-14 main st" sets min "12", max "14", street number "12" and street "main
		/// st". The regular pattern has no afterstreet group, so that group reads as empty and only
		/// regions and parts decide IsPlainStreetQuery.
		/// </summary>
		internal void ParseStreetAddress()
		{
			if (!HasDistanceBias)
			{
				Regex aRegex;
				if ((mCurrentAddressFormatFlags & AddressFormatFlags.HouseNumberBeforeStreet) > 0)
					aRegex = RegularAddressTypedQueryRegex;
				else
					aRegex = MotorwayAddressTypedQueryRegex;

				Match aMatch = aRegex.Match(mStreetPart);
				SetMinAndMaxNormalizedStreetNumberFields(SubStreet, aMatch);
				PrimaryQuery = AutocompleteGeocoder.NormalizeQueryString(aMatch.Groups["street"].Value, AutocompleteGeocoder.NormalizationLevel.ACGCStringBTree);
				PossiblePrimaryQueries = new List<PrimaryQuery2> { new PrimaryQuery2 { Text = PrimaryQuery, Offset = 0 } };
				IsPlainStreetQuery = aMatch.Groups["afterstreet"].Value == string.Empty && mNormalizedRegions == string.Empty && FirstVariant.Parts.Count == 0;
			}
		}

		void AddQueryData(List<string> aQueryStrings, PostcodeInfo aPostcode)
		{
			QueryVariant aVariant = new QueryVariant { Parts = aQueryStrings, Postcode = aPostcode };
			QueryVariants.Add(aVariant);
		}

		public string Regions
		{
			get { return mNormalizedRegions; }
		}

		/// <summary>
		/// Bypasses normalization: the raw lower-cased QueryStart becomes the primary query and the
		/// query is marked plain.
		/// </summary>
		public void ForceLowerCase()
		{
			IsPlainStreetQuery = true;
			PrimaryQuery = QueryStart.ToLower();
		}

		/// <summary>
		/// Zero format flags mean the country is not set yet, so reading this throws.
		/// </summary>
		public AddressRange SubStreet
		{
			get
			{
				if (mCurrentAddressFormatFlags == 0)
				{
					throw new InvalidOperationException("Cannot request SubStreetInfo before search country is set.");
				}
				return mSubStreet;
			}
			private set { mSubStreet = value; }
		}

		internal string StreetNumber
		{
			get { return SubStreet.StreetNumber; }
		}

		internal int StreetNumberValue
		{
			get { return SubStreet.StreetNumberAsInt; }
		}

		internal DefaultProfiles CurrentPostcoder
		{
			get { return mPostcoder; }
			set { mPostcoder = value; }
		}

		public AddressMatcher2 QueryGraph
		{
			get { return mQueryGraph; }
			private set { mQueryGraph = value; }
		}

		public List<StreetNumberMatch> PossibleStreetNumbers
		{
			get { return mPossibleStreetNumbers; }
			private set { mPossibleStreetNumbers = value; }
		}

		public List<ExclusionMatch> ExclusionRegexMatches
		{
			get { return mExclusionRegexMatches; }
			private set { mExclusionRegexMatches = value; }
		}

		public List<CrossStreetMatch> CrossStreets
		{
			get { return mCrossStreets; }
			private set { mCrossStreets = value; }
		}

		public List<AddressUnitDetector.UnitMatch> PossibleUnits
		{
			get { return mPossibleUnits; }
			private set { mPossibleUnits = value; }
		}

		public List<PrimaryQuery2> PossiblePrimaryQueries
		{
			get { return mPossiblePrimaryQueries; }
			private set { mPossiblePrimaryQueries = value; }
		}

		/// <summary>
		/// Throws while QueryVariants is empty; CreatePrimaryAndPrefixData always adds this first
		/// variant.
		/// </summary>
		internal QueryVariant FirstVariant
		{
			get { return QueryVariants[0]; }
		}

		internal virtual AutocompleteQuery Clone()
		{
			return new AutocompleteQuery(this);
		}
		
		internal Country SearchCountry
		{
			get { return mCountry; }
		}
		
		public bool SupportsPostCodePrefixMatching
		{
			get { return mSupportsPostCodePrefixMatching; }
			private set { mSupportsPostCodePrefixMatching = value; }
		}
		
		/// <summary>
		/// Uses the constructor that takes aFullData as already-parsed postcode text without
		/// parsing it.
		/// </summary>
		public PostcodeInfo CreatePostcodeInfo(string aData, string aFullData)
		{
			return new PostcodeInfo(aData, aFullData, CurrentPostcoder);
		}
		
		public LocalRepository CurrentRepository
		{
			get { return mRepository; }
			private set { mRepository = value; }
		}
		
		/// <summary>
		/// Zero doubles as "not initialized" for the SubStreet, PrimaryQuery and PrimaryPostcode
		/// getters.
		/// </summary>
		public AddressFormatFlags FormatFlags
		{
			get { return mCurrentAddressFormatFlags; }
			private set
			{
				if (mCurrentAddressFormatFlags != value)
				{
					mCurrentAddressFormatFlags = value;
				}
			}
		}
		
		/// <summary>
		/// The repository is always stored. The order of the later steps matters: flags must be set
		/// before AnalyzeQuery reads PrimaryQuery or SubStreet, and the postcoder and variants must
		/// exist before PreProcessQueryString.
		/// </summary>
		internal void Init(LocalRepository aRepository, Country aCountry, bool buildQueryGraph, uint? maxGeoCodingResultsOverride, NormalizationProfile aNormalizationProfile)
		{
			CurrentRepository = aRepository;
			if (!HasDistanceBias)
			{   
				FormatFlags = aNormalizationProfile.AddressFormatFlags;
				mCountry = aCountry;
				CreatePostcoder(maxGeoCodingResultsOverride, aCountry);
				AnalyzeQuery(aNormalizationProfile, buildQueryGraph);
				PreProcessQueryString();
			}
		}

		protected virtual void CreatePostcoder(uint? maxGeoCodingResultsOverride, Country aCountry)
		{
			CurrentPostcoder = maxGeoCodingResultsOverride.HasValue ? new DefaultProfiles((int)maxGeoCodingResultsOverride.Value, aCountry) : new DefaultProfiles(aCountry);
		}

		/// <summary>
		/// In graph mode the whole raw query is normalized once and split with bracketed words
		/// kept. The graph is built from this object's current state. Candidate street queries are
		/// the whole query plus the text after each street number and each unit. Each offset is the
		/// whole length minus the remainder length. For example, in "12 main st, springfield" (23
		/// chars), a number at 0 of length 2 leaves "main st, springfield" (20), so Offset is 3 and
		/// Text is "main st".
		/// </summary>
		void AnalyzeQuery(NormalizationProfile aNormalizationProfile, bool buildQueryGraph)
		{
			mSubStreet = new AddressRange();

			AddressUnitDetector aUnitDetector = aNormalizationProfile.AddressUnitDetector;

			if (buildQueryGraph)
			{
				string aNormalizedEntireQuery = AutocompleteGeocoder.NormalizeQueryString(RawQuery, AutocompleteGeocoder.NormalizationLevel.ACGCLocationTrieWithQueryTreeSafeIndexing);

				CreatePrimaryAndPrefixData(aNormalizedEntireQuery, AutocompleteGeocoder.NormalizationLevel.Trim, buildQueryGraph);
				
				IsPlainStreetQuery = mNormalizedRegions == string.Empty && FirstVariant.Parts.Count == 0;
				PrimaryQuery = AutocompleteGeocoder.NormalizeQueryString(mNormalizedPrimaryQuery, AutocompleteGeocoder.NormalizationLevel.Trim);

				QueryGraph = new AddressMatcher2(this);
				PossibleUnits = new List<AddressUnitDetector.UnitMatch>();
				PossibleStreetNumbers = new List<StreetNumberMatch>();
				
				List<string> aStreetSearchQueries = new List<string>(new string[] {aNormalizedEntireQuery});
				
				// When streets are excluded, no numbers or units are searched, and the whole query
				// is the only candidate.
				if ((mExcludedResults & AutocompleteGeocoder.ExcludedResults.Streets) == 0)
				{
					if (aUnitDetector != null)
						PossibleUnits = aUnitDetector.GetPossibleUnits(aNormalizedEntireQuery);
					PossibleStreetNumbers = FindStreetNumbers(aNormalizedEntireQuery);
					aStreetSearchQueries.AddRange(PossibleStreetNumbers.ConvertAll<string>((StreetNumberMatch sni) => aNormalizedEntireQuery.Substring(sni.Index + sni.Length).TrimStart(new char[] { ',', ' ' })));
					aStreetSearchQueries.AddRange(PossibleUnits.ConvertAll<string>((AddressUnitDetector.UnitMatch csi) => aNormalizedEntireQuery.Substring(csi.Index + csi.Length).TrimStart(new char[] { ',', ' ' })));
				}
				aStreetSearchQueries.RemoveAll(delegate(string aString) { return string.IsNullOrEmpty(aString); } );	

				PossiblePrimaryQueries = aStreetSearchQueries.ConvertAll(delegate(string aString) 
				                                      { return new PrimaryQuery2 {
				                                      	Text = GetNormalizedQueryString(aString),
				                                      	Offset = aNormalizedEntireQuery.Length - aString.Length };});

				// Exclusion and cross-street indexes refer to QueryGraph.FullPath, not to the
				// normalized query string.
				ExclusionRegexMatches = MatchExclusionRegexes(QueryGraph.FullPath, aNormalizationProfile.ExclusionRegexes);
				
				if ((mExcludedResults & AutocompleteGeocoder.ExcludedResults.CrossStreets) == 0)
				{
					CrossStreets = FindCrossStreets(QueryGraph.FullPath, aNormalizationProfile.CrossStreetRegex);
				}
				else
				{
					CrossStreets = new List<CrossStreetMatch>();
				}
			}
			else
			{
				InitSimpleQuery(aUnitDetector);
			}
		}
			
		/// <summary>
		/// Keeps every match whose "first" group is non-empty. When exactly one match has a
		/// successful "split" group, that span is overwritten with the same number of 'a'
		/// characters and the string is scanned again. For example, a split at index 10 of length 3
		/// turns chars 10 to 12 into "aaa". Because the length never changes, earlier indexes stay
		/// valid. The loop stops once the count is not one or no split matched.
		/// </summary>
		internal static List<CrossStreetMatch> FindCrossStreets(string aQueryString, Regex aSearchRegex)
		{
			List<CrossStreetMatch> aCrossStreets = new List<CrossStreetMatch>();
			
			MatchCollection aCrossStreetMatches = aSearchRegex.Matches(aQueryString);
			while (true)
			{
				foreach (Match aCrossStreetMatch in aCrossStreetMatches)
				{
					Group aFirstCrossStreet = aCrossStreetMatch.Groups["first"];
					if (aFirstCrossStreet.Length > 0)
					{
						aCrossStreets.Add(new CrossStreetMatch
						  {
							Index = aCrossStreetMatch.Index,
							Length = aCrossStreetMatch.Length,
							FirstIndex = aFirstCrossStreet.Index,
							FirstLength = aFirstCrossStreet.Length
						});
					}
				}

				if (aCrossStreetMatches.Count != 1)
				{
					break;
				}
				Match aCrossStreetMatch2 = aCrossStreetMatches[0];
				Group aSplit = aCrossStreetMatch2.Groups["split"];
				if (aSplit == null || !aSplit.Success)
				{
					break;
				}
				string aSubstituteSplit = new string('a', aSplit.Length);
				aQueryString = aQueryString.Substring(0, aSplit.Index) + aSubstituteSplit + aQueryString.Substring(aSplit.Index + aSplit.Length);
				aCrossStreetMatches = aSearchRegex.Matches(aQueryString);
			}
			
			return aCrossStreets;
		}

		/// <summary>
		/// Returns the text before the first comma, or the whole string if there is no comma;
		/// nothing else is changed.
		/// </summary>
		string GetNormalizedQueryString(string anOriginalInput)
		{
			int aIndex = anOriginalInput.IndexOf(',');
			
			if (aIndex < 0)
				return anOriginalInput;
			else
				return anOriginalInput.Substring(0, aIndex);
		}

		/// <summary>
		/// Resets the variants to one. For example, regions ", springfield, 4000" splits into "", "
		/// springfield" and " 4000". Each piece is normalized at the given level and empties are
		/// dropped. keepMarkedWords, true only in graph mode, keeps the bracketed segments
		/// StateRegex would strip.
		/// </summary>
		void CreatePrimaryAndPrefixData(string anOriginalInput, AutocompleteGeocoder.NormalizationLevel aNormalizationLevel, bool keepMarkedWords)
		{
			QueryVariants = new List<QueryVariant>();
			
			Match rM = TrimFormattedAddressRegex.Match(anOriginalInput);
			
			mNormalizedPrimaryQuery = rM.Groups["querystart"].Value;
			if (!keepMarkedWords)
			{
				mNormalizedPrimaryQuery = StateRegex.Replace(mNormalizedPrimaryQuery, string.Empty);
			}
			mStreetPart = mNormalizedPrimaryQuery;
			
			mNormalizedRegions = rM.Groups["regions"].Value;
			
			List<string> regions = new List<string>(mNormalizedRegions.Split(new char[] { ',' }));
			regions = regions.ConvertAll(delegate(string x) { return AutocompleteGeocoder.NormalizeQueryString(x, aNormalizationLevel); });
			regions.RemoveAll(delegate(string aString){ return String.IsNullOrEmpty(aString); });
			
			QueryVariants.Add(new QueryVariant { Parts = regions });
		}

		/// <summary>
		/// Returns nothing under a distance bias. Index starts at minNumber, past any whitespace
		/// the leading \s* consumed, and Length runs to the match end. For example, in "main st 12"
		/// the after-street pattern gives Index 8 and Length 2.
		/// </summary>
		internal List<StreetNumberMatch> FindStreetNumbers(string aQueryString)
		{
			List<StreetNumberMatch> aResults = new List<StreetNumberMatch>();
			if (!HasDistanceBias)
			{
				Regex aRegex;
				bool aSupportsTwoNumbers = (mCurrentAddressFormatFlags & AddressFormatFlags.NormalizeAdvancedHouseNumberingScheme) > 0;
				if ((mCurrentAddressFormatFlags & AddressFormatFlags.HouseNumberBeforeStreet) > 0)
				{
					if (aSupportsTwoNumbers)
						aRegex = StreetNumberEndRestartRegex;
					else
						aRegex = StreetNumberRestartRegex;
				}
				else 
				{
					if (aSupportsTwoNumbers)
						aRegex = StreetNumberRestartEndNoSlashRegex;
					else
						aRegex = StreetNumberRestartEndRegex;
				}
				
				MatchCollection aMatchCollection = aRegex.Matches(aQueryString);
				
				foreach (Match aMatch in aMatchCollection)
				{
					if (!string.IsNullOrEmpty(aMatch.Groups["minNumber"].Value))
					{
						AddressRange aSubStreetInfo = new AddressRange();
						SetMinAndMaxNormalizedStreetNumberFields(aSubStreetInfo, aMatch);
						int aStart = aMatch.Groups["minNumber"].Index;
						aResults.Add(new StreetNumberMatch { Index = aStart, Length = aMatch.Index + aMatch.Length - aStart, SubStreet = aSubStreetInfo });
					}
				}
			}

			return aResults;
		}

		/// <summary>
		/// Both bounds give a range whose street number is the lower bound; for example, "12A-14"
		/// gives min "12a", max "14" and number "12a". Otherwise the bounds are cleared and the
		/// number is minNumber or null.
		/// </summary>
		private void SetMinAndMaxNormalizedStreetNumberFields(AddressRange aSubStreetInfo, Match aMatch)
		{
			if (aMatch.Groups["minNumber"].Value != string.Empty && aMatch.Groups["maxNumber"].Value != string.Empty)
			{
				aSubStreetInfo.MinNumber = aMatch.Groups["minNumber"].Value.ToLower();
				aSubStreetInfo.MaxNumber = aMatch.Groups["maxNumber"].Value.ToLower();
				aSubStreetInfo.StreetNumber = aSubStreetInfo.MinNumber;
			}
			else
			{
				aSubStreetInfo.MinNumber = null;
				aSubStreetInfo.MaxNumber = null;
				aSubStreetInfo.StreetNumber = aMatch.Groups["minNumber"].Value != string.Empty ? aMatch.Groups["minNumber"].Value.ToLower() : null;
			}
		}

		/// <summary>
		/// Collects every match of every rule, grouped in rule order, each tagged with its rule.
		/// </summary>
		private List<ExclusionMatch> MatchExclusionRegexes(string aQueryString, List<NormalizationProfile.StreetNumberPriorityRegex> anExclusionRegexes)
		{
			List<ExclusionMatch> aResults = new List<ExclusionMatch>();
			
			foreach (NormalizationProfile.StreetNumberPriorityRegex aExclusionRegex in anExclusionRegexes)
			{
				MatchCollection aMatchCollection = aExclusionRegex.Regex.Matches(aQueryString);
				
				foreach (Match aMatch in aMatchCollection)
				{
					aResults.Add(new ExclusionMatch { Index = aMatch.Index, Length = aMatch.Length, Rule = aExclusionRegex });
				}
			}
			
			return aResults;
		}
		
		/// <summary>
		/// Drops variants added by earlier runs, for example a rerun from AtOffset. The primary
		/// query is tested as a postcode only if there are no region parts or the single part is a
		/// prefix of the country's lower-case name. If GetLowerName returns "australia", a lone
		/// part "aus" qualifies. A parsed postcode ends processing; otherwise the postcode is
		/// cleared, and a restart is tried when parts exist or a graph was built.
		/// </summary>
		private void PreProcessQueryString()
		{
			if (QueryVariants.Count > 1)
			{
				QueryVariants.RemoveRange(1, QueryVariants.Count - 1);
			}
			
			SupportsPostCodePrefixMatching = CurrentPostcoder.IsPrefixMatchingSupported;
			
			bool restartIfAnythingBeforeSpaceIsACountry = FirstVariant.Parts.Count == 1 && CountryToString.GetLowerName(mCountry).StartsWith(FirstVariant.Parts[0].ToLower(), StringComparison.Ordinal);
			
			bool bailOutEvenIfNotPostcode = FirstVariant.Parts.Count > 0 && !restartIfAnythingBeforeSpaceIsACountry;
			if (!bailOutEvenIfNotPostcode)
			{
				mCurrentPostcode = new PostcodeInfo(PrimaryQuery, PrimaryQuery, CurrentPostcoder, SearchCountry);
				if (!string.IsNullOrEmpty(mCurrentPostcode.PostcodeText))
				{
					return;
				}
			}
			mCurrentPostcode = null;
			if (bailOutEvenIfNotPostcode || QueryGraph != null)
			{
				TryRestart();
			}
		}
		
		/// <summary>
		/// Graph mode starts at -1 so the primary query itself is also tried. Each part is tried
		/// whole first, and split only if no whole-part restart succeeded. The list is
		/// FirstVariant.Parts, so new variants must be built from copies.
		/// </summary>
		private void TryRestart()
		{
			int aRestartSearchStart = QueryGraph == null ? 0 : -1;
			List<string> completeQueryShorts = FirstVariant.Parts;
			for (int restartlessPreIfCounter = aRestartSearchStart; restartlessPreIfCounter < completeQueryShorts.Count; ++restartlessPreIfCounter)
			{
				if (!TryRestartWithWholePart(completeQueryShorts, restartlessPreIfCounter))
				{
					TryRestartWithSplitParts(completeQueryShorts, restartlessPreIfCounter);
				}
			}
		}

		/// <summary>
		/// The last part, or the primary query when there are no parts, is checked with
		/// IsValidPostCodeRestart; earlier parts use the stricter prefix test. The RemoveAt
		/// processor never sees index -1, because that index occurs only in graph mode, where
		/// processors are not called.
		/// </summary>
		private bool TryRestartWithWholePart(List<string> anOriginalQueryStrings, int aVariantIndex)
		{
			string aText = aVariantIndex >= 0 ? anOriginalQueryStrings[aVariantIndex] : PrimaryQuery;
			return RestartQueryFromTrimmedIteratedString(aText, anOriginalQueryStrings, aVariantIndex, 0, aVariantIndex == anOriginalQueryStrings.Count - 1,
				delegate(List<string> aStringList) { aStringList.RemoveAt(aVariantIndex); });
		}

		/// <summary>
		/// Walks start positions at each space. From each start it tries the whole remainder and,
		/// if that fails, ever shorter space-bounded prefixes. The closures capture aSearchStart
		/// and aSplitIndex as variables and run during the call, so they see the current values.
		/// </summary>
		private void TryRestartWithSplitParts(List<string> anOriginalQueryStrings, int aVariantIndex)
		{
			string aText = aVariantIndex >= 0 ? anOriginalQueryStrings[aVariantIndex] : PrimaryQuery;
			int aSearchStart = 0;
			Action<List<string>> aRestoreTextPart = delegate(List<string> aStringList)
			{
				// Replaces the part with the text before the restart point; an empty result stays
				// as an empty part.
				aStringList[aVariantIndex] = aText.Substring(0, aSearchStart).TrimEnd();
			};
			while (aSearchStart >= 0)
			{
				string aRemainder = aText.Substring(aSearchStart).TrimStart();
				aSearchStart = aText.Length - aRemainder.Length;
				if (!RestartQueryFromTrimmedIteratedString(aRemainder, anOriginalQueryStrings, aVariantIndex, aSearchStart, aVariantIndex == anOriginalQueryStrings.Count - 1, aRestoreTextPart))
				{
					int aSplitIndex = aRemainder.LastIndexOf(' ', aRemainder.Length - 1);
					while (aSplitIndex >= 0)
					{
						string substringUsedInIteration = aRemainder.Substring(0, aSplitIndex).Trim();
						// Intermediate prefixes never count as the last part. On a match, the part
						// becomes the text before, then the text after the prefix. For example,
						// "springfield 4000 vic" with "4000" matching gives "springfield", "vic".
						RestartQueryFromTrimmedIteratedString(substringUsedInIteration, anOriginalQueryStrings, aVariantIndex, aSearchStart, false, delegate(List<string> aStringList)
						{
							string aRest = aRemainder.Substring(aSplitIndex).Trim();
							string aBefore = aText.Substring(0, aSearchStart).TrimEnd();
							aStringList.RemoveAt(aVariantIndex);
							if (aRest.Length > 0)
							{
								aStringList.Insert(aVariantIndex, aRest);
							}
							if (aBefore.Length > 0)
							{
								aStringList.Insert(aVariantIndex, aBefore);
							}
						});
						// Searches backward from just before the current prefix's end, so each
						// pass drops one more trailing word.
						aSplitIndex = aRemainder.LastIndexOf(' ', substringUsedInIteration.Length - 1);
					}
				}
				// Ends the walk once no further space follows.
				aSearchStart = aText.IndexOf(' ', aSearchStart);
			}
		}
		
		private bool RestartQueryFromTrimmedIteratedString(string aQueryStringRemainingFromIteration, List<string> anOriginalQueryStrings, int aRestartPoint, int aLastIndexStartReached, bool isLastVariant, Action<List<string>> aStringListProcessor)
		{
			// Checks whether the trimmed text is a postcode or the start of one; if so the query is
			// restarted from this point.

			Func<string, bool> aPostCodeFunction = isLastVariant ? new Func<string, bool>(CurrentPostcoder.IsValidPostCodeRestart) : new Func<string, bool>(CurrentPostcoder.IsValidPostCodePrefix);
			
			bool aSomethingRestarted = false;
			if (aPostCodeFunction(aQueryStringRemainingFromIteration))
			{
				PostcodeInfo aRestartData = new PostcodeInfo(aQueryStringRemainingFromIteration, aQueryStringRemainingFromIteration, CurrentPostcoder, SearchCountry);
				PostProcessQueryStrings(aRestartData, anOriginalQueryStrings, aRestartPoint, aLastIndexStartReached, aStringListProcessor);
				aSomethingRestarted = true;
			}

			// When the postcoder reports IsNZStyledPostCodeOneBreaker, the text is tried again
			// with a leading "0", for example "600" as "0600". That result is kept only if its
			// locality is empty or itself a valid postcode. Both attempts can succeed and add two
			// entries.
			if (CurrentPostcoder.IsNZStyledPostCodeOneBreaker)
			{
				string aBreakingNumberAddedTo0 = "0" + aQueryStringRemainingFromIteration;
				if (aPostCodeFunction(aBreakingNumberAddedTo0))
				{
					PostcodeInfo aRestartData2 = new PostcodeInfo(aBreakingNumberAddedTo0, aQueryStringRemainingFromIteration, CurrentPostcoder, SearchCountry);
					if (string.IsNullOrEmpty(aRestartData2.Locality) || CurrentPostcoder.IsValidPostCode(aRestartData2.Locality))
					{
						PostProcessQueryStrings(aRestartData2, anOriginalQueryStrings, aRestartPoint, aLastIndexStartReached, aStringListProcessor);
						aSomethingRestarted = true;
					}
				}
			}
			
			return aSomethingRestarted;
		}
		
		/// <summary>
		/// Without a graph, a real part index yields a new variant. In graph mode, the restart
		/// becomes a search query at a character offset instead, and the processor is ignored.
		/// </summary>
		private void PostProcessQueryStrings(PostcodeInfo aRestartData, List<string> anOriginalQueryStrings, int aRestartPoint, int aLastIndexStartReached, Action<List<string>> aStringListProcessor)
		{
			if (aRestartPoint >= 0 && QueryGraph == null)
			{
				PostProcessQueryStrings(aRestartData, anOriginalQueryStrings, aStringListProcessor);
			}
			else
			{
				UpdateOriginalStringsForIsSuffice(aRestartData, anOriginalQueryStrings, aRestartPoint, aLastIndexStartReached);
			}	
		}
		
		/// <summary>
		/// The offset treats the query as the primary query and parts joined by two-character
		/// separators. For example, primary "main st" (7), restart point 1, part 0 "springfield"
		/// (11) and inner start 5 give 7+2+11+2+5 = 27. For -1 only the inner start counts.
		/// </summary>
		private void UpdateOriginalStringsForIsSuffice(PostcodeInfo aRestartData, List<string> anOriginalQueryStrings, int aRestartPoint, int aLastIndexStartReached)
		{
			if (QueryGraph != null)
			{
				int aRestartLength = 0;
				if (aRestartPoint >= 0)
				{
					aRestartLength += PrimaryQuery.Length + 2;
				}
				for (int q = 0; q < aRestartPoint; ++q)
				{
					aRestartLength += anOriginalQueryStrings[q].Length + 2;
				}
				aRestartLength += aLastIndexStartReached;
				
				QueryGraph.AddSearchQuery(aRestartLength, aRestartData);
			}
		}
		
		/// <summary>
		/// Readable under a distance bias even without format flags, since the biased constructor
		/// sets it directly.
		/// </summary>
		public string PrimaryQuery
		{
			get
			{
				if (!HasDistanceBias && mCurrentAddressFormatFlags == 0)
				{
					throw new InvalidOperationException("Cannot request PrimaryQuery before search country is set.");
				}
				return mOriginalPrimaryQuery;
			}
			set
			{
				mOriginalPrimaryQuery = value;
			}
		}
		
		public string QueryStart
		{
			get { return mNormalizedPrimaryQuery; }
		}

		public string RawQuery
		{
			get { return mOriginalInput; }
		}
		
		public PostcodeInfo PrimaryPostcode
		{
			get
			{
				if (mCurrentAddressFormatFlags == 0)
				{
					throw new InvalidOperationException("Cannot request PrimaryQueryPostCode before search country is set.");
				}
				return mCurrentPostcode;
			}
			private set
			{
				mCurrentPostcode = value;
			}
		}

		public bool HasDistanceBias
		{
			get { return !(DistanceBias == -1d); }
		}

		/// <summary>
		/// Without a graph, this tests the parsed street number, which throws while flags are zero.
		/// With a graph, it asks whether any number match starts at index 0 of the normalized
		/// query.
		/// </summary>
		internal bool IsWithoutStreetNumber
		{
			get
			{
				if (QueryGraph == null)
				{
					return StreetNumber == null;
				}
				return !PossibleStreetNumbers.Exists(delegate(StreetNumberMatch match) { return match.Index == 0; });
			}
		}

		/// <summary>
		/// Equality compares parts element by element plus the postcode. Clone copies the parts
		/// list and clones the postcode shallowly.
		/// </summary>
		internal class QueryVariant
		{
			public List<string> Parts;
			public PostcodeInfo Postcode = new PostcodeInfo();

			public override bool Equals(object obj)
			{
				QueryVariant aOther = obj as QueryVariant;
				if (aOther == null)
				{
					return false;
				}
				return ArrayUtils.Equals<string>(Parts.ToArray(), aOther.Parts.ToArray()) && Postcode.Equals(aOther.Postcode);
			}

			public override int GetHashCode()
			{
				return base.GetHashCode();
			}

			public QueryVariant Clone()
			{
				QueryVariant aCopy = new QueryVariant();
				aCopy.Parts = new List<string>(Parts);
				aCopy.Postcode = Postcode.Clone();
				return aCopy;
			}
		}

		/// <summary>
		/// Index and Length are positions in the normalized whole query; SubStreet holds that
		/// match's parsed number or range.
		/// </summary>
		internal class StreetNumberMatch
		{
			public AddressRange SubStreet;
			public int Index;
			public int Length;
		}

		internal class ExclusionMatch
		{
			public NormalizationProfile.StreetNumberPriorityRegex Rule;
			public int Index;
			public int Length;
		}

		/// <summary>
		/// All positions refer to FullPath. The split substitution keeps lengths, so they also fit
		/// the original string.
		/// </summary>
		internal class CrossStreetMatch
		{
			public int Index;
			public int Length;
			public int FirstIndex;
			public int FirstLength;
		}

		/// <summary>
		/// Offset is where Text begins in the normalized whole query; 0 is the whole query.
		/// </summary>
		internal class PrimaryQuery2
		{
			public string Text;
			public int Offset;
		}

		/// <summary>
		/// Defaults describe "no postcode": empty strings and LatLon.Empty.
		/// </summary>
		internal class PostcodeInfo
		{
			public bool IsValidPostcode;
			public bool HasLeadingZero;
			public string Query = string.Empty;
			public string PostcodeText = string.Empty;
			public string Locality = string.Empty;
			public string OriginalText = string.Empty;
			public LatLon Location = LatLon.Empty;

			public PostcodeInfo()
			{
			}

			/// <summary>
			/// Query keeps the full text. HasLeadingZero is true only when aData is longer than
			/// aFullData and starts with "0", which is the zero-prefixed retry. A failed or empty
			/// parse resets PostcodeText to empty and leaves Location empty.
			/// </summary>
			public PostcodeInfo(string aData, string aFullData, DefaultProfiles aPostcoder, Country aCountry)
			{
				Query = aFullData;
				HasLeadingZero = aData.Length > aFullData.Length && aData.StartsWith("0", StringComparison.Ordinal);
				if (!string.IsNullOrEmpty(aData) && aPostcoder.TryParsePostcode(aData, aCountry, out PostcodeText, out IsValidPostcode, out OriginalText))
				{
					ResolveLocation(aPostcoder);
					return;
				}
				PostcodeText = string.Empty;
			}

			/// <summary>
			/// Takes aPostcode as already parsed and resolves its location without validation.
			/// </summary>
			public PostcodeInfo(string aQuery, string aPostcode, DefaultProfiles aPostcoder)
			{
				Query = aQuery;
				OriginalText = aQuery;
				PostcodeText = aPostcode;
				HasLeadingZero = false;
				ResolveLocation(aPostcoder);
			}

			/// <summary>
			/// Looks up the full postcode first and falls back to the locality part only when that
			/// lookup is invalid and the locality is shorter.
			/// </summary>
			private void ResolveLocation(DefaultProfiles aPostcoder)
			{
				string aRest;
				aPostcoder.SplitPostcode(PostcodeText, out Locality, out aRest);
				Location = aPostcoder.GetPostcodeLocation(PostcodeText);
				if (!Location.IsValid && PostcodeText.Length > Locality.Length)
				{
					Location = aPostcoder.GetPostcodeLocation(Locality);
				}
			}

			/// <summary>
			/// Only Query and PostcodeText take part; location, locality and the flags do not
			/// affect equality.
			/// </summary>
			public override bool Equals(object obj)
			{
				PostcodeInfo aOther = obj as PostcodeInfo;
				if (aOther == null)
				{
					return false;
				}
				return Query == aOther.Query && PostcodeText == aOther.PostcodeText && Query == aOther.Query;
			}

			public override int GetHashCode()
			{
				return base.GetHashCode();
			}

			/// <summary>
			/// A shallow field copy; the string fields are immutable, so changing them on the copy
			/// leaves the original alone.
			/// </summary>
			public PostcodeInfo Clone()
			{
				return (PostcodeInfo)MemberwiseClone();
			}
		}
	}
}

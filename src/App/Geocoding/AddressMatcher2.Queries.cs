using System;
using System.Collections.Generic;
using Zennetia.GeoBase;
using Zennetia.GeoBase.Addresses;

namespace App.Geocoding
{
	/// <summary> The query-building names the autocomplete index and query use </summary>
	internal partial class AddressMatcher2
	{
		public void SetIsSufficient(int start, AutocompleteQuery.PostcodeInfo postcode)
		{
			AddSearchQuery(start, postcode);
		}

		public void AddNumberQuery(int start, int length, global::App.Geocoding.AddressRange range)
		{
			AddEntry(start, length, range);
		}

		public void AddUnitQuery(int start, int length, AddressUnit unit)
		{
			AddAddress(start, length, unit);
		}

		public void AddExclusionQuery(int start, int length, bool hasSpace, bool hasComma, object extraData)
		{
			InsertNode(start, length, hasSpace, hasComma, extraData);
		}

		public AddressMatcher2 AddQuery(int start, int length)
		{
			return Subgraph(start, length);
		}

		public void AddAndQuery(int start, int length, AddressMatcher2 child, int level)
		{
			AddChild(start, length, child, level);
		}

		public void ProcessNode(MatchState2 start, Func<AddressMatcher2, MatchState2, bool> accepts)
		{
			FilterNodes(start, accepts);
		}

		public void AddLink(MatchState2 start, MatchState2 end, string name, List<Tariff> tokens, string[] words)
		{
			AddNames(start, end, name, tokens, words);
		}

		public List<AddressCandidate> FindPrimaryQueryNodes(List<AutocompleteQuery.PrimaryQuery2> queries, StreetNormalizationProfile profile)
		{
			return ResolveMatches(queries, profile);
		}

		public List<AddressCandidate> GetSecondaryQueries(string prefix, int offset, List<AddressCandidate> segments, NameParsing parsing, bool partialMatch)
		{
			return LookupEntries(prefix, offset, segments, parsing, partialMatch);
		}

		public void AddPrefixQueries(List<AddressCandidate> candidates, List<AutocompleteQuery.PrimaryQuery2> queries)
		{
			PrepareResults(candidates, queries);
		}

		/// <summary> Adds the candidate's text as an alternative over its span </summary>
		public void RemoveQuery(AddressCandidate candidate)
		{
			Update(candidate);
		}

		public List<MatchResult2> FindPostcodes(string text, EditDistance2.EditDistanceResult score, MatchState2 state, SubstituteKind kind, MatchOptions options, MatchFlags flags, bool trackPath, global::App.Geocoding.AddressRange rules, AddressPart part)
		{
			return MatchText(text, score, state, kind, options, flags, trackPath, rules, part);
		}
	}
}

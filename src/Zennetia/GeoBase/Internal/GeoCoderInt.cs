/*
 * Converts US and Canadian state and province names between their long forms and abbreviations,
 * and holds regex alternation strings for states, street-direction prefixes, French street types
 * and ZIP codes. ShortenState and LengthenState first ask the current thread's repository for a
 * country-specific geocoder that can map states. When no such mapper is found, they fall back to
 * the built-in name and abbreviation tables, which the static constructor builds. LengthenState
 * keeps its results in a small bounded cache shared by all threads and guarded by a single lock
 * object.
 */
using System;
using App.Geocoding;
using Zennetia.GeoBase;
using Zennetia.GeoBase.Collections;
using Zennetia.GeoBase.Repositories;
using Zennetia.GeoBase.Exceptions;


using StringUtil = Zennetia.GeoBase.StringUtil;

namespace Zennetia.GeoBase.Internal {
	/********************************************
	 * Implements all of the fanciest standardization logic
	 */
	[System.Runtime.InteropServices.ComVisible(false)]
	internal class GeoCoderInt
	{
		public GeoCoderInt()
		{
		}

		internal const string UsStateAbbreviationsAsRegex =
			 "al|ak|as|az|ar|ca|co|ct|dc|de|fl|ga|gu|hi|id|il|in|ia|ks|ky|la|me|mh|md|ma|mi|mn|ms|mo|mt|n" +
			 "e|nv|nh|nj|nm|ny|nc|nd|mp|oh|ok|or|pa|pr|ri|sc|sd|tn|tx|ut|vt|vi|vi|va|wa|wv|wi|wy";
		internal const string CanadaStateAbbreviationsAsRegex = "ab|bc|mb|nb|nf|nl|ns|nt|nu|on|pe|qc|sk|yt";
		internal const string StateAbbreviationsAsRegex =
			UsStateAbbreviationsAsRegex + "|" + CanadaStateAbbreviationsAsRegex;

		/// <summary>
		/// The whole alternation is captured as the named group "prefix", so callers read the
		/// matched direction or "saint" form from that group rather than from a group number.
		/// </summary>
		internal const string PrefixesAsRegex =
			 @"(?<prefix>northwest|northeast|southwest|southeast|north|south|west|east|ne|nw|se|sw|n|s|s" +
			 "o|e|w|st|saint)";

		/// <summary>
		/// The pattern is rebuilt and lowercased on every get. Matching it against lowercased input
		/// therefore also works for the accented French forms.
		/// </summary>
		internal static string TypeBeforesAsRegex {
			get {
				return
					(@"allée( de( l'| la)?| des| du| les| à)?|ancienne route|autoroute( de( l'| la)" +
					"?| des| du)?|ave|av|avenue( au| d'| de( l'| la)?| des| du| la)?|boulevard( d'| de(" +
					" l'| la)?| des| du| le| les)?|calle|carrefour du|carré( d'| de( l'| la)?| des| d" +
					"u)?|cercle( des)?|chaussée des|chemin( au| aux| chez| d'| de( ceinture du| front " +
					"du| l'| la| ligne de la)?| des| du| à)?|cité|concession|cordon du|cour( du)?|cou" +
					"rs( des| du)?|croissant( d'| de( l'| la)?| des| du)?|côte( d'| de( l'| la)?| des" +
					"|côte du|côte à)?|descente( de( la)?)?|domaine( du)?|dréve|escalier( de la| des)" +
					"?|esplanade|impasse( d'| de( l'| la)?| des| du)?|jetée|les jardins de|ligne des|" +
					"marché|montée( d'| de( l'| la)?| des| du| à)?|parc( de( l')?|parc du)?|passage( " +
					"du)?|passerelle( du)?|petit rang|petite côte des|place( au| d'| de( l'| la)?| de" +
					"s| du| l')|plateau|pont( de| de( l'| la)| des| du)|porte( des)?|promenade( de( l" +
					"'| la)?| des| du)?|quai|rang|rang d'|rang de|rang de l'|rang de la|rang des|rang " +
					"du|rond-point|route|route d'|route de|route de l'|route de la|route des|route du" +
					"|route à|route à la|rue( au| chez| d'| de( l'| la)?| des| du| l'| la| le| les| sur" +
					" la| à)?|ruelle( de( l'| la)?| des| du)?|sentier( de( l'| la)?| des| du)?|terrass" +
					"e( d'| de( l'| la)?| des| du)?|trait-carré( de la)?|traverse( de( la)?| des| du| l" +
					"')?|vallée des|vieux chemin( de)?|via|village( de)?|ville de|voie( de| des)?|île(" +
					" de la| du)").ToLower();
			}
		}

		internal const string UsLongStateNames =
			"Alabama|Alaska|American Samoa|Arizona|Arkansas|California|Colorado|Connecticut|District o" +
			"f Columbia|Delaware|Florida|Georgia|Guam|Hawaii|Idaho|Illinois|Indiana|Iowa|Kansas|Kentu" +
			"cky|Louisiana|Maine|Marshall Islands|Maryland|Massachusetts|Michigan|Minnesota|Mississipp" +
			"i|Missouri|Montana|Nebraska|Nevada|New Hampshire|New Jersey|New Mexico|New York|North Car" +
			"olina|North Dakota|Northern Mariana Islands|Ohio|Oklahoma|Oregon|Pennsylvania|Puerto Rico" +
			"|Rhode Island|South Carolina|South Dakota|Tennessee|Texas|Utah|Vermont|Us Virgin Islands|" +
			"U.S. Virgin Islands|Virginia|Washington|West Virginia|Wisconsin|Wyoming";

		internal const string CanadaLongStateNames =
			"Alberta|British Columbia|Manitoba|New Brunswick|Newfoundland and Labrador|Newfoundland and" +
			" Labrador|Nova Scotia|Northwest Territories|Nunavut|Ontario|Prince Edward Island|Quebec|S" +
			"askatchewan|Yukon Territory";
		/// <summary>
		/// The group "prefix" takes exactly five digits, and the optional group "suffix" takes two
		/// or four digits with or without a hyphen. For example, "12345-6789" gives prefix 12345
		/// and suffix 6789, and "1234567" gives prefix 12345 and suffix 67.
		/// </summary>
		internal const string ZipExp = @"(?<prefix>[0-9]{5})(-?(?<suffix>[0-9]{2}([0-9]{2})?))?";

		/// <summary>
		/// Lowercased long names followed by the abbreviations, all joined with '|', so the value
		/// can be used as a single alternation that accepts either form.
		/// </summary>
		protected static string __fullStates;
		static string[] __longStates;
		static string[] __shortStates;

		const int StateAbbreviationCacheSize = 20;
		/// <summary>
		/// The key is the caller's state text before punctuation is removed, paired with the
		/// country. The capacity is 20 entries.
		/// </summary>
		static BoundedCache<Pair<string, Country>, string> __stateAbbreviationCache =
			new BoundedCache<Pair<string, Country>, string>(StateAbbreviationCacheSize);

		static object __stateAbbreviationLock = new object();

		static GeoCoderInt()
		{
			string longStates = UsLongStateNames + "|" + CanadaLongStateNames;
			// The long-name and abbreviation arrays are paired by position, so both source lists
			// must keep their entries in matching order.
			__longStates = longStates.ToLower().Split('|');
			__shortStates = StateAbbreviationsAsRegex.Split('|');

			__fullStates = longStates.ToLower() + "|" + StateAbbreviationsAsRegex;
		}

		/// <summary>
		/// With a state mapper, an abbreviable name comes back uppercased, for example "Ontario"
		/// gives "ON". Input the mapper already treats as an abbreviation comes back unchanged.
		/// Anything else raises StateNotFoundException.
		/// </summary>
		public static string ShortenState(string state, Country country)
		{
			IGeoCoder coder = null;
			if (Repository.CurrentThreadRepository is LocalRepository)
			{
				LocalRepository localRepo = (LocalRepository)Repository.CurrentThreadRepository;
				coder = localRepo.GetGeoCoder(country);
			}

			IStateMapProvider statemap = coder as IStateMapProvider;
			if (statemap != null)
			{
				var lowerState = state.ToLower();
				StringUtil.RemovePunctuation(ref lowerState);
				try
				{
					lowerState = statemap.GetAbbrevState(lowerState);
					return lowerState.ToUpper();
				}
				catch (ArgumentOutOfRangeException)
				{
					try
					{
						lowerState = statemap.GetLongState(lowerState);
						// Reaching this line means the input is already an abbreviation the mapper
						// knows, so the caller's original text is returned.
						return state;
					}
					catch (ArgumentOutOfRangeException)
					{
						throw new StateNotFoundException(state);
					}
				}
			}
			// A geocoder that cannot map states leaves the text exactly as given.
			if (statemap == null && coder != null)
			{
				return state;
			}

			// The built-in tables cover only the USA and Canada, so other countries get the input
			// back unchanged.
			if (country != Country.USA && country != Country.Canada)
			{
				return state;
			}

			for (int i = 0; i < __longStates.Length; i++)
			{
				if (System.Globalization.CultureInfo.InvariantCulture.CompareInfo.Compare(__longStates[i], state, System.Globalization.CompareOptions.IgnoreCase) == 0)
				{
					return __shortStates[i].ToUpper();
				}
			}

			for (int i = 0; i < __shortStates.Length; i++)
			{
				if (System.Globalization.CultureInfo.InvariantCulture.CompareInfo.Compare(__shortStates[i], state, System.Globalization.CompareOptions.IgnoreCase) == 0)
				{
					return __shortStates[i].ToUpper();
				}
			}
			return state;
		}

		/// <summary>
		/// Uppercases the first character and any character that follows a space, '(' or '-', and
		/// lowercases every other character. For example, "NEWFOUNDLAND AND LABRADOR" becomes
		/// "Newfoundland And Labrador".
		/// </summary>
		static string Dress(string name)
		{
			string ret = string.Empty;
            for (int i = 0; i < name.Length; i++)
            {
                if (i == 0 || name[i - 1] == ' ')
                {
                    ret += char.ToUpper(name[i]);
                }
                else if (name[i - 1] == '(' || name[i - 1] == '-')
                {
                    ret += char.ToUpper(name[i]);
                }
                else
                {
                    ret += char.ToLower(name[i]);
                }
            }
			return ret.Trim();
		}

		/// <summary>
		/// If no long form is found, the dressed input is returned, so "zz" becomes "Zz". That
		/// result is cached as well.
		/// </summary>
		internal static string LengthenState(string state, Country country)
		{
			Pair<string, Country> key = new Pair<string, Country>(state, country);

			// The lock covers only cache access. Two threads can therefore both miss and compute
			// the same value, and the later write simply overwrites the earlier one with an equal
			// result.
			lock (__stateAbbreviationLock)
			{
				if (__stateAbbreviationCache.ContainsKey(key))
				{
					return __stateAbbreviationCache[key];
				}
			}

			StringUtil.RemovePunctuation(ref state);
			IStateMapProvider statemap = GetStateMapProviderForCountry(country);
			string longState = GetLongState(state, statemap);

			if (longState == null)
			{
				longState = Dress(state);
			}
			lock (__stateAbbreviationLock)
			{
				__stateAbbreviationCache[key] = longState;
			}
			return longState;
		}

		static IStateMapProvider GetStateMapProviderForCountry(Country country)
		{
			try
			{
				// An unset repository is treated as having no mapper, so lookups fall back to the
				// built-in tables.
				return GetStateMapProviderForCountry(country, Repository.CurrentThreadRepository);
			}
			catch(RepositoryNotSetException)
			{
			}
            return null;
		}

		static IStateMapProvider GetStateMapProviderForCountry(Country country, Repository repo)
		{
			if (repo is LocalRepository)
			{
				return ((LocalRepository)repo).GetGeoCoder(country) as IStateMapProvider;
			}
			return null;
		}

		/// <summary>
		/// Returns null when neither the mapper nor the tables recognise the state. LengthenState
		/// treats null as the signal to dress the input itself.
		/// </summary>
		static string GetLongState(string state, IStateMapProvider statemap)
		{
			string longState = null;
			if (statemap != null)
			{
				try
				{
					var tempLongState = statemap.GetLongState(state);
					// A mapper that echoes the input back gives no long form, so the built-in
					// table is tried next.
					if (!string.Equals(tempLongState, state, StringComparison.OrdinalIgnoreCase))
					{
						longState = Dress(tempLongState);
					}

				}
				catch (StateNotFoundException)
				{
					// The input is kept as the result without dressing, which also stops the table
					// fallback.
					longState = state;
				}
			}

			if (longState == null)
			{
				// This fallback does not check the country. For example, "on" finds "Ontario" even
				// when the country is the USA.
				for (int i = 0; i < __shortStates.Length; i++)
				{
					// This is an exact match against the lowercase abbreviations, ignoring case.
					if (string.Equals(__shortStates[i], state, StringComparison.OrdinalIgnoreCase))
					{
						longState = Dress(__longStates[i]);
						break;
					}
				}
			}

			return longState;
		}
	}
}

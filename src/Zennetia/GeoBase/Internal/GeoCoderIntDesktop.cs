/*
 * Turns free-text addresses into structured street, city, state and postcode candidates, geocodes
 * them against native GeoBase search files, and scores and filters the hits. Prepare and
 * PrepareAddress split the text into StreetAddressMatch candidates, each paired by list position
 * with a native gb_geocode_addr query. GeoCode runs a fixed cascade of searches per candidate
 * (postcode suffix, region, cross street, zip, inferred city, city, number-less variants, free
 * street, state) and stops at the first step that reports a good match. ProcessResults turns
 * native hits into GeocodeAddress objects and scores them through GetConfidence, whose per-part
 * helpers feed a Confidence informer; ReturnResults then keeps the best hits and removes those at
 * the same place. Unmanaged strings created for queries are released through Cleanup or
 * FreeHGlobal on the paths that use them, and the singleton Instance, ParserLock and Behaviour are
 * shared by all callers.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Runtime.InteropServices;
using Zennetia.GeoBase.Util;
using Zennetia.GeoBase.Repositories;
using Zennetia.GeoBase.Exceptions;
using App.Geocoding;

namespace Zennetia.GeoBase.Internal
{
    [Unobfuscated, ComVisible(false)]
    class GeoCoderIntDesktop : GeoCoderInt, IGeoCoderIntDesktop
    {
        /// <summary>
        /// Created eagerly with the type, so the constructor's many regex compilations run once;
        /// callers reach it through Instance instead of building new parsers.
        /// </summary>
        private static readonly GeoCoderIntDesktop __instance = new GeoCoderIntDesktop();
        public static object ParserLock = new object();
        /// <summary>
        /// Process-wide parsing options. GeoCode passes this value down to the per-candidate
        /// cascade, where the NoStreetFreeSearch flag suppresses the final free street searches.
        /// </summary>
        internal static ParsingBehaviour Behaviour = ParsingBehaviour.Default;

        internal static GeoCoderIntDesktop Instance
        {
            get { return __instance; }
        }

        /// <summary>
        /// Handles input where the text read as a city is in fact a full state name. If prep.City
        /// matches _isStateRegex in full, the text moves to prep.State, City is cleared, and
        /// FixUpSAM expands a copy of res[i] into one or more candidates. Each candidate is
        /// appended to possibleMatches and its native query to possibleAddresses at the same time,
        /// keeping the two lists aligned by index. prep is changed through ref, so the caller sees
        /// the new State; possibleSams is replaced only when the regex matches.
        /// </summary>
        private void MakeQueryWithCityAsStateIfValid(Country country, List<gb_geocode_addr> possibleAddresses, List<StreetAddressMatch> possibleMatches, ref ParseState prep, StreetAddressMatch[] res, ref string working, int i, bool canadianPC, ref bool longZip, ref StreetAddressMatch[] possibleSams)
        {
            // Regex.Match throws ArgumentNullException on null input, so callers must only call
            // this with a non-null prep.City; both call sites check or set it first.
            var m = _isStateRegex.Match(prep.City);

            if (m.Success)
            {
                prep.State = prep.City;
                prep.City = null;

                // A copy is expanded because FixUpSAM writes region, city, postcode and sometimes
                // name into the match it is given; res[i] itself stays as the plain city reading.
                var sam = new StreetAddressMatch(res[i]);

                possibleSams = FixUpSAM(sam, ref prep, ref working, canadianPC, ref longZip, country);

                // Adds each expansion to both lists in the same step; later code indexes gm and
                // allmatches together, so they must never drift apart.
                for (int j = 0; j < possibleSams.Length; j++)
                {
                    possibleAddresses.Add(PrepareTheRest(possibleSams[j], ref prep, ref working, canadianPC, longZip, country));
                    possibleMatches.Add(possibleSams[j]);
                }
            }
        }

        /// <summary>
        /// Explicit interface member that forwards to the internal method so callers outside the
        /// assembly see the same behaviour.
        /// </summary>
        void IGeoCoderIntDesktop.AddBackupCrossMatches(StreetAddressMatch match, Country country, List<StreetAddressMatch> matches, List<gb_geocode_addr> addrs)
        {
            AddBackupCrossMatches(match, country, matches, addrs);
        }

        /// <summary>
        /// For each cross street of match, adds a candidate with the two streets swapped: the new
        /// main street takes the cross street's type, prefix, name and suffix, and a full copy of
        /// the first match becomes its sole cross street. The candidate is flagged backup, so
        /// GeocodeAddressSet only tries it on the second pass when the first pass found nothing.
        /// match must already be in matches, and addrs must be aligned with matches, because the
        /// zip is read from addrs at match's index; a null cross_street array makes the foreach
        /// throw.
        /// </summary>
        internal void AddBackupCrossMatches(StreetAddressMatch match, Country country, List<StreetAddressMatch> matches, List<gb_geocode_addr> addrs)
        {
            foreach (StreetAddressMatch crossMatch in match.cross_street)
            {
                // backupCross is taken before any field changes, so it keeps the first street's
                // full parsing, including its own cross_street array.
                var backupMatch = new StreetAddressMatch(match);
                var backupCross = new StreetAddressMatch(match);

                // Only the street-naming fields are swapped; number, city, region and postcode
                // stay those of the first street so the search area is unchanged.
                backupMatch.bf_type = crossMatch.bf_type;
                backupMatch.prefix = crossMatch.prefix;
                backupMatch.af_type = crossMatch.af_type;
                backupMatch.name = crossMatch.name;
                backupMatch.original_name = crossMatch.original_name;
                backupMatch.suffix = crossMatch.suffix;

                backupMatch.cross_street = new StreetAddressMatch[] { backupCross };
                backupMatch.backup = true;

                // The zip comes from the native query built for the first match; IndexOf returning
                // -1 (match not in the list) would make addrs[-1] throw.
                var prep = new ParseState
                           	{
                           		City = backupMatch.city,
                           		State = backupMatch.region,
                           		Zip = addrs[matches.IndexOf(match)].zip
                           	};
                // Passed as the working string only to satisfy PrepareTheRest's signature;
                // PrepareTheRest reads just match and prep.
                var postcode = backupMatch.postcode;
                // Query and match are appended together so the index pairing between addrs and
                // matches holds for the new entry; the loop walks the cross_street array, so
                // growing the lists here does not disturb it.
                addrs.Add(PrepareTheRest(backupMatch, ref prep, ref postcode, false, false, country));
                matches.Add(backupMatch);
            }
        }

        /// <summary>
        /// Street-type abbreviations and short type words, pipe-separated, spliced into
        /// _typeAfMatch as the shortForm alternative. A repeated entry such as aly changes nothing,
        /// because alternation just tries it twice.
        /// </summary>
        private const string ShortForms =
            "allee|aly|ally|aly|anex|anx|annx|arc|av|ave|aven|avenu|avn|avnue|bayoo|" +
            "byu|bch|bnd|blf|bluf|blfs|bot|btm|bottm|blvd|boul|boulv|bvd|br|brnch|brdge|brg|brk|brks|bg|bgs|" +
            "byp|bypa|bypas|byps|cp|cmp|canyn|cyn|cnyn|cpe|cswy|cen|ctr|cent|centr|centre|cnter|cntr|" +
            "ctrs|cir|circ|circl|crcl|crcle|cirs|clf|clfs|clb|cmn|cmns|cor|cors|crse|ct|cts|cv|cvs|crk|" +
            "cres|crsent|crsnt|crst|xing|crssng|xrd|xrds|curv|dl|dm|div|dv|dvd|dr|driv|drv|drs|est|ests|" +
            "exp|expy|expr|express|expw|ext|extn|extnsn|exts|fls|fry|frry|fld|flds|flt|flts|frd|frds|frst|" +
            "forg|frg|frgs|frk|frks|ft|fwy|freewy|frway|frwy|gdn|gardn|grden|grdn|gdns|grdns|gtwy|gatewy|" +
            "gatway|gtway|gln|glns|grn|grns|grov|grv|grvs|harb|hbr|harbr|hrbor|hbrs|hvn|ht|hts|hwy|highwy|" +
            "hiway|hiwy|hway|hl|hls|hllw|holw|holws|inlt|is|islnd|iss|islnds|isles|jct|jction|jctn|junctn|" +
            "juncton|jctns|jcts|ky|kys|knl|knol|knls|lk|lks|land|lndg|lndng|ln|lgt|lgts|lf|lck|lcks|ldg|" +
            "ldge|lodg|mnr|mnrs|mdw|mdws|medows|ml|mls|missn|msn|mssn|mtwy|mnt|mt|mntain|mtn|mntn|mountin|" +
            "mtin|mntns|mtns|nck|orch|orchrd|ovl|opas|pk|prk|pkwy|parkwy|pkway|pky|pkwys|psge|paths|pikes|pne|pnes|" +
            "pl|pln|plns|plz|plza|pt|pts|prt|prts|pr|prr|rad|radl|radiel|rnch|ranches|rnchs|rpd|rpds|rst|" +
            "rdg|rdge|rdgs|riv|rvr|rivr|rd|rds|rte|shl|shls|shoar|shr|shoars|shrs|skwy|spg|spng|sprng|" +
            "spgs|spngs|sprngs|sq|sqr|sqre|squ|sqrs|sqs|sta|statn|stn|stra|strav|straven|stravn|strvn|" +
            "strvnue|strm|streme|st|strt|str|sts|smt|sumit|sumitt|ter|terr|trwy|trce|traces|trak|tracks|trk|trks|" +
            "trfy|trl|trails|trls|trlr|trlrs|tunel|tunl|tunls|tunnels|tunnl|trnpk|tpke|turnpk|upas|un|uns|" +
            "vly|vally|vlly|vlys|vdct|via|viadct|vw|vws|vill|vlg|villag|villg|villiage|vlgs|vl|vis|vist|" +
            "vst|vsta|wy|wl|wls|bay|fall|isle|land|loop|mall|mews|oval|park|pass|path|pike|ramp|row|rue|run|spur|" +
            "walk|wall|way|ways";

        /// <summary>
        /// Full street-type words, spliced into _typeAfMatch as the longForm alternative; since
        /// longForm is tried before shortForm, a word in both lists (such as bayoo) is captured as
        /// longForm and then shortened through LongSuffixAbbreviations.
        /// </summary>
        private const string LongForms =
            "alley|annex|arcade|avenue|bayou|bayoo|beach|bend|bluff|bluffs|bottom|boulevard|" +
            "branch|bridge|brook|brooks|burg|burgs|bypass|camp|canyon|cape|causeway|center|centers|circle|circles|cliff|cliffs|club|common|commons|corner|" +
            "corners|course|court|courts|cove|coves|creek|crescent|crest|crossing|crossroad|crossroads|crt|curve|dale|dam|divide|drive|drives|estate|estates|" +
            "expressway|extension|extensions|falls|ferry|field|fields|flat|flats|ford|fords|forest|forests|forge|forges|fork|forks|fort|freeway|garden|gardens|" +
            "gateway|glen|glens|green|greens|grove|groves|harbor|harbors|haven|heights|highway|hill|hills|hollow|hollows|inlet|island|islands|junction|junctions|key|keys|" +
            "knoll|knolls|lake|lakes|landing|lane|light|lights|loaf|lock|locks|lodge|loops|manor|manors|meadow|meadows|mill|mills|mission|motorway|mount|mountain|mountains|neck|" +
            "orchard|overpass|parks|parkway|parkways|passage|pine|pines|place|plain|plains|plaza|point|points|port|ports|prairie|radial|ranch|rapid|rapids|rest|ridge|ridges|" +
            "river|road|roads|route|shoal|shoals|shore|shores|skyway|spring|springs|spurs|square|squares|station|stravenue|stream|street|streets|summit|terrace|" +
            "throughway|trace|track|trafficway|trail|trailer|tunnel|turnpike|underpass|union|unions|valley|valleys|viaduct|view|views|village|villages|ville|vista|walks|well|wells";

        /// <summary>
        /// Maps full street-type words to the abbreviation stored in af_type, e.g. boulevard to
        /// blvd. Several plurals map to the singular form (commons to cmn, crossroads to xrd,
        /// hollows to holw), so both spellings compare equal when types are scored. Keys are
        /// lowercase and the default comparer is case-sensitive, so callers pass lowercased text.
        /// </summary>
        private static readonly Dictionary<string, string> LongSuffixAbbreviations = new Dictionary<string, string>
            {
                {"alley", "aly"}, {"annex", "anx"}, {"arcade", "arc"}, {"avenue", "ave"}, {"bayoo", "byu"}, {"bayou", "byu"},
                {"beach", "bch"}, {"bend", "bnd"}, {"bluff", "blf"}, {"bluffs", "blfs"}, {"bottom", "btm"}, {"boulevard", "blvd"},
                {"branch", "br"}, {"bridge", "brg"}, {"brook", "brk"}, {"brooks", "brks"}, {"burg", "bg"}, {"burgs", "bgs"},
                {"bypass", "byp"}, {"camp", "cp"}, {"canyon", "cyn"}, {"cape", "cpe"}, {"causeway", "cswy"}, {"center", "ctr"},
                {"centers", "ctrs"}, {"circle", "cir"}, {"circles", "cirs"}, {"cliff", "clf"}, {"cliffs", "clfs"}, {"club", "clb"},
                {"common", "cmn"}, {"commons", "cmn"}, {"corner", "cor"}, {"corners", "cors"}, {"course", "crse"}, {"court", "ct"},
                {"courts", "cts"}, {"cove", "cv"}, {"coves", "cvs"}, {"creek", "crk"}, {"crescent", "cres"}, {"crest", "crst"},
                {"crossing", "xing"}, {"crossroad", "xrd"}, {"crossroads", "xrd"}, {"crt", "ct"}, {"curve", "curv"}, {"dale", "dl"},
                {"dam", "dm"}, {"divide", "dv"}, {"drive", "dr"}, {"drives", "drs"}, {"estate", "est"}, {"estates", "ests"},
                {"expressway", "expy"}, {"extension", "ext"}, {"extensions", "exts"}, {"falls", "fls"}, {"ferry", "fry"}, {"field", "fld"},
                {"fields", "flds"}, {"flat", "flt"}, {"flats", "flts"}, {"ford", "frd"}, {"fords", "frds"}, {"forest", "frst"},
                {"forests", "frst"}, {"forge", "frg"}, {"forges", "frgs"}, {"fork", "frk"}, {"forks", "frks"}, {"fort", "ft"},
                {"freeway", "fwy"}, {"garden", "gdn"}, {"gardens", "gdns"}, {"gateway", "gtwy"}, {"glen", "gln"}, {"glens", "glns"},
                {"green", "grn"}, {"greens", "grns"}, {"grove", "grv"}, {"groves", "grvs"}, {"harbor", "hbr"}, {"harbors", "hbrs"},
                {"haven", "hvn"}, {"heights", "hts"}, {"highway", "hwy"}, {"hill", "hl"}, {"hills", "hls"}, {"hollow", "holw"},
                {"hollows", "holw"}, {"inlet", "inlt"}, {"island", "is"}, {"islands", "iss"}, {"junction", "jct"}, {"junctions", "jcts"},
                {"key", "ky"}, {"keys", "kys"}, {"knoll", "knl"}, {"knolls", "knls"}, {"lake", "lk"}, {"lakes", "lks"},
                {"landing", "lndg"}, {"lane", "ln"}, {"light", "lgt"}, {"lights", "lgts"}, {"loaf", "lf"}, {"lock", "lck"},
                {"locks", "lcks"}, {"lodge", "ldg"}, {"loops", "loop"}, {"manor", "mnr"}, {"manors", "mnrs"}, {"meadow", "mdw"},
                {"meadows", "mdws"}, {"mill", "ml"}, {"mills", "mls"}, {"mission", "msn"}, {"motorway", "mtwy"}, {"mount", "mt"},
                {"mountain", "mtn"}, {"mountains", "mtns"}, {"neck", "nck"}, {"orchard", "orch"}, {"overpass", "opas"}, {"parks", "park"},
                {"parkway", "pkwy"}, {"parkways", "pkwy"}, {"passage", "psge"}, {"pine", "pne"}, {"pines", "pnes"}, {"place", "pl"},
                {"plain", "pln"}, {"plains", "plns"}, {"plaza", "plz"}, {"point", "pt"}, {"points", "pts"}, {"port", "prt"},
                {"ports", "prts"}, {"prairie", "pr"}, {"radial", "radl"}, {"ranch", "rnch"}, {"rapid", "rpd"}, {"rapids", "rpds"},
                {"rest", "rst"}, {"ridge", "rdg"}, {"ridges", "rdgs"}, {"river", "riv"}, {"road", "rd"}, {"roads", "rds"},
                {"route", "rte"}, {"shoal", "shl"}, {"shoals", "shls"}, {"shore", "shr"}, {"shores", "shrs"}, {"skyway", "skwy"},
                {"spring", "spg"}, {"springs", "spgs"}, {"spurs", "spur"}, {"square", "sq"}, {"squares", "sqs"}, {"station", "sta"},
                {"stravenue", "stra"}, {"stream", "strm"}, {"street", "st"}, {"streets", "sts"}, {"summit", "smt"}, {"terrace", "ter"},
                {"throughway", "trwy"}, {"trace", "trce"}, {"track", "trak"}, {"trafficway", "trfy"}, {"trail", "trl"}, {"trailer", "trlr"},
                {"tunnel", "tunl"}, {"turnpike", "tpke"}, {"underpass", "upas"}, {"union", "un"}, {"unions", "uns"}, {"valley", "vly"},
                {"valleys", "vlys"}, {"viaduct", "via"}, {"view", "vw"}, {"views", "vws"}, {"village", "vlg"}, {"villages", "vlgs"},
                {"ville", "vl"}, {"vista", "vis"}, {"walks", "walk"}, {"well", "wl"}, {"wells", "wls"}
            };

        /// <summary>
        /// Patterns compiled once in the constructor and read by every parse; all but _bfMatch
        /// carry IgnoreCase plus the repository's option flags.
        /// </summary>
        private readonly Regex _typeAfMatch;
        private readonly Regex _numberMatch;
        private readonly Regex _numberRangeMatch;
        private readonly Regex _stateMatch;
        private readonly Regex _twoLetterStateMatch;
        private readonly Regex _isStateRegex;
        private readonly Regex _prefixMatch;
        private readonly Regex _bfMatch;
        private readonly Regex _trueSuffixMatch;
        private readonly Dictionary<string, int> _cardinalNumbers;
        private readonly Dictionary<string, int> _ordinalNumbers;
        private readonly Regex _removeNumberExtn;
        private readonly Regex _zipMatch;
        private readonly Regex _zipMatch4Digit;
        private readonly Regex _zipGenMatch;
        private readonly Regex _zipEndMatch;
        private readonly Regex _canadaPostCodeMatch;
        private readonly Regex _removeOddness;
        private readonly Regex _crossMatch;
        private readonly Regex _highwayMatch;
        private readonly Regex _suiteMatch;
        private readonly Regex _alphaMatch;
        private readonly Regex _numAlphaMistakeMatch;
        private readonly Regex _numberTestRegex;
        private readonly Regex _streetNumMatch;
        private readonly Regex _cityMatch;
        private readonly Regex _cityWithDirectionMatch;
        /// <summary>
        /// Marks the end of a search-file array; GetCityStateFromPostcode stops at -1, ApproxSearch
        /// skips it, and FindZipWithSuffix stops at any negative entry.
        /// </summary>
        internal const int EndOfSearchArray = -1;
        const long TooManyStreetsForSearchByStreet = 1000000 / 2;

        public GeoCoderIntDesktop()
        {
            // Shared options for nearly every pattern below; Repository.RegexOption adds whatever
            // flags the repository asks for.
            var options = RegexOptions.IgnoreCase | Repository.RegexOption;

            // Catches a house number glued to a name, e.g. 12main gives number 12 and name main;
            // PrepareAddress applies it as a last pass to candidates with no number.
            _numAlphaMistakeMatch = new Regex(@"^(?<number>[0-9]+)(?<name>[a-z].*)$", options);

            // Finds a street-type word preceded by a space and followed by end, space or comma,
            // optionally with a number or compass suffix (dirsuff) and a short road id.
            // RightToLeft makes the match nearest the end win: in lake shore drive it picks drive,
            // not shore, and ProcessTypeAfterMatch then re-runs it on the name to get the
            // lower-confidence split.
            _typeAfMatch = new Regex(
                " (?<typeafter>(?<longForm>" + LongForms + @")|(?<shortForm>" + ShortForms + @"))" +
                @"\.?(( \d+)?(?<dirsuff> \d+| north( east| west)?| south( east| west)?| west" +
                @"| east| ne| nw| se| sw| n( w| e)?| s( w| e)?| e| w))?(?<roadid>-?(?>[a-z]{0,3})(?:(?>\d{1,3})[a-z]{0,3}))?(?<tailsuff>$| |,)", options | RegexOptions.RightToLeft);

            // A trailing compass word or letter that follows a space or, through the lookbehind, a
            // digit; RightToLeft picks the last one. ouest and o are accepted here and turned into
            // w by Suffice.
            _trueSuffixMatch = new Regex(
                @"( |(?<=[0-9]))(?<compassdir>north|south|west|east|ouest|ne|nw|se|sw|n|s|e|w|o)(?<terminator>[ ,]|$)",
                RegexOptions.RightToLeft | options);

            // Leading house number, optionally with a letter before or after, and an optional
            // second number after a hyphen or slash. A remainder starting with a space is
            // required, so a bare 12 fails, while 12-14 main st gives firstnum 12, secondnum 14
            // and remainder " main st".
            _numberMatch = new Regex(@"^[a-z]?(?<firstnum>[0-9]+)(-?[a-z])?([-/](?<secondnum>[0-9]+))?(?<remainder> .*)", options);

            // A whole token that is a number or number range with optional letters, e.g. 100-120
            // or 12a; PrepareAddress applies it word by word to street names that carry no house
            // number.
            _numberRangeMatch = new Regex(@"^(?<firstnum>[0-9]+)[a-z]?(-(?<secondnum>[0-9]+)[a-z]?)$", options);

            // A leading directional or st/saint prefix. remaining must start with a digit, space
            // or hyphen, so the prefix has to be its own word: "n main st" gives prefix n, while
            // "north" alone does not match.
            _prefixMatch =
                new Regex(@"^(?<prefix>northwest|northeast|southwest|southeast|north|south|west|east|" +
                          @"ne|nw|se|sw|n|s|so|e|w|st|saint)\.?(?<remaining>[0-9 \-]+.*)", options);

            // TypeBeforesAsRegex comes from the base class and is normalised the same way as input
            // text. _bfMatch is compiled without IgnoreCase, which works because ParseAddress
            // lowercases its text before matching.
            var bfString = TypeBeforesAsRegex;
            StringUtil.NormalizeWords(ref bfString);
            _bfMatch = new Regex(
                string.Format("^ ?(?<bftype>{0}) +(?<rest>.*)", bfString)
                );

            // A leading fraction such as "1/2 " before a street name; CleanupMatches strips it, so
            // "1/2 main" becomes main.
            _removeOddness = new Regex(@"^([0-9]+/[0-9]+) ", options);
            // An ordinal number such as 5th or 22nd ending at a space or end of text. It is not
            // anchored, so it can match inside a longer name, and callers keep only the digits.
            _removeNumberExtn = new Regex(@"(?<number>[0-9]+)(?<suffix>st|nd|rd|th)( |$)", options);
            // Intersection markers: an ampersand, an at-sign, or the word and between spaces.
            _crossMatch = new Regex(@"(&|@| and )", options);
            // Splits a leading number from optional hyphen, second number and letters, so
            // StreetNameConfidence can compare 5 and 5th by number alone.
            _numberTestRegex = new Regex(@"^(?<number>[0-9]+)(?<hyphen>-)?(?<number2>[0-9]+)?([a-z]*)", options);

            // A whole-string US zip: five digits, then optionally 2 or 4 more after an optional
            // hyphen. 12345-6789 gives prefix 12345 and suffix 6789, and 123456789 also matches.
            _zipMatch = new Regex(@"^(?<prefix>[0-9]{5})(-?(?<suffix>[0-9]{2}([0-9]{2})?))?$", options);

            _zipMatch4Digit = new Regex("^[0-9]{4}$", options);

            // Finds a five-digit zip anywhere, bounded by start, space or comma. The greedy
            // beforezip makes the rightmost usable zip win, and the text on either side is kept so
            // the caller can rejoin it.
            _zipGenMatch = new Regex(
                "(?<beforezip>.*)(^|[ ,]) *(?<prefix>[0-9]{5})(-?(?<suffix>[0-9]{2}([0-9]{2})?))? *([ ,]|$)(?<afterzip>.*)",
                options);

            // A zip (optional -4) at the very end, with everything before it in beforezip;
            // PrepareAddress uses it when no state name was found.
            _zipEndMatch =
                new Regex(@"^(?<beforezip>|.*[ ,])(?<zip>[0-9]{5})(-[0-9]{4})? *$", options);

            // Canadian postcode shape: letter-digit-letter, then an optional digit-letter-digit
            // after an optional space; it is not anchored, so it can match inside a longer string.
            _canadaPostCodeMatch =
                new Regex(@"(?<pc>[a-z][0-9][a-z]) ?(?<pc2>[0-9][a-z][0-9])?", options);


            // Recognises highway names in three forms: a system marker (i, us, sr or a state
            // abbreviation) with an optional hyphen, a route or highway word with optional state,
            // or a US highway phrase. Then come a 1-4 digit number, optional split letters and an
            // optional bannered word. For example us-101 gives intermarker us and number 101;
            // since the number is at most four digits, int.Parse on it cannot overflow.
            _highwayMatch =
                new Regex(@"^ *((?<prefix>[a-z]) +)?(((?<intermarker>i|us|sr|" +
                                 StateAbbreviationsAsRegex + @") *-? *)|(?<statemarker>(state +)?(rt|rte|route|highway|hwy)( +|\-))|" +
                                 @"(?<isUShwy>((us|united states) *)? +(hwy|highway)( +|\-)))(?<number>[0-9]{1,4})(?<split>[a-z]+)?(?<bannered> [a-z]+)?( |,|$)", options);

            // Digit words plus stems. StringToInt strips teen or ty first, so thirteen is read as
            // thir plus ten (13), fifty as fif times ten (50) and twenty as twen times ten (20).
            _cardinalNumbers = new Dictionary<string, int>
                                   {
                                       {"one", 1},
                                       {"two", 2},
                                       {"three", 3},
                                       {"four", 4},
                                       {"five", 5},
                                       {"six", 6},
                                       {"seven", 7},
                                       {"eight", 8},
                                       {"nine", 9},
                                       {"ten", 10},
                                       {"eleven", 11},
                                       {"twelve", 12},
                                       {"thir", 3},
                                       {"for", 4},
                                       {"fif", 5},
                                       {"eigh", 8},
                                       {"twen", 2}
                                   };

            // Ordinal stems left after Ordinal strips a trailing th: fourth gives four, twelfth
            // gives twelf, ninth gives nin. first, second and third keep their st, nd and rd
            // endings, so they are stored whole.
            _ordinalNumbers = new Dictionary<string, int>();
            _ordinalNumbers.Add("first", 1);
            _ordinalNumbers.Add("second", 2);
            _ordinalNumbers.Add("third", 3);
            _ordinalNumbers.Add("four", 4);
            _ordinalNumbers.Add("fif", 5);
            _ordinalNumbers.Add("six", 6);
            _ordinalNumbers.Add("seven", 7);
            _ordinalNumbers.Add("eigh", 8);
            _ordinalNumbers.Add("nin", 9);
            _ordinalNumbers.Add("ten", 10);
            _ordinalNumbers.Add("eleven", 11);
            _ordinalNumbers.Add("twelf", 12);
            _ordinalNumbers.Add("thir", 3);
            _ordinalNumbers.Add("nine", 9);
            _ordinalNumbers.Add("twen", 2);
            _ordinalNumbers.Add("for", 4);

            // _isStateRegex accepts only a whole string that is a full state name; _stateMatch
            // finds the last full state name bounded by whitespace or commas anywhere in the text.
            _isStateRegex = new Regex(@"^(" + __fullStates + ")$", options);
            _stateMatch =
                new Regex(@"(^(\s\,)*|[\s\,])(?<state>" + __fullStates + @")([\s\,]|$)",
                          RegexOptions.RightToLeft | options);
            // Any two letters at the start followed by space, comma or end. The letters are not
            // checked against a state list, so the zip loop in PrepareAddress takes whatever two
            // letters lead the remainder.
            _twoLetterStateMatch =
                new Regex(@"^(?<state>[a-z]{2})(?<terminator>[ ,]|$)",
                          options);

            // A suite, apartment, unit or # marker followed by a word or hyphenated word;
            // ParseAddress removes it from the street text and from the rest.
            _suiteMatch =
                new Regex(@"(^|\b)\s*(?<prefix>suite[ #]|apartment[ #]|appartment[ #]|apt[ #]|ste[ #]|unit[ #]|#)\s*(?<value>(\w+\-\w+|\w+))($|\b)", options);

            _alphaMatch = new Regex("[a-z]", options);

            // True when the whole text is a house number or number range such as 34 or 12a-14b;
            // PrepareAddress uses it to rejoin "34, shea st" style input.
            _streetNumMatch = new Regex(@"^\d+[a-z]?(?:-\d+[a-z]?)?$", options);

            // The leading run of letter-only words. With "springfield, il 62701" the city group is
            // "springfield," and PrepareAddress leaves "il 62701" for the state and zip loop.
            _cityMatch = new Regex(@"^ ?(?<city>([a-z]+ )*[a-z]+( |,|$))", options);
            // Abbreviated direction before a city name; FixCityName switches on the first letter,
            // so sth becomes south and nt becomes north.
            _cityWithDirectionMatch = new Regex(@"^(?<direction>nt|sth|n|s|e|w)\.? (?<city>.*)", options);
        }

        /// <summary>
        /// Returns the abbreviation for a full street-type word, or the input unchanged when it is
        /// not in the table. Whitespace-only input is returned as is, and null would throw at Trim.
        /// </summary>
        private static string LongSuffixToAbbr(string abbr)
        {
            if (abbr.Trim() == string.Empty)
                return abbr;

            string shortForm;
            return LongSuffixAbbreviations.TryGetValue(abbr, out shortForm) ? shortForm : abbr;
        }

        /// <summary>
        /// Spells out a leading direction abbreviation, e.g. "w chester" becomes "west chester";
        /// the regex needs a space after the abbreviation, so "wchester" is left alone.
        /// </summary>
        private string FixCityName(string city_name)
        {
            var directionMatch = _cityWithDirectionMatch.Match(city_name);
            if (directionMatch.Success)
            {
                var city = directionMatch.Groups["city"].Value;
                switch (directionMatch.Groups["direction"].Value[0])
                {
                    case 'n': return "north " + city;
                    case 's': return "south " + city;
                    case 'e': return "east " + city;
                    case 'w': return "west " + city;
                }
            }
            return city_name;
        }

        /// <summary>
        /// Uses the name parsing the native search already attached to a hit when hasNameInfo is
        /// set, reading the street text from its native pointer. If not, it returns false with an
        /// empty match and ProcessResults reparses the street text instead. Without a country
        /// geocoder, an ordinal name such as 5th is cut to 5 so it compares with the searched name.
        /// </summary>
        private bool TryGetSAMFromAddr(IGeoCoder coder, gb_geocode_addr addr, out StreetAddressMatch sam)
        {
            if (addr.hasNameInfo == 0)
            {
                sam = new StreetAddressMatch();
                return false;
            }

            var street = StringUtil.IntPtrToANSIString(addr.street);
            sam = Street.ExtractNameInfo(street, addr.basenameLen, addr.basenameLoc, addr.parsing);

            if (coder == null)
            {
                var extn = _removeNumberExtn.Match(sam.name);
                if (extn.Success)
                    sam.name = extn.Groups["number"].Value;
            }
            return true;
        }

        /// <summary>
        /// Points this part could still gain: the ideal score minus the best score, floored at
        /// zero. Ideal 10 and best 7 give 3; best 12 gives 0.
        /// </summary>
        private int CalculatePossibleConfidenceGain(Confidence best_conf, Confidence ideal_conf, ConfidencePart part)
        {
            int gain = ideal_conf[part] - best_conf[part];
            return gain <= 0 ? 0 : gain;
        }

        /// <summary>
        /// Estimates how many more points the best parsing could earn. It adds the remaining gain
        /// for every part the search actually supplied. It then swaps in a reference score for the
        /// part the search type relied on: a zip search loses its postcode score and is credited
        /// with a first-three-letters postcode match, a city search gets a soundex city match
        /// instead. Region, subregion and street searches only lose the score of the part they
        /// searched by.
        /// </summary>
        private int CalculatePossibleConfidenceGain(IGeoCoder coder, Confidence best_conf, Confidence ideal_conf, StreetAddressMatch search, StreetAddressMatch match)
        {
            int gain = 0;

            if (!string.IsNullOrEmpty(search.af_type))
                gain += CalculatePossibleConfidenceGain(best_conf, ideal_conf, ConfidencePart.af);
            if (!string.IsNullOrEmpty(search.bf_type))
                gain += CalculatePossibleConfidenceGain(best_conf, ideal_conf, ConfidencePart.bf);
            if (!string.IsNullOrEmpty(search.city))
                gain += CalculatePossibleConfidenceGain(best_conf, ideal_conf, ConfidencePart.city);
            if (!string.IsNullOrEmpty(search.name))
                gain += CalculatePossibleConfidenceGain(best_conf, ideal_conf, ConfidencePart.name);
            if (search.number > 0)
                gain += CalculatePossibleConfidenceGain(best_conf, ideal_conf, ConfidencePart.num);
            if (!string.IsNullOrEmpty(search.postcode))
                gain += CalculatePossibleConfidenceGain(best_conf, ideal_conf, ConfidencePart.postcode);
            if (!string.IsNullOrEmpty(search.prefix))
                gain += CalculatePossibleConfidenceGain(best_conf, ideal_conf, ConfidencePart.pref);
            if (!string.IsNullOrEmpty(search.region))
                gain += CalculatePossibleConfidenceGain(best_conf, ideal_conf, ConfidencePart.region);
            if (search.subregion != null && search.subregion.Length != 0)
                gain += CalculatePossibleConfidenceGain(best_conf, ideal_conf, ConfidencePart.subregion);
            if (!string.IsNullOrEmpty(search.suffix))
                gain += CalculatePossibleConfidenceGain(best_conf, ideal_conf, ConfidencePart.suff);

            // A fresh Confidence for the hit's country; each informer call below records a score
            // on it so the same profile's value for a weak match can be read back.
            var reference = new Confidence(GetConfidenceProfile(coder, match.addr.Country), match.addr.Country);

            switch (match.found_by)
            {
                case SEARCH_TYPE.ZIP_WITHSUFFIX:
                case SEARCH_TYPE.ZIP:
                case SEARCH_TYPE.ZIP_NONUM:
                    gain -= best_conf[ConfidencePart.postcode];
                    reference.informer.PostcodeFirstThreeLettersMatch();
                    gain += reference[ConfidencePart.postcode];
                    break;
                case SEARCH_TYPE.CITY:
                case SEARCH_TYPE.CITY_NONUM:
                    gain -= best_conf[ConfidencePart.city];
                    reference.informer.CitySoundexMatches();
                    gain += reference[ConfidencePart.city];
                    break;
                case SEARCH_TYPE.STATE:
                    gain -= best_conf[ConfidencePart.region];
                    break;
                case SEARCH_TYPE.REGION:
                    gain -= best_conf[ConfidencePart.subregion];
                    break;
                case SEARCH_TYPE.STREET:
                case SEARCH_TYPE.STREET_NONUM:
                    gain -= best_conf[ConfidencePart.name];
                    break;
            }

            return gain;
        }

        /// <summary>
        /// Turns one batch of native hits into scored StreetAddressMatch results and appends those
        /// meeting the confidence threshold. It returns true when some hit is a good match that
        /// cannot be improved further, which tells GeoCode to stop its cascade. Cancellation stops
        /// the loop but keeps what was already added. Without a country geocoder only US hits are
        /// handled: country 0 is taken as USA, and any other country makes the method return false
        /// at once, dropping the rest of the batch.
        /// </summary>
        private bool ProcessResults(StreetAddressMatch search, int[] searchFiles, gb_geocode_addr[] result, IGeoCoder coder, List<StreetAddressMatch> results, SEARCH_TYPE found_by, CancelSource.CancellationFlag cancelToken)
        {
            if (result.Length == 0)
                return false;

            var cityLocation = default(LatLon);
            Country? lastCountry = null;
            bool goodMatchFound = false;
            var cityLocations = new Dictionary<Country, LatLon>();

            for (int i = 0; i < result.Length && !cancelToken.IsCancelled; i++)
            {
                GeocodeAddress address;

                if (coder != null)
                {
                    // The country geocoder builds the right GeocodeAddress subtype for the native
                    // hit.
                    address = coder.CreateAddress(result[i]);
                }
                else
                {
                    if (result[i].country == 0)
                        result[i].country = (int)Country.USA;

                    if ((Country)result[i].country == Country.USA)
                        address = new USGeocodeAddress(result[i]);
                    else
                        return false;
                }

                // PostInit runs first, then the common fields are copied from the native struct;
                // LatLon.FromXY takes longitude as x and latitude as y.
                address.PostInit(result[i]);
                address.Country = (Country)result[i].country;
                address.Number = result[i].number;
                address.MinNumber = result[i].min_number;
                address.MaxNumber = result[i].max_number;
                address.Location = LatLon.FromXY(result[i].lon, result[i].lat);
                address.Intersection = LatLon.FromXY(result[i].intersect_lon, result[i].intersect_lat);
                // The box is built only when the native hit says it has bounds;
                // AllowCrossAntimeridian lets a box spanning longitude 180 keep its left edge
                // greater than its right.
                address.HasBoundingBox = result[i].hasBounds != 0;

                if (address.HasBoundingBox)
                {
                    address.BoundingBox = new BoundingBox
                                              {
                                                  AllowCrossAntimeridian = true,
                                                  P1 = LatLon.FromXY(result[i].boundsLeft, result[i].boundsBottom),
                                                  P2 = LatLon.FromXY(result[i].boundsRight, result[i].boundsTop)
                                              };
                }
                else
                    address.BoundingBox = null;

                // When the hit comes from a known file, its profile reformats the postcode, using
                // the found house number or, if that is below 1, the searched number, and the
                // result is uppercased.
                if (result[i].file_no > -1)
                {
                    int number = address.Number >= 1 ? address.Number : search.number;
                    var postcode = DefaultProfiles.FormatPostcode((uint)result[i].file_no, address.Country, address.PostalCode, number, new[] { address.Street });
                    address.PostalCode = postcode.ToUpper();
                }

                // The native postcode suffix is appended after formatting, so the profile does not
                // reformat it.
                if (result[i].post_code_suffix != IntPtr.Zero)
                    address.PostalCode += StringUtil.IntPtrToANSIString(result[i].post_code_suffix);

                // Looks up the requested city's location once per country through cityLocations.
                // The block runs for the first hit and for hits in the same country as the
                // previous one; an invalid location leaves DistanceFromRequestedCity unset.
                if (!lastCountry.HasValue || lastCountry.Value == address.Country)
                {
                    cityLocation = default(LatLon);
                    if (!string.IsNullOrEmpty(search.city))
                    {
                        if (!cityLocations.ContainsKey(address.Country))
                            cityLocations[address.Country] = GBMarshalHelper.GetCityLocation(searchFiles, search.city, search.region, address.Country);
                        cityLocation = cityLocations[address.Country];
                    }
                    lastCountry = address.Country;
                }

                // Prefers the native parse of the found street; without it the street text is
                // split again with no rest and no house number.
                var parse = new StreetParseResult();
                parse.AddressPartFollowingStreet = string.Empty;
                parse.StreetAddressMatches = new StreetAddressMatch[1];
                if (!TryGetSAMFromAddr(coder, result[i], out parse.StreetAddressMatches[0]))
                    parse = SplitStreetName(address.Street, false, false, address.Country);

                var parsings = parse.StreetAddressMatches;
                // A single blank parsing replaces an empty array so best index 0 stays valid.
                if (parsings.Length == 0)
                    parsings = new[] { new StreetAddressMatch() };

                // best starts at 0 against an empty Confidence. A parsing replaces it only with a
                // strictly higher total, so on ties the earliest parsing wins, and if none scores
                // above empty the first parsing is used.
                int best = 0;
                bool canImprove = false;
                var bestConfidence = new Confidence(GetConfidenceProfile(coder, address.Country), address.Country);
                var idealConfidence = new Confidence(GetConfidenceProfile(coder, address.Country), address.Country).Ideal;

                for (int j = 0; j < parsings.Length; j++)
                {
                    // The found hit's fields are copied into every parsing, so the parsings differ
                    // only in how the found street name was split when scored against the search.
                    parsings[j].fileNo = result[i].file_no;
                    parsings[j].city = address.City;
                    parsings[j].region = address.Region.ToLower();
                    parsings[j].subregion = address.Subregions;
                    parsings[j].postcode = address.PostalCode.ToLower();
                    parsings[j].number = address.Number;
                    parsings[j].found_by = found_by;
                    address.MatchType = (GeoCodeMatch)result[i].match_type;
                    parsings[j].addr = address;

                    if (cityLocation.IsValid)
                        parsings[j].DistanceFromRequestedCity = cityLocation.DistanceTo(address.Location, DistanceUnit.KILOMETERS);

                    // absenceImplies is true here, so parts the search left empty earn the
                    // profile's absence credit.
                    parsings[j].confidence = GetConfidence(search, parsings[j], true, coder, parsings[j].addr.Country);

                    if (parsings[j].confidence.TotalScore > bestConfidence.TotalScore)
                    {
                        best = j;
                        bestConfidence = parsings[best].confidence;
                        canImprove = false;

                        // A good but imperfect best is checked for room to grow: possible gain
                        // plus current total minus the good-match threshold. For example gain 4,
                        // total 18, threshold 20 gives 2, which is not negative, so canImprove is
                        // true and this hit does not end the cascade.
                        if (bestConfidence.IsGoodMatch && !bestConfidence.IsPerfectMatch)
                        {
                            int gain = CalculatePossibleConfidenceGain(coder, bestConfidence, idealConfidence, search, parsings[j]);
                            gain += bestConfidence.TotalScore;
                            gain -= idealConfidence.informer.GoodScore;
                            canImprove = gain >= 0;
                        }
                    }
                }

                // The address carries the confidence of its best-scoring parsing, as data, a float
                // and per-part scores.
                address.ConfidenceData = parsings[best].confidence;
                address.Confidence = parsings[best].confidence.ToFloat();
                address.ConfidenceScores = parsings[best].confidence.GetConfidenceScores();
                goodMatchFound |= parsings[best].confidence.IsGoodMatch & !canImprove;

                // A region hit has its confidence combined with the ideal; reaching the ideal
                // total counts as a good match regardless of the earlier test.
                if (found_by == SEARCH_TYPE.REGION)
                {
                    parsings[best].confidence = Confidence.CombineConfidence(parsings[best].confidence, parsings[best].confidence.Ideal);
                    if (parsings[best].confidence.TotalScore == parsings[best].confidence.Ideal.TotalScore)
                        goodMatchFound = true;
                }

                // The threshold is tested on the address's confidence data, and the result list
                // receives a copy of the best parsing, not the object scored in the loop.
                if (address.ConfidenceData.MeetsThreshold)
                    results.Add(new StreetAddressMatch(parsings[best]));
            }

            return goodMatchFound;
        }

        /// <summary>
        /// Reduces the raw results to what callers see. It returns nothing when there are no
        /// parsings or no results, and otherwise uses the first parsing as the reference. Results
        /// are cut to perfect, good or top-ranked ones, collapsed when all share one place, have
        /// house numbers zeroed for intersections, and are deduplicated by location and match type.
        /// </summary>
        internal GeocodeAddress[] ReturnResults(StreetAddressMatch[] parsingsOrderedByLikelihood, StreetAddressMatch[] results)
        {
            if (parsingsOrderedByLikelihood.Length == 0)
                return new GeocodeAddress[0];

            var mostLikelyParsing = parsingsOrderedByLikelihood[0];

            if (results.Length == 0)
                return new GeocodeAddress[0];

            var filtered = FilterResultsByConfidence(results, mostLikelyParsing);
            filtered = AggregateResultsByLocation(filtered, mostLikelyParsing);

            // Intersection results carry a cross street, and a house number has no meaning at a
            // street crossing, so all three number fields are set to 0.
            Array.ForEach(filtered, s =>
                                        {
                                            if (s.cross_street != null)
                                                s.addr.Number = s.addr.MaxNumber = s.addr.MinNumber = 0;
                                        });

            var unique = GetResultsByUniqueLatLon(filtered);
            return ArrayUtils.ConvertAll<StreetAddressMatch, GeocodeAddress>(unique.Values, s => s.addr);
        }

        /// <summary>
        /// Keys each result by the text of its location plus its match type and keeps the highest
        /// total per key; on equal totals the first one stays.
        /// </summary>
        private Dictionary<string, StreetAddressMatch> GetResultsByUniqueLatLon(StreetAddressMatch[] filteredResults)
        {
            var unique = new Dictionary<string, StreetAddressMatch>();

            foreach (var result in filteredResults)
            {
                var key = result.addr.Location.ToString() + " " + result.addr.MatchType.ToString();

                if (!unique.ContainsKey(key) || unique[key].confidence.TotalScore < result.confidence.TotalScore)
                    unique[key] = result;
            }

            return unique;
        }

        /// <summary>
        /// Prefers perfect matches, then good ones, then the top-ranked. When several are perfect,
        /// every result is rescored against the most likely parsing with no absence credit; the
        /// perfect subset was picked before rescoring, and since it holds the same objects, their
        /// new scores travel with it.
        /// </summary>
        private StreetAddressMatch[] FilterResultsByConfidence(StreetAddressMatch[] results, StreetAddressMatch mostLikelyParsing)
        {
            var perfect = Array.FindAll(results, s => s.confidence.IsPerfectMatch);
            if (perfect.Length != 0)
            {
                if (perfect.Length > 1)
                    ReCalculateConfidenceWithRespectToParsing(results, mostLikelyParsing);
                return perfect;
            }

            var good = Array.FindAll(results, s => s.confidence.IsGoodMatch);
            if (good.Length != 0)
                return good;

            return TakeBestResults(results);
        }

        /// <summary>
        /// When there are two or more results and all share the first one's location, rescores them
        /// against parsing and keeps the top-ranked; zero or one result, or differing locations,
        /// pass through unchanged.
        /// </summary>
        private StreetAddressMatch[] FilterResultsInSameLocation(StreetAddressMatch[] results, StreetAddressMatch parsing)
        {
            if (results.Length > 1)
            {
                var location = results[0].addr.Location;
                if (ArrayUtils.All<StreetAddressMatch>(results, s => s.addr.Location.Equals(location)))
                {
                    ReCalculateConfidenceWithRespectToParsing(results, parsing);
                    results = TakeBestResults(results);
                }
            }
            return results;
        }

        /// <summary>
        /// Same rule as FilterResultsInSameLocation: results all at one location are rescored
        /// against the reference parsing and cut to the top-ranked.
        /// </summary>
        private StreetAddressMatch[] AggregateResultsByLocation(StreetAddressMatch[] results, StreetAddressMatch parsing)
        {
            if (results.Length > 1)
            {
                var location = results[0].addr.Location;
                if (ArrayUtils.All<StreetAddressMatch>(results, s => s.addr.Location.Equals(location)))
                {
                    ReCalculateConfidenceWithRespectToParsing(results, parsing);
                    results = TakeBestResults(results);
                }
            }
            return results;
        }

        /// <summary>
        /// Ranks each result by how far its total falls short of its ideal and lets
        /// ArrayUtils.TakeTopRanking choose by that key.
        /// </summary>
        private static StreetAddressMatch[] TakeBestResults(StreetAddressMatch[] results)
        {
            return ArrayUtils.TakeTopRanking<StreetAddressMatch>(results, s => (uint)(s.confidence.Ideal.TotalScore - s.confidence.TotalScore));
        }

        /// <summary>
        /// Rescoring with absenceImplies false and no coder, so the country's default profile is
        /// used and empty parts earn nothing.
        /// </summary>
        private void ReCalculateConfidenceWithRespectToParsing(StreetAddressMatch[] results, StreetAddressMatch parsing)
        {
            Array.ForEach(results, s => s.confidence = GetConfidence(parsing, s, false, null, s.addr.Country));
        }

        /// <summary>
        /// Does nothing unless more than one exact match was counted. Results below
        /// definitionOfExact are dropped first. Each survivor's confidence is reset and rescored
        /// against every parsing in sams, keeping the highest, with the address's scores updated
        /// after each comparison. Every sam needs a non-null addr, since its country chooses the
        /// profile.
        /// </summary>
        private void RemoveNonExact(StreetAddressMatch[] sams, List<StreetAddressMatch> results, int exact, int definitionOfExact)
        {
            if (exact <= 1)
                return;

            var toRemove = new List<StreetAddressMatch>();
            foreach (var result in results)
            {
                if (result.confidence.TotalScore < definitionOfExact)
                    toRemove.Add(result);
            }

            foreach (var result in toRemove)
                results.Remove(result);

            foreach (var result in results)
            {
                result.confidence = result.confidence.Empty;
                result.dupe = false;

                foreach (var sam in sams)
                {
                    var conf = GetConfidence(sam, result, false, null, sam.addr.Country);
                    result.confidence = conf.TotalScore > result.confidence.TotalScore ? conf : result.confidence;
                    result.addr.ConfidenceScores = result.confidence.GetConfidenceScores();
                    result.addr.Confidence = result.confidence.ToFloat();
                }
            }
        }

        /// <summary>
        /// Counts leading results that score exactly max, skipping ones that duplicate the last
        /// counted result. The count stops at the first non-duplicate whose score differs, so
        /// results are expected in descending score order. A result is a duplicate when one of the
        /// first three reparsings of its street matches last per IsDuplicateMatch, and either the
        /// search had a name or both sit on identical coordinates. last is updated through ref, and
        /// the dupe flags are cleared before returning.
        /// </summary>
        private int CountPerfectMatches(List<StreetAddressMatch> results, bool sam_has_name, ref StreetAddressMatch last, int max)
        {
            int count = 0;

            foreach (var result in results)
            {
                if (last != null)
                {
                    // The found street is reparsed with numbers allowed, and each parsing borrows
                    // the result's place fields so only the street split differs in the
                    // comparison.
                    var parse = SplitStreetName(result.addr.Street, false, true, result.addr.Country);

                    for (int j = 0; j < parse.StreetAddressMatches.Length && j < 3; j++)
                    {
                        var candidate = parse.StreetAddressMatches[j];
                        candidate.city = result.city;
                        candidate.region = result.region;
                        candidate.addr = result.addr;
                        candidate.number = result.number;
                        candidate.found_by = result.found_by;
                        candidate.prefix = result.prefix;
                        candidate.suffix = result.suffix;
                        candidate.postcode = result.postcode;
                        candidate.DistanceFromRequestedCity = result.DistanceFromRequestedCity;

                        if (IsDuplicateMatch(last, candidate))
                        {
                            if (sam_has_name ||
                                (last.addr.Location.Lat == candidate.addr.Location.Lat &&
                                 last.addr.Location.Lon == candidate.addr.Location.Lon))
                            {
                                result.dupe = true;
                                break;
                            }
                        }
                    }
                }

                if (!result.dupe)
                {
                    if (result.confidence.TotalScore != max)
                        break;

                    count++;
                    last = result;
                }
            }

            foreach (var result in results)
                result.dupe = false;

            return count;
        }

        /// <summary>
        /// Makes an independent unmanaged copy of a native string by reading it into a managed
        /// string and allocating anew; the caller owns and must free the copy.
        /// </summary>
        private static IntPtr CloneStringPointer(IntPtr ptr)
        {
            var value = StringUtil.IntPtrToANSIString(ptr);
            return StringUtil.ANSIStringToIntPtr(value);
        }

        /// <summary>
        /// Copies a block of count strings stored back to back into a new unmanaged block of the
        /// same layout.
        /// </summary>
        private static IntPtr CloneConsecutiveStringPointer(IntPtr ptr, int count)
        {
            var strings = GBMarshalHelper.gb_address.ExtractConsecutiveNativeStrings((uint)count, ptr);
            return CreateConsecutiveStringPointer(strings);
        }

        /// <summary>
        /// Packs strings back to back separated by NUL characters, e.g. {"a","b"} becomes "a\0b",
        /// matching the layout that subregion pointers use.
        /// </summary>
        private static IntPtr CreateConsecutiveStringPointer(string[] strs)
        {
            var joined = string.Join("\0", strs);
            return StringUtil.ANSIStringToIntPtr(joined);
        }

        /// <summary>
        /// Frees only non-zero pointers, so fields never set can be passed safely.
        /// </summary>
        private static void HGlobalFreeIfNotNull(IntPtr ptr)
        {
            if (ptr != IntPtr.Zero)
                NativeMemory.FreeHGlobal(ptr);
        }

        /// <summary>
        /// Builds a native hit from a drill-down region. It walks up through the first parent until
        /// it reaches level 0 or a region with no parents; names at negative relative levels become
        /// subregions and the name at relative level 0 becomes the city. Relative level -1 fills
        /// subregions[0] and -2 fills subregions[1]; levels beyond subregionLevels are dropped. The
        /// top region gives the state name and file number, while coordinates stay those of the
        /// starting region. The unmanaged strings allocated here are released by the caller's
        /// Cleanup.
        /// </summary>
        private static gb_geocode_addr ProduceResult(RegionData region, int stateLevel, int cityLevel, int subregionLevels, int cntry)
        {
            var current = region;
            string city = null;
            var subregionNames = new Dictionary<int, string>();

            // A region already at level 0 skips the loop, leaving city null and using the region
            // itself as the state.
            while (current.Level != 0)
            {
                if (current.RelativeLevel < 0)
                    subregionNames[current.RelativeLevel] = current.Name;

                if (current.RelativeLevel == 0)
                    city = current.Name;

                var parents = current.GetParentRegions();
                if (parents.Length == 0)
                    break;

                current = parents[0];
            }

            var state = current.Name;

            var subregions = new string[subregionLevels];
            foreach (var pair in subregionNames)
            {
                if (-1 - pair.Key < subregionLevels)
                    subregions[-1 - pair.Key] = pair.Value;
            }

            var addr = new gb_geocode_addr
                           {
                               country = cntry,
                               file_no = current.FileNo,
                               file_type = NativeGeoBaseMethods.GetFileType(current.FileNo),
                               lat = region.Location.y,
                               lon = region.Location.x,
                               state = StringUtil.ANSIStringToIntPtr(state),
                               city = StringUtil.ANSIStringToIntPtr(city),
                               subregion_count = subregionLevels,
                               subregions = CreateConsecutiveStringPointer(subregions)
                           };

            // The match type depends on the level of the starting region, not of the top of the
            // walk.
            addr = DecideMatchType(region, stateLevel, cityLevel, addr);

            // Only a top-level region gets bounds, built as the union of all its boxes.
            if (region.Level == 0 && region.GetBoundingBoxes().Length != 0)
            {
                var bounds = new BoundingBox();
                foreach (var box in region.GetBoundingBoxes())
                    bounds.Add(box);

                addr.boundsBottom = bounds.P1.y;
                addr.boundsLeft = bounds.P1.x;
                addr.boundsRight = bounds.P2.x;
                addr.boundsTop = bounds.P2.y;
                addr.hasBounds = 1;
            }
            else
                addr.hasBounds = 0;

            return addr;
        }

        /// <summary>
        /// Picks the native match-type code that ProcessResults later casts to GeoCodeMatch: 1 at
        /// city level, 2 at state level, 5 deeper than city, 6 otherwise. City is tested first, so
        /// when a country has a single region level (state level equals city level) the code is 1.
        /// </summary>
        private static gb_geocode_addr DecideMatchType(RegionData region, int stateLevel, int cityLevel, gb_geocode_addr addr)
        {
            if (region.Level == cityLevel)
                addr.match_type = 1;
            else if (region.Level == stateLevel)
                addr.match_type = 2;
            else if (region.Level > cityLevel)
                addr.match_type = 5;
            else
                addr.match_type = 6;

            return addr;
        }

        /// <summary>
        /// Finds regions by drilling down: states first, then cities within the states found, then
        /// each subregion level within the cities found. A null region means the whole country.
        /// When a level finds exactly one region, its proper name is written back into
        /// search_match. It returns the number of native hits built from the lowest level that
        /// produced matches, sets foundCity when the first of them is at city level or deeper, and
        /// returns 0 on cancellation.
        /// </summary>
        private static int RegionSearch(int[] searchFiles, StreetAddressMatch search_match, gb_geocode_addr search, out gb_geocode_addr[] result, ref bool foundCity, CancelSource.CancellationFlag cancelToken)
        {
            result = new gb_geocode_addr[0];

            using (var ddgc = new DrillDownGeoCoder((Country)search.country))
            {
                // A country-specific region tree file is used when ParseResourceId returns 1 for
                // its name; otherwise the shared file is used.
                var treeFile = ((Country)search.country).ToString() + "_regionbkt.gbd";
                if (NativeMethods.ParseResourceId(treeFile) != 1)
                    treeFile = "regionbkt.gbd";

                using (var tree = new RegionTree(treeFile, (Country)search.country))
                {
                    var lowestRegionsFound = new List<RegionData>();
                    var searchers = new[] { ddgc };
                    int stateLevel = 0;
                    // State is level 0 and city the last region level; subregion n is searched at
                    // NumRegionLevels + n.
                    int cityLevel = ddgc.NumRegionLevels - 1;
                    // One null entry makes the state search run across the whole country.
                    var regions = new RegionData[] { null };

                    regions = SearchRegionsAtLevel(searchFiles, ddgc, tree, searchers, regions, stateLevel, search_match.region, lowestRegionsFound, cancelToken);
                    if (cancelToken.IsCancelled)
                        return 0;

                    if (regions.Length == 1 && regions[0] != null)
                        search_match.region = regions[0].Name;

                    regions = SearchRegionsAtLevel(searchFiles, ddgc, tree, searchers, regions, cityLevel, search_match.city, lowestRegionsFound, cancelToken);
                    if (cancelToken.IsCancelled)
                        return 0;

                    if (regions.Length == 1 && regions[0] != null && !string.IsNullOrEmpty(search_match.city))
                        search_match.city = regions[0].Name;

                    if (!ArrayUtils.IsNullOrEmpty(search_match.subregion))
                    {
                        for (int n = 0; n < search_match.subregion.Length; n++)
                        {
                            regions = SearchRegionsAtLevel(searchFiles, ddgc, tree, searchers, regions, ddgc.NumRegionLevels + n, search_match.subregion[n], lowestRegionsFound, cancelToken);
                            if (cancelToken.IsCancelled)
                                return 0;

                            if (regions.Length == 1 && regions[0] != null && !string.IsNullOrEmpty(search_match.subregion[n]))
                                search_match.subregion[n] = regions[0].Name;
                        }
                    }

                    var found = new List<gb_geocode_addr>();
                    foreach (var region in lowestRegionsFound)
                    {
                        if (cancelToken.IsCancelled)
                            break;

                        found.Add(ProduceResult(region, stateLevel, cityLevel, ddgc.NumSubregionLevels, search.country));
                    }

                    if (lowestRegionsFound.Count > 0 && lowestRegionsFound[0].RelativeLevel <= 0)
                        foundCity = true;

                    result = found.ToArray();
                    return found.Count;
                }
            }
        }

        /// <summary>
        /// Searches the given level beneath every region in regionsToSearch, resetting to the whole
        /// country for a null entry. An empty search string returns the input untouched and leaves
        /// lowestRegionsFound as it was, so a skipped level keeps the previous level's results.
        /// Otherwise the shared list is cleared and refilled. Once a level finds nothing, the empty
        /// array makes every later searched level find nothing too.
        /// </summary>
        private static RegionData[] SearchRegionsAtLevel(int[] searchFiles, DrillDownGeoCoder ddgc, RegionTree tree, DrillDownGeoCoder[] searchers, RegionData[] regionsToSearch, int levelToSearch, string searchString, List<RegionData> lowestRegionsFound, CancelSource.CancellationFlag cancelToken)
        {
            if (string.IsNullOrEmpty(searchString))
                return regionsToSearch;

            lowestRegionsFound.Clear();

            foreach (var region in regionsToSearch)
            {
                if (region == null)
                    ddgc.Reset();
                else
                    ddgc.SetRegion(region);

                var found = ApproxSearch(searchFiles, tree, searchers, searchString, levelToSearch, cancelToken);
                lowestRegionsFound.AddRange(found);

                if (cancelToken.IsCancelled)
                    break;
            }

            return lowestRegionsFound.ToArray();
        }

        /// <summary>
        /// Parses street text for comparison and candidate building. When several parsings come
        /// back, those with no prefix, type, name or suffix are dropped, which can leave the array
        /// empty. A single parsing with no name for a one-word input takes the whole input as the
        /// name, e.g. broadway.
        /// </summary>
        [Unobfuscated]
        public StreetParseResult SplitStreetName(string address, bool need_rest, bool allowNumber, Country country)
        {
            var oShit = ParseAddress(address, need_rest, allowNumber, false, country);

            if (oShit.StreetAddressMatches.Length > 1)
            {
                oShit.StreetAddressMatches =
                    Array.FindAll(oShit.StreetAddressMatches,
                                  s =>
                                  !string.IsNullOrEmpty(s.prefix) || !string.IsNullOrEmpty(s.bf_type) ||
                                  !string.IsNullOrEmpty(s.name) || !string.IsNullOrEmpty(s.af_type) ||
                                  !string.IsNullOrEmpty(s.suffix));
            }
            else if (oShit.StreetAddressMatches.Length == 1 && string.IsNullOrEmpty(oShit.StreetAddressMatches[0].name) && address.Split(' ').Length == 1)
            {
                oShit.StreetAddressMatches[0].name = address;
            }


            return oShit;
        }

        /// <summary>
        /// Parses an address string and divides it into an array of <see cref="StreetAddressMatch"/>.
        /// </summary>
        internal StreetParseResult ParseAddress(string address, bool need_rest, bool allowNumber, bool regionAccepted, Country country)
        {
            // Two routes. With a country geocoder, the native splitter parses the text and up to
            // three of its parsings are copied. Without one, a regex pipeline runs: cross street,
            // house number, prefix, suite removal, then highway, type-before, type-after or a bare
            // direction suffix, and finally cleanup. need_rest asks for the text after the street
            // to be returned in AddressPartFollowingStreet.
            var res = new StreetParseResult();

            // The cast throws InvalidCastException if the current thread's repository is not a
            // LocalRepository.
            var localRepository = ((LocalRepository)Repository.CurrentThreadRepository);
            IGeoCoder coder = localRepository.GetGeoCoder(country);

            if (coder != null)
            {
                gb_geocode_addr[] daddr = new gb_geocode_addr[0];
                StreetAddressMatch[] sam = new StreetAddressMatch[0];
                
                LocalGeoCoder.SplitAddress(coder, address, ref daddr, ref sam);
                
                // The native addresses from the split are released at once; only the managed
                // parsings in sam are used.
                for (int i = 0; i < daddr.Length; i++)
                    daddr[i].Cleanup();

                if (sam.Length > 0)
                    return ProcessGeocoderMatches(res, ref sam, regionAccepted);
                
                // When the native splitter finds nothing, a single blank parsing with empty
                // strings is returned so callers still get one entry.
                res.StreetAddressMatches = new StreetAddressMatch[]
                    {
                        new StreetAddressMatch
                            {
                                number = 0,
                                name = string.Empty,
                                af_type = string.Empty,
                                bf_type = string.Empty,
                                prefix = string.Empty,
                                suffix = string.Empty
                            }
                    };
                res.AddressPartFollowingStreet = string.Empty;

                return res;
            }

            if (res.StreetAddressMatches == null)
                res.StreetAddressMatches = new[] {new StreetAddressMatch()};

            #region Precheck stuff

            // Lowercasing is required before _bfMatch, which is case-sensitive.
            var working = address.ToLower().Trim();

            var matchesToReturn = new List<StreetAddressMatch>();

            // The first parsing is changed in place and is also the first entry of
            // matchesToReturn; alternatives are appended after it.
            var streetAddressMatch = res.StreetAddressMatches[0];
            matchesToReturn.Add(streetAddressMatch);

            string st_suffix;

            // Runs before number parsing so the text after the intersection marker is parsed
            // separately, as its own street. Its leftover text becomes the rest, and need_rest is
            // turned off so later steps do not replace it.
            TryCrossStreetMatch(ref working, ref need_rest, country, streetAddressMatch, out st_suffix);

            var nr_match = _numberMatch.Match(working);

            // A range is averaged with integer division: 12-14 gives 13 and 1-2 gives 1. When
            // numbers are not allowed or none is found, number is 0 and working is left unchanged.
            if (allowNumber && nr_match.Success)
            {
                int.TryParse(nr_match.Groups["firstnum"].Value, out streetAddressMatch.number);
                if (nr_match.Groups["secondnum"].Success)
                {
                    // int.Parse throws OverflowException for a second number beyond int range; the
                    // first number uses TryParse and becomes 0 instead.
                    int second = int.Parse(nr_match.Groups["secondnum"].Value);
                    streetAddressMatch.number = (streetAddressMatch.number + second) / 2;
                }
                working = nr_match.Groups["remainder"].Value;
            }
            else
                streetAddressMatch.number = 0;

            // original_number survives the number-less searches, which set number to -1;
            // NumberConfidence then compares the found number with it.
            streetAddressMatch.original_number = streetAddressMatch.number;
            // For the USA, keeps the street text after the number is removed but before prefix,
            // suite or type handling, so GetRealFields can later re-read the full highway form.
            streetAddressMatch.original_name = country == Country.USA ? working : null; // For highway systems

            AttemptPrefixMatch(ref working, streetAddressMatch);

            // Suite text is removed before street types are matched so that, for example, "apt 4"
            // does not leave a stray number in the name.
            var suitem = _suiteMatch.Match(working);
            if (suitem.Success)
            {
                // Remove the suite number.
                var length = suitem.Groups["value"].Index + suitem.Groups["value"].Length - suitem.Groups["prefix"].Index;
                working = working.Remove(suitem.Groups["prefix"].Index, length);
            }

            // Highways are tried first, and a highway parse skips the type matching and
            // CleanupMatches below; with need_rest, everything after the highway text becomes the
            // rest.
            var highway_match = _highwayMatch.Match(working);
            if (highway_match.Success)
            {
                if (need_rest) st_suffix = working.Substring(highway_match.Length);
                var matches = ParseHighwayInformation(streetAddressMatch, highway_match);
                matchesToReturn.AddRange(matches);
            }
            else
            {
                // Order of attempts: a type word before the name, else a type word after it, else
                // a bare compass suffix, else the whole text becomes the name.
                var typeBeforeMatch = _bfMatch.Match(working);

                if (typeBeforeMatch.Success)
                {
                    ProcessTypeBeforeMatch(streetAddressMatch, typeBeforeMatch, ref working, ref matchesToReturn);
                }
                else
                {
                    var typeAfterMatch = _typeAfMatch.Match(working);

                    if (typeAfterMatch.Success)
                    {
                        st_suffix = ProcessTypeAfterMatch(res, need_rest, st_suffix, ref working, ref typeAfterMatch, ref matchesToReturn);
                    }
                    else if (!ProcessSuffix(streetAddressMatch, working))
                        streetAddressMatch.name = working.Trim();
                }

                // A suite marker in the rest is removed too, e.g. "apt 3, springfield" leaves ",
                // springfield".
                if (st_suffix != null)
                {
                    suitem = _suiteMatch.Match(st_suffix);

                    if (suitem.Success)
                    {
                        if (suitem.Index + suitem.Length < st_suffix.Length)
                            st_suffix = st_suffix.Substring(0, suitem.Index) +
                                        st_suffix.Substring(suitem.Index + suitem.Length);
                        else
                            st_suffix = st_suffix.Substring(0, suitem.Index);
                    }
                }

                CleanupMatches(res, matchesToReturn);
            }

            res.StreetAddressMatches = matchesToReturn.ToArray();
            // The rest is null when nothing captured it: no cross street, and either need_rest was
            // false or neither a highway nor a type-after match was found.
            res.AddressPartFollowingStreet = st_suffix != null ? st_suffix.Trim() : null;

            #endregion Precheck stuff

            return res;
        }

        /// <summary>
        /// Final tidy-up of the regex parsings. It guarantees at least one entry, strips leading
        /// fractions, and reduces an ordinal name such as 5th to 5 while marking the parsing as a
        /// street. A parsing with only a number has that number moved into the name (number 12,
        /// name "" becomes name "12"). A name starting with a written number spawns extra parsings,
        /// e.g. "seven main" gives number 7 and name main. The loop re-reads Count, so those extra
        /// parsings are cleaned too.
        /// </summary>
        private void CleanupMatches(StreetParseResult streetParseResult, List<StreetAddressMatch> matchesToReturn)
        {
            if (matchesToReturn.Count == 0)
                matchesToReturn.Add(streetParseResult.StreetAddressMatches[0]);

            for (int i = 0; i < matchesToReturn.Count; i++)
            {
                Match odd = _removeOddness.Match(matchesToReturn[i].name);
                if (odd.Success)
                    matchesToReturn[i].name = matchesToReturn[i].name.Substring(odd.Value.Length);
            }

            for (int i = 0; i < matchesToReturn.Count; i++)
            {
                var extn = _removeNumberExtn.Match(matchesToReturn[i].name);

                if (extn.Success)
                {
                    matchesToReturn[i].probably_street = true;
                    matchesToReturn[i].name = extn.Groups["number"].Value;
                }

                if (matchesToReturn[i].name == string.Empty && matchesToReturn[i].number > 0)
                {
                    matchesToReturn[i].name = matchesToReturn[i].number.ToString();
                    matchesToReturn[i].number = 0;
                }

                if (matchesToReturn[i].number == 0 && matchesToReturn[i].name.IndexOf(" ") > 0)
                {
                    var nums = ParseStreetNum(matchesToReturn[i].name);

                    foreach (var pair in nums)
                    {
                        var tmp_sam = new StreetAddressMatch(matchesToReturn[i]);
                        tmp_sam.number = pair.first;
                        tmp_sam.name = pair.second;
                        matchesToReturn.Add(tmp_sam);
                    }
                }
            }
        }

        /// <summary>
        /// Handles a street-type word after the name and returns the updated rest. The first
        /// parsing is filled from the match; if its name still holds another type word, a second
        /// lower-confidence split is added. Example: lake shore drive gives name "lake shore" with
        /// type dr, plus name lake with type shr. The result's array is replaced by a two-element
        /// one, while matchesToReturn already holds element 0, so only element 1 is added to it.
        /// </summary>
        private string ProcessTypeAfterMatch
            (StreetParseResult streetParseResult,
             bool need_rest,
             string rest,
             ref string working,
             ref Match typeafmatch,
             ref List<StreetAddressMatch> matchesToReturn)
        {
            streetParseResult.StreetAddressMatches[0].probably_street = true;

            if (need_rest)
                rest = working.Substring(typeafmatch.Index + typeafmatch.Length);

            rest = SeparateStreetSuffix(streetParseResult.StreetAddressMatches, 0, need_rest, rest, working, typeafmatch);

            Match typeafmatch2 = _typeAfMatch.Match(streetParseResult.StreetAddressMatches[0].name);

            if (typeafmatch2.Success)
            {
                streetParseResult.StreetAddressMatches = new[]
                                                             {
                                                                 streetParseResult.StreetAddressMatches[0],
                                                                 new StreetAddressMatch(streetParseResult.StreetAddressMatches[0])
                                                             };
                matchesToReturn.Add(streetParseResult.StreetAddressMatches[1]);
                // The low confidence splits.
                SeparateStreetSuffix(streetParseResult.StreetAddressMatches, 1, false, string.Empty, streetParseResult.StreetAddressMatches[0].name, typeafmatch2);
            }

            // The st-prefixed parsing stays as it is; this adds a second one where st goes back
            // into the name and the prefix is cleared.
            if (streetParseResult.StreetAddressMatches[0].prefix == "st")
            {
                // St Winston Churchill -> State Road Winston Churchill / Saint Winston Churchill
                var newSam = new StreetAddressMatch(streetParseResult.StreetAddressMatches[0]);
                newSam.name = "st " + newSam.name;
                newSam.prefix = string.Empty;
                matchesToReturn.Add(newSam);
            }

            return rest;
        }

        /// <summary>
        /// Handles a type word before the name: bf_type and name come from the match and a trailing
        /// compass suffix is split off. If the whole text also ends in a type-after word, an
        /// alternative with no bf_type is added, its af_type taken from that word and its name
        /// being the text with that word removed.
        /// </summary>
        private void ProcessTypeBeforeMatch(StreetAddressMatch streetAddressMatch, Match typeBeforeMatch, ref string working, ref List<StreetAddressMatch> matchesToReturn)
        {
            streetAddressMatch.bf_type = typeBeforeMatch.Groups["bftype"].Value;
            streetAddressMatch.name = typeBeforeMatch.Groups["rest"].Value.Trim();

            ProcessSuffix(streetAddressMatch, streetAddressMatch.name);

            streetAddressMatch.probably_street = true;

            var typeafmatch2 = _typeAfMatch.Match(working.Trim());

            if (typeafmatch2.Success)
            {
                var match2 = new StreetAddressMatch(streetAddressMatch);
                match2.bf_type = string.Empty;

                if (typeafmatch2.Groups["longForm"].Success)
                {
                    // Full words are stored as their abbreviation so they compare with found types
                    // that use the short forms.
                    match2.af_type = LongSuffixToAbbr(typeafmatch2.Groups["longForm"].Value);
                    match2.name =
                        working.Replace(typeafmatch2.Groups["longForm"].Value, string.Empty).Trim();
                }
                else
                {
                    match2.af_type = typeafmatch2.Groups["shortForm"].Value;
                    match2.name = working.Replace(match2.af_type, string.Empty).Trim();
                }

                ProcessSuffix(match2, match2.name);
                matchesToReturn.Add(match2);
            }
        }

        /// <summary>
        /// Splits a trailing compass direction off into match.suffix, normalised by Suffice, e.g.
        /// "main n" gives suffix n and name main. The direction must follow a space or a digit, so
        /// a lone word such as east is not taken. match.name is untouched when nothing matches, and
        /// the return value says whether a suffix was found.
        /// </summary>
        private bool ProcessSuffix(StreetAddressMatch match, string name)
        {
            name = name.Trim();

            var suffixMatch = _trueSuffixMatch.Match(name);
            if (suffixMatch.Success)
            {
                match.suffix = Suffice(suffixMatch.Groups["compassdir"].Value);
                match.name = name.Substring(0, suffixMatch.Index).Trim();
            }

            return suffixMatch.Success;
        }

        /// <summary>
        /// Looks for an intersection marker only before the first comma (a comma at position 0
        /// counts as none), e.g. "main st &amp; 5th ave, springfield". The text before the marker
        /// stays in working; the text after it is parsed as its own street and stored in
        /// cross_street, and its rest becomes this parse's rest. need_rest is then cleared so later
        /// steps keep that rest.
        /// </summary>
        private void TryCrossStreetMatch(ref string working, ref bool need_rest, Country country, StreetAddressMatch streetAddressMatch, out string rest)
        {
            var crossMatch = _crossMatch.Match(working, 0, working.IndexOf(",") > 0 ? working.IndexOf(",") : working.Length);

            if (crossMatch.Success)
            {
                var crossStreet = working.Substring(crossMatch.Index + crossMatch.Length).Trim();
                working = working.Substring(0, crossMatch.Index).Trim();
                var xtreem = SplitStreetName(crossStreet, need_rest, false, country);
                streetAddressMatch.cross_street = xtreem.StreetAddressMatches;
                rest = xtreem.AddressPartFollowingStreet;
                need_rest = false;
                streetAddressMatch.probably_street = true;
            }
            else rest = null;
        }


        /// <summary>
        /// Copies at most three native parsings, and only their street-naming fields. When region
        /// data is accepted, city, region and postcode are copied too. Otherwise they are blanked
        /// and a parsing with no street name takes the city text as its name, so city-only input
        /// can still be tried as a street.
        /// </summary>
        private StreetParseResult ProcessGeocoderMatches(StreetParseResult streetParseResult, ref StreetAddressMatch[] matches, bool regionAccepted)
        {
            streetParseResult.StreetAddressMatches = new StreetAddressMatch[Math.Min(matches.Length, 3)];
            var min = streetParseResult.StreetAddressMatches.Length;

            for (int j = 0; j < min && j < 3; ++j)
            {
                streetParseResult.StreetAddressMatches[j] = new StreetAddressMatch
                {
                    number = matches[j].number,
                    name = matches[j].name,
                    af_type = matches[j].af_type,
                    bf_type = matches[j].bf_type,
                    prefix = matches[j].prefix,
                    suffix = matches[j].suffix
                };

                if (regionAccepted)
                {
                    streetParseResult.StreetAddressMatches[j].city = matches[j].city;
                    streetParseResult.StreetAddressMatches[j].region = matches[j].region;
                    streetParseResult.StreetAddressMatches[j].postcode = matches[j].postcode;
                }
                else
                {
                    if (string.IsNullOrEmpty(streetParseResult.StreetAddressMatches[j].name))
                        streetParseResult.StreetAddressMatches[j].name = matches[j].city;

                    streetParseResult.StreetAddressMatches[j].postcode = string.Empty;
                    streetParseResult.StreetAddressMatches[j].region = string.Empty;
                    streetParseResult.StreetAddressMatches[j].city = string.Empty;
                    streetParseResult.StreetAddressMatches[j].subregion = new string[0];
                }
            }

            streetParseResult.AddressPartFollowingStreet = string.Empty;
            return streetParseResult;
        }

        /// <summary>
        /// Fills the highway fields of addressMatch and returns extra alternative parsings. A
        /// system marker sets the name to marker-number and the type code: i gives 1, us gives 2,
        /// anything else 3 (i-95 gives name i-95, type 1). A route word adds an alternative named
        /// "state route N", and a US highway phrase adds one named "us-N". Split letters go on the
        /// newest parsing. A bannered word adds one more alternative with highway_number -1 that
        /// keeps the full text.
        /// </summary>
        private List<StreetAddressMatch> ParseHighwayInformation(StreetAddressMatch addressMatch, Match highwayMatch)
        {
            addressMatch.probably_street = true;
            // The number group holds at most four digits, so int.Parse cannot overflow here.
            addressMatch.highway_number = int.Parse(highwayMatch.Groups["number"].Value);
            // A prefix already found by AttemptPrefixMatch is kept; otherwise the highway
            // pattern's own single-letter prefix is used, which may be empty.
            if (string.IsNullOrEmpty(addressMatch.prefix))
            {
                addressMatch.prefix = highwayMatch.Groups["prefix"].Value.ToString();
            }

            var extraMatches = new List<StreetAddressMatch>();
            addressMatch.name = highwayMatch.Value;
            var curMatch = addressMatch;

            if (highwayMatch.Groups["intermarker"].Success)
            {
                addressMatch.name = highwayMatch.Groups["intermarker"].Value + "-" + highwayMatch.Groups["number"].Value;
                if (highwayMatch.Groups["intermarker"].Value == "i")
                    addressMatch.highway_type = 1;
                else if (highwayMatch.Groups["intermarker"].Value == "us")
                    addressMatch.highway_type = 2;
                else
                    addressMatch.highway_type = 3;
            }
            else if (highwayMatch.Groups["statemarker"].Success)
            {
                addressMatch.highway_type = 3;
                curMatch = new StreetAddressMatch(addressMatch);
                curMatch.name = "state route " + highwayMatch.Groups["number"].Value;
                extraMatches.Add(curMatch);
            }
            else if (highwayMatch.Groups["isUShwy"].Success)
            {
                addressMatch.highway_type = 2;
                curMatch = new StreetAddressMatch(addressMatch);
                curMatch.name = "us-" + highwayMatch.Groups["number"].Value;
                extraMatches.Add(curMatch);
            }
            if (highwayMatch.Groups["split"].Success)
            {
                curMatch.name += highwayMatch.Groups["split"].Value;
            }

            // Any trailing compass suffix is taken off before matching again, so a direction word
            // is not mistaken for a bannered word.
            var valueToUse = ProcessSuffix(addressMatch, highwayMatch.Value) ? addressMatch.name : highwayMatch.Value;

            highwayMatch = _highwayMatch.Match(valueToUse);

            if (highwayMatch.Groups["bannered"].Success)
            {
                var newHighwayMatch = new StreetAddressMatch(addressMatch);
                newHighwayMatch.highway_number = -1;
                newHighwayMatch.name = valueToUse;
                extraMatches.Add(newHighwayMatch);
            }

            return extraMatches;
        }

        /// <summary>
        /// Splits a leading directional or saint prefix off working. Periods become spaces only for
        /// this test, and working becomes the text after the prefix with leading hyphens removed.
        /// Long forms are cut down: north and northwest become n, so becomes s, saint becomes st;
        /// ne, nw, st and the single letters stay as they are. Returns whether a prefix was taken.
        /// </summary>
        private bool AttemptPrefixMatch(ref string working, StreetAddressMatch sam)
        {
            var prefixMatch = _prefixMatch.Match(working.Replace('.', ' ').Trim());

            if (prefixMatch.Success)
            {
                string prefix = prefixMatch.Groups["prefix"].Value;
                string afterPrefix =
                    prefixMatch.Groups["remaining"].Value.Trim().TrimStart('-');

                var check = _typeAfMatch.Match(working.Trim());

                // If everything after the candidate prefix is the street-type word itself, the
                // prefix is really part of the name (as in st row) and working is left unchanged.
                if (check.Success)
                {
                    string typeAfter = check.Groups["typeafter"].Value;
                    if (afterPrefix == typeAfter.Trim())
                    {
                        // st row
                        return false;
                    }
                }

                sam.prefix = prefix;
                if (sam.prefix.Length > 3 || sam.prefix == "so")
                {
                    if (sam.prefix == "saint")
                    {
                        sam.prefix = "st";
                    }
                    else
                        sam.prefix = sam.prefix[0].ToString();
                }
                working = afterPrefix;
            }

            return prefixMatch.Success;
        }

        /// <summary>
        /// Fills match[index] from a type-after match and returns the updated rest. A dirsuff that
        /// is a zip is appended to the rest when need_rest is set; any other dirsuff becomes the
        /// compass suffix, e.g. " n" gives n and " 7" gives 7. When the type sits at position 0,
        /// the type is cleared and the name runs to the first comma or to the suffix. A road id
        /// goes into the suffix only for names county or state; otherwise it is put in front of the
        /// rest.
        /// </summary>
        private string SeparateStreetSuffix(StreetAddressMatch[] match, int index, bool need_rest, string rest, string working, Match st_match)
        {
            if (st_match.Groups["longForm"].Success)
                match[index].af_type = LongSuffixToAbbr(st_match.Groups["longForm"].Value);
            else
                match[index].af_type = st_match.Groups["shortForm"].Value;

            if (st_match.Groups["dirsuff"].Success)
            {
                if (_zipMatch.Match(st_match.Groups["dirsuff"].Value.Trim()).Success)
                {
                    if (need_rest)
                        rest = rest + " " + _zipMatch.Match(st_match.Groups["dirsuff"].Value.Trim()).Value;
                }
                
                else
                {
                    match[index].suffix = Suffice(st_match.Groups["dirsuff"].Value.Trim());
                }
            }

            if (st_match.Index == 0)
            {
                match[index].af_type = string.Empty;
                if (working.IndexOf(',') != -1)
                {
                    match[index].name = working.Substring(0, working.IndexOf(',')).Trim();
                    rest = rest.Substring(working.IndexOf(',') + 1);
                }
                else
                {
                    var suffix_end = st_match.Groups["dirsuff"].Success ? st_match.Groups["dirsuff"].Index : working.Length;
                    match[index].name = working.Substring(0, suffix_end).Trim();
                    rest = string.Empty;
                }

            }

            else
                match[index].name = working.Substring(0, st_match.Index).Trim();

            if (match[index].suffix == null && st_match.Groups["roadid"].Success)
            {
                var road_id = st_match.Groups["roadid"].Value.Trim(' ', '-');

                if (match[index].name != null)
                {
                    // Handle special case where the full name is County xx or State xx -- in this case the symbol is the suffix. Example San Diego County N7
                    var name = match[index].name.ToLowerInvariant();
                    var suffix = match[index].af_type.ToLowerInvariant();
                    if ((name == "county" ||
                         name == "state") &&
                        (suffix == "road" || suffix == "rd"))
                    {
                        match[index].suffix = road_id;
                    }
                    else
                    {
                        rest = road_id + " " + rest;
                    }
                }
                else
                {
                    rest = road_id + " " + rest;
                }
            }

            return rest;
        }

        /// <summary>
        /// Input of exactly two characters that _stateMatch accepts becomes a region-only candidate
        /// with an empty postcode. Its native state string comes from StringToHGlobalAnsi, so it
        /// must be released with the matching free. When not matched, both outputs are null.
        /// </summary>
        private bool IsShortState(string address, out StreetAddressMatch[] matches, out gb_geocode_addr[] addrs)
        {
            if (address.Length == 2)
            {
                var m = _stateMatch.Match(address);

                if (m.Success)
                {
                    var sam = new StreetAddressMatch
                              	{
                              		region = m.Value,
                              		postcode = string.Empty
                              	};
                    var addr = new gb_geocode_addr
                               	{
                               		state = NativeMemory.StringToHGlobalAnsi(m.Value)
                               	};

                    matches = new[] { sam };
                    addrs = new[] { addr };
                    return true;
                }
            }

            matches = null;
            addrs = null;
            return false;
        }

        /// <summary>
        /// Explicit interface member forwarding to the internal Prepare.
        /// </summary>
        gb_geocode_addr[] IGeoCoderIntDesktop.Prepare(string address, out StreetAddressMatch[] matches, Country country, bool noStreet, int[] searchArray)
        {
            return Prepare(address, out matches, country, noStreet, searchArray);
        }
		
        /// <summary>
        /// Locates which tongues are streets, which are city, which are any other parameters for geocoding.
        /// </summary>
        internal gb_geocode_addr[] Prepare(string address, out StreetAddressMatch[] matches, Country country, bool noStreet, int[] searchArray)
        {
            // Tries the cheapest readings first: a two-letter state, then "city, state" checked
            // against the city database, then the whole text as a known city. Only if all of these
            // fail does the full parser run. The two returned arrays pair each native query with
            // its StreetAddressMatch by index.
            var allMatches = new List<gb_geocode_addr>();
            var allSams = new List<StreetAddressMatch>();
            gb_geocode_addr[] ga;
            StreetAddressMatch[] sam;

            var trimmed = address.Trim();
            if (IsShortState(trimmed, out sam, out ga))
            { matches = sam; return ga; }

            // Only input with exactly one comma is checked as "city, state".
            var split = trimmed.Split(',');

            if (split.Length == 2)
            {
                split[0] = split[0].Trim();
                split[1] = split[1].Trim();
                var fullState = LengthenState(split[1], country);
                var shortState = ShortenState(split[1], country);

                // The second part must contain a full state name; the city is looked up with the
                // full state name first, then with the short form.
                if (_stateMatch.IsMatch(split[1]))
                {
                    var state = fullState;
                    var cityLL = GBMarshalHelper.GetCityLocation(searchArray, split[0], fullState, country);

                    if (!cityLL.IsValid)
                    {
                        state = shortState;
                        cityLL = GBMarshalHelper.GetCityLocation(searchArray, split[0], shortState, country);
                    }

                    if (cityLL.IsValid)
                    {
                        // Native strings here come from StringToHGlobalAnsi and are owned by the
                        // returned query; the caller releases them.
                        var addr = new gb_geocode_addr
                                       {
                                           state = NativeMemory.StringToHGlobalAnsi(state),
                                           city = NativeMemory.StringToHGlobalAnsi(split[0])
                                       };

                        var street = new StreetAddressMatch
                                         {
                                             region = state,
                                             city = split[0]
                                         };

                        matches = new[] { street };
                        return new[] { addr };
                    }
                }
            }

            // The whole trimmed text is looked up as a city with no state restriction.
            LatLon cityLatLon = GBMarshalHelper.GetCityLocation(searchArray, trimmed, null, country);

            if (cityLatLon.IsValid)
            {
                var match = new StreetAddressMatch { city = trimmed, postcode = string.Empty };
                var gaddr = new gb_geocode_addr { city = NativeMemory.StringToHGlobalAnsi(trimmed) };

                allMatches.Add(gaddr);
                allSams.Add(match);

                var prep = new ParseState { City = match.city };
                var working = string.Empty;
                bool longZip = false;

                // The city reading is the first candidate; if the same text is also a full state
                // name, MakeQueryWithCityAsStateIfValid appends a state reading of it after that.
                var res = allSams.ToArray();
                MakeQueryWithCityAsStateIfValid(country, allMatches, allSams, ref prep, allSams.ToArray(), ref working, 0, false, ref longZip, ref res);

                matches = allSams.ToArray();
                return allMatches.ToArray();
            }

            // noStreet false: the full parser assumes the text may contain a street.
            ga = PrepareAddress(address, out sam, country, false);
            allMatches.AddRange(ga);
            allSams.AddRange(sam);

            matches = allSams.ToArray();
            return allMatches.ToArray();
        }

        /// <summary>
        /// Main heuristic parser. After lowercasing, turning periods to spaces and collapsing
        /// spaces, it splits off the street part in one of three ways: noStreet drops only a
        /// leading number, a comma splits at the first comma, and otherwise the state and zip are
        /// stripped from the end first. From the remaining text it reads the city words, a
        /// two-letter state, a US zip and a Canadian postcode, then turns every street parsing into
        /// candidates through FixUpSAM and PrepareTheRest. Extra readings follow: city as state,
        /// state as city, names without apostrophes, city words read as street words, and spelled
        /// ordinals. gm and allmatches always grow in pairs, which the final pass depends on.
        /// </summary>
        internal gb_geocode_addr[] PrepareAddress(string address, out StreetAddressMatch[] matches, Country country, bool noStreet)
        {
            bool reparse = false;
            var gm = new List<gb_geocode_addr>();
            var allmatches = new List<StreetAddressMatch>();

            ParseState prep = new ParseState();
            StreetAddressMatch nomatch = new StreetAddressMatch();
            StreetAddressMatch[] match = new StreetAddressMatch[] { nomatch };

            address = address.ToLower().Replace('.', ' ').Trim();

            StringUtil.NormalizeWords(ref address);

            // Remove excess spacing
            string nextAddr = string.Empty;
            // Collapses runs of spaces: a space is kept only after a non-space, so "  12   main"
            // becomes "12 main"; a single trailing space can remain.
            char countChr = ' ';
            for (int i = 0; i < address.Length; i++)
            {
                if (countChr == ' ' && address[i] == ' ')
                    ; // do nowt
                else
                {
                    countChr = address[i];
                    nextAddr += address[i].ToString();
                }
            }
            address = nextAddr;


            string parsefrom; // The string that will actually be parsed, with the rest elements removed.
            int firstcomma = address.IndexOf(',');

            Match m;

            // With noStreet the whole text is location data; only a leading house number is taken
            // off.
            if (noStreet)
            {
                parsefrom = address;
                m = _numberMatch.Match(address);

                if (m.Success)
                {
                    int.TryParse(m.Groups["firstnum"].Value, out match[0].number);
                    parsefrom = m.Groups["remainder"].Value;
                }
            }
            else if (firstcomma != -1)
            {
                string[] splitpos = new string[2];
                splitpos[0] = address.Substring(0, firstcomma);
                // A trailing space is added so Substring works even when the comma is the last
                // character.
                splitpos[1] = (address + " ").Substring(firstcomma + 1);

                // O'Shea case 34 St. Shea St.
                if (_streetNumMatch.Match(splitpos[0]).Success)
                {
                    // Rejoining with a space removes the first comma, so each recursion has one
                    // comma fewer and the recursion ends.
                    return PrepareAddress(string.Join(" ", splitpos), out matches, country, noStreet);
                }

                // The street part is always parsed with USA rules, whatever the country argument.
                StreetParseResult split = SplitStreetName(splitpos[0], true, true, Country.USA);
                match = split.StreetAddressMatches;

                if (split.AddressPartFollowingStreet != null)
                    parsefrom = split.AddressPartFollowingStreet + splitpos[1];
                else
                    parsefrom = splitpos[1];
            }
            else
            {
                parsefrom = address;

                string proc_zip;
                bool successfull;
                // With stripOutZip true, a state followed by a zip has both removed, and the zip
                // comes back in proc_zip to be added again below.
                prep.State = ProcessState(address, ref parsefrom, true, out proc_zip, out successfull);

                if (!successfull)
                {
                    // Reached when no full state name was found: a zip at the very end is taken
                    // off instead.
                    Match zm = _zipEndMatch.Match(parsefrom);
                    if (zm.Success)
                    {
                        proc_zip = zm.Groups["zip"].Value;
                        parsefrom = zm.Groups["beforezip"].Value;
                    }
                }

                var split = SplitStreetName(parsefrom, true, true, Country.USA);
                parsefrom = split.AddressPartFollowingStreet;
                match = split.StreetAddressMatches;

                // A lone name that is neither clearly a street nor numbered is read as a city,
                // e.g. springfield gives prep.City springfield and an empty street name.
                if (!match[0].probably_street && match[0].number == 0)
                {
                    prep.City = match[0].name;
                    match[0].name = string.Empty;
                }

                // A null rest means the street parse took the whole text. Candidates are emitted
                // now with the current prep; then the name is moved into parsefrom so the location
                // steps below can try it as a city, and match[0] is replaced by a copy so the
                // emitted candidate is not changed.
                if (parsefrom == null)
                {
                    bool longZip = false;
                    parsefrom = string.Empty;
                    match[0].probably_street = true;
                    var possibleSams = FixUpSAM(match[0], ref prep, ref parsefrom, false, ref longZip, country);

                    for (int i = 0; i < possibleSams.Length; i++)
                    {
                        gm.Add(PrepareTheRest(possibleSams[i], ref prep, ref parsefrom, false, false, country));
                        allmatches.Add(possibleSams[i]);
                    }

                    match[0] = new StreetAddressMatch(match[0]);
                    parsefrom = match[0].name;
                    match[0].name = string.Empty;
                }

                // The stripped zip is added again at the end so the zip loop below picks it up
                // like any other zip.
                if (proc_zip != null)
                    parsefrom = parsefrom + " " + proc_zip;
            }

            // The comma and noStreet paths have not looked for a state yet; stripOutZip false
            // makes ProcessState leave a space where the state was removed.
            if (prep.State == null)
            {
                string ignoredZip;
                bool ignoredSuccess;
                prep.State = ProcessState(address, ref parsefrom, false, out ignoredZip, out ignoredSuccess);
            }

            parsefrom = parsefrom.TrimEnd(',', ' ');

            StringUtil.NormalizeWords(ref parsefrom);

            // A plain name (no cross street, no type words) whose remaining location text has no
            // letters triggers a second parse of the whole address with noStreet, and those
            // results are added at the end.
            if (!noStreet && match[0].cross_street == null && string.IsNullOrEmpty(match[0].af_type)
                && string.IsNullOrEmpty(match[0].bf_type))
            {
                Match letterMatch = _alphaMatch.Match(parsefrom);

                if (!letterMatch.Success)
                    reparse = true;
            }

            string rest_ws = null;
            {
                // Leading letter-only words are taken as the city and removed from parsefrom along
                // with a following comma.
                var match_ws = _cityMatch.Match(parsefrom);

                if (match_ws.Success)
                {
                    rest_ws = match_ws.Groups["city"].Value.Replace(",", string.Empty).Trim();
                    var posit = (parsefrom + " ").IndexOf(rest_ws) + rest_ws.Length;
                    parsefrom = (parsefrom + " ").Substring(posit).Trim();
                    parsefrom = parsefrom.TrimStart(',').Trim();
                }
            }

            // A city found earlier is moved to Hold when the leading words give a new one.
            if (prep.City == null)
            {
                prep.City = rest_ws;
            }
            else if (rest_ws != null)
            {
                prep.Hold = prep.City;
                prep.City = rest_ws;
            }

            for (int i = 0; i < match.Length; i++)
            {
                // To deal with highway numbers.
                if (match[i].number == 0 && match[i].name != null)
                {
                    var names = match[i].name.Split(' ');
                    for (int j = names.Length - 1; j >= 0; j--)
                    {
                        var nam = names[j].Trim();
                        StringUtil.NormalizeWords(ref nam);
                        var match_x = _numberRangeMatch.Match(nam);
                        if (match_x.Success)
                        {
                            if (match_x.Groups["secondnum"].Success)
                            {
                                match[i].number = (int.Parse(match_x.Groups["secondnum"].Value) + int.Parse(match_x.Groups["firstnum"].Value)) / 2;
                            }
                            else
                            {
                                match[i].number = int.Parse(match_x.Groups["firstnum"].Value);
                            }
                            match[i].name = string.Empty;
                            for (int k = j + 1; k < names.Length; k++)
                                match[i].name += names[k] + " ";
                            match[i].name = match[i].name.Trim();
                            break;
                        }
                    }
                }
                parsefrom = parsefrom.Trim();

                bool cont = true;
                bool canadianPC = false;
                bool longZip = false; // if it was long then keep that format
                // Reads state, zip and postcode from the remaining text. Another pass runs only
                // after a two-letter state was taken, and only while text remains and either state
                // or zip is still unknown. Example "il 62701": the first pass takes state il and
                // zip 62701 and the loop ends.
                while (parsefrom.Length > 0 && (prep.State == null || prep.Zip == 0) && cont)
                {
                    cont = false;
                    var csm_st = _twoLetterStateMatch.Match(parsefrom);
                    if (prep.State == null && csm_st.Success)
                    {
                        cont = true;
                        prep.State = csm_st.Groups["state"].Value;

                        if (csm_st.Groups["terminator"].Value.Length == 0)
                            parsefrom = string.Empty;
                        else
                            parsefrom = (parsefrom + " ").Substring(csm_st.Groups["terminator"].Index + 1).Trim();
                    }

                    // FormatZip writes the postcode into the current parsing and the number into
                    // prep.Zip; the text on both sides of the zip is joined again with a comma.
                    Match m_zip = _zipGenMatch.Match(parsefrom);
                    if (m_zip.Success)
                    {
                        longZip = FormatZip(m_zip, ref match[i], ref prep);
                        parsefrom = m_zip.Groups["beforezip"].Value;
                        if (m_zip.Groups["afterzip"].Value.Length > 0)
                        {
                            if (parsefrom.Length > 0) parsefrom += ", ";
                            parsefrom += m_zip.Groups["afterzip"].Value;
                        }
                    }

                    // A Canadian postcode is stored uppercase, with one space between halves when
                    // both are present, e.g. k1a 0b1 gives K1A 0B1; canadianPC keeps FixUpSAM from
                    // overwriting it with the numeric zip.
                    Match csm = _canadaPostCodeMatch.Match(parsefrom);
                    if (csm.Success)
                    {
                        canadianPC = true;

                        if (csm.Groups["pc2"].Success)
                            match[i].postcode = string.Format("{0} {1}", csm.Groups["pc"].Value, csm.Groups["pc2"].Value).ToUpper();
                        else
                            match[i].postcode = csm.Groups["pc"].Value.ToUpper();

                        parsefrom = parsefrom.Remove(csm.Index, csm.Length);
                    }
                }

                // With a zip but no street name, the city word is read as the street name within
                // that zip, and the city is cleared.
                if (prep.City != null && match[i].name == string.Empty && prep.Zip > 0)
                {
                    match[i].name = prep.City;
                    prep.City = null;
                }


                var nprep = prep;

                var possibleSams = FixUpSAM(match[i], ref nprep, ref parsefrom, canadianPC, ref longZip, country);
                for (int j = 0; j < possibleSams.Length; j++)
                {
                    gm.Add(PrepareTheRest(possibleSams[j], ref nprep, ref parsefrom, canadianPC, longZip, country));
                    allmatches.Add(possibleSams[j]);
                }

                // Without a state, the city may really be a state name; with a state but no city,
                // the state text is checked as a city in the country's city list. If it is one,
                // the swapped reading is inserted at the front of both lists so it is tried first.
                if (prep.State == null && prep.City != null)
                {
                    MakeQueryWithCityAsStateIfValid(country, gm, allmatches, ref prep, match, ref parsefrom, i, canadianPC, ref longZip, ref possibleSams);
                }
                else if (prep.State != null && prep.City == null && string.IsNullOrEmpty(match[i].city))
                {
                    var citylist = LocalGeoCoder.CityListCache.GetValidCityListForCountry(country);
                    if (GBMarshalHelper.GetCityLocation(citylist, prep.State, string.Empty, country).IsValid)
                    {
                        prep.City = prep.State;
                        prep.State = null;
                        var newMatch = new StreetAddressMatch(match[i]);

                        possibleSams = FixUpSAM(newMatch, ref prep, ref parsefrom, canadianPC, ref longZip, country);

                        for (int j = 0; j < possibleSams.Length; j++)
                        {
                            gm.Insert(0, PrepareTheRest(possibleSams[j], ref prep, ref parsefrom, canadianPC, longZip, country));
                            allmatches.Insert(0, possibleSams[j]);
                        }
                    }
                }

                // Adds a reading of a name containing an apostrophe with the apostrophes removed,
                // e.g. o'shea becomes oshea, and inserts it at the front of both lists.
                if (!noStreet && match[i].name.Contains("'"))
                {
                    nprep = prep;
                    nprep.Hold = match[i].name;
                    var apostrophe = new Regex(".( ')|(' ).");
                    if (apostrophe.Match(nprep.Hold) != null)
                        nprep.Hold = nprep.Hold.Replace("'", string.Empty);
                    else
                        nprep.Hold = nprep.Hold.Replace("'", " ");

                    var origSame = new StreetAddressMatch(match[i]);

                    origSame.name = nprep.Hold;

                    gm.Insert(0, PrepareTheRest(origSame, ref nprep, ref parsefrom, canadianPC, longZip, country));
                    allmatches.Insert(0, origSame);
                }

                // When a parsing has a city but no separate street name, the city text may hold
                // the street. With a zip, the whole city text is tried as a street in that zip.
                // Then at every space the text is split into street words and city words, e.g.
                // "oak springfield" gives street oak in city springfield. Each split whose street
                // part still has a space also gets written-number readings.
                if (!noStreet && match[i].city != null)
                {
                    if (string.IsNullOrEmpty(match[i].name) || match[i].city == match[i].name)
                    {
                        if (prep.Zip > 0)
                        {
                            nprep = prep;
                            nprep.Hold = match[i].city;
                            nprep.City = string.Empty;
                            var origSame = new StreetAddressMatch(match[i]);
                            origSame.name = nprep.Hold;
                            origSame.city = nprep.City;
                            origSame.probably_street = true;
                            gm.Insert(0, PrepareTheRest(origSame, ref nprep, ref parsefrom, canadianPC, longZip, country));
                            allmatches.Insert(0, origSame);
                        }

                        int space_pos = match[i].city.IndexOf(" ");
                        while (space_pos != -1)
                        {
                            nprep = prep;

                            nprep.Hold = match[i].city.Substring(0, space_pos);
                            nprep.City = match[i].city.Substring(space_pos + 1);

                            var otherMatch = new StreetAddressMatch(match[i]);

                            otherMatch.name = nprep.Hold;
                            otherMatch.city = nprep.City;
                            otherMatch.probably_street = true;

                            gm.Add(PrepareTheRest(otherMatch, ref nprep, ref parsefrom, canadianPC, longZip, country));
                            allmatches.Add(otherMatch);

                            if (otherMatch.number == 0 && otherMatch.name.IndexOf(" ") > 0)
                            {
                                var nums = ParseStreetNum(otherMatch.name);

                                foreach (var pair in nums)
                                {
                                    var tmp_sam = new StreetAddressMatch(otherMatch);
                                    tmp_sam.number = pair.first;
                                    tmp_sam.name = pair.second;
                                    // SamToGeocode, unlike PrepareTheRest, passes the postcode as
                                    // a string and a zip of 0.
                                    gm.Add(SamToGeocode(tmp_sam));
                                    allmatches.Add(tmp_sam);
                                }
                            }

                            space_pos = match[i].city.IndexOf(" ", space_pos + 1);
                        }
                    }
                }

                // A spelled ordinal name such as fifth gets an extra reading named 5th.
                var ord = Ordinal(match[i].name);
                if (ord != null)
                {
                    var newMatch = new StreetAddressMatch(match[i]);

                    newMatch.name = ord;

                    gm.Add(SamToGeocode(newMatch));
                    allmatches.Add(newMatch);
                }
            }

            if (reparse)
            {
                StreetAddressMatch[] rematches;
                var regm = PrepareAddress(address, out rematches, country, true);
                allmatches.AddRange(rematches);
                gm.AddRange(regm);
            }

            // Last pass over all candidates: a name starting with digits glued to letters and with
            // no number is split, e.g. 12main gives number 12 and name main. The native query at
            // the same index is copied out, its street string replaced and freed, and written
            // back, which is correct only because gm and allmatches are aligned.
            for (int i = 0; i < allmatches.Count; i++)
            {
                if (!String.IsNullOrEmpty(allmatches[i].name) &&
                    allmatches[i].number == 0)
                {
                    var mistake = _numAlphaMistakeMatch.Match(allmatches[i].name);
                    if (mistake.Success)
                    {
                        allmatches[i].number = int.Parse(mistake.Groups["number"].ToString());
                        allmatches[i].name = mistake.Groups["name"].ToString();
                        gb_geocode_addr addr = gm[i];
                        NativeMemory.FreeHGlobal(addr.street);

                        addr.street =
                            StringUtil.ANSIStringToIntPtr(allmatches[i].name);
                        addr.number = allmatches[i].number;
                        gm[i] = addr;
                    }
                }
            }

            matches = allmatches.ToArray();

            return gm.ToArray();
        }

        /// <summary>
        /// Finds the last full state name in working and decides whether it really is the state. It
        /// counts as the state when nothing follows it, unless the address's sole type-after match
        /// has the same position and length, or when it is followed by a zip, four digits, or the
        /// country name USA or Canada. An accepted state is returned and cut out of working; with
        /// stripOutZip a following zip goes to strippedZip and everything from the state onward is
        /// cut. success reports only whether the pattern matched, even when the state was rejected.
        /// </summary>
        private string ProcessState(string address, ref string working, bool stripOutZip, out string strippedZip, out bool success)
        {
            Match statematch = _stateMatch.Match(working);

            strippedZip = null;
            string state = null;

            if (statematch.Success)
            {
                bool success_state = true;

                string afterState = working.Substring(statematch.Index + statematch.Length).Trim();
                if (!string.IsNullOrEmpty(afterState))
                {
                    var zipMatch = _zipMatch.Match(afterState);
                    var zipMatch4 = _zipMatch4Digit.Match(afterState);
                    
                    if (!zipMatch.Success && !zipMatch4.Success)
                    {
                        // The country names are compared with the enum's ToString text, ignoring
                        // case.
                        if (afterState.Equals(Country.USA.ToString(), StringComparison.InvariantCultureIgnoreCase))
                            success_state = true;
                        else if (afterState.Equals(Country.Canada.ToString(), StringComparison.InvariantCultureIgnoreCase))
                            success_state = true;
                        else
                            success_state = false;
                    }
                }
                else
                {
                    var tm = _typeAfMatch.Matches(address);
                    if (tm.Count == 1 && tm[0].Index == statematch.Index && tm[0].Length == statematch.Length)
                        success_state = false;
                }

                if (success_state)
                {
                    state = statematch.Groups["state"].Value;

                    if (statematch.Index + statematch.Length < working.Length)
                    {
                        var zipMatch = stripOutZip ? _zipMatch.Match(working.Substring(statematch.Index + statematch.Length)) : null;
                        if (zipMatch != null && zipMatch.Success)
                        {

                            strippedZip = zipMatch.Value;
                            working = working.Substring(0, statematch.Index);
                        }
                        else
                        {
                            // When stripping zips, text after the state is joined directly;
                            // otherwise a space keeps the two sides apart.
                            var regionSeparatorSpace = stripOutZip ? String.Empty : " ";
                            working = working.Substring(0, statematch.Index) + regionSeparatorSpace +
                                      working.Substring(statematch.Index + statematch.Length);
                        }
                    }
                    else
                        working = working.Substring(0, statematch.Index);
                }
            }

            success = statematch.Success;
            return state;
        }

        /// <summary>
        /// Writes a zip into the parsing and prep and returns whether it had a suffix. 62701-1234
        /// gives postcode "62701-1234", Zip 627011234 and true; 62701 gives Zip 62701 and false.
        /// Nine digits stay below int.MaxValue, so the parse cannot overflow.
        /// </summary>
        private static bool FormatZip(Match m, ref StreetAddressMatch sam, ref ParseState prep)
        {
            bool longZip = false;
            if (m.Groups["suffix"].Success)
            {
                sam.postcode = m.Groups["prefix"] + "-" + m.Groups["suffix"];
                prep.Zip = int.Parse(m.Groups["prefix"].Value + m.Groups["suffix"].Value);
                longZip = true;
            }
            else
            {
                prep.Zip = int.Parse(m.Groups["prefix"].Value);
                sam.postcode = m.Groups["prefix"].ToString();
            }
            return longZip;
        }

        /// <summary>
        /// Builds the native query for a candidate from its number and name plus prep's city, state
        /// and zip. Only match and prep are read. The strings are new unmanaged allocations owned
        /// by the returned struct and released by Cleanup in GeoCode's finally block.
        /// </summary>
        private static gb_geocode_addr PrepareTheRest(StreetAddressMatch match, ref ParseState prep, ref string working, bool canadianPC, bool longzip, Country country)
        {
            var addr = new gb_geocode_addr
                         	{
                         		number = match.number,
                         		street = StringUtil.ANSIStringToIntPtr(match.name),
                         		city = StringUtil.ANSIStringToIntPtr(prep.City),
                         		state = StateFromString(prep.State),
                         		zip = prep.Zip,
                         		file_no = -1
                         	};

            return addr;
        }

        /// <summary>
        /// Normalises prep and the match before a query is built, and can return extra readings. In
        /// order: a long state becomes its short form, a missing city is taken from the leftover
        /// text, a direction-abbreviated city is spelled out, and nf becomes nl. A name not clearly
        /// a street, with no city, is also tried as the city. A zip in the city slot or four
        /// leftover digits become the zip, and a numeric or spelled-number name is reparsed as "N
        /// city" with those readings placed first.
        /// </summary>
        private StreetAddressMatch[] FixUpSAM(StreetAddressMatch match, ref ParseState prep, ref string working, bool canadianPC, ref bool longzip, Country country)
        {
            var matchesToReturn = new List<StreetAddressMatch>();
            matchesToReturn.Add(match);

            if (prep.State != null && prep.State.Length > 2)
            {
                prep.State = ShortenState(prep.State, country);
            }


            if (prep.City == null)
            {
                working = working.Trim();
                prep.City = working;
            }

            if (prep.City != null)
            {
                prep.City = FixCityName(prep.City);
            }

            if (prep.State == "nf")
            {
                prep.State = "nl";
            }

            match.region = prep.State;

            // Both readings are kept: the copy added here keeps the name as a street, while the
            // first entry moves the name into the city.
            if (string.IsNullOrEmpty(prep.City) && match.name != null && !match.probably_street && match.cross_street == null)
            {
                var unabbreviated = new StreetAddressMatch(match);
                if (unabbreviated.city == null)
                    unabbreviated.city = string.Empty;
                if (unabbreviated.postcode == null)
                    unabbreviated.postcode = match.postcode ?? string.Empty;
                matchesToReturn.Add(unabbreviated);
                prep.City = match.name;
                match.name = string.Empty;
            }

            Match m_zip_2 = _zipMatch.Match(prep.City);
            if (m_zip_2.Success)
            {
                longzip = FormatZip(m_zip_2, ref match, ref prep);
                prep.City = string.Empty;
            }

            // Four leftover digits are taken as the zip only when no zip is known yet.
            Match m_zip_3 = _zipMatch4Digit.Match(working);
            if (prep.Zip == 0 && m_zip_3.Success)
            {
                prep.Zip = int.Parse(working);
                working = string.Empty;
            }

            StringUtil.NormalizeWords(ref prep.City);
            match.city = prep.City;

            // The numeric zip is padded to five digits unless a Canadian or long postcode is
            // already stored: Zip 2134 gives "02134", Zip 0 gives "00000", which later code treats
            // as no postcode.
            if (!canadianPC && !longzip)
                match.postcode = prep.Zip.ToString("00000");

            // A name that is a number or number word, with no house number and no type, is read as
            // a house number in the city, e.g. "seven" in springfield becomes "7 springfield",
            // parsed with region data allowed.
            if (match.number == 0 && string.IsNullOrEmpty(match.af_type))
            {
                int val;
                // Cardinal returns -1 for text that is not a number word, so such names skip the
                // reparse.
                if (!int.TryParse(match.name, out val))
                    val = Cardinal(match.name);

                if (val >= 0 && matchesToReturn[0].cross_street == null)
                {
                    var new_address = val + " " + match.city;

                    var other = ParseAddress(new_address, false, true, true, Country.USA);

                    matchesToReturn.InsertRange(0, other.StreetAddressMatches);
                }
            }

            return matchesToReturn.ToArray();
        }

        /// <summary>
        /// A region search is wanted when there is no street name and no postcode, or, for US
        /// queries, only the "00000" placeholder.
        /// </summary>
        private static bool ShouldFindRegion(StreetAddressMatch search_match, ref gb_geocode_addr search)
        {
            return string.IsNullOrEmpty(search_match.name) && (string.IsNullOrEmpty(search_match.postcode) || (search_match.postcode == "00000" && search.country == (int)Country.USA));
        }

        /// <summary>
        /// Runs the drill-down region search for street-less input and scores its hits as REGION
        /// matches. The region hits' native strings are released right after scoring. Returns
        /// whether a final good match was found; hits meeting the threshold are added to results
        /// either way.
        /// </summary>
        private bool FindRegions(StreetAddressMatch search_match, gb_geocode_addr search, IGeoCoder coder, int[] searchFiles, List<StreetAddressMatch> results, ref bool foundcity, CancelSource.CancellationFlag cancelToken)
        {
            if (ShouldFindRegion(search_match, ref search))
            {
                gb_geocode_addr[] regionResult;
                int regionSearched = RegionSearch(searchFiles, search_match, search, out regionResult, ref foundcity, cancelToken);

                if (regionSearched > 0)
                {
                    var returnVal = ProcessResults(search_match, searchFiles, regionResult, coder, results, SEARCH_TYPE.REGION, cancelToken);

                    foreach (gb_geocode_addr g in regionResult)
                        g.Cleanup();

                    return returnVal;
                }
            }
            return false;
        }

        /// <summary>
        /// Runs one native search of the given type and scores the hits. For street searches with
        /// no region but a postcode, the state looked up from the postcode is added to the query
        /// and to the parsing used for scoring. The query is a copy, so the caller's search struct
        /// keeps its pointers; the added state string is freed in finally. foundCity is set when a
        /// city search with a city given returns any hits.
        /// </summary>
        private bool FindStreets(StreetAddressMatch search_match, IGeoCoder coder, int[] searchFiles, gb_geocode_addr search, List<StreetAddressMatch> results, SEARCH_TYPE type, ref bool foundCity, Searcher searcher, CancelSource.CancellationFlag cancelToken)
        {
            if(cancelToken.IsCancelled)
                return false;
            
            // The native hits are read and scored inside this using block, while the allocator
            // that received them is still alive.
            using (var alloc = new NativeAllocator())
            {
                bool returnVal = false;

                gb_geocode_addr query = search;
                StreetAddressMatch matchModified = new StreetAddressMatch(search_match);
                IntPtr cityStatePointer = IntPtr.Zero;

                try
                {
                    if (type == SEARCH_TYPE.STREET || type == SEARCH_TYPE.STREET_NONUM)
                    {
                        if (String.IsNullOrEmpty(matchModified.region) && !String.IsNullOrEmpty(matchModified.postcode))
                        {
                            IntPtr nameout;
                            string stateFromPostcode;
                            GetCityStateFromPostcode(searchFiles, matchModified.postcode, out nameout, out stateFromPostcode, (Country) search.country);
                            if (!String.IsNullOrEmpty(stateFromPostcode))
                            {
                                matchModified.region = stateFromPostcode;
                                cityStatePointer = StringUtil.ANSIStringToIntPtr(stateFromPostcode);
                                query.state_short = cityStatePointer;
                            }
                        }
                    }
                    gb_geocode_addr[] result = cancelToken.IsCancelled ? new gb_geocode_addr[0] : searcher(type, alloc, searchFiles, query, cancelToken);
                    
                    if (type == SEARCH_TYPE.CITY || type == SEARCH_TYPE.CITY_NONUM)
                    {
                        if (search.city != IntPtr.Zero && result.Length > 0)
                            foundCity = true;
                    }

                    returnVal = ProcessResults(matchModified, searchFiles, result, coder, results, type, cancelToken);
                }
                finally
                {
                    NativeMemory.FreeHGlobal(cityStatePointer);
                }

                return returnVal;
            }
        }

        // Allows a street to be found from a postcode whose suffix narrows it down to that street.
        private bool FindZipWithSuffix(StreetAddressMatch search_match, IGeoCoder coder, int[] searchFiles, gb_geocode_addr search, List<StreetAddressMatch> results, CancelSource.CancellationFlag cancelToken)
        {
            if (search_match.number != 0)
                return false;

            using (new NativeAllocator())
            {
                foreach (int searchFile in searchFiles)
                {
                    if (searchFile < 0 || cancelToken.IsCancelled)
                        break;

                    var dbInt = new DefaultProfiles(searchFile, (Country) search.country);

                    string new_zip;
                    string mask;

                    if (dbInt.ProcessMask(search_match.postcode, out new_zip, out mask) && !string.IsNullOrEmpty(mask))
                    {
                        var point = dbInt.QueryPostcode(search_match.postcode);

                        if (point != LatLon.Empty)
                        {
                            var final = GeoCoder.ReverseGeoCodeFull(new ReverseGeoCodeArgs(point) { LastNames = new[] { search_match.name } });

                            if (!Array.Exists(final.Address.Names, s => StringUtil.Normalize(s).Contains(search_match.name)) && final.CrossStreet != null)
                            {
                                final = GeoCoder.ReverseGeoCodeFull(new ReverseGeoCodeArgs(point) { LastNames = new[] { final.CrossStreet.Names[0] } });
                            }

                            if (final != null && final.Address.Names.Length > 0)
                            {
                                var postCodePtr = StringUtil.ANSIStringToIntPtr(search_match.postcode);
                                // All hits share one postcode pointer, so it is freed once after
                                // the loop that frees each hit's own strings.
                                var matches = Array.ConvertAll(final.Address.Names, name =>
                                    new gb_geocode_addr
                                        {
                                            street = StringUtil.ANSIStringToIntPtr(name),
                                            city = StringUtil.ANSIStringToIntPtr(final.Address.City),
                                            state = StringUtil.ANSIStringToIntPtr(final.Address.Region),
                                            post_code = postCodePtr,
                                            lat = point.y,
                                            lon = point.x,
                                            country = (int) final.Address.Country,
                                            match_type = (int) GeoCodeMatch.CrossStreetOffset,
                                            file_no = searchFile
                                        });
                                try
                                {
                                    return ProcessResults(search_match, searchFiles, matches, coder, results, SEARCH_TYPE.ZIP_WITHSUFFIX, cancelToken);
                                }
                                finally
                                {
                                    foreach (gb_geocode_addr geocode_addr in matches)
                                    {
                                        Marshal.FreeHGlobal(geocode_addr.street);
                                        Marshal.FreeHGlobal(geocode_addr.city);
                                        Marshal.FreeHGlobal(geocode_addr.state);
                                    }
                                    Marshal.FreeHGlobal(postCodePtr);
                                }
                            }
                        }
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Default searcher: passes the token's request counter and a pointer to the current
        /// counter along with the query to the native search.
        /// </summary>
        internal static gb_geocode_addr[] SearchDatabase(SEARCH_TYPE type, NativeAllocator allocator, int[] files, gb_geocode_addr query, CancelSource.CancellationFlag cancelToken)
        {
            var requestCounter = cancelToken.RequestCounter;
            var currentRequestCounter = cancelToken.CurrentRequestCounterPointer;
            return NativeSearchDatabase(type, allocator, files, query, requestCounter, currentRequestCounter);
        }

        /// <summary>
        /// Pins the search-file array (an empty array throws at files[0]) and calls the native
        /// geocoder, which returns the hit count and sets a pointer to its buffer. Each struct is
        /// copied into a managed array; string fields inside still point into native memory.
        /// </summary>
        internal unsafe static gb_geocode_addr[] NativeSearchDatabase(SEARCH_TYPE type, NativeAllocator allocator, int[] files, gb_geocode_addr query, int requestId, IntPtr currentRequestId)
        {
            int res;
            gb_geocode_addr* gbBuffPtrPtr;
            unsafe
            {
                fixed (int* f = &files[0])
                    res = NativeGeoBaseMethods.GeoBaseGeocode(allocator.ptr, ref query, f,
                                                               &gbBuffPtrPtr, type, requestId, currentRequestId);
            }

            var t = new gb_geocode_addr[res];
            for (int i = 0; i < res; i++)
                t[i] = gbBuffPtrPtr[i];

            return t;
        }

        /// <summary>
        /// Reads a spelled house number at the start of a name that contains a space (callers check
        /// this). Values under 20, or not a multiple of ten, are taken from the first word: "seven
        /// main" gives (7, main) and "twenty-three oak" gives (23, oak). A multiple of ten looks at
        /// the next word: "twenty three oak" gives (23, oak), while "twenty oak" gives (20, oak). A
        /// first word that is not a number gives an empty list.
        /// </summary>
        private List<Pair<int, string>> ParseStreetNum(string name)
        {
            var ret = new List<Pair<int, string>>();

            string first = name.Substring(0, name.IndexOf(" "));
            var written = Cardinal(first);

            if (written > -1 && (written < 20 || written % 10 != 0))
            {
                ret.Add(new Pair<int, string>(written, name.Substring(first.Length + 1)));
            }
            else if (written >= 20)
            {
                var other = name.Substring(first.Length + 1);
                var two = other;

                if (other.IndexOf(" ") > 0)
                {
                    two = other.Substring(0, other.IndexOf(" "));
                }

                var second = Cardinal(two);

                if (second < 0 || second > 9)
                {
                    ret.Add(new Pair<int, string>(written, other));
                }
                else if (second < 10)
                {
                    ret.Add(new Pair<int, string>(written + second,
                                                  other.Substring(two.Length).Trim()));
                }
            }
            return ret;
        }

        /// <summary>
        /// Turns one word, or two words split by a space or hyphen where the first ends in ty, into
        /// a number using the given stem table, or returns -1. A teen ending adds ten and a ty or
        /// tie ending multiplies by ten: thirteen is 3+10, forty is 4 times 10, twenty two is 20+2.
        /// Returns -1 for null, more than two words, unknown stems, or a second word that is itself
        /// a teen, ty or ten value.
        /// </summary>
        private static int StringToInt(string written, Dictionary<string, int> numbers)
        {
            if (written == null)
                return -1;

            var parts = written.Trim().Split(' ', '-');
            if (parts.Length > 2 || parts.Length < 1 || (parts.Length == 2 && !parts[0].EndsWith("ty")))
                return -1;

            var total = 0;
            var index = 0;

            if (parts.Length == 2)
            {
                string tens = parts[0].Substring(0, parts[0].Length - 2);
                if (numbers.ContainsKey(tens))
                {
                    total = numbers[tens] * 10;
                }
                else
                    return -1;

                index++;
            }

            string ones = parts[index];

            //If a string contains tens then it only has one place value, "twenty-three" should be caught as the first part being "twenty"

            var rgx = new Regex(@"((?<teen>teen)|(?<tens>ty|tie))$");
            var match = rgx.Match(ones);

            if (match.Success)
            {
                //Must only have Tens or Ones
                if (total > 0)
                    return -1;

                ones = ones.Substring(0, (ones.Length - match.Length));
            }


            if (numbers.ContainsKey(ones))
            {
                var val = numbers[ones];

                if (total > 0)
                {
                    if (val >= 10) // Nineteen-teen is not valid
                        return -1;
                }

                if (match.Success)
                {
                    if (match.Groups["teen"].Value != string.Empty)
                        val += 10;
                    else if (match.Groups["tens"].Value != string.Empty)
                        val *= 10;
                }

                total += val;
            }
            else
                return -1;

            return total;
        }

        /// <summary>
        /// Value of a spelled cardinal such as seven or twenty-one, or -1 when the text is not one.
        /// </summary>
        public int Cardinal(string written)
        {
            return StringToInt(written, _cardinalNumbers);
        }

        /// <summary>
        /// Turns a spelled ordinal into digits plus the text's own two-letter ending, or returns
        /// null. fifth drops th to give fif, read as 5, then 5th; ninth gives 9th; twenty first
        /// keeps st and reads 20+1 as 21st. Words with those endings that are not numbers, such as
        /// west, give null because StringToInt returns -1.
        /// </summary>
        public string Ordinal(string written)
        {
            if (written == null)
                return null;

            if (!written.EndsWith("st") && !written.EndsWith("nd") && !written.EndsWith("rd") && !written.EndsWith("th"))
                return null;

            var ending = written.Substring(written.Length - 2);

            if (written.EndsWith("th"))
                written = written.Substring(0, written.Length - 2);

            var val = StringToInt(written, _ordinalNumbers);

            if (val == -1)
                return null;

            return val + ending;
        }

        /// <summary>
        /// The interface overloads without a searcher use SearchDatabase; those without a token get
        /// a fresh one from a new CancelSource.
        /// </summary>
        GeocodeAddress[] IGeoCoderIntDesktop.GeoCode(GeoCodeQuery getquery)
        {
            return GeoCode(getquery, SearchDatabase, new CancelSource().Create());
        }

        GeocodeAddress[] IGeoCoderIntDesktop.GeoCode(GeoCodeQuery getquery, CancelSource.CancellationFlag cancelToken)
        {
            return GeoCode(getquery, SearchDatabase, cancelToken);
        }

        GeocodeAddress[] IGeoCoderIntDesktop.GeoCode(GeoCodeQuery getquery, Searcher searcher)
        {
            return GeoCode(getquery, searcher, new CancelSource().Create());
        }
        
        GeocodeAddress[] IGeoCoderIntDesktop.GeoCode(GeoCodeQuery getquery, Searcher searcher, CancelSource.CancellationFlag cancelToken)
        {
            return GeoCode(getquery, searcher, cancelToken);
        }

        /// <summary>
        /// Geocodes the candidates the getquery callback provides. A first pass runs every
        /// non-backup candidate through the search cascade. Only if it finds nothing does a second
        /// pass run the backup candidates, so there are at most two passes. Native query strings
        /// are released in finally even when an exception is thrown, including the unknown-country
        /// exception raised after FixUpMatches.
        /// </summary>
        internal GeocodeAddress[] GeoCode(GeoCodeQuery getquery, Searcher searcher, CancelSource.CancellationFlag cancelToken)
        {
            gb_geocode_addr[] addrs = new gb_geocode_addr[0];
            StreetAddressMatch[] matches = new StreetAddressMatch[0];

            var results = new List<StreetAddressMatch>();

            try
            {
                int[] searchArray;
                Country cntry;
                IGeoCoder coder;
                
                getquery(out addrs, out matches, out coder, out searchArray, out cntry);

                FixUpMatches(addrs, matches);

                if (cntry == Country.Unknown)
                    throw new CountryNotSpecifiedException(
                        "A Country must be specified when Geocoding. Unable to Geocode with Country.Unknown");

                var moddableMatches = false;

                if (!cancelToken.IsCancelled)
                {
                    // With a country geocoder, cities are inferred from subregions; this can
                    // replace and reorder both arrays, with inferred readings first.
                    if (coder != null)
                        InferCity(ref matches, ref addrs, coder.Country);

                    while (!cancelToken.IsCancelled)
                    {
                        GeocodeAddressSet(addrs, matches, results, searchArray, cntry, coder, moddableMatches, Behaviour, searcher, cancelToken);

                        if (moddableMatches)
                            break;
                        moddableMatches = true;

                        if (results.Count != 0)
                            break;
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                if (addrs != null)
                    for (int i = 0; i < addrs.Length; i++)
                        addrs[i].Cleanup();
            }

            // The candidate array, possibly rebuilt by InferCity, serves as the likelihood order,
            // so its first entry is the reference parsing.
            return ReturnResults(matches, results.ToArray());
        }

        /// <summary>
        /// Pads short US postcodes with leading zeros ("2134" becomes "02134"), copies each query's
        /// file number into its parsing, and trims NUL characters from city ends. matches must be
        /// at least as long as addrs.
        /// </summary>
        private static void FixUpMatches(gb_geocode_addr[] addrs, StreetAddressMatch[] matches)
        {
            for (int i = 0; i < addrs.Length; i++)
            {
                if (addrs[i].country == (int) Country.USA && !String.IsNullOrEmpty(matches[i].postcode) && matches[i].postcode.Length < 5)
                {
                    matches[i].postcode = ArrayUtils.Repeat("0", 5 - matches[i].postcode.Length) +
                                          matches[i].postcode;
                }

                matches[i].fileNo = addrs[i].file_no;
                
                if (matches[i].city != null)
                {
                    matches[i].city = matches[i].city.Trim('\0');
                }
            }
        }

        /// <summary>
        /// Runs the cascade for every candidate whose backup flag equals evalBackups, after setting
        /// the query's country. Hits with an empty location are dropped. The loop ends early once a
        /// candidate yields a confidence of exactly 1 that did not come from a region search.
        /// </summary>
        private void GeocodeAddressSet(gb_geocode_addr[] addrs, StreetAddressMatch[] matches, List<StreetAddressMatch> results, int[] searchArray, Country cntry, IGeoCoder coder, bool evalBackups, ParsingBehaviour opts, Searcher searcher, CancelSource.CancellationFlag cancelToken)
        {
            bool makerdunt = false;
            for (int i = 0; i < addrs.Length && !makerdunt && !cancelToken.IsCancelled; i++)
            {
                if (matches[i].backup == evalBackups)
                {
                    addrs[i].country = (int)cntry;

                    var thematches = new List<StreetAddressMatch>();

                    thematches = GeoCode(matches[i], coder, searchArray, addrs[i], Behaviour, searcher, cancelToken);

                    thematches.RemoveAll(s => s.addr.Location == LatLon.Empty);

                    foreach (var thismatch in thematches)
                    {
                        if (thismatch.addr.Confidence == 1 && thismatch.found_by != SEARCH_TYPE.REGION)
                            makerdunt = true;
                    }

                    results.AddRange(thematches);

                }
            }
        }

        /// <summary>
        /// Returns false when there is no cross street. Otherwise the main street and the first
        /// cross street are geocoded separately, each with cross_street cleared so the cascade does
        /// not loop back here. Intersections are tried first through shared street segments in each
        /// direction, then by name. The method then returns true, even if no intersection was
        /// found, so GeoCode's cascade stops at this step for cross-street input.
        /// </summary>
        private bool FindCrossStreet(StreetAddressMatch searchMatch, IGeoCoder coder, int[] searchFiles, List<StreetAddressMatch> results, gb_geocode_addr search, ParsingBehaviour opts, Searcher searcher, CancelSource.CancellationFlag cancelToken)
        {
            if (ArrayUtils.IsNullOrEmpty(searchMatch.cross_street))
                return false;

            var streetId = searchMatch.cross_street[0];

            var streetIdMatch = new StreetAddressMatch(searchMatch);
            var streetIdPost = search;

            var other = new StreetAddressMatch(searchMatch);
            var otherPost = search;

            streetIdMatch.cross_street = null;
            other.cross_street = null;

            other.prefix = streetId.prefix;
            other.bf_type = streetId.bf_type;
            other.name = streetId.name;
            other.af_type = streetId.af_type;
            other.suffix = streetId.suffix;
            // The second search needs its own street text; the rest of the query struct is copied
            // from the first one.
            otherPost.street = StringUtil.ANSIStringToIntPtr(streetId.name);

            var firstSearch = GeoCode(streetIdMatch, coder, searchFiles, streetIdPost, opts, searcher, cancelToken);
            var secondSearch = GeoCode(other, coder, searchFiles, otherPost, opts, searcher, cancelToken);

            if (!cancelToken.IsCancelled)
            {
                var firstOffset = new Dictionary<FeatureInfo, List<MatchedCrossStreet>>();
                var secondOffset = new Dictionary<FeatureInfo, List<MatchedCrossStreet>>();

                if (!MatchCrossStreetOffsets(firstSearch, secondSearch, results, firstOffset))
                {
                    if (!MatchCrossStreetOffsets(secondSearch, firstSearch, results, secondOffset))
                    {
                        if (!MatchCrossStreetName(firstSearch, secondOffset, results))
                        {
                            MatchCrossStreetName(secondSearch, firstOffset, results);
                        }
                    }
                }
                
                return true;
            }

            return true;
        }

        /// <summary>
        /// Indexes every cross street of every street segment of the first result set by
        /// FeatureInfo, then adds an intersection result for each segment of the second set found
        /// in that index. The index stays filled even when nothing pairs, so MatchCrossStreetName
        /// can reuse it. The return value reflects the whole shared results list, including entries
        /// added before this call.
        /// </summary>
        private bool MatchCrossStreetOffsets(List<StreetAddressMatch> first, List<StreetAddressMatch> second, List<StreetAddressMatch> results, Dictionary<FeatureInfo, List<MatchedCrossStreet>> offsetCrossStreets)
        {
            foreach (var address in first)
            {
                foreach (var offset in address.addr.StreetOffsets)
                {
                    var street = GBMarshalHelper.QueryStreet(offset);
                    var crossStreets = street.GetCrossStreetData();

                    foreach (var crossStreet in crossStreets)
                    {
                        if (!offsetCrossStreets.ContainsKey(crossStreet.Street.FeatureInfo))
                        {
                            offsetCrossStreets[crossStreet.Street.FeatureInfo] = new List<MatchedCrossStreet>();
                        }

                        var matchedCrossStreet = new MatchedCrossStreet(address, crossStreet);

                        offsetCrossStreets[crossStreet.Street.FeatureInfo].Add(matchedCrossStreet);
                    }
                }
            }

            foreach (var address in second)
            {
                foreach (var offset in address.addr.StreetOffsets)
                {
                    if (offsetCrossStreets.ContainsKey(offset))
                    {
                        var matchedCrossStreets = offsetCrossStreets[offset];
                        foreach (var matchedCrossStreetName in matchedCrossStreets)
                        {
                            results.Add(ConstructStreetAddressMatch(address, matchedCrossStreetName.CrossStreet.Point, matchedCrossStreetName.Match));
                        }
                    }
                }
            }

            return results.Count > 0;
        }

        /// <summary>
        /// Fallback pairing by name, over every cross street collected by MatchCrossStreetOffsets;
        /// returns whether the shared results list is non-empty.
        /// </summary>
        private bool MatchCrossStreetName(List<StreetAddressMatch> addresses, Dictionary<FeatureInfo, List<MatchedCrossStreet>> crossStreets, List<StreetAddressMatch> results)
        {
            foreach (var crossStreetList in crossStreets.Values)
            {
                foreach (var crossStreet in crossStreetList)
                {
                    GetNameMatches(crossStreet, addresses, results);
                }
            }

            return results.Count > 0;
        }

        /// <summary>
        /// Adds an intersection for every pair where a cross street name contains the searched
        /// name, ignoring case, e.g. main inside "N MAIN ST". One pair can add several results when
        /// several names match.
        /// </summary>
        private void GetNameMatches(MatchedCrossStreet crossStreet, List<StreetAddressMatch> addresses, List<StreetAddressMatch> results)
        {
            foreach (var name in crossStreet.CrossStreet.Street.Names)
            {
                foreach (var address in addresses)
                {
                    if (name.ToUpperInvariant().Contains(address.name.ToUpperInvariant()))
                    {
                        results.Add(ConstructStreetAddressMatch(address, crossStreet.CrossStreet.Point, crossStreet.Match));
                    }
                }
            }
        }

        /// <summary>
        /// Builds an intersection result from a copy of the first-side match, with res as its sole
        /// cross street and a new address at the crossing point. The match type is MATCH_STREET,
        /// the street label becomes "first &amp; second", and the two confidences are combined and
        /// written to the new address.
        /// </summary>
        private static StreetAddressMatch ConstructStreetAddressMatch(StreetAddressMatch res, LatLon point, StreetAddressMatch other)
        {
            var match = new StreetAddressMatch(other);

            match.cross_street = new[]
                                          {
                                              res
                                          };

            var addr = match;

            var newAddr = new UnknownGeocodeAddress(addr.addr.Street, ArrayUtils.FirstOrNull(addr.addr.Subregions) ?? string.Empty, addr.addr.City, addr.addr.Region, addr.addr.PostalCode)
                                                        {
                                                            BoundingBox = addr.addr.BoundingBox, 
                                                            Country = addr.addr.Country,
                                                            Location = point,
                                                            _addressRanges = addr.addr._addressRanges,
                                                            MatchType = GeoCodeMatch.MATCH_STREET,
                                                            MaxNumber = addr.addr.MaxNumber,
                                                            MinNumber = addr.addr.MinNumber,
                                                            Number = addr.addr.Number,
                                                            ResultIndex = addr.addr.ResultIndex,
                                                            StreetOffsets = addr.addr.StreetOffsets
                                                        };

            match.addr = newAddr;
            match.addr["street", "ENG"] = match.addr["street", "ENG"] + " & " + res.addr["street", "ENG"];

            match.confidence = Confidence.CombineConfidence(match.confidence, res.confidence);
            newAddr.ConfidenceScores = match.confidence.GetConfidenceScores();
            newAddr.ConfidenceData = match.confidence;
            newAddr.Confidence = match.confidence.ToFloat();
            
            return match;
        }

        /// <summary>
        /// Queries the streets at both ends of s and adds the points of the first one whose first
        /// link is flagged as a roundabout, then stops.
        /// </summary>
        private static void AddRoundaboutPoints(Dictionary<ulong, List<StreetAddressMatch>> pointsToStreetAddressMatch, StreetAddressMatch res, Street s)
        {
            LatLon a = s.Points[0];
            LatLon b = s.Points[s.Points.Length - 1];

            var findRoundAboutStreet = DataQuery.QueryStreets(new[] { a, b }, StreetType.ALL);

            foreach (var rdStreet in findRoundAboutStreet)
            {
                if (rdStreet.Links[0].Flags.ROUNDABOUT)
                {
                    AddStreetPoints(pointsToStreetAddressMatch, res, rdStreet);
                    return;
                }
            }
        }

        /// <summary>
        /// Files res under each point of the street. The key is the packed 64-bit location with the
        /// low four bits of each 32-bit half cleared, so points differing only in those bits share
        /// a key.
        /// </summary>
        private static void AddStreetPoints(
            Dictionary<ulong, List<StreetAddressMatch>> pointsToStreetAddressMatch, StreetAddressMatch res, Street s)
        {
            foreach (LatLon jpt in s.Points)
            {
                ulong xPt = (ulong)jpt.AsInt64 & 0xFFFFFFF0FFFFFFF0UL;
                if (!pointsToStreetAddressMatch.ContainsKey(xPt))
                {
                    pointsToStreetAddressMatch[xPt] = new List<StreetAddressMatch>();
                }
                pointsToStreetAddressMatch[xPt].Add(res);
            }
        }

        /// <summary>
        /// Fixed search cascade for one candidate; each step returns as soon as it reports a final
        /// good match or the token is cancelled. Order: postcode with suffix, regions, cross
        /// street, zip, city inferred from postcode, city. Any results at that point end it. Then
        /// number-less zip and city searches run, using a copy with number -1 and query number 0.
        /// Free street searches run only when no city was found, NoStreetFreeSearch is off and the
        /// country's street file is not too large. The final state search's results are returned
        /// whatever it reports.
        /// </summary>
        internal List<StreetAddressMatch> GeoCode(StreetAddressMatch searchMatch, IGeoCoder coder, int[] searchFiles, gb_geocode_addr search, ParsingBehaviour opts, Searcher searcher, CancelSource.CancellationFlag cancelToken)
        {
            var results = new List<StreetAddressMatch>();

            var query = search;
            var match = new StreetAddressMatch(searchMatch);
            query.number = 0;
            match.number = -1;
            bool foundCity = false;
            if (FindZipWithSuffix(searchMatch, coder, searchFiles, search, results, cancelToken) || cancelToken.IsCancelled) 
                return results;
            if (FindRegions(searchMatch, search, coder, searchFiles, results, ref foundCity, cancelToken) || cancelToken.IsCancelled)
                return results;
            if (FindCrossStreet(searchMatch, coder, searchFiles, results, search, opts, searcher, cancelToken) || cancelToken.IsCancelled) 
                return results;
            if (FindStreets(searchMatch, coder, searchFiles, search, results, SEARCH_TYPE.ZIP, ref foundCity, searcher, cancelToken) || cancelToken.IsCancelled)
                return results;
            if (FindStreetsWithInferredCity(searchMatch, coder, searchFiles, ref search, searcher, results, ref foundCity, cancelToken) || cancelToken.IsCancelled) 
                return results;
            if (FindStreets(searchMatch, coder, searchFiles, search, results, SEARCH_TYPE.CITY, ref foundCity, searcher, cancelToken) || cancelToken.IsCancelled)
                return results;
            if (results.Count > 0) 
                return results;
            if (FindStreets(match, coder, searchFiles, query, results, SEARCH_TYPE.ZIP_NONUM, ref foundCity, searcher, cancelToken) || cancelToken.IsCancelled)
                return results;
            if (FindStreets(match, coder, searchFiles, query, results, SEARCH_TYPE.CITY_NONUM, ref foundCity, searcher, cancelToken) || cancelToken.IsCancelled)
                return results;

            var country = coder == null ? Country.USA : coder.Country;

            if (foundCity | ((opts & ParsingBehaviour.NoStreetFreeSearch) != 0)
                || countryHasTooManyStreets(country))
                return results;

            //If there are too many of a country searching by street could be
            //too slow
            if (FindStreets(searchMatch, coder, searchFiles, search, results, SEARCH_TYPE.STREET, ref foundCity, searcher, cancelToken) || cancelToken.IsCancelled)
                return results;
            if (FindStreets(match, coder, searchFiles, query, results, SEARCH_TYPE.STREET_NONUM, ref foundCity, searcher, cancelToken) || cancelToken.IsCancelled)
                return results;
            FindStreets(searchMatch, coder, searchFiles, search, results, SEARCH_TYPE.STATE, ref foundCity, searcher, cancelToken);        
            return results;
        }

        /// <summary>
        /// Decides per country whether free street searches are skipped: true when the largest
        /// streets.ssz across the country's repositories is over 2,000,000 bytes. A country with no
        /// such file stays at long.MinValue and gives false. The function is wrapped in
        /// Memoizer.Memoize, and the repository read is the one current on the calling thread.
        /// </summary>
        private static Function<bool, Country> countryHasTooManyStreets = Memoizer.Memoize<bool, Country>(
            country =>
                {
                    long largestStreetFile = long.MinValue;

                    foreach (var repo in ((LocalRepository)Repository.CurrentThreadRepository).GetRepositoriesForCountry(country))
                    {
                        if (repo.HasAlias("streets.ssz"))
                        {
                            using (var file = repo.GetFileStream("streets.ssz"))
                            {
                                var length = file.Length;
                                if (length > largestStreetFile)
                                {
                                    largestStreetFile = length;
                                }   
                            }
                        }
                    }
                    return largestStreetFile > 2000000L;
                });

        /// <summary>
        /// When the search has a street name and a postcode, looks up the city for that postcode.
        /// If it differs from the searched city, a city search runs with that city in both the
        /// parsing and a copied query. The caller's query is not changed, despite the ref.
        /// </summary>
        private bool FindStreetsWithInferredCity(StreetAddressMatch searchMatch, IGeoCoder coder, int[] searchFiles, ref gb_geocode_addr search, Searcher searcher, List<StreetAddressMatch> results, ref bool foundcity, CancelSource.CancellationFlag cancelToken)
        {
            var found = false;
            if (!string.IsNullOrEmpty(searchMatch.name) &&
                !string.IsNullOrEmpty(searchMatch.postcode))
            {
                IntPtr cityPointer;
                string statefromcity;
                var cityFromPostcode = GetCityStateFromPostcode(searchFiles, searchMatch.postcode, out cityPointer, out statefromcity, (Country)search.country);
                if (!string.IsNullOrEmpty(cityFromPostcode) && cityFromPostcode != searchMatch.city)
                {
                    var newMatch = new StreetAddressMatch(searchMatch);
                    newMatch.city = cityFromPostcode;
                    var newSearch = search;
                    newSearch.city = cityPointer;

                    found = FindStreets(newMatch, coder, searchFiles, newSearch, results, SEARCH_TYPE.CITY, ref foundcity, searcher, cancelToken);
                }
            }
            return found;
        }

#region Highway manipulations

        /// <summary>
        /// Splits highway text into marker, number, prefix, split and banner, and reports whether
        /// it was a highway. The marker is lowercased, hyphens become spaces and it is trimmed;
        /// highway becomes hwy and route or rte become rt. Example: us-101 gives marker us and
        /// number 101, and hwy-5 gives hwy and 5. With no match all fields are empty and number is
        /// 0.
        /// </summary>
        internal bool GetRealFields(string toConvert, out HighwayComponents hf)
        {
            bool isHighway = false;
            string xhf;
            hf.prefix = hf.marker = hf.split = hf.banner = xhf = string.Empty;
            hf.number = 0;

            var m = _highwayMatch.Match(toConvert.ToLower());

            if (m.Success)
            {
                if (m.Groups["intermarker"].Success)
                {
                    hf.marker = m.Groups["intermarker"].Value;
                }
                else if (m.Groups["statemarker"].Success)
                {
                    hf.marker = m.Groups["statemarker"].Value;
                }
                else if (m.Groups["isUShwy"].Success)
                {
                    hf.marker = m.Groups["isUShwy"].Value;
                }

                hf.number = int.Parse(m.Groups["number"].Value);
                hf.prefix = m.Groups["prefix"].Value;
                hf.split = m.Groups["split"].Value;

                hf.marker = hf.marker.ToLower().Replace('-', ' ').Trim();

                switch (hf.marker)
                {
                    case "highway": hf.marker = "hwy"; break;
                    case "route":
                    case "rte": hf.marker = "rt"; break;
                }


                isHighway = true;
            }

            return isHighway;
        }

        /// <summary>
        /// Two matches are duplicates when scoring the second against the first is perfect. For the
        /// USA they are also duplicates when they are the same highway: same non-zero highway
        /// number, same house number (or both at most 0), same city, postcode and region, and
        /// stored names that parse to equal marker, number, prefix and split. m1.addr must be set,
        /// since its country chooses the scoring profile.
        /// </summary>
        internal bool IsDuplicateMatch(StreetAddressMatch m1, StreetAddressMatch m2)
        {
            if (GetConfidence(m1, m2).IsPerfectMatch)
                return true;

            if (m1.addr.Country == Country.USA)
            {
                if (m1.original_name != null && m1.name != string.Empty)
                {
                    if (m1.highway_number != 0 && m1.highway_number == m2.highway_number)
                    {
                        if ((m1.number <= 0 && m2.number <= 0) || (m1.number == m2.number))
                        {
                            if (m1.city == m2.city && m1.postcode == m2.postcode && m1.region == m2.region)
                            {
                                HighwayComponents hf1, hf2;
                                var ishwy1 = GetRealFields(m1.original_name, out hf1);
                                var ishwy2 = GetRealFields(m2.original_name, out hf2);

                                if (ishwy1 && ishwy2)
                                {
                                    if (!string.IsNullOrEmpty(hf2.marker) && !string.IsNullOrEmpty(hf1.marker))
                                    {
                                        if (hf2.marker == hf1.marker)
                                        {
                                            if (hf2.number == hf1.number)
                                            {
                                                if (hf2.prefix == hf1.prefix)
                                                {
                                                    if (hf1.split == hf2.split)
                                                    {
                                                        return true;
                                                    }
                                                }
                                            }
                                        }
                                    }

                                }
                            }
                        }
                    }
                }
            }

            return false;
        }

#endregion Highway Manipulations

        #region Confidence Calculations

        /// <summary>
        /// Scores how well found matches input. A state search gets only the state credit. A found
        /// result with no name, when the input has one, gets an empty confidence. Otherwise each
        /// part is scored in a set order: the subregion step reports a suburb read as a city to the
        /// city step, whose match and fail flags feed the postcode step. absenceImplies decides
        /// whether parts missing from the input earn absence credit.
        /// </summary>
        private Confidence GetConfidence(StreetAddressMatch input, StreetAddressMatch found, bool absenceImplies, IGeoCoder coder, Country country)
        {
            Confidence confidence = new Confidence(GetConfidenceProfile(coder, country), country);

            var state = found.found_by == SEARCH_TYPE.STATE;
            if (state)
            {
                confidence.informer.StateMatch();
                return confidence;
            }

            int[] citylist = null;

            // The valid city list is filtered by the found region; an unknown country gets a
            // single -1 entry.
            if (country != Country.Unknown)
                citylist = LocalGeoCoder.CityListCache.GetValidCityListForCountry(country, found.region);
            else
                citylist = new[] { -1 };

            // Don't give any score for matching empty input if there's a name in the search.

            if (!String.IsNullOrEmpty(input.name) && String.IsNullOrEmpty(found.name))
            {
                return new Confidence(GetConfidenceProfile(coder, country), country);
            }

            //If they input a suburb that was parsed as a city.
            var suburbMisparsedAsCity = SubregionsConfidence(found.fileNo, input, found, absenceImplies, confidence);

            NumberConfidence(input, found, absenceImplies, country, confidence);

            TypeBeforeAndAfterConfidence(input, found, absenceImplies, country, confidence, coder);

            bool cityMatch;
            bool cityFail;
            CityConfidence(found.fileNo, input, found, absenceImplies, country, confidence, suburbMisparsedAsCity, citylist, out cityMatch, out cityFail);

            NameConfidence(found.fileNo, input, found, absenceImplies, country, confidence);

            PostCodeConfidence(input, found, absenceImplies, country, confidence, cityMatch, cityFail, citylist);

            PrefixConfidence(found.fileNo, input, found, absenceImplies, country, coder, confidence);

            SuffixConfidence(found.fileNo, input, found, absenceImplies, country, coder, confidence);

            RegionConfidence(input, found, absenceImplies, country, confidence);

            ReconstructionConfidence(input, found, confidence);
            return confidence;
        }

        /// <summary>
        /// A coder that supplies its own profile is used; otherwise, including when coder is null,
        /// the country's default profile applies.
        /// </summary>
        private static IConfidenceProfile GetConfidenceProfile(IGeoCoder coder, Country country)
        {
            return coder is IConfidenceProfileProvider ? ((IConfidenceProfileProvider) coder).ConfidenceProfile : ConfidenceProfile.GetProfile(country);
        }

        /// <summary>
        /// Shorthand scoring with absence credit, no coder, and the search's own country, so
        /// search.addr must be set.
        /// </summary>
        private Confidence GetConfidence(StreetAddressMatch search, StreetAddressMatch test)
        {
            return GetConfidence(search, test, true, null, search.addr.Country);
        }

        /// <summary>
        /// Rebuilds the input street as prefix, bf_type, name, af_type and suffix joined by spaces
        /// and normalised. If it equals the normalised found street, a bonus is recorded. It
        /// returns the rebuilt text, or an empty string when there is no found street;
        /// GetConfidence ignores the return value.
        /// </summary>
        private static string ReconstructionConfidence(StreetAddressMatch input, StreetAddressMatch found,
                                                       Confidence confidence)
        {

            if (found.addr != null)
            {
                var foundStreet = StringUtil.Normalize(found.addr.Street);
                if (!string.IsNullOrEmpty(foundStreet))
                {
                    var inputStreet =
                        StringUtil.Normalize(input.prefix + " " + input.bf_type + " " + input.name + " " + input.af_type +
                                             " " + input.suffix).Trim();

                    if (foundStreet == inputStreet)
                    {
                        confidence.informer.ReconstructedAddressIsTheSameAsInput();
                    }

                    return inputStreet;
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Regions match when equal ignoring case with hyphens as spaces, or when both shorten to
        /// the same state code; a StateNotFoundException from ShortenState means no credit. Both
        /// empty also counts as a match, and any other missing side earns absence credit when
        /// allowed.
        /// </summary>
        private void RegionConfidence(StreetAddressMatch input, StreetAddressMatch found, bool absenceImplies, Country country,
                                      Confidence confidence)
        {
            if (!string.IsNullOrEmpty(input.region) && found.region != null)
            {
                var inputRegion = input.region.ToLower();
                var foundRegion = found.region.ToLower();
                
                try
                {
                    if (inputRegion.Replace('-', ' ') == foundRegion.Replace('-', ' ') ||
                        ShortenState(inputRegion, country) == ShortenState(foundRegion, country))
                        confidence.informer.RegionMatch();
                }
                catch (StateNotFoundException)
                {
                }
            }
            else if (string.IsNullOrEmpty(input.region) && string.IsNullOrEmpty(found.region))
            {
                confidence.informer.RegionMatch();
            }
            else if (absenceImplies)
                confidence.informer.RegionAbsenceImplies();
        }

        /// <summary>
        /// Both suffixes are normalised by the found file's string set before comparing. Yes gives
        /// a match, Undefined (input empty, found not, absence allowed) gives absence credit, and
        /// No gives nothing.
        /// </summary>
        private static void SuffixConfidence(int fileNo, StreetAddressMatch input, StreetAddressMatch found, bool absenceImplies, Country country,
                                             IGeoCoder coder, Confidence confidence)
        {
            var result = TypesAreTheSame(found.fileNo, NormalizeStringSet(fileNo, input.suffix), NormalizeStringSet(fileNo, found.suffix), absenceImplies,
                                       coder);

            if (result == Result.Yes)
            {
                confidence.informer.SuffixMatch();
            }
            else if (result == Result.Undefined)
            {
                confidence.informer.SuffixAbsenceImplies();
            }
        }

        /// <summary>
        /// Same rule as SuffixConfidence, applied to the street prefixes.
        /// </summary>
        private void PrefixConfidence(int fileNo, StreetAddressMatch input, StreetAddressMatch found, bool absenceImplies, Country country,
                                      IGeoCoder coder, Confidence confidence)
        {
            var result = TypesAreTheSame(found.fileNo, NormalizeStringSet(fileNo, input.prefix), NormalizeStringSet(fileNo, found.prefix), absenceImplies,
                                       coder);

            if (result == Result.Yes)
            {
                confidence.informer.PrefixMatch();
            }
            else if (result == Result.Undefined)
            {
                confidence.informer.PrefixAbsenceImplies();
            }
        }

        /// <summary>
        /// Decides which postcode credit to record. Exact gives a full match and stops. With a real
        /// search postcode (not "", "0" or "00000"): a prefix match gives prefix credit; otherwise
        /// a matched city gives first-three-characters credit or the wrong-prefix score, and a
        /// failed city gives CityFails. With an empty-looking search postcode, equal split prefixes
        /// give prefix credit and the suffixes decide the rest. Otherwise absence credit applies
        /// when allowed.
        /// </summary>
        internal static void InformConfidenceOfPostcode(PostcodeResult postcodeResult, IConfidenceProfile confidenceInform, string searchPostcode, string foundPostcode,
                                                        bool cityMatch, bool cityFail, string searchPrefix, string foundPrefix, string searchSuffix, string foundSuffix, bool wasSplit, bool searchHasSuffix, bool absenceImplies)
        {
            if (postcodeResult == PostcodeResult.Exact)
            {
                confidenceInform.PostcodeEntirelyMatch();
                return;
            }

            if (!PostCodeIsEmpty(searchPostcode))
            {
                if (postcodeResult == PostcodeResult.PrefixExact)
                {
                    confidenceInform.PostcodePrefixMatches();
                }
                else if (cityMatch)
                {
                    if (searchPostcode.Length >= 3 && foundPostcode.Length >= 3 &&
                        searchPostcode.ToLower().Substring(0, 3) == foundPostcode.ToLower().Substring(0, 3))
                    {
                        confidenceInform.PostcodeFirstThreeLettersMatch();
                    }
                    else
                        confidenceInform.CityAndNameIsCorrectButPrefixNoMatch();
                }
                else if (cityFail)
                {
                    confidenceInform.CityFails();
                }
            }
            else if (searchPrefix.Length > 0 &&
                     searchPrefix.ToLower().Replace(" ", string.Empty) ==
                     foundPrefix.ToLower().Replace(" ", string.Empty))
            {
                confidenceInform.PostcodePrefixMatches();
                if (searchSuffix == foundSuffix && !string.IsNullOrEmpty(searchSuffix) && !string.IsNullOrEmpty(foundSuffix))
                {
                    confidenceInform.PostcodeEntirelyMatch();
                }
                else if (!wasSplit)
                {
                    confidenceInform.SuffixAbsentButAbsenceImplies();
                }
                else if (!searchHasSuffix && absenceImplies)
                {
                    confidenceInform.SuffixAbsentButAbsenceImplies();
                }
            }
            else if (absenceImplies)
            {
                confidenceInform.PostcodeAbsenceImplies();
            }
        }

        /// <summary>
        /// Scores postcodes only for a known country and a non-empty search postcode. Both
        /// postcodes are split by the first search file's profile, and wasSplit reflects the found
        /// one. All parts are lowercased with spaces removed. City match or fail counts only when
        /// the search has a name; a null name counts as having one. Otherwise absence credit
        /// applies when allowed.
        /// </summary>
        private void PostCodeConfidence(StreetAddressMatch search, StreetAddressMatch found, bool absenceImplies, Country country,
                                        Confidence confidence, bool cityMatch, bool cityFail, int[] searchArray)
        {
            if (country != Country.Unknown && !string.IsNullOrEmpty(search.postcode))
            {
                string searchPrefix, searchSuffix, foundPrefix, foundSuffix;
                bool wasSplit = false;
                using (var db = new DefaultProfiles(searchArray[0], country))
                {
                    db.ProcessMask(search.postcode, out searchPrefix, out searchSuffix);
                    wasSplit = db.ProcessMask(found.postcode, out foundPrefix, out foundSuffix);
                }

                bool searchHasSuffix = !string.IsNullOrEmpty(searchSuffix.Trim());

                searchPrefix = searchPrefix.ToLower().Replace(" ", string.Empty);
                searchSuffix = searchSuffix.ToLower().Replace(" ", string.Empty);
                foundPrefix = foundPrefix.ToLower().Replace(" ", string.Empty);
                foundSuffix = foundSuffix.ToLower().Replace(" ", string.Empty);

                var searchPostcode = search.postcode;
                var foundPostcode = found.postcode;
                var postcodeResult = PostcodeIsGood(search, found, absenceImplies, searchPrefix, foundPrefix, searchSuffix, foundSuffix);

                InformConfidenceOfPostcode(postcodeResult, confidence.informer, searchPostcode, foundPostcode, cityMatch && search.name != string.Empty, cityFail && search.name != string.Empty,
                    searchPrefix, foundPrefix, searchSuffix, foundSuffix, wasSplit, searchHasSuffix, absenceImplies);
                return;
            }
            if (absenceImplies)
                confidence.informer.PostcodeAbsenceImplies();
        }

        /// <summary>
        /// Treats "", "0" and "00000" as no postcode; null is not included here.
        /// </summary>
        private static bool PostCodeIsEmpty(string postcode)
        {
            return (postcode == string.Empty ||
                    postcode == "0" || postcode == "00000");
        }

        /// <summary>
        /// Reached only when the input name is null and a highway number is set. With equal highway
        /// numbers in the USA, a base credit is recorded. The found location is then reverse
        /// geocoded and each of its street names is parsed as a highway. Marker and number agreeing
        /// gives one credit, prefix, split and number agreeing another, and both for the same name
        /// gives a full-match credit. Elsewhere equal numbers give the number credit. Equal highway
        /// types add credit only while the name score is at most 3.
        /// </summary>
        private void HighwayNameConfidence(int fileNo, StreetAddressMatch input, StreetAddressMatch found, bool absenceImplies, Country country,
                                           Confidence confidence)
        {

            if (input.highway_number == found.highway_number)
            {
                if (country == Country.USA && input.original_name != null && found.addr != null)
                {
                    confidence.informer.HighwayFeatureNotKnown();
                    HighwayComponents hwyFromFeatId;

                    var foundStreetAllWays = GeoCoder.ReverseGeoCodeFull(found.addr.Location).StreetLink.Names;

                    bool hwyFromOriginal = GetRealFields(input.original_name, out hwyFromFeatId);
                    if (hwyFromOriginal)
                    {
                        foreach (var way in foundStreetAllWays)
                        {
                            var successAssembly = false;
                            var preSuffix = false;

                            HighwayComponents hwyFromStreet;
                            bool isHighway = GetRealFields(way, out hwyFromStreet);
                            if (isHighway)
                            {
                                if (!string.IsNullOrEmpty(hwyFromStreet.marker) && !string.IsNullOrEmpty(hwyFromFeatId.marker))
                                {
                                    if (hwyFromStreet.marker == hwyFromFeatId.marker &&
                                        hwyFromStreet.number == hwyFromFeatId.number)
                                    {
                                        confidence.informer.HighwayFeatureIsKnownAndNameIsCorrect();
                                        preSuffix = true;
                                    }
                                }

                                if (hwyFromStreet.prefix == hwyFromFeatId.prefix)
                                    if (hwyFromFeatId.split == hwyFromStreet.split)
                                        if (hwyFromFeatId.number == hwyFromStreet.number)
                                        {
                                            confidence.informer.HighwayFeatureIsKnownAndPrefixIsCorrect();
                                            successAssembly = true;
                                        }
                                if (successAssembly & preSuffix)
                                {
                                    confidence.informer.HighwayFeatureIsCompletelyMatching();
                                }
                            }
                        }
                    }
                }
                else
                    confidence.informer.HighwayNumberMatches();
            }

            if (input.highway_type == found.highway_type && confidence[ConfidencePart.name] <= 3)
            {
                confidence.informer.HighwayTypeMatches();
            }
        }

        /// <summary>
        /// Names are normalised twice (general normalisation, then the file's string set); equal
        /// names score a full match. Otherwise, in order: plain leading numbers on both sides are
        /// compared alone (5 and 5th match), and differing numbers earn nothing more. Next come an
        /// edit distance within 49% of the input length (10 characters allow 4), a found name
        /// starting with the input name plus its type, and finally, for found names with spaces, a
        /// check with spaces removed allowing 20% of the length. A negative distance means the
        /// limit was exceeded.
        /// </summary>
        private void StreetNameConfidence(int fileNo, StreetAddressMatch input, StreetAddressMatch found, bool absenceImplies, Country country,
                                          Confidence confidence)
        {
            var inputName = NormalizeStringSet(fileNo, StringUtil.Normalize(input.name));
            var foundName = NormalizeStringSet(fileNo, StringUtil.Normalize(found.name));

            if (inputName == foundName)
            {
                confidence.informer.NameMatch();
            }
            else if (foundName != null)
            {
                int maxDist = (int)(.49 * inputName.Length);
                int dist = EditDistance2.NormalizedEditDistance(inputName, foundName, MathUtil.EditDistanceOptions.IgnorePunctuation | MathUtil.EditDistanceOptions.AllowTranspositions, maxDist);

                var numberTest = _numberTestRegex.Match(inputName);
                var numberTest2 = _numberTestRegex.Match(foundName);
                int? numberTestInt = null;
                int? numberTestInt2 = null;

                if (numberTest.Groups["number"].Success && !numberTest.Groups["hyphen"].Success && !numberTest.Groups["number2"].Success)
                {
                    try
                    {
                        numberTestInt = int.Parse(numberTest.Groups["number"].ToString());
                    }
                    catch (OverflowException)
                    {
                        // Oh well, we tried.
                        // We don't want a Number.MaxValue special case
                        // because it might be in a street name somewhere and get
                        // some false frree marks.
                    }
                }
                if (numberTest2.Groups["number"].Success && !numberTest2.Groups["hyphen"].Success && !numberTest2.Groups["number2"].Success)
                {
                    try
                    {
                        numberTestInt2 = int.Parse(numberTest2.Groups["number"].ToString());
                    }
                    catch (OverflowException)
                    {
                        // Oh well, we tried.
                        // We don't want a Number.MaxValue special case
                        // because it might be in a street name somewhere and get
                        // some false frree marks.
                    }
                }

                if (numberTest.Groups["number"].Success && numberTest2.Groups["number"].Success
                    && numberTestInt.HasValue && numberTestInt2.HasValue)
                {
                    if (numberTestInt == numberTestInt2)
                        confidence.informer.NameIsNumberAndMatches();
                }
                else if (dist >= 0)
                {
                    confidence.informer.NameEditDistance(dist, inputName.Length);
                }
                else if (foundName.StartsWith(inputName + " " + input.af_type) && input.af_type != string.Empty)
                {
                    if (found.af_type == string.Empty)
                        confidence.informer.NameContainsTypAft();
                    else
                        confidence.informer.NameContainsTypAftAndTypAftNotCorrect();
                }
                else if (foundName.IndexOf(" ") != -1)
                {
                    var noSp1 = inputName.Replace(" ", string.Empty);
                    var noSp2 = foundName.Replace(" ", string.Empty);

                    maxDist = (int)(.2 * noSp1.Length);

                    int nospaceDist = EditDistance2.NormalizedEditDistance(noSp1, noSp2, MathUtil.EditDistanceOptions.IgnorePunctuation | MathUtil.EditDistanceOptions.AllowTranspositions, maxDist);

                    if (input.af_type != null && input.af_type != found.af_type)
                    {
                        if (inputName + " " + input.af_type == foundName)
                        {
                            confidence.informer.PartOfNameSplitIntoTypAft();
                        }
                    }
                    else if (inputName.IndexOf(" ") == -1)
                    {
                        if (foundName.IndexOf(inputName) != -1)
                        {
                            confidence.informer.NameIsSubstringOfStreet();
                        }
                        else if (nospaceDist >= 0)
                        {
                            confidence.informer.NameDeSpacedDistance(nospaceDist, noSp1.Length);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// An empty input name earns absence credit when allowed. A non-null name goes to
        /// street-name scoring. A null name goes to highway scoring when a highway number is set,
        /// or otherwise earns absence credit when allowed.
        /// </summary>
        private void NameConfidence(int fileNo, StreetAddressMatch input, StreetAddressMatch found, bool absenceImplies, Country country,
                                    Confidence confidence)
        {
            if (input.name != string.Empty)
            {
                if (input.name != null)
                {
                    StreetNameConfidence(fileNo, input, found, absenceImplies, country, confidence);
                    return;
                }

                if (input.highway_number != 0)
                {
                    HighwayNameConfidence(fileNo, input, found, absenceImplies, country, confidence);
                    return;
                }

                if (absenceImplies)
                    confidence.informer.NameAbsenceImplies();
            }
            else if (absenceImplies)
            {
                confidence.informer.NameAbsenceImplies();
            }
        }

        /// <summary>
        /// Runs the file's native string normalisation into a 1024-byte buffer; null or empty input
        /// is returned unchanged. Both unmanaged buffers are freed in finally, and the output is
        /// limited to what fits in the buffer.
        /// </summary>
        private static string NormalizeStringSet(int fileNo, string thestring)
        {
            if (String.IsNullOrEmpty(thestring))
                return thestring;

            var w = NativeMemory.AllocHGlobal(1024);
            var thestringptr = StringUtil.ANSIStringToIntPtr(thestring);
            try
            {
                NativeMethods.ProcessBuffer(fileNo, thestringptr, w, 1024);
                return StringUtil.GBStringPointerToString(w);
            }
            finally
            {
                NativeMemory.FreeHGlobal(w);
                NativeMemory.FreeHGlobal(thestringptr);
            }
        }

        /// <summary>
        /// Scores the city and reports cityMatch or cityFail for postcode scoring. Cities are
        /// normalised by the file, lowercased, hyphens turned to spaces, and then tried in order:
        /// exact, edit distance up to 3, found-by-city or neighbouring cities (scored by distance
        /// from the requested city), then postcode agreement, then soundex, first two letters and
        /// first letter. The last three, and no agreement at all, set cityFail. Both cities empty
        /// counts as a match. A suburb read as a city, or a found city of null, falls through to
        /// absence credit.
        /// </summary>
        private void CityConfidence(int fileNo, StreetAddressMatch input, StreetAddressMatch found, bool absenceImplies, Country country,
                                    Confidence confidence, bool suburbMisparsedAsCity, int[] searchArray, out bool cityMatch, out bool cityFail)
        {
            cityFail = false;
            cityMatch = false;
            string inputCity = NormalizeStringSet(fileNo, input.city);
            string foundCity = NormalizeStringSet(fileNo, found.city);

            if (!String.IsNullOrEmpty(inputCity) && foundCity != null && !suburbMisparsedAsCity)
            {
                var inputCityMod = inputCity.ToLower().Replace("-", " ");
                var foundCityMod = foundCity.ToLower().Replace("-", " ");
                StringUtil.NormalizeWords(ref inputCityMod);
                StringUtil.NormalizeWords(ref foundCityMod);

                unsafe
                {
                    // The search-file array is pinned only for the native neighbour check;
                    // searchArray must have at least one entry.
                    fixed (int* searchFilesP = &searchArray[0])
                    {
                        if (inputCityMod == foundCityMod)
                        {
                            confidence.informer.CityMatch();
                            cityMatch = true;
                        }
                        else
                        {
                            var cityDist = EditDistance2.NormalizedEditDistance(inputCityMod, foundCityMod, MathUtil.EditDistanceOptions.IgnorePunctuation | MathUtil.EditDistanceOptions.AllowTranspositions, 3);

                            if (foundCityMod.Length > 0 && cityDist >= 0)
                            {
                                confidence.informer.CityEditDistance(cityDist);
                            }
                            else if (found.found_by == SEARCH_TYPE.CITY || found.found_by == SEARCH_TYPE.CITY_NONUM ||
                                NativeGeoBaseMethods.AreNeighbours(searchFilesP, inputCityMod, foundCityMod, country) > 0)
                            {
                                //Even if we find it by city we still need the city with the True match conf for prioritising
                                //for CitySoundexMatches also
                                confidence.informer.CityGeoDistance(found.DistanceFromRequestedCity);
                            }
                            else if (input.postcode != string.Empty && input.postcode != "0" &&
                                     input.postcode != "00000")
                            {
                                if (input.name != string.Empty)
                                {
                                    if (input.postcode == found.postcode)
                                    {
                                        confidence.informer.PostcodeEntirelyMatch();
                                    }
                                    else if (country == Country.Canada && input.postcode.Length >= 3 &&
                                             found.postcode.Length >= 3 &&
                                             input.postcode.ToLower().Substring(0, 3) == found.postcode.ToLower().Substring(0, 3))
                                    {
                                        confidence.informer.PCPrefixOnlyMatch();
                                    }
                                    else
                                    {
                                        // Every search file except the last is tried; the first
                                        // profile that splits both postcodes to the same prefix
                                        // gives the prefix-only credit.
                                        for (int i = 0; i < searchArray.Length - 1; i++)
                                        {
                                            var db = new DefaultProfiles(searchArray[i], country);
                                            string in1, out1, in2;
                                            db.ProcessMask(input.postcode, out in1, out in2);
                                            db.ProcessMask(found.postcode, out out1, out in2);

                                            if (in1 == out1)
                                            {
                                                confidence.informer.PCPrefixOnlyMatch();
                                                break;
                                            }

                                        }
                                    }
                                }
                            }
                            else if (GBMarshalHelper.SoundEx(inputCityMod) == GBMarshalHelper.SoundEx(foundCityMod))
                            {
                                cityFail = true;
                                confidence.informer.CitySoundexMatches();
                            }
                            else if (inputCityMod.Length > 2 && foundCityMod.Length > 2 &&
                                       inputCityMod.Substring(0, 2) == foundCityMod.Substring(0, 2))
                            {
                                confidence.informer.CityFirstTwoLettersMatch();
                                cityFail = true;
                            }
                            else if (inputCityMod.Length > 0 && foundCityMod.Length > 0 && inputCityMod[0] == foundCityMod[0])
                            {
                                confidence.informer.CityFirstLetterMatches();
                                cityFail = true;
                            }
                            else
                                cityFail = true;
                        }
                    }

                    return;
                }
            }
            else if (string.IsNullOrEmpty(input.city) && string.IsNullOrEmpty(found.city))
            {
                confidence.informer.CityMatch();
                return;
            }


            if (absenceImplies)
                confidence.informer.CityAbsenceImplies();
        }

        /// <summary>
        /// Scores the house number only when the input has a street name. A positive number scores
        /// a match when equal; otherwise the found side's range state decides between not-in-range
        /// and no-range. A negative number, set by the number-less searches, uses original_number
        /// the same way, or records that the number was stripped. A zero number scores a match
        /// against a found 0, else absence credit. Example: searching 120 against a hit with number
        /// 0 and no range gives SearchedNumButNoRange.
        /// </summary>
        private void NumberConfidence(StreetAddressMatch input, StreetAddressMatch found, bool absenceImplies, Country country,
                                      Confidence confidence)
        {
           
            if (!String.IsNullOrEmpty(input.name))
            {
                if (input.number > 0)
                {
                    if (input.number == found.number)
                    {
                        confidence.informer.NumberMatch();
                        return;
                    }
                    if (found.addr != null && found.addr.MaxNumber != 0 && found.addr.MinNumber != 0)
                    {
                        confidence.informer.SearchedNumIsNotInRange();
                    }
                    else if (found.number == 0)
                    {
                        confidence.informer.SearchedNumButNoRange();
                    }
                    return;
                }
                if (input.number < 0)
                {
                    if (input.original_number > 0)
                    {
                        if (input.original_number == found.number)
                        {
                            confidence.informer.NumberMatch();
                            return;
                        }
                        if (found.number == 0)
                        {
                            confidence.informer.SearchedNumButNoRange();
                        }
                    }
                    else
                    {
                        confidence.informer.SearchedNumButStripped();
                    }
                    return;
                }
                if (found.number == 0)
                {
                    confidence.informer.NumberMatch();
                    return;
                }
                if (absenceImplies)
                    confidence.informer.NumberAbsenceImplies();
            }
            else if (absenceImplies)
            {
                confidence.informer.NumberAbsenceImplies();
            }
        }
        /// <summary>
        /// Scores type-after and type-before words only when the input has a name. For Canada, the
        /// input's before-type agreeing with the found after-type, or the reverse, adds a
        /// swapped-types credit, compared with no absence credit.
        /// </summary>
        private void TypeBeforeAndAfterConfidence(StreetAddressMatch input, StreetAddressMatch found, bool absenceImplies, Country country,
                                                  Confidence confidence, IGeoCoder coder)
        {
            if (!String.IsNullOrEmpty(input.name))
            {
                var afset = TypesAreTheSame(found.fileNo, input.af_type, found.af_type, absenceImplies, coder);
                var befset = TypesAreTheSame(found.fileNo, input.bf_type, found.bf_type, absenceImplies, coder);

                if (afset == Result.Yes)
                    confidence.informer.TypAftMatch();
                else if (afset == Result.Undefined)
                {
                    confidence.informer.TypAftAbsenceImplies();
                }

                if (befset == Result.Yes)
                    confidence.informer.TypBefMatch();
                else if (befset == Result.Undefined)
                {
                    confidence.informer.TypBefAbsenceImplies();
                }

                if (country == Country.Canada)
                {
                    bool befaf = TypesAreTheSame(found.fileNo, input.bf_type, found.af_type, false, coder) == Result.Yes ? true : false;
                    bool afbef = TypesAreTheSame(found.fileNo, input.af_type, found.bf_type, false, coder) == Result.Yes ? true : false;

                    if (afbef || befaf)
                        confidence.informer.TypeBefAndAftAreSwapped();
                }
            }
            else if (absenceImplies)
            {
                confidence.informer.TypAftAbsenceImplies();
                confidence.informer.TypBefAbsenceImplies();
            }

        }

        /// <summary>
        /// With subregions on both sides, pairs them by position up to the shorter list. An empty
        /// found subregion records 99999, an empty normalised side records 0 only when absence is
        /// allowed, and others record the edit distance. With no input subregions, a found
        /// subregion equal to the input city while the cities differ marks a suburb read as a city
        /// and returns true, so CityConfidence skips the city. Otherwise absence credit applies
        /// when allowed.
        /// </summary>
        private bool SubregionsConfidence(int fileNo, StreetAddressMatch input, StreetAddressMatch found, bool absenceImplies, Confidence confidence)
        {
            bool possibleMisparse = false;

            var inputCity = NormalizeStringSet(fileNo, input.city);

            var foundCity = NormalizeStringSet(fileNo, found.city);

            if (!ArrayUtils.IsNullOrEmpty(input.subregion))
            {
                if (!ArrayUtils.IsNullOrEmpty(found.subregion))
                {
                    var dists = new List<int>();
                   
                    for (int i = 0; i < input.subregion.Length && i < found.subregion.Length; i++)
                    {
                        var foundSubregion = found.subregion[i];
                        foundSubregion = foundSubregion.ToLower();
                        StringUtil.NormalizeWords(ref foundSubregion);

                        if (!string.IsNullOrEmpty(foundSubregion))
                        {
                            var foundSubRegionNormalized = NormalizeStringSet(fileNo, foundSubregion);
                            var inputSubRegionNormalized = NormalizeStringSet(fileNo, input.subregion[i]);
                            if (foundSubRegionNormalized.Length == 0 || inputSubRegionNormalized.Length == 0)
                            {
                                if (absenceImplies)
                                    dists.Add(0);
                            }
                            else
                            {
                                var dist = MathUtil.EditDistance(foundSubRegionNormalized.ToLower(), inputSubRegionNormalized.ToLower(),
                                    MathUtil.EditDistanceOptions.IgnorePunctuation);
                                dists.Add(dist);
                            }
                        }
                        else
                        {
                            dists.Add(99999);
                        }
                    }
                    
                    confidence.informer.SuburbEditDistances(dists.ToArray());
                }

            }
            else if (!ArrayUtils.IsNullOrEmpty(found.subregion) &&
                ArrayUtils.Find(found.subregion, s =>
                                                     {
                                                         StringUtil.NormalizeWords(ref s);
                                                         return s.ToLower() == inputCity;
                                                     }) != null &&
                StringUtil.Normalize(inputCity) != StringUtil.Normalize(foundCity))
            {
                confidence.informer.SuburbMisparsedAsCity();
                possibleMisparse = true;
            }
            else if (absenceImplies)
                confidence.informer.SubregionAbsenceImplies();
            
            return possibleMisparse;
        }

        /// <summary>
        /// An empty first type gives Yes if the second is empty too, Undefined when absence is
        /// allowed, else No. A non-empty first type gives Yes on exact equality, or when the
        /// coder's token comparator calls them equal, or, for a coder with a type map, when the
        /// file's normalised forms match. Anything else is No.
        /// </summary>
        private static Result TypesAreTheSame(int fileNo, string type1, string type2, bool absenceImplies, IGeoCoder coder)
        {
            if (string.IsNullOrEmpty(type1))
            {
                if (string.IsNullOrEmpty(type2))
                {
                    return Result.Yes;
                }
                if (absenceImplies)
                {
                    return Result.Undefined;
                }
            }
            else
            {
                if (type2 == null)
                {
                    type2 = string.Empty;
                }

                if (type1 == type2)
                {
                    return Result.Yes;
                }

                var tokenComparator = coder as ITokenComparator;
                if (tokenComparator != null && tokenComparator.AreEqual(string.Empty, type1, type2))
                {
                    return Result.Yes;
                }

                var typeMapper = coder as ITypeMapProvider;
                if (typeMapper != null && NormalizeStringSet(fileNo, type1) == NormalizeStringSet(fileNo, type2))
                {
                    return Result.Yes;
                }
            }
            return Result.No;
        }

        /// <summary>
        /// Classifies how two postcodes relate. Both empty-looking gives Exact, and a found
        /// postcode that is empty gives PostcodeEmpty. Equal ignoring case and spaces gives Exact,
        /// except for the UK. Then the first three characters for Canada, the first five for the
        /// USA ("62701-1234" and "62701" give PrefixExact), and exact or first-five for Brazil
        /// ignoring hyphens. The UK compares against the found outward code and the mask split.
        /// Anything else returns PostcodeEmpty. The search's country overrides the found one when
        /// both are set.
        /// </summary>
        private static PostcodeResult PostcodeIsGood(StreetAddressMatch search, StreetAddressMatch found, bool addNoMatch,
                                       string searchPrefix, string foundPrefix, string searchSuffix,
                                       string foundSuffix)
        {
            if (PostCodeIsEmpty(search.postcode) && PostCodeIsEmpty(found.postcode))
                return PostcodeResult.Exact;

            var country = Country.Unknown;

            if (found.addr != null)
                country = found.addr.Country;

            if (search.addr != null)
                country = search.addr.Country;

            
            if (!string.IsNullOrEmpty(search.postcode) && string.IsNullOrEmpty(found.postcode))
                return PostcodeResult.PostcodeEmpty;

            if (search.postcode.ToLower().Replace(" ", string.Empty) ==
                found.postcode.ToLower().Replace(" ", string.Empty) && country != Country.UK)
            {
                return PostcodeResult.Exact;
            }

            if (country == Country.Canada && search.postcode.Length >= 3 && found.postcode.Length >= 3 &&
                search.postcode.ToLower().Substring(0, 3) == found.postcode.ToLower().Substring(0, 3))
            {
                return PostcodeResult.PrefixExact;
            }

            if (country == Country.UK)
            {

                if (search.postcode.ToLower() == found.postcode.Split(new[] { ' ' })[0].ToLower())
                {
                    return PostcodeResult.Exact;
                }

                if (searchPrefix == foundPrefix)
                {
                    // For the UK, matching prefixes count only as PrefixExact when the found
                    // postcode has no suffix, or the search has none and absence is allowed;
                    // otherwise they count as Exact.
                    if (string.IsNullOrEmpty(foundSuffix) || (addNoMatch && string.IsNullOrEmpty(searchSuffix)))
                    {
                        return PostcodeResult.PrefixExact;
                    }
                    return PostcodeResult.Exact;
                }
            }

            if (country == Country.USA && search.postcode.Length >= 5 && found.postcode.Length >= 5 &&
                search.postcode.Substring(0, 5) == found.postcode.Substring(0, 5))
            {
                return PostcodeResult.PrefixExact;
            }

            if (country == Country.Brazil)
            {
                if (search.postcode.Replace("-", string.Empty) ==
                    found.postcode.Replace("-", string.Empty))
                {
                    return PostcodeResult.Exact;
                }

                if (search.postcode.Length >= 5 && found.postcode.Length >= 5 &&
                    search.postcode.Substring(0, 5) == found.postcode.Substring(0, 5))
                {
                    return PostcodeResult.PrefixExact;
                }
            }

            return PostcodeResult.PostcodeEmpty;
        }

        #endregion

        /// <summary>
        /// Candidates with no city but at least one non-empty subregion are replaced by city
        /// readings. With subregion levels, the first non-empty subregion is drilled down at depth
        /// -1 minus its index (index 1 gives -2). Every parent region name of the hits becomes a
        /// separate city candidate, and a search with no hits keeps the candidate as it was.
        /// Without subregion levels, the subregion itself becomes the city. New readings come
        /// first, followed by the untouched candidates in their old order, and the native query is
        /// cloned with its city string replaced.
        /// </summary>
        private static void InferCity(ref StreetAddressMatch[] sams, ref gb_geocode_addr[] addrs, Country country)
        {
            var everything = new List<Triplet>();
            var workingTriplets = new Triplet[sams.Length];

            for (int i = 0; i < sams.Length; i++)
            {
                workingTriplets[i].match = sams[i];
                workingTriplets[i].res = addrs[i];
                everything.Add(workingTriplets[i]);
            }

            var triplets = Array.FindAll(workingTriplets, t => string.IsNullOrEmpty(t.match.city));
            triplets = Array.FindAll(triplets, t => t.match.subregion != null && t.match.subregion.Length > 0 &&
                                               Array.FindAll(t.match.subregion, s => !string.IsNullOrEmpty(s)).Length > 0);

            Array.ForEach(triplets, t => everything.Remove(t));

            var returnThese = new List<Triplet>();

            if (triplets.Length != 0)
            {
                using (var db = new DrillDownGeoCoder(country))
                    foreach (var t in triplets)
                    {
                        var suburbs = new Set<string>();

                        var subregion = Array.Find(t.match.subregion, s => !string.IsNullOrEmpty(s));
                        var index = Array.IndexOf(t.match.subregion, subregion);
                        var searchDepth = -1 - index;
                        RegionData[] results;

                        if (db.NumSubregionLevels > 0)
                        {
                            results = db.DrillDown(subregion, 20, searchDepth);

                            if (results.Length == 0)
                            {
                                returnThese.Add(t);
                                continue;
                            }
                            foreach (var rd in results)
                            {
                                var regions = rd.GetParentRegions();
                                foreach (var r in regions)
                                {
                                    suburbs.Add(r.Name);
                                }
                            }
                        }
                        else
                        {
                            var smd = new StreetAddressMatch(t.match);
                            smd.city = t.match.subregion[index];
                            var push = t.res;
                            var pushish = push.Clone();
                            pushish.city = StringUtil.ANSIStringToIntPtr(smd.city);
                            returnThese.Add(new Triplet {match = smd, res = pushish});
                            continue;
                        }

                        foreach (var suburb in suburbs)
                        {
                            var smd = new StreetAddressMatch(t.match);
                            smd.city = suburb;
                            var push = t.res;
                            var pushish = push.Clone();
                            NativeMemory.FreeHGlobal(pushish.city);
                            pushish.city = StringUtil.ANSIStringToIntPtr(suburb);
                            returnThese.Add(new Triplet { match = smd, res = pushish });
                        }
                    }
            }

            returnThese.AddRange(everything);

            sams = ArrayUtils.ConvertAll(returnThese.ToArray(), t => t.match);

            addrs = ArrayUtils.ConvertAll(returnThese.ToArray(), t => t.res);
        }

        /// <summary>
        /// Reduces a compass word to its short form: north gives n, "north east" gives ne, and
        /// ouest and o give w. Text of one or two characters is kept, so ne and nw stay and a
        /// numeric suffix such as 7 passes through. Null or empty gives an empty string.
        /// </summary>
        public static string Suffice(string suffix)
        {
            if (string.IsNullOrEmpty(suffix))
                return string.Empty;

            suffix = suffix.ToLower();

            if (suffix.Length >= 3)
            {
                if (suffix == "ouest")
                    return "w";

                if (suffix.IndexOf(' ') != -1)
                {
                    var all = suffix.Split(' ');
                    return all[0][0] + Suffice(all[1]);
                }
                return suffix[0].ToString();
            }

            return suffix == "o" ? "w" : suffix;
        }

        gb_geocode_addr IGeoCoderIntDesktop.SamToGeocode(StreetAddressMatch sam)
        {
            return SamToGeocode(sam);
        }

        /// <summary>
        /// Builds a native query straight from a parsing, with zip 0. The postcode travels as a
        /// string pointer unless it is the empty string, and the unmanaged strings belong to the
        /// returned struct.
        /// </summary>
        internal static gb_geocode_addr SamToGeocode(StreetAddressMatch sam)
        {
            var geo = new gb_geocode_addr
                          {
                              number = sam.number,
                              street = StringUtil.ANSIStringToIntPtr(sam.name),
                              city = StringUtil.ANSIStringToIntPtr(sam.city),
                              state = StateFromString(sam.region),
                              zip = 0,
                              file_no = -1
                          };

            if (sam.postcode != string.Empty)
            {
                geo.post_code = StringUtil.ANSIStringToIntPtr(sam.postcode);
            }

            return geo;
        }

        /// <summary>
        /// An empty or null state becomes a zero pointer, so the native search gets no state
        /// instead of an empty one.
        /// </summary>
        internal static IntPtr StateFromString(string state)
        {
            if (string.IsNullOrEmpty(state))
                return IntPtr.Zero;

            return StringUtil.ANSIStringToIntPtr(state);
        }

        /// <summary>
        /// Passes the name and the country's valid city files to the native city lookup and returns
        /// its integer result.
        /// </summary>
        public static int FindCities(string name, Country cntry)
        {
            var mdrs = LocalGeoCoder.CityListCache.GetValidCityListForCountry(cntry);
            return NativeGeoBaseMethods.LookForCity(name, mdrs, cntry);
        }

        /// <param name="citynameptr">Must be freed with NativeMemory.FreeHGlobal when done</param>
        private static string GetCityStateFromPostcode(int[] files, string zip, out IntPtr citynameptr, out string state, Country country)
        {
            // Walks the search files until -1. In each, the postcode is normalised by the file's
            // mask and the cities listed for it are looked up natively. The first city with a
            // non-empty name is returned lowercased and trimmed, with the state from the same
            // lookup shortened for that address's country. When nothing is found, both city and
            // state are empty strings.
            citynameptr = IntPtr.Zero;
            foreach (int searchFile in files)
            {
                if (searchFile == -1) break;
                using (var dbInt = new DefaultProfiles(searchFile, country))
                {
                    string postcode;
                    string mask;
                    dbInt.ProcessMask(zip, out postcode, out mask);

                    var citylats = dbInt.CityIDsFromPostcode(postcode);

                    foreach (var cityId in citylats)
                    {
                        var stateBuff = new byte[4];
                        var addr = default(GBMarshalHelper.gb_address);

                        NativeMethods.SearchAddress(searchFile, cityId, ref citynameptr, stateBuff, ref addr);

                        var cityNameString = StringUtil.IntPtrToANSIString(citynameptr);

                        if (!String.IsNullOrEmpty(cityNameString))
                        {
                            state = StringUtil.IntPtrToANSIString(addr.region);
                            state = ShortenState(state, (Country)addr.country);
                            return cityNameString.ToLower().Trim();
                        }

                    }
                }
            }

            state = string.Empty;
            return string.Empty;
        }

        /// <summary>
        /// Finds regions in three tiers, each tried only if the previous one found nothing and the
        /// token is not cancelled. First the name is normalised by each search file, then the raw
        /// name is tried, and last the region tree's similar names with the smallest edit distance
        /// to the input are searched.
        /// </summary>
        private static RegionData[] ApproxSearch(int[] searchFiles, RegionTree tree, DrillDownGeoCoder[] searchers, string name, int level, CancelSource.CancellationFlag cancelToken)
        {
            var res = new List<RegionData>();

            if (!string.IsNullOrEmpty(name))
            {
                foreach (var dd in searchers)
                {
                    foreach (var sf in searchFiles)
                    {
                        if (sf != -1)
                        {
                            var more = NameInformation.GetNormalizedString(sf, StringUtil.Normalize(name));
                            if (!String.IsNullOrEmpty(more))
                            {
                                AddRegionToListIfExists(more, level, res, dd);
                            }
                        }
                    }
                }

                if (res.Count == 0 && !cancelToken.IsCancelled)
                {
                    //Can't find an exact match, searching every country
                    foreach (var drillDownGeoCoder in searchers)
                    {
                        AddRegionToListIfExists(name, level, res, drillDownGeoCoder);
                    }
                }
                
                if (res.Count == 0 && !cancelToken.IsCancelled)
                {
                    //Still can't find an exact match, searching every country from the region tree with a low distance
                    var fsd = tree.FindSimilarRegions(name);

                    var final = ArrayUtils.ToArray(fsd.Keys);
                    final = ArrayUtils.TakeTopRanking(final, s => (uint)MathUtil.EditDistance(s, name, MathUtil.EditDistanceOptions.IgnorePunctuation));

                    //search countries
                    foreach (var drillDownGeoCoder in searchers)
                    {
                        //search regions within that country
                        foreach (var name2 in final)
                        {
                            if (cancelToken.IsCancelled) break;
                            AddRegionToListIfExists(name2, level, res, drillDownGeoCoder);
                        }
                    }
                }
            }
            return res.ToArray();
        }

        /// <summary>
        /// Names shorter than five characters go through FindRegions and longer ones through
        /// GetRegions; for example ohio (4 characters) uses FindRegions.
        /// </summary>
        private static void AddRegionToListIfExists(string name, int level, List<RegionData> rds, DrillDownGeoCoder searcher)
        {
            RegionData[] found;

            if (name.Length < 5)
            {
                found = searcher.FindRegions(level, name).Results;
            }
            else
            {
                found = searcher.GetRegions(level, name).Results;
            }

            rds.AddRange(found);
        }
    }
}

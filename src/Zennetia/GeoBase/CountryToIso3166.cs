namespace Zennetia.GeoBase
{
    /// <summary>
    /// ISO 3166-1 alpha-2 codes. Unknown is "ZZ" (unknown region); the grouped territories take
    /// the code of one member (Australia's: CX, Norway's: BV, the UK's: IO) or of Chile (CL).
    /// </summary>
    public static class CountryToIso3166
    {
        /// <summary>Two letters per Country, in the order of the enum.</summary>
        private const string Codes =
            "ZZUSCAMXGBIETTAFALDZASADAOAIAQAGARAMAWAUATAZBSBHBDBBBYBEBZBJBMBTBOBABWBRVGBNBGBF"
            + "BIKHCMCVKYCFTDCLCNCOKMCGCDCKCRHRCUCYCZDKDJDMDOTLECEGSVGQEREEETCXFKFOFJFIFRGFPFTF"
            + "GAGMGEDEGHGIGRGLGDGPGUGTGGGNGWGYHTHNHUISINIDIRIQILITCIJMJPJEJOKZKEKIKPKRKWKGLALV"
            + "LBLSLRLYLILTLUMKMGMWMYMVMLMTMHMQMRMUYTFMMDMCMNMSMAMZMMNANRNPNLANNCNZNINENGNUNFMP"
            + "NOOMPKPWPSPAPGPYPEPHPLPTPRQARERORURWSHKNLCPMVCWSSMSASNRSSCSLSGSKSICLBVIOSBSOZAES"
            + "LKSDSRSJSZSECHSYSTTWTJTZTHTGTKTOTNTRTMTCTVUGUAAEUMUYUZVUVAVEVNVIWFEHYEZMZWHKMOME"
            + "XKSS";

        public static string ToString(Country country)
        {
            return Codes.Substring((int)country * 2, 2);
        }
    }
}

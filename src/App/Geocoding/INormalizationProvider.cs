/*
 * Normalizes a NormToken into tokens, an index or per-character counts. GetName identifies which
 * provider is in use.
 */
namespace App.Geocoding
{
    using System.Collections.Generic;
    using Zennetia.GeoBase.Normalization;

    internal interface INormalizationProvider
    {
        List<string> Tokenize(NormToken token);
        NormalizationIndex BuildIndex(NormToken token);
        Dictionary<char, int> CountCharacters(NormToken token);
        string GetName();
    }
}

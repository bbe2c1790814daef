using System;

namespace Zennetia.GeoBase
{
    public static partial class MathUtil
    {
        /// <summary>
        /// The Levenshtein distance of the two strings; with AllowTranspositions a swap of two
        /// neighbouring characters costs 1, with IgnorePunctuation punctuation is dropped first.
        /// </summary>
        public static int EditDistance(string first, string second, EditDistanceOptions options = 0)
        {
            if ((options & EditDistanceOptions.IgnorePunctuation) != 0)
            {
                first = RemovePunctuation(first);
                second = RemovePunctuation(second);
            }
            int[,] d = new int[first.Length + 1, second.Length + 1];
            for (int i = 0; i <= first.Length; i++)
            {
                d[i, 0] = i;
            }
            for (int j = 0; j <= second.Length; j++)
            {
                d[0, j] = j;
            }
            for (int i = 1; i <= first.Length; i++)
            {
                for (int j = 1; j <= second.Length; j++)
                {
                    int cost = first[i - 1] == second[j - 1] ? 0 : 1;
                    d[i, j] = Math.Min(Math.Min(d[i - 1, j] + 1, d[i, j - 1] + 1), d[i - 1, j - 1] + cost);
                    if ((options & EditDistanceOptions.AllowTranspositions) != 0 && i > 1 && j > 1
                        && first[i - 1] == second[j - 2] && first[i - 2] == second[j - 1])
                    {
                        d[i, j] = Math.Min(d[i, j], d[i - 2, j - 2] + 1);
                    }
                }
            }
            return d[first.Length, second.Length];
        }

        private static string RemovePunctuation(string text)
        {
            var result = new System.Text.StringBuilder(text.Length);
            foreach (char c in text)
            {
                if (!char.IsPunctuation(c))
                {
                    result.Append(c);
                }
            }
            return result.ToString();
        }
    }
}

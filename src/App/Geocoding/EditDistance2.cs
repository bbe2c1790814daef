using System;
using Zennetia.GeoBase;

namespace App.Geocoding
{
    /// <summary>
    /// Edit distance of an input, which may grow piece by piece, against a text: against the whole
    /// text and against the text's best matching prefix, within a threshold of errors.
    /// </summary>
    internal static class EditDistance2
    {
        private const int Blocked = 1 << 20;

        /// <summary>
        /// Starts a result in the normal mode.
        /// </summary>
        public static EditDistanceResult Calculate(string text, string input, MathUtil.EditDistanceOptions options, int threshold)
        {
            return new EditDistanceResult(text, input, options, MathUtil.EditDistanceMode.Normal, threshold);
        }

        /// <summary>
        /// Extends a result: a non-empty text replaces its text, and the input is appended to its input.
        /// </summary>
        public static EditDistanceResult Calculate(string text, string input, MathUtil.EditDistanceOptions options, MathUtil.EditDistanceMode mode, EditDistanceResult previous)
        {
            return new EditDistanceResult(string.IsNullOrEmpty(text) ? previous.Text : text, previous.Input + input, options, mode, previous.Threshold);
        }

        public static EditDistanceResult Compute(string text, string input, MathUtil.EditDistanceOptions options, int threshold)
        {
            return Calculate(text, input, options, threshold);
        }

        public static EditDistanceResult Compute(string text, string input, MathUtil.EditDistanceOptions options, MathUtil.EditDistanceMode mode, EditDistanceResult previous)
        {
            return Calculate(text, input, options, mode, previous);
        }

        /// <summary>
        /// The distance of the two strings ignoring case, or -1 above maxDistance.
        /// </summary>
        public static int NormalizedEditDistance(string first, string second, MathUtil.EditDistanceOptions options, int maxDistance)
        {
            return Calculate(first.ToLowerInvariant(), second.ToLowerInvariant(), options, maxDistance).Distance;
        }

        /// <summary>
        /// The distance of the two strings, or -1 above maxDistance.
        /// </summary>
        public static int EditDistance(string first, string second, int maxDistance, bool ignoreCase)
        {
            var options = MathUtil.EditDistanceOptions.AllowTranspositions;
            return ignoreCase ? NormalizedEditDistance(first, second, options, maxDistance) : Calculate(first, second, options, maxDistance).Distance;
        }

        public static bool IsLetter(char c)
        {
            return char.IsLetter(c);
        }

        private static string RemovePunctuation(string text)
        {
            var result = new System.Text.StringBuilder(text.Length);
            foreach (var c in text)
            {
                if (!char.IsPunctuation(c))
                {
                    result.Append(c);
                }
            }
            return result.ToString();
        }

        /// <summary>
        /// Distances are -1 when above Threshold. The prefix is the prefix of Text that the whole
        /// input matches best (the longest on a tie).
        /// </summary>
        internal class EditDistanceResult
        {
            private readonly MathUtil.EditDistanceOptions options;
            private readonly MathUtil.EditDistanceMode mode;

            internal EditDistanceResult(string text, string input, MathUtil.EditDistanceOptions options, MathUtil.EditDistanceMode mode, int threshold)
            {
                if ((options & MathUtil.EditDistanceOptions.IgnorePunctuation) != 0)
                {
                    text = RemovePunctuation(text);
                    input = RemovePunctuation(input);
                }
                Text = text;
                Input = input;
                Threshold = threshold;
                this.options = options;
                this.mode = mode;
                Measure();
            }

            public string Text { get; private set; }
            internal string Input { get; private set; }
            public int Threshold { get; private set; }
            public int Distance { get; private set; }
            public int PrefixDistance { get; private set; }
            public int PrefixLength { get; private set; }

            /// <summary>
            /// The errors of the prefix match, also above Threshold.
            /// </summary>
            public int Cost { get; private set; }

            /// <summary>
            /// Input characters the prefix match adds, and text characters it drops.
            /// </summary>
            public int Insertions { get; private set; }
            public int Deletions { get; private set; }

            /// <summary>
            /// Offset in the unmatched rest of Text of its first digit (-1 for none), and the
            /// length of that run of digits.
            /// </summary>
            public int NumberIndex { get; private set; }
            public int NumberLength { get; private set; }

            public int BestDistance { get { return PrefixDistance; } }
            public int MatchLength { get { return PrefixLength; } }
            public int Matched { get { return PrefixLength; } }
            public int Errors { get { return Cost; } }
            public int MaxErrors { get { return Threshold; } }
            public int RemainingLength { get { return Text.Length - PrefixLength; } }
            public int SuffixLength { get { return RemainingLength; } }
            public int MatchIndex { get { return PrefixDistance >= 0 ? PrefixLength : -1; } }
            public int Tolerance { get { return PrefixDistance >= 0 ? Threshold - PrefixDistance : 0; } }
            public bool CanExtend { get { return PrefixDistance >= 0; } }
            public bool IsPartial { get { return CanExtend && RemainingLength > 0; } }

            /// <summary>
            /// The result of the same input against the first length characters of Text.
            /// </summary>
            public EditDistanceResult ToPrefix(int length)
            {
                return new EditDistanceResult(Text.Substring(0, Math.Min(length, Text.Length)), Input, options, mode, Threshold);
            }

            private void Measure()
            {
                int n = Text.Length, m = Input.Length;
                var d = new int[n + 1, m + 1];
                for (int i = 0; i <= n; i++)
                {
                    for (int j = 0; j <= m; j++)
                    {
                        int best = i == 0 && j == 0 ? 0 : Blocked;
                        if (i > 0)
                        {
                            best = Math.Min(best, d[i - 1, j] + IndelCost(Text[i - 1]));
                        }
                        if (j > 0)
                        {
                            best = Math.Min(best, d[i, j - 1] + IndelCost(Input[j - 1]));
                        }
                        if (i > 0 && j > 0)
                        {
                            best = Math.Min(best, d[i - 1, j - 1] + SubstitutionCost(Text[i - 1], Input[j - 1]));
                            if (IsTransposition(i, j))
                            {
                                best = Math.Min(best, d[i - 2, j - 2] + 1);
                            }
                        }
                        d[i, j] = Math.Min(best, Blocked);
                    }
                }

                int prefix = 0;
                for (int i = 1; i <= n; i++)
                {
                    if (d[i, m] <= d[prefix, m])
                    {
                        prefix = i;
                    }
                }
                bool firstMismatch = (options & MathUtil.EditDistanceOptions.RequireFirstCharacterMatch) != 0 && n > 0 && m > 0 && Text[0] != Input[0];
                PrefixLength = prefix;
                Cost = d[prefix, m];
                Distance = firstMismatch || d[n, m] > Threshold ? -1 : d[n, m];
                PrefixDistance = firstMismatch || Cost > Threshold ? -1 : Cost;
                CountEdits(d, prefix, m);

                NumberIndex = -1;
                for (int i = prefix; i < n; i++)
                {
                    if (char.IsDigit(Text[i]))
                    {
                        NumberIndex = i - prefix;
                        while (i < n && char.IsDigit(Text[i]))
                        {
                            NumberLength++;
                            i++;
                        }
                        break;
                    }
                }
            }

            /// <summary>
            /// Follows the cheapest path back from cell (i, j) and counts its insertions and deletions.
            /// </summary>
            private void CountEdits(int[,] d, int i, int j)
            {
                while (i > 0 || j > 0)
                {
                    if (i > 0 && j > 0 && d[i, j] == d[i - 1, j - 1] + SubstitutionCost(Text[i - 1], Input[j - 1]))
                    {
                        i--;
                        j--;
                    }
                    else if (i > 1 && j > 1 && IsTransposition(i, j) && d[i, j] == d[i - 2, j - 2] + 1)
                    {
                        i -= 2;
                        j -= 2;
                    }
                    else if (j > 0 && d[i, j] == d[i, j - 1] + IndelCost(Input[j - 1]))
                    {
                        Insertions++;
                        j--;
                    }
                    else if (i > 0)
                    {
                        Deletions++;
                        i--;
                    }
                    else
                    {
                        Insertions++;
                        j--;
                    }
                }
            }

            /// <summary>
            /// Overwrite mode only replaces characters; digits must match when required.
            /// </summary>
            private int IndelCost(char c)
            {
                return mode == MathUtil.EditDistanceMode.Overwrite || IsProtectedDigit(c) ? Blocked : 1;
            }

            private int SubstitutionCost(char a, char b)
            {
                return a == b ? 0 : IsProtectedDigit(a) || IsProtectedDigit(b) ? Blocked : 1;
            }

            private bool IsTransposition(int i, int j)
            {
                return (options & MathUtil.EditDistanceOptions.AllowTranspositions) != 0 && i > 1 && j > 1 &&
                    Text[i - 1] == Input[j - 2] && Text[i - 2] == Input[j - 1] && Text[i - 1] != Text[i - 2] &&
                    !IsProtectedDigit(Text[i - 1]) && !IsProtectedDigit(Text[i - 2]);
            }

            private bool IsProtectedDigit(char c)
            {
                return (options & MathUtil.EditDistanceOptions.RequireDigitMatches) != 0 && char.IsDigit(c);
            }
        }
    }
}

namespace Zennetia.GeoBase.Internal
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// How well a found address matches a parsed one: a score per address part, awarded through
    /// informer (the confidence profile bound to this confidence).
    /// </summary>
    public class Confidence
    {
        private static readonly ConfidencePart[] Parts = (ConfidencePart[])Enum.GetValues(typeof(ConfidencePart));
        private readonly int[] scores = new int[Parts.Length];
        private readonly IConfidenceProfile profile;
        private readonly Country country;

        public readonly IConfidenceProfile informer;

        public Confidence(IConfidenceProfile profile, Country country)
        {
            this.profile = profile;
            this.country = country;
            informer = profile.Bind(this);
        }

        public int this[ConfidencePart part]
        {
            get { return scores[(int)part]; }
            internal set { scores[(int)part] = value; }
        }

        /// <summary>Raises the score of part to points (a lower award does not lower it).</summary>
        internal void Award(ConfidencePart part, int points)
        {
            points = Math.Min(points, profile.MaxScore(part));
            if (points > scores[(int)part])
                scores[(int)part] = points;
        }

        public int TotalScore
        {
            get
            {
                int total = 0;
                foreach (var score in scores)
                    total += score;
                return total;
            }
        }

        /// <summary>The confidence of a perfect match under the same profile.</summary>
        public Confidence Ideal
        {
            get
            {
                var ideal = Empty;
                foreach (var part in Parts)
                    ideal[part] = profile.MaxScore(part);
                return ideal;
            }
        }

        /// <summary>A confidence with no score, under the same profile.</summary>
        public Confidence Empty
        {
            get { return new Confidence(profile, country); }
        }

        public bool IsPerfectMatch
        {
            get { return TotalScore >= Ideal.TotalScore; }
        }

        public bool IsGoodMatch
        {
            get { return TotalScore >= profile.GoodScore; }
        }

        /// <summary>Whether the match is good enough to be returned at all.</summary>
        public bool MeetsThreshold
        {
            get { return TotalScore >= profile.MinimumScore; }
        }

        /// <summary>The score as a fraction of the ideal one, from 0 to 1.</summary>
        public float ToFloat()
        {
            int ideal = Ideal.TotalScore;
            return ideal <= 0 ? 0f : Math.Min(1f, (float)TotalScore / ideal);
        }

        public Dictionary<string, int> GetConfidenceScores()
        {
            var result = new Dictionary<string, int>();
            foreach (var part in Parts)
                result[part.ToString()] = this[part];
            return result;
        }

        /// <summary>
        /// The confidence of two matches taken together (a street and its cross street): the mean of each part.
        /// </summary>
        public static Confidence CombineConfidence(Confidence first, Confidence second)
        {
            if (first == null)
                return second;
            if (second == null)
                return first;
            var combined = first.Empty;
            foreach (var part in Parts)
                combined[part] = (first[part] + second[part]) / 2;
            return combined;
        }
    }
}

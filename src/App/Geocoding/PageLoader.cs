using System.Collections.Generic;

namespace App.Geocoding
{
    /// <summary>
    /// Collects the trie candidates that reached locations for one page of results. Candidates
    /// whose Owner is a cancelled or completed loader are dropped by the matcher.
    /// </summary>
    internal class PageLoader
    {
        private readonly List<AddressMatcher.AddressCandidate> records = new List<AddressMatcher.AddressCandidate>();
        private readonly int limit;
        private bool cancelled;

        public PageLoader(int limit)
        {
            this.limit = limit;
        }

        public List<AddressMatcher.AddressCandidate> Records
        {
            get { return this.records; }
        }

        public bool IsCancelled
        {
            get { return this.cancelled; }
        }

        /// <summary>A page is complete once it holds limit records; a limit of 0 never completes.</summary>
        public bool IsCompleted
        {
            get { return this.limit > 0 && this.records.Count >= this.limit; }
        }

        public void Cancel()
        {
            this.cancelled = true;
        }

        public void Record(AddressMatcher.AddressCandidate candidate)
        {
            if (!this.cancelled && !this.IsCompleted)
            {
                candidate.Owner = this;
                this.records.Add(candidate);
            }
        }
    }
}

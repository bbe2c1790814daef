/*
 * Runs a best-first search over a location trie read from a stream. Candidates wait in a priority
 * queue held by the shared search context, and each dequeued candidate is sent to a processing
 * routine chosen by its parse mode. The stream constructor seeds the search with lookup nodes and
 * the trie root, but only when the context is not yet initialized. The copy constructor takes
 * settings from another matcher and builds a new context remapped through a node map. Search
 * expands queued candidates up to a limit, then advances every collected address part.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Zennetia.GeoBase;
using Zennetia.GeoBase.Geocoding;
using Zennetia.GeoBase.Normalization;
namespace App.Geocoding
{
    internal partial class AddressMatcher {
        internal const int ConnectTimeout = 1200;

        internal const int LongTimeout = 1800;

        private const int LongTimeoutLimit = 1801;

        private const int DefaultRadius = 150;

        private const int MaxBatchSize = 320;

        private const int MaxQueueLength = 100;

        private const int MinQueueLength = 20;

        internal const int ShortRadius = 250;

        internal const int DefaultDistance = 200;

        internal const int SmallRadius = 150;

        internal const int MediumRadius = 180;

        private const int MinimumRank = 1;

        private const int DefaultSpan = 150;

        private const int DefaultSpanLimit = 150;

        private const int ExtendedTimeoutLimit = 1801;

        private const int SmallBatchSize = 50;

        private const int MaxDepth7 = 7;

        private const int UnitStep = 1;

        private const int StepThree = 3;

        private const int StepFour = 4;

        private const int ExpandRadius = 150;

        private const int MaxDepth6 = 6;

        private const int WideRadius = 250;

        private const int XWideRadius = 300;

        private const int XXWideRadius = 350;

        private const int MidRadius = 200;

        internal const int BoundaryRadius = 190;

        private const int MinBatchSize = 50;

        private const int MinCandidates = 20;

        private const int MinResults = 25;

        private const int HalfRadius = 125;

        private LocationTrieReader trieReader;

        private AddressMatcher2 resolver;

        /// <summary>
        /// Set to SegmentEntry.Empty when the constructor receives LatLon.Empty, instead of being
        /// built from that empty location.
        /// </summary>
        private SegmentEntry origin;

        /// <summary>
        /// External cancellation flag; RunSearch checks it before each dequeue, before advancing
        /// parts and when forming its result.
        /// </summary>
        private CancelSource.CancellationFlag options;

        private AddressMatcher2.SubstituteKind primaryIndex;

        private AddressMatcher2.SubstituteKind secondaryIndex;

        private PageLoader pageLoader;

        private AddressMatcher.CandidateSelector candidateFunc;

        private AddressMatcher.GeometryCandidateSelector candidateGeometryFunc;

        /// <summary>
        /// Local stop flag; Search(int) resets it to false on every call, and RunSearch stops
        /// expanding while it is set.
        /// </summary>
        private bool cancelled;

        public AddressMatcher.MatchLevel Level;

        public AddressMatcher.PageIndex Index;

        public bool IsReadOnly;

        public AddressMatcher.PageRenderer Renderer;

        public BoundingBox Bounds;

        public int MaxDepth;

        public bool AllowPartial;

        public bool IsFrozen;

        /// <summary>
        /// Holds the shared search state: the queue, collected candidates, lookup and visited
        /// nodes, and the Length and Position counters that bound RunSearch.
        /// </summary>
        private AddressMatcher.RouteNodeComparers searchContext;

        public bool UseCache = true;

        public AddressFormatFlags AddressFormat = AddressFormatFlags.StreetNumFirst;

        public ushort MaxResults = ushort.MaxValue;

        public double Scale = 1d;

        public bool EnableCaching = true;
        public AddressMatcher(Stream stream, AddressMatcher2 resolver, AddressMatcher.RouteNodeComparers context, Zennetia.GeoBase.LatLon location, CancelSource.CancellationFlag options, AddressMatcher2.SubstituteKind primaryKind, AddressMatcher2.SubstituteKind secondaryKind, List<string> lookupTerms, AddressMatcher2.MatchState2 state, AddressMatcher.CandidateSelector selector) {
            this.trieReader = new LocationTrieReader(stream);
            this.resolver = resolver;
            this.origin = (location == LatLon.Empty) ? SegmentEntry.Empty : new SegmentEntry(location);
            this.options = options;
            this.primaryIndex = primaryKind;
            this.secondaryIndex = secondaryKind;
            this.CandidateFunc = selector;
            this.searchContext = context;
            // Seeding happens only for an uninitialized context. Passing an already-initialized
            // context resumes its queue without adding the lookup nodes or the root a second time.
            if (!this.searchContext.IsInitialized) {
                this.searchContext.Initialize();
                this.AddLookupCandidates(state, lookupTerms);
                this.EnqueueRootNode(state);
            }
        }

        /// <summary>
        /// Shares the source's trie reader and copies its settings. The search context is new,
        /// built from the source context and nodeMap, and is always initialized here.
        /// </summary>
        public AddressMatcher(AddressMatcher source, AddressMatcher2 resolver, Dictionary<int, int> nodeMap, PageLoader loader, bool readOnly, bool enqueueRoot) {
            this.trieReader = source.trieReader;
            this.resolver = resolver;
            this.origin = source.origin;
            this.options = source.options;
            this.primaryIndex = source.primaryIndex;
            this.secondaryIndex = source.secondaryIndex;
            this.CandidateFunc = source.CandidateFunc;
            this.CandidateGeometryFunc = source.CandidateGeometryFunc;
            this.searchContext = new AddressMatcher.RouteNodeComparers(source.searchContext, nodeMap);
            this.pageLoader = loader;
            this.IsReadOnly = readOnly;
            this.MaxDepth = source.MaxDepth;
            this.EnableCaching = source.EnableCaching;
            this.AddressFormat = source.AddressFormat;
            this.Level = source.Level;
            this.AllowPartial = source.AllowPartial;
            this.Index = source.Index;
            this.UseCache = source.UseCache;
            this.Renderer = source.Renderer;
            this.MaxResults = source.MaxResults;
            this.Bounds = source.Bounds;
            this.Scale = source.Scale;
            this.IsFrozen = source.IsFrozen;
            this.searchContext.Initialize();
            // The empty list adds no lookup nodes, so the new context starts with only what the
            // remapped source context and the optional root supply.
            this.AddLookupCandidates(resolver.Cursor, new List<string>());
            if (enqueueRoot) {
                this.EnqueueRootNode(resolver.Cursor);
            }
        }

        internal AddressMatcher.CandidateSelector CandidateFunc {
            get {
                return this.candidateFunc;
            }
            set {
                this.candidateFunc = value;
            }
        }

        internal AddressMatcher.GeometryCandidateSelector CandidateGeometryFunc {
            get {
                return this.candidateGeometryFunc;
            }
            set {
                this.candidateGeometryFunc = value;
            }
        }

		internal bool IsIndexLoaded {
			get {
				return trieReader.Flags.IndexLoaded;
			}
		}

        internal int Handicap {
            get {
                return this.searchContext.CostHandicap;
            }
        }

		/// <summary>
		/// Alias for the context's queue, so Enqueue, EnqueueRootNode and RunSearch all work on the
		/// same queue object.
		/// </summary>
		private PriorityQueue<AddressMatcher.AddressCandidate> Queue {
			get {
				return this.searchContext.Queue;
			}
		}

		internal List<AddressMatcher2.AddressPart> Candidates {
			get {
				return this.searchContext.Candidates;
			}
		}

		internal AddressMatcher2 Store {
			get {
				return this.resolver;
			}
		}

		/// <summary>
		/// Appends the node indices the resolver finds for each term to the context's lookup nodes.
		/// An empty term list adds nothing.
		/// </summary>
		private void AddLookupCandidates(AddressMatcher2.MatchState2 state, List<string> lookupTerms) {
			foreach (string text in lookupTerms) {
				this.searchContext.LookupNodes.AddRange(this.resolver.FindNodeIndices(text));
			}
		}

		/// <summary>
		/// The root candidate starts at the trie's root offset in Idle mode with the resolver's
		/// current cursor. ExpandNode therefore sends it to ProcessNode as a fresh step.
		/// </summary>
		private void EnqueueRootNode(AddressMatcher2.MatchState2 state) {
			uint rootOffset = this.trieReader.RootNodeOffset;
			this.Queue.Enqueue(new AddressMatcher.AddressCandidate {
				NodeOffset = rootOffset,
				State = state,
				Mode = AddressMatcher.ParseMode.Idle,
				Cursor = this.resolver.Cursor,
			});
		}

		internal void Enqueue(AddressMatcher.AddressCandidate candidate) {
			this.Queue.Enqueue(candidate);
		}

		/// <summary>
		/// Uses the context's current Position as the limit, so the only bound is how far the
		/// context has progressed.
		/// </summary>
		public bool Search() {
			return this.Search(this.searchContext.Position);
		}

		public bool Search(int limit) {
			this.cancelled = false;
			return this.RunSearch(limit);
		}

		private bool RunSearch(int limit) {
			bool result;
			// Expansion stops when the queue empties, either stop flag is set, or Length exceeds
			// the limit or the context Position. For example, with limit 10 and Position 7, the
			// loop runs only while Length is 7 or less.
			while (this.Queue.Count > 0 && !this.cancelled && !this.options.IsCancelled && this.searchContext.Length <= limit && this.searchContext.Length <= this.searchContext.Position) {
				AddressMatcher.AddressCandidate candidate = this.Queue.Dequeue();
				this.ExpandNode(this.Queue, candidate);
			}
			bool advanced = false;
			if (!this.options.IsCancelled && !this.cancelled) {
				foreach (AddressMatcher2.AddressPart part in this.searchContext.Candidates) {
					// The call comes before the || so every part is advanced, even after an
					// earlier part has already reported progress. Each part is bounded by the
					// smaller of limit and Position, so limit 10 with Position 7 gives 7.
					advanced = (part.Advance(Math.Min(limit, this.searchContext.Position)) || advanced);
				}
			}
			// Because && binds tighter than ||, this is true when the queue still holds work with
			// Length below Position, or when any part advanced, and in both cases only if not
			// externally cancelled.
			result = (this.Queue.Count > 0 && this.searchContext.Length < this.searchContext.Position || advanced) && !this.options.IsCancelled;
			return result;
		}

		private void ExpandNode(PriorityQueue<AddressMatcher.AddressCandidate> queue, AddressMatcher.AddressCandidate candidate) {
			// Candidates whose owner is already cancelled or completed are dropped without
			// expansion.
			if (candidate.Owner != null) {
				if (candidate.Owner.IsCancelled || candidate.Owner.IsCompleted) {
					return;
				}
			}
			// A cursor at position 0 is never skipped here. Later positions are skipped once their
			// node key is in the visited set.
			if (candidate.Cursor.Position > 0 && this.searchContext.VisitedNodes.Contains(GetNodeKey(ref candidate.Cursor))) {
				return;
			}
			AddressMatcher.ParseMode mode = candidate.Mode;
			// Idle goes to ProcessNode and Queued to ProcessQueued, both with false. Running and
			// Paused go to ProcessNode and Completed to ProcessQueued, all with true. Any mode
			// without a case is dequeued and nothing else happens.
			switch (mode) {
				case AddressMatcher.ParseMode.Idle: {
					this.ProcessNode(queue, candidate, false);
					return;
				}
				case AddressMatcher.ParseMode.Queued: {
					this.ProcessQueued(queue, candidate, false);
					return;
				}
				case AddressMatcher.ParseMode.Cancelled: {
					this.ProcessCancelled(queue, candidate);
					return;
				}
				case AddressMatcher.ParseMode.Running:
				case AddressMatcher.ParseMode.Paused: {
					this.ProcessNode(queue, candidate, true);
					return;
				}
				case AddressMatcher.ParseMode.Completed: {
					this.ProcessQueued(queue, candidate, true);
					return;
				}
				case AddressMatcher.ParseMode.Failed: {
					bool handled;
					// Failed candidates are handled with the AllowPartial setting, and the handled
					// result is discarded.
					this.HandleFailed(candidate.NodeOffset, queue, candidate, this.AllowPartial, out handled);
					return;
				}
			}
		}
    }
}

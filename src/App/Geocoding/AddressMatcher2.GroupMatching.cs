namespace App.Geocoding
{
    internal partial class AddressMatcher2
    {
        private System.Collections.Generic.List<AddressMatcher2.MatchResult2>
            CollectMatches(AddressMatcher2.MatchState2
                                              state,
                                              AddressMatcher2.QueryNode
                                              node, 
                                              EditDistance2.EditDistanceResult
                                              distance,
                                              AddressMatcher2.LevelCounts
                                              counts, 
                                              AddressMatcher2.SubstituteKind
                                              substituteKinds, 
                                              AddressMatcher2.MatchOptions
                                              options, 
                                              AddressMatcher2.MatchFlags
                                              flags, bool exactMatched, AddressMatcher2.AddressRange range, ref bool skippedDuplicate, out bool invalid, global::App.Geocoding.AddressRange numberRange, AddressMatcher2.AddressPart addressPart, bool fullSearch)
        {
            invalid = false;
            var matches = new System.Collections.Generic.List<AddressMatcher2.MatchResult2>();
            bool reverse = options.Reverse;
            if (!TryProcessSubstitution(ref state, node, matches, ref distance, ref counts, substituteKinds, options, flags, ref exactMatched, range, numberRange, addressPart, fullSearch, ref reverse))
            {
                return matches;
            }
            state.Offset = 0;
            AddressMatcher2.AddressPart part;
            foreach (AddressMatcher2.QueryNode candidate in node.Group.Nodes)
            {
                // When reverse is set, only candidates on the original path are kept.
                if (IsCandidateAllowed(flags, options.MaxResults, candidate) && !(!candidate.IsOriginalPath & reverse))
                {
                    bool withinThreshold = distance.Distance <= distance.Threshold && node.Group.HasSpace;
                    // A blank abbreviation candidate is skipped when it is not the first node, its
                    // parent has no space, nothing has matched exactly and the distance is over
                    // the threshold.
                    bool skipAbbreviation = options.AllowAbbreviations && candidate.IsBlankQuery &&
                                                             node.NodeIndex != 0 &&
                                                             !node.ParentNodeInfo.HasSpace
                                                             && !exactMatched && !withinThreshold;
                    if (!skipAbbreviation && (candidate.SubstituteType & substituteKinds) != 0 &&
                        (candidate.SubstituteType & AddressMatcher2.SubstituteKind.Exclusive) <= (substituteKinds & AddressMatcher2.SubstituteKind.Exclusive))
                    {
                        bool needsValidation = (candidate.SubstituteType & AddressMatcher2.SubstituteKind.LazyCheck) > 0 && options.IncludePostcode;
                        bool isNumberOrUnit = (candidate.SubstituteType & AddressMatcher2.SubstituteKind.NumberOrUnit) > 0 && options.IncludePostcode;
                        bool hasPartData = (candidate.SubstituteType & AddressMatcher2.SubstituteKind.PartData) > 0 && options.IncludePostcode;
                        bool numberMatched = false;
                        global::App.Geocoding.AddressRange candidateRange = numberRange;
                        if (isNumberOrUnit)
                        {
                            // A number or unit cannot be added once a part has already been chosen
                            // on this path.
                            if (addressPart != null)
                            {
                                continue;
                            }
                            candidateRange = CreateNumberRange(candidateRange, candidate, options);
                            if (candidateRange == null)
                            {
                                continue;
                            }

                            // Keeping punctuation marks the number as matched, which turns off the
                            // single word search below.
                            if (!options.StripPunctuation)
                            {
                                numberMatched = true;
                            }
                        }
                        part = addressPart;
                        if (hasPartData)
                        {
                            part = candidate.ExtraData as AddressMatcher2.AddressPart;
                        }
                        state.NodeIndex3 = candidate.NodeIndex;
                        // Must follow the NodeIndex3 update, since UpdateFlags reads the new node.
                        UpdateFlags(ref state);
                        //If the current element is a node stop, we only want to add the data from here or a substitute we encounter later on not something else staggered
                        if (!node.Group.HasSpace || !state.IsComplete ||
                            (candidate.SubstituteType & AddressMatcher2.SubstituteKind.LazyCheck) != 0 || distance.Distance == 0)
                        {
                            bool nodeInvalid;
                            // Counted before validation, so the copy is built even for candidates
                            // that are then skipped.
                            AddressMatcher2.LevelCounts candidateCounts = counts.Add(candidate);
                            if (needsValidation)
                            {
                                //We have already matched, so skip and continue, else we might match twice.
                                if (skippedDuplicate || exactMatched)
                                {
                                    continue;
                                }
                                //If we cant substitute then there is no need to continue as the rest wont match
                                if (!TryValidateNode(ref state, options.IncludeRegion, ref skippedDuplicate, out nodeInvalid))
                                {
                                    invalid |= nodeInvalid;
                                    continue;
                                }
                            }

                            // Builds this candidate's range by putting its node index in front of
                            // the caller's range, so each deeper call carries the path walked so
                            // far.
                            AddressMatcher2.AddressRange nodeRange = AddressMatcher2.AddressRange.Prepend(state.NodeIndex3, range);
                            AddressMatcher2.MatchFlags candidateFlags = flags;
                            if (candidate.Profile == Zennetia.GeoBase.Normalization.NormalizationProfile.ComponentPosition.Directional)
                            {
                                candidateFlags |= AddressMatcher2.MatchFlags.DirectionalFound;
                            }

                            if (candidate.Profile == Zennetia.GeoBase.Normalization.NormalizationProfile.ComponentPosition.Qualifier)
                            {
                                candidateFlags |= AddressMatcher2.MatchFlags.QualifierFound;
                            }

                            // A leftover suffix goes to the single word search with abbreviations,
                            // case and fuzzy matching off; the reverse value worked out above is
                            // passed on to it.
                            if (distance.SuffixLength > 0 && !numberMatched) // If this is not a fuzzy match, try the single word code
                            {
                                var singleWordOptions = options.Copy();
                                singleWordOptions.AllowAbbreviations = false;
                                singleWordOptions.KeepCase = false;
                                singleWordOptions.FuzzyMatch = false;
                                singleWordOptions.Reverse = reverse;
                                matches.AddRange(CollectMatches(distance, state, candidateCounts, substituteKinds, nodeRange, singleWordOptions, candidateFlags, exactMatched, ref skippedDuplicate, out nodeInvalid, candidateRange, part));
                                invalid |= nodeInvalid;
                            }
                            else if (distance.SuffixLength == 0 || options.IncludePostcode)
                            {
                                //If no code string then try to match by number.
                                //If was single search and match was off (prefix etc) then need to set a new class with the important values that are diff
                                AddressMatcher2.MatchOptions searchOptions = options;
                                // The options are copied only when reverse changed, so the
                                // caller's options object is never changed.
                                if (reverse != options.Reverse)
                                {
                                    searchOptions = options.Copy();
                                    searchOptions.Reverse = reverse;
                                }
                                matches.AddRange(FindMatches(state, candidateCounts, distance, nodeRange, substituteKinds, searchOptions,
                                    candidateFlags, distance.SuffixLength, numberMatched, fullSearch, candidateRange, part));
                            }
                        }
                    }
                }
            }
            return matches;
        }

        /// <summary>
        /// Returns false when the flags exclude this candidate. StreetType excludes street types,
        /// and directionals until one is found. Directional allows only unmatched directionals.
        /// When a level is given, the candidate must have it set.
        /// </summary>
        private bool IsCandidateAllowed(AddressMatcher2.MatchFlags flags, System.Nullable<int> level, AddressMatcher2.QueryNode candidate)
        {
            //Check if checks are ignored
            if(((Zennetia.GeoBase.Geocoding.NameCheckType)flags & Zennetia.GeoBase.Geocoding.NameCheckType.StreetType) > 0)
            {
                if (candidate.Profile ==
                    Zennetia.GeoBase.Normalization.NormalizationProfile.ComponentPosition.StreetType ||
                    (candidate.Profile ==
                     Zennetia.GeoBase.Normalization.NormalizationProfile.ComponentPosition.Directional
                     && (flags & AddressMatcher2.MatchFlags.DirectionalFound) == 0))
                    return false;
            }

            if (((Zennetia.GeoBase.Geocoding.NameCheckType)flags & Zennetia.GeoBase.Geocoding.NameCheckType.Directional) > 0)
            {
                if (candidate.Profile !=
                    Zennetia.GeoBase.Normalization.NormalizationProfile.ComponentPosition.Directional ||
                    candidate.IsMatched)
                    return false;
            }

            if (level.HasValue &&
                !candidate.IsLevelSet(level.Value))
                return false;

            return true;
        }

        /// <summary>
        /// Returns false when the search along this node should stop and CollectMatches should
        /// return only what is in matches. On the true path it may change distance, counts,
        /// exactMatched and reverse, and it may already add suffix matches to matches.
        /// </summary>
        private bool TryProcessSubstitution(
            ref AddressMatcher2.MatchState2 state,
            AddressMatcher2.QueryNode node,
            System.Collections.Generic.List<AddressMatcher2.MatchResult2> matches,
            ref EditDistance2.EditDistanceResult distance,
            ref AddressMatcher2.LevelCounts counts,
            AddressMatcher2.SubstituteKind substituteKinds,
            AddressMatcher2.MatchOptions options,
            AddressMatcher2.MatchFlags flags,
            ref bool exactMatched,
            AddressMatcher2.AddressRange range,
            global::App.Geocoding.AddressRange numberRange,
            AddressMatcher2.AddressPart addressPart,
            bool fullSearch,
            ref bool reverse)
        {
            int matchIndex = 0;

            // Only nodes in a group with a space and no Default2 substitute are handled here;
            // every other node passes through unchanged with reverse left as it is.
            if (node.Group.HasSpace && (node.SubstituteType & (AddressMatcher2.SubstituteKind.Default2)) == 0)
            {
                reverse = false;

                // Always true here, since the outer condition already requires it.
                if ((node.SubstituteType & (AddressMatcher2.SubstituteKind.Default2)) == 0)
                {
                    state.Position += node.Group.SeparatorLength;
                }

                matchIndex = distance.MatchIndex;//Index of matched string

                if (!options.KeepCase)
                {
                    if (matchIndex >= 0) //If the match is a prefix or exact skip this section
                        exactMatched = true;
                    else //Check if the match is suffix and also there is a number, then add the digits to the search.
                    {
                        if (options.Precision == 0) //If we arent doing anything special with fuzzy matching then skip this if a suffix wasnt matched in the first place.
                        {
                            return false;
                        }

                        // Takes the last SuffixLength characters of the text. With "Main 12" and
                        // SuffixLength 2 the suffix is "12".
                        string suffix = distance.Text.Substring(distance.Text.Length - distance.SuffixLength);
                        //If number is not actually a number skip, if its not a number there wont be a point adding it
                        if(suffix.Length > 0 && EditDistance2.IsLetter(suffix[0]))
                            return false;

                        // The suffix is searched separately only if it is one word and MatchLength
                        // is at least 3; the city count grows by the edit distance for that
                        // search.
                        if (suffix.IndexOf(" ", System.StringComparison.Ordinal) < 0 && distance.Distance >= 0 && distance.MatchLength >= 3)
                        {
                            AddressMatcher2.LevelCounts cityCounts = counts.AddCity(distance.Distance);
                            matches.AddRange(FindMatches(state, cityCounts, distance.ToPrefix(0), range, substituteKinds, options, flags, 0, false, false,
                                numberRange, addressPart));
                        }
                        // The suffix path adds one city level and sets reverse, so CollectMatches
                        // then keeps only candidates on the original path.
                        counts = counts.AddCity(1);
                        reverse = true;
                    }
                }

                // If no prefix or exact index was found, the suffix length is used as the prefix
                // cut.
                if(matchIndex < 0) matchIndex = distance.SuffixLength;

                if (!fullSearch)
                {
                    //This means there is nothing there to search, if match is fuzzy then still need to go though with the search.
                    //NumberIndex < 0 means the number has been completely removed from the search.
                    if (distance.NumberIndex < 0 || (distance.NumberLength < 3 && distance.NumberIndex > 0))
                    {
                        return false;
                    }
                }

                if (!fullSearch)
                {
                    counts = counts.AddCity(distance.NumberIndex);
                }
                //Convert the search into the pre increment part. If number is 10 then means that 100-109 will be in the container.
                distance = distance.ToPrefix(matchIndex);
            }
            return true;
        }

        /// <summary>
        /// Returns a copy of numberRange with this candidate's number or unit added, or null when
        /// the candidate conflicts with what is already there. The incoming range is never changed.
        /// </summary>
        private global::App.Geocoding.AddressRange CreateNumberRange(global::App.Geocoding.AddressRange numberRange, AddressMatcher2.QueryNode node, AddressMatcher2.MatchOptions options)
        {
            // if the number has already been matched dont match it again
            global::App.Geocoding.AddressRange newRange = numberRange == null
                                    ? new global::App.Geocoding.AddressRange()
                                    : new global::App.Geocoding.AddressRange(numberRange);

            // if not already partially matched by number then try to partially match it with this number
            if ((node.SubstituteType & AddressMatcher2.SubstituteKind.Default2) > 0)
            {
                // A street number can be set only once along a path.
                if (newRange.StreetNumber != null)
                {
                    return null;
                }

                // Both sides of this || test the same thing, so a Full format without
                // StripPunctuation always rejects a number substitute.
                if ((options.AddressFormat & Zennetia.GeoBase.Normalization.AddressFormatFlags.NormalizeAdvancedHouseNumberingScheme) > 0 &&
                    !options.StripPunctuation || ((options.AddressFormat & Zennetia.GeoBase.Normalization.AddressFormatFlags.NormalizeAdvancedHouseNumberingScheme) > 0 &&
                    !options.StripPunctuation))//not full using default
                {
                    return null;
                }
                //Match pre increment suffix.
                global::App.Geocoding.AddressRange nodeRange = node.ExtraData as global::App.Geocoding.AddressRange;
                // Assumes ExtraData of a Default2 node is an AddressRange; any other type gives a
                // null reference here.
                newRange.StreetNumber = nodeRange.StreetNumber;
                newRange.MinNumber = nodeRange.MinNumber;
                newRange.MaxNumber = nodeRange.MaxNumber;
            }
            else if ((node.SubstituteType &
                      AddressMatcher2.SubstituteKind.Unit) > 0)
            {
                Zennetia.GeoBase.Addresses.AddressUnit unit = node.ExtraData as Zennetia.GeoBase.Addresses.AddressUnit;
                //If we do not conflict
                if (!newRange.TryAddUnit(unit))
                    return null;
            }
            return newRange;
        }

        /// <summary>
        /// Looks in the current node's group for the first node that has a lazy state and forces
        /// its one-time check; returns true only when that check runs now and fails.
        /// </summary>
        internal bool CheckNodeConstraint(AddressMatcher2.MatchState2 state)
        {
            bool invalid = false;
            // The last node of the query has no group, so no constraint node.
            if (Nodes[state.NodeIndex3].Group == null)
            {
                return false;
            }
            // The predicate is cached in DelegateCache on first use, so later calls reuse the same
            // delegate.
            AddressMatcher2.QueryNode constraintNode = Nodes[state.NodeIndex3].Group.Nodes.
                Find(AddressMatcher2.DelegateCache.LazyNodeFilter ?? (AddressMatcher2.DelegateCache.LazyNodeFilter = AddressMatcher2.DelegateCache.Predicates.HasLazyState));
            if (constraintNode != null)
            {
                // Works on a copy of the state moved to the constraint node, so the caller's state
                // keeps its position.
                AddressMatcher2.MatchState2 nextState = MoveTo(state, constraintNode.NodeIndex, false);
                bool skipped = false;
                TryValidateNode(ref nextState, true, ref skipped, out invalid);
            }
            return invalid;
        }

        /// <summary>
        /// Entries with a LazyNodeState are checked at most once: the first forced call runs the
        /// Validator and sets IsValidated, and later calls reuse that outcome without running it
        /// again.
        /// </summary>
        private bool TryValidateNode(ref AddressMatcher2.MatchState2 state, bool force, ref bool skippedDuplicate, out bool invalid)
        {
            invalid = false;
            AddressMatcher2.QueryNode node = Nodes[state.NodeIndex3];
            AddressMatcher2.LazyNodeState lazyState = node.ExtraData as AddressMatcher2.LazyNodeState;
            if (lazyState == null)
                return true;
            if (!lazyState.IsEnabled)
            {
                // Without force, an entry that has not been checked yet is not checked here; it
                // sets skippedDuplicate and reports failure, and the caller then skips it.
                if (!force)
                {
                    //There seems to be less complaints about not seeing any dups then there is complaints about seeing the duplicates.
                    //Ie, Being oblivious to them, is better than people pointing them out when they exist.
                    skippedDuplicate = true;
                    return false;
                }
                // invalid holds the Validator's result only on the call that runs it; later calls
                // on the same entry leave invalid false even if that check failed.
                invalid = !lazyState.Accepts(this, state);
                lazyState.IsEnabled = true;
            }
            // A node without a group makes this fail even after a passing check; nodes without a
            // LazyNodeState return true earlier and never reach this line.
            return !invalid && node.Group != null;
        }
    }
}

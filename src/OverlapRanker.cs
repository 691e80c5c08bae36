using System;
using System.Collections.Generic;
using System.Linq;

namespace XmlEditor
{
    // Ranks field pairs of two corpora by value overlap and merges rows on the best run of pairs
    internal class OverlapRanker
    {
        //----------------------- Global variable, object, and constant declarations -----------------------
        // Constants
        private const Double MatchThreshold = 0.9;  // Combined coverage needed for a usable run

        // Corpora being compared
        private Corpus _source;
        private Corpus _target;

        // Initialize global variables
        private Int32 _runEnd;
        private Int32 _runLength;
        private Int32 _bestIndex;
        private Single _coverageTotal;
        private Int32 _pairCount;
        private Int32 _targetPairCount;
        private Int32 _sourceStart;
        private Int32 _targetStart;
        private Int32 _sourceNodeLimit;
        private Int32[] _sourceFields;
        private Int32[] _targetFields;
        private Int32[] _order;
        private Single[] _coverage;
        private bool[] _sourceUsesHashes;
        private bool[] _targetUsesHashes;
        private List<Int32> _sourceRunFields;
        private List<Int32> _targetRunFields;

        public OverlapRanker(Corpus source, Corpus target)
        {
            // Pass corpora
            _source = source;
            _target = target;

            // Initialize global variables
            _pairCount = 0;
            _targetPairCount = 0;
            _runEnd = 0;
            _runLength = 0;
            _coverageTotal = 0;
            _bestIndex = 0;
            _sourceNodeLimit = 0;
            _sourceFields = null;
            _targetFields = null;
            _order = null;
            _coverage = null;
            _sourceUsesHashes = null;
            _targetUsesHashes = null;
            _sourceStart = source.StartIndex;
            _targetStart = target.StartIndex;
            _sourceRunFields = new List<Int32>();
            _targetRunFields = new List<Int32>();
        }

        // Destructor
        ~OverlapRanker()
        {
            _source = null;
            _target = null;
            _sourceFields = null;
            _targetFields = null;
            _order = null;
            _coverage = null;
            _sourceUsesHashes = null;
            _targetUsesHashes = null;
            if (_sourceRunFields != null)
            {
                _sourceRunFields.Clear();
                _sourceRunFields = null;
            }
            if (_targetRunFields != null)
            {
                _targetRunFields.Clear();
                _targetRunFields = null;
            }
        }

        // Returns the number of field pairs in the current run
        public Int32 RunLength
        {
            get
            {
                return _runLength;
            }
        }


        // Score and rank all field pairs
        internal void ScorePairs(List<Int32> sourceFields, List<Int32> targetFields)
        {
            // Pass field pairs
            _pairCount = sourceFields.Count;
            _targetPairCount = targetFields.Count;
            _sourceFields = sourceFields.ToArray();
            _targetFields = targetFields.ToArray();

            // Define convenience variables
            Boolean useHashes;
            Int32 sourceFieldCount = _source.FieldCount;
            Int32 targetFieldCount = _target.FieldCount;
            Int32 sourceFilteredCount = _source.FilteredRowCount;
            Int32 targetFilteredCount = _target.FilteredRowCount;
            HashSet<String>[] sourceTexts = _source.FieldTexts;
            HashSet<String>[] targetTexts = _target.FieldTexts;
            HashSet<String>[] sourceFilteredTexts = _source.FilteredFieldTexts;
            HashSet<String>[] targetFilteredTexts = _target.FilteredFieldTexts;
            HashSet<UInt64>[] sourceHashes = _source.FieldHashes;
            HashSet<UInt64>[] targetHashes = _target.FieldHashes;
            HashSet<UInt64>[] sourceFilteredHashes = _source.FilteredFieldHashes;
            HashSet<UInt64>[] targetFilteredHashes = _target.FilteredFieldHashes;
            Int32[] sourceNodes = _source.NodeIndices;
            Int32 sourceNodeCount = _source.NodeCount;
            Int32 sourceRowCount = _source.RowCount;
            Int32 targetRowCount = _target.RowCount;
            Int32 pairCount = _pairCount;

            // Store the node limit and start indices
            _sourceNodeLimit = sourceNodes[sourceNodeCount - 1] + 1;
            _sourceStart = _source.StartIndex;
            _targetStart = _target.StartIndex;

            // Initialize arrays
            _order = new Int32[pairCount];
            Int32[] scores = new Int32[pairCount];
            _sourceUsesHashes = new bool[sourceFieldCount];
            _targetUsesHashes = new bool[targetFieldCount];
            Array.Clear(_sourceUsesHashes, 0, sourceFieldCount);
            Array.Clear(_targetUsesHashes, 0, targetFieldCount);

            _coverage = new Single[pairCount];

            // Convenient booleans 
            bool sourceFiltered = (sourceFilteredTexts != null);
            bool targetFiltered = (targetFilteredTexts != null);

            // Number of rows taken into account on each side
            Int32 sourceRows;
            Int32 targetRows;
            sourceRows = sourceFiltered ? sourceFilteredCount : sourceRowCount;
            targetRows = targetFiltered ? targetFilteredCount : targetRowCount;
            Int32 rowLimit = Math.Min(sourceRows, targetRows);

            // Score every field pair
            for (Int32 pair = 0; pair < pairCount; pair++)
            {
                // Initialize ordering array            
                _order[pair] = pair;

                // Whether hashes are compared instead of texts
                useHashes = false;

                // Set to 1 when the field holds empty values
                Int32 sourceEmpty = 0, targetEmpty = 0;

                // Cache value sets for current pair
                Int32 sourceField = _sourceFields[pair], targetField = _targetFields[pair];
                HashSet<String> sourceTextSet = sourceTexts[sourceField], targetTextSet = targetTexts[targetField];
                HashSet<UInt64> sourceHashSet = sourceHashes[sourceField], targetHashSet = targetHashes[targetField];

                // Cache value sets used for coverage
                HashSet<UInt64> sourceCoverageSet = sourceFiltered ? sourceFilteredHashes[sourceField] : sourceHashes[sourceField];
                HashSet<UInt64> targetCoverageSet = targetFiltered ? targetFilteredHashes[targetField] : targetHashes[targetField];

                // Get counts
                Int32 sourceCount = sourceTextSet.Count, targetCount = targetTextSet.Count;
                Int32 sourceHashCount = sourceHashSet.Count, targetHashCount = targetHashSet.Count;

                // Note empty values
                if (sourceTextSet.Contains("")) sourceEmpty = 1;
                if (targetTextSet.Contains("")) targetEmpty = 1;

                // Count common values
                Int32 textMatches = 0, hashMatches = 0;
                // When one side has a single distinct text, text overlap would say little, so only
                // hashes are compared, and only when more than one row is taken into account.
                if ((sourceCount == 1 || targetCount == 1) && rowLimit > 1)
                {
                    hashMatches = sourceHashSet.Intersect(targetHashSet).Count();
                    if (hashMatches > 0) useHashes = true;
                }
                else
                {
                    textMatches = sourceTextSet.Intersect(targetTextSet).Count();
                    hashMatches = sourceHashSet.Intersect(targetHashSet).Count();

                    // Determine whether hashes match better
                    if (hashMatches > textMatches)
                        useHashes = true;
                }

                // Switch to hash counts
                if (useHashes)
                {
                    sourceCount = sourceHashCount;
                    targetCount = targetHashCount;
                    textMatches = hashMatches;
                }

                // Weight scores to decide ordering
                float sourceTotal = (useHashes ? sourceHashSet.Count : sourceTextSet.Count) + sourceEmpty,
                        targetTotal = (useHashes ? targetHashSet.Count : targetTextSet.Count) + targetEmpty;

                // Value can't be divided by zero
                Single score;
                // With no common values the score stays zero, so this pair ends the scan in
                // ScorePairs.
                if (textMatches == 0)
                    score = 0;
                else
                    score = Math.Max(textMatches / sourceTotal, textMatches / targetTotal);

                // Coverage of the rows on each side
                Single sourceCoverage = (Single)sourceCoverageSet.Count / (Single)sourceRows;
                Single targetCoverage = (Single)targetCoverageSet.Count / (Single)targetRows;

                // Add coverage points
                Single coveragePoints = Math.Max(sourceCoverage / sourceRows, targetCoverage / targetRows);

                // Store final point score                
                score += coveragePoints;

                // Store the sort key
                scores[pair] = (Int32)(10000 * score);

                // Store the coverage without empty values
                _coverage[pair] = Math.Max(sourceCoverage - (Single)sourceEmpty / (Single)sourceRows, targetCoverage - (Single)targetEmpty / (Single)targetRows);

                // Store which fields use hashes
                _sourceUsesHashes[sourceField] = useHashes;
                _targetUsesHashes[targetField] = useHashes;
            }

            // Sort in place
            _source.Document.SortByScore(scores, _order, pairCount);

            // Init
            _bestIndex = 0;
            _coverageTotal = 0;
            _runEnd = pairCount - 1;
            _runLength = 0;

            // Loop down and count the best pairs
            for (Int32 index = pairCount - 1; index >= 0; index--)
            {
                // Scores are sorted ascending, so the first zero met while walking down means
                // every remaining pair shares no values and the run ends here.
                if (scores[index] == 0) break;
                _runLength++; // Increment

                Single coverage = _coverage[_order[index]];
                // Folds each pair's coverage into a running union as if the pairs were
                // independent: total = a + b - a*b. Example: 0.6 then 0.5 gives 0.6 + 0.5 - 0.3 =
                // 0.8, so the total never exceeds 1 and never drops as pairs are added.
                _coverageTotal = _coverageTotal + coverage - _coverageTotal * coverage;

                // Record the highest index reaching the threshold
                if (index > _bestIndex && _coverageTotal >= MatchThreshold)
                    _bestIndex = index;
                // Once the run covers almost every row, a pair that covers under a quarter of the
                // rows adds little, so the scan stops before taking it into the run.
                if (_coverageTotal >= 0.95 && coverage < 0.25) break;
            }

            // Reset runs that are too bad
            if (_coverageTotal < 0.899999)
                _runLength = 0;

            return;
        }


        // Shortens the current run of field pairs or resets it
        internal void TrimRun()
        {
            // Calculate current difference
            Int32 difference = _runEnd - _runLength;

            // The run starts too far below the best index for any shorter run to reach the
            // threshold, so it is dropped.
            if (difference - 1 > _bestIndex)
            {
                _runLength = 0;
                return;
            }

            if (_runLength > 1)
            {
                Int32 previousLength = _runLength;

                // Cut the run in half
                _runLength = (Int32)((Single)_runLength / 2.0 + 0.6);

                // Recalculate current difference
                difference = _pairCount - _runLength;

                if (difference > _bestIndex)
                {
                    // Extends the run back down to the best index; if that is not shorter than
                    // before, halving cannot make progress and the run is reset.
                    _runLength = _runEnd - _bestIndex + 1;
                    if (_runLength >= previousLength)
                    {
                        _runLength = 0;
                        return;
                    }
                }
            }
            else if (_runLength == 1 && _runEnd > 0)
            {
                // Step down while the next pair still reaches the threshold
                if ((_coverage[_order[_runEnd - 1]] + 0.000001) >= MatchThreshold)
                {
                    _runEnd--;
                    return;
                }
                _runLength = 0;
            }
            else
            {
                _runLength = 0;
            }
        }


        // Build row keys from the current run and merge rows with matching keys
        internal bool ResolveMatches(bool merge, bool keepUnmatched = false, Corpus[] dependents = null)
        {
            // Get counts
            List<Int32> matchedPositions = new List<Int32>();
            Int32[] sourceNodes = _source.NodeIndices;
            Int32[] targetNodes = _target.NodeIndices;
            Int32 sourceNodeCount = _source.NodeCount;
            Int32 targetNodeCount = _target.NodeCount;
            Int32 sourceRowCount = _source.RowCount;
            Int32 targetRowCount = _target.RowCount;
            XmlTreeNode sourceRoot = _source.Root;
            XmlTreeNode targetRoot = _target.Root;
            Int32[] targetRowIndices = _target.RowIndices;
            Int32[] sourceRowIndices = _source.RowIndices;
            String[][] sourceCellTexts = _source.CellTexts;
            String[][] targetCellTexts = _target.CellTexts;
            UInt64[][] sourceCellHashes = _source.CellHashes;
            UInt64[][] targetCellHashes = _target.CellHashes;

            // Defaults
            Boolean success = false;
            Int32[] sourceRows = new Int32[sourceRowCount];
            UInt64[] sourceKeys = new UInt64[sourceRowCount];

            // Init
            Int32[] sourcePositions = new Int32[_sourceNodeLimit];
            _sourceStart = _source.StartIndex;
            _targetStart = _target.StartIndex;

            // Init lists
            _sourceRunFields.Clear();
            _targetRunFields.Clear();

            // Store the fields of the current run
            for (Int32 stop = _runEnd - _runLength, index = _runEnd; index > stop; index--)
            {
                _sourceRunFields.Add(_sourceFields[_order[index]]);
                _targetRunFields.Add(_targetFields[_order[index]]);
            }

            // Defaults
            Int32 row = 0, sourceMatches = 0;

            // Build keys for source rows
            for (Int32 position = _sourceStart; position < sourceNodeCount; position++)
            {
                // Cache index
                Int32 node = sourceNodes[position];
                // Negative entries are rows already taken out by an earlier pass and are skipped.
                if (node >= 0)
                {
                    // Cache node
                    XmlTreeNode child = sourceRoot.Children[node];

                    // Only rows
                    if (_source.IsRow(child))
                    {
                        row = Array.BinarySearch(sourceRowIndices, 0, sourceRowCount, node);
                        String key = "";

                        foreach (Int32 field in _sourceRunFields)
                        {
                            if (_sourceUsesHashes[field])
                                key += sourceCellHashes[field][row].ToString() + "\x05";
                            else
                                key += sourceCellTexts[field][row] + "\x04";
                        }

                        // Rows are matched on this 64-bit digest, so two different keys that hash
                        // alike are treated as the same row.
                        sourceKeys[sourceMatches] = UiHelper.HashText(ref key);
                        sourcePositions[node] = position;
                        sourceRows[sourceMatches] = node;
                        matchedPositions.Add(position);
                        sourceMatches++;
                    }
                }
            }

            // Check for no matches
            if (sourceMatches == 0) return false;

            // Init target arrays
            Int32[] targetRows = new Int32[targetRowCount];
            UInt64[] targetKeys = new UInt64[targetRowCount];
            Int32 targetNodeLimit = targetNodes[targetNodeCount - 1] + 1;
            Int32[] targetPositions = new Int32[targetNodeLimit];
            Array.Clear(targetPositions, 0, targetNodeLimit);
            Int32 targetRow = 0;
            Int32 targetMatches = 0;

            // Build keys for target rows
            for (Int32 position = _targetStart; position < targetNodeCount; position++)
            {
                // Cache index
                Int32 node = targetNodes[position];

                // Cache node
                XmlTreeNode child = targetRoot.Children[node];

                // Only rows
                if (_target.IsRow(child))
                {
                    targetRow = Array.BinarySearch(targetRowIndices, 0, targetRowCount, node);
                    String key = "";

                    foreach (Int32 field in _targetRunFields)
                    {
                        if (_targetUsesHashes[field])
                            key += targetCellHashes[field][targetRow].ToString() + "\x05";
                        else
                            key += targetCellTexts[field][targetRow] + "\x04";
                    }

                    targetKeys[targetMatches] = UiHelper.HashText(ref key);
                    targetPositions[node] = position; // Store the index
                    targetRows[targetMatches] = node;
                    // Target rows are marked taken at once; rows that are left unmatched are put
                    // back after MergeRows.
                    targetNodes[position] = -1;

                    targetMatches++;
                }
            }

            // Abort if there are no target rows
            if (targetMatches == 0)
            {
                bool removed = false;
                // With no target rows, every keyed source row is deleted unless keepUnmatched is
                // set, and no merge follows.
                if (!keepUnmatched)
                {
                    foreach (Int32 position in matchedPositions)
                    {
                        // Cache node
                        XmlTreeNode node = sourceRoot.Children[sourceNodes[position]];

                        // Flag the row as removed
                        _source.Document.Analyzer.ResolveAll(node, 2);
                        sourceNodes[position] = -1;
                        removed = true;
                    }
                }

                // Detect for deletions
                if (removed)
                {
                    Int32 firstRemoved = -1, kept = 0;

                    // Compact node indices
                    for (Int32 index = 0; index < sourceNodeCount; index++)
                    {
                        Int32 node = sourceNodes[index];

                        // Keep remaining indices
                        if (node >= 0)
                            sourceNodes[kept++] = node;

                        // Record first instance of -1
                        else if (firstRemoved < 0)
                            firstRemoved = index;
                    }

                    sourceNodeCount = kept;
                    _source.NodeCount = sourceNodeCount;

                    // Update indices after the first deletion
                    if (firstRemoved >= 0) _source.ReindexFrom(firstRemoved);
                }
                    
                return false;
            }

            // Clear the matched source positions
            foreach (Int32 position in matchedPositions)
                sourceNodes[position] = -1;
                        
            // Sort the keys in place             
            _source.Document.SortByHash(sourceKeys, sourceRows, sourceMatches);
            _target.Document.SortByHash(targetKeys, targetRows, targetMatches);

            // Init the remaining counts
            Int32 sourceRemaining = sourceMatches;
            Int32 targetRemaining = targetMatches;

            // Merge rows with matching keys
            _source.Document.MatchHashes(sourceKeys, ref sourceRemaining, sourceRows, targetKeys, ref targetRemaining, targetRows, sourceRoot, _target.Document, targetRoot, merge);

            // Restore remaining source rows
            for (Int32 index = 0; index < sourceRemaining; index++)
            {
                Int32 node = sourceRows[index];
                // sourcePositions maps a node back to its slot in NodeIndices, which is why it is
                // sized by _sourceNodeLimit.
                sourceNodes[sourcePositions[node]] = node; // Store the index
            }

            // Restore remaining target rows            
            for (Int32 index = 0; index < targetRemaining; index++)
            {
                Int32 node = targetRows[index];
                targetNodes[targetPositions[node]] = node; // Store the index
            }

            // Compact source node indices
            Int32 firstRemovedIndex = -1;
            Int32 keptCount = 0;

            // Removes the -1 marks and keeps the order of the remaining nodes.
            for (Int32 index = 0; index < sourceNodeCount; index++)
            {
                // Cache the index
                Int32 node = sourceNodes[index];

                // Keep remaining indices
                if (node >= 0)
                    sourceNodes[keptCount++] = node;

                // Record first instance of -1
                else if (firstRemovedIndex < 0)
                    firstRemovedIndex = index;
            }

            sourceNodeCount = keptCount;
            _source.NodeCount = sourceNodeCount;

            // Update indices after the first deletion
            if (firstRemovedIndex >= 0) _source.ReindexFrom(firstRemovedIndex);

            // Compact target node indices
            firstRemovedIndex = -1;
            keptCount = 0;
               
            for (Int32 index = 0; index < targetNodeCount; index++)
            {
                // Cache the index
                Int32 node = targetNodes[index];

                // Keep remaining indices
                if (node >= 0)
                    targetNodes[keptCount++] = node;

                // Record first instance of -1
                else if (firstRemovedIndex < 0)
                    firstRemovedIndex = index;
            }

            targetNodeCount = keptCount;
            _target.NodeCount = targetNodeCount;

            // Update dependent indices after the first deletion
            if (dependents != null && firstRemovedIndex >= 0)
            {
                foreach (Corpus dependent in dependents)
                    if (dependent != null) dependent.ReindexFrom(firstRemovedIndex);
            }

            // Assume success
            success = true;

            // When either side runs out of rows, the run is reset so that no further pass is made
            // on it.
            if (sourceNodeCount == 0 || targetNodeCount == 0)
            {
                _runLength = 0;
                return success;
            }

            return success;
        }
    }
    internal class Threshold
        {
            // Stored value
            private Int32 _value;

            public Threshold(Int32 value)
            {
                _value = value;
            }

            // Gets and sets the value            
            public Int32 Value
            {
                get
                {
                    return _value;
                }
                set
                {
                    _value = value;
                }
            }
        }
}

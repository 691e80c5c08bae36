/*
 * Pools large two-dimensional arrays, supplies a decoder fallback that substitutes a fixed
 * character for undecodable bytes, and pulls entity declarations out of DTD text. LargeArrayCache
 * hands out XmlTreeNode or byte grids through RentCachedArray and RentByteArray. It tracks only
 * grids whose size estimate reaches 85000 bytes, keeping them in two parallel lists sorted by row
 * count and tagging each with PendingValue so PurgeReferences can later free every grid tied to
 * one holder. CharDecoderFallback creates CharDecoderFallbackBuffer instances and reports through
 * FallbackUsed whether the most recently created one emitted replacements. DtdEntityParser holds
 * DTD text in SourceText; CollectExternalEntities loads it with System.Xml to list declared
 * entities, then calls ParseEntityDeclarations to recover the raw declaration text for names the
 * caller lacks.
 */
using System;

namespace XmlEditor {
    /// <summary>
    /// Invariant: entries[i] and rowCounts[i] describe the same grid, and rowCounts stays sorted
    /// ascending, with ties ordered by ascending Columns, because every insertion goes through
    /// AddEntry. FindFirstIndex relies on that order for its binary search.
    /// </summary>
    public class LargeArrayCache {
        internal XmlGridEditor owner;
        /// <summary>
        /// Holder stamped onto each grid handed out from the pool; set it before renting so
        /// PurgeReferences can later find those grids by that holder.
        /// </summary>
        private object pendingValue;
        private System.Collections.Generic.List<CacheEntry> entries;
        /// <summary>
        /// Row count of each tracked grid, kept at the same index as its entry and sorted
        /// ascending.
        /// </summary>
        private System.Collections.Generic.List<int> rowCounts;

        public LargeArrayCache(XmlGridEditor editor) {
            owner = editor;
            entries = new System.Collections.Generic.List<CacheEntry>();
            rowCounts = new System.Collections.Generic.List<int>();
        }

        ~LargeArrayCache() {
            owner = null;
            entries.Clear();
            entries = null;
            rowCounts.Clear();
            rowCounts = null;
            pendingValue = null;
        }

        public object PendingValue {
            get {
                return pendingValue;
            }
            set {
                pendingValue = value;
            }
        }

        /// <summary>
        /// Byte size per element used by ReleaseArray's threshold check: 0 for null, 1, 4 or 8 when
        /// the object itself is a byte, int or long value, and the pointer size for any other
        /// object.
        /// </summary>
        private int GetElementSize(object array) {
            if (array == null) {
                return 0;
            }
            if (array is byte) {
                return 1;
            }
            if (array is int) {
                return 4;
            }
            if (array is long) {
                return 8;
            }
            return System.IntPtr.Size;
        }

        /// <summary>
        /// Returns the lowest index whose row count is at least rows. BinarySearch may land on any
        /// of several equal counts, so the loop walks back to the first; a miss gives the
        /// complement of the insertion point, the first larger count. Example: counts [500, 1000,
        /// 1000, 2000] give 1 for 1000, 3 for 1500 and 4, the list count, for 3000.
        /// </summary>
        private int FindFirstIndex(int rows) {
            int index = rowCounts.BinarySearch(rows);
            if (index < 0) {
                return ~index;
            }
            while (index > 0 && rowCounts[index - 1] == rowCounts[index]) {
                index--;
            }
            return index;
        }

        /// <summary>
        /// Returns a tracked grid to the pool by clearing its holder and in-use flag; the grid
        /// stays in the lists for FindReusable to hand out again. Lookup is by reference, so an
        /// array the cache never tracked is ignored.
        /// </summary>
        public void ReleaseArray(object array, int rows, int columns) {
            if (array == null) {
                return;
            }
            CacheEntry entry;
            int elementSize = GetElementSize(array);
            // Grids below the threshold were never added, so the search is skipped; a negative
            // rows bypasses the size check and always searches.
            if (rows >= 0 && rows * columns * elementSize < 85000) {
                return;
            }
            int index = entries.FindIndex(new System.Predicate<CacheEntry>((CacheEntry x) => {
                return x.Data == array;
            } ));
            if (index >= 0) {
                entry = entries[index];
                entry.Holder = null;
                entry.InUse = false;
                entries[index] = entry;
            }
        }

        /// <summary>
        /// Frees every grid whose holder is the given object, compared by reference, and drops free
        /// grids that another free grid can stand in for. A null holder does nothing, so entries
        /// stamped with a null PendingValue are never matched here.
        /// </summary>
        public void PurgeReferences(object holder) {
            if (holder == null) {
                return;
            }
            CacheEntry entry;
            int count = rowCounts.Count;
            // Walks backwards so RemoveAt only shifts entries that were already visited.
            for (int index = (count - 1); index >= 0; index--) {
                bool matches = (entries[index].Holder == holder);
                if (matches) {
                    entry = entries[index];
                    entry.InUse = false;
                    entry.Holder = null;
                    entries[index] = entry;
                }
                if (!entries[index].InUse) {
                    // A free entry is removed only when HasSimilarFree finds another free one at
                    // least as large; of two free 1000x10 grids, the one at the higher index goes
                    // first, after which the other has no partner and stays.
                    if (matches || entries[index].Holder == null) {
                        if (HasSimilarFree(index)) {
                            entries.RemoveAt(index);
                            rowCounts.RemoveAt(index);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reuses a pooled grid: stamps it with pendingValue, marks it in use and zeroes
        /// rowCounts[index] * Columns elements, its full stored size, so the caller sees nothing
        /// left by the previous user.
        /// </summary>
        private void MarkInUse(int index) {
            CacheEntry entry = entries[index];
            entry.Holder = pendingValue;
            entry.InUse = true;
            entries[index] = entry;
            if (entry.Data is XmlTreeNode[,]) {
                System.Array.Clear((System.Array)entry.Data, 0, (rowCounts[index] * entry.Columns));
                return;
            }
            System.Array.Clear((System.Array)entry.Data, 0, (rowCounts[index] * entry.Columns));
        }

        /// <summary>
        /// Records a newly allocated grid as in use, inserting it before the first entry with the
        /// same row count and at least as many columns, which keeps both lists sorted. Example:
        /// counts [500, 1000, 1000, 2000] with 8 and 16 columns on the 1000-row entries; adding
        /// 1000x12 starts at index 1, steps past the 8-column entry and inserts at 2.
        /// </summary>
        private void AddEntry(object array, int rows, int columns) {
            CacheEntry entry;
            entry = default(CacheEntry);
            entry.Holder = PendingValue;
            entry.Data = array;
            entry.Columns = columns;
            entry.InUse = true;
            int insertAt = FindFirstIndex(rows);
            int start = insertAt;
            int count = entries.Count;
            if (insertAt >= 0 && insertAt < count && rows == rowCounts[insertAt]) {
                for (int index = start; index < count; index++) {
                    if (rows != rowCounts[index] || columns <= entries[index].Columns) {
                        break;
                    }
                    insertAt++;
                }
            }
            // When the slot lies past the end (an empty list or a count larger than all others),
            // the entry is appended instead of inserted.
            if (insertAt >= count) {
                entries.Add(entry);
                rowCounts.Add(rows);
                return;
            }
            if (insertAt < 0) {
                insertAt = 0;
            }
            entries.Insert(insertAt, entry);
            rowCounts.Insert(insertAt, rows);
        }

        /// <summary>
        /// Finds the first free grid with enough columns whose row count lies between the smallest
        /// count not below rows and 1.2 times that count. Example: counts [900, 1100, 1300] and a
        /// request for 1000 rows start at 1100 and accept up to 1320, so both 1100 and 1300 are
        /// candidates. A returned grid may be larger than asked in both dimensions; -1 means none
        /// fits.
        /// </summary>
        private int FindReusable(int rows, int columns) {
            int count = rowCounts.Count;
            int first = FindFirstIndex(rows);
            int found = -1;
            if (first >= 0 && first < count) {
                int firstRows = rowCounts[first];
                int maxRows = (int)(1.2 * firstRows);
                int minRows = (int)(0.8 * firstRows);
                // Rejects the search when the nearest pooled grid is much taller than asked: 1000
                // rows against a first count of 1300 gives minRows 1040, so -1 is returned.
                if (rows >= minRows) {
                    for (int index = first; index < count; index++) {
                        // Counts are sorted, so once past maxRows no later entry can qualify.
                        if (rowCounts[index] > maxRows) {
                            break;
                        }
                        if (!entries[index].InUse && columns <= entries[index].Columns) {
                            found = index;
                            break;
                        }
                    }
                }
            }
            return found;
        }

        /// <summary>
        /// True when some other free entry is at least as large as the one at index in both
        /// dimensions and no more than 1.2 times plus one larger. Example: for 1000x10 the limits
        /// are 1201 rows and 13 columns, so any free grid from 1000x10 to 1201x13 counts.
        /// </summary>
        private bool HasSimilarFree(int index) {
            int count = rowCounts.Count;
            if (index < 0 || index >= count) {
                return false;
            }
            int rows = rowCounts[index];
            int columns = entries[index].Columns;
            int maxRows = (int)(rows * 1.2) + 1;
            int maxColumns = (int)(columns * 1.2) + 1;
            for (int other = 0; other < count; other++) {
                if (other != index && !entries[other].InUse) {
                    int otherRows = rowCounts[other];
                    int otherColumns = entries[other].Columns;
                    if (otherRows >= rows && otherColumns >= columns && otherRows <= maxRows && otherColumns <= maxColumns) {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Returns an XmlTreeNode grid of at least rows x columns, estimating size with the pointer
        /// size per reference. Below 85000 bytes, the size at which .NET places objects on the
        /// large object heap, a fresh untracked array of exact size is returned. Larger requests
        /// reuse a free pooled grid or allocate and register a new one stamped with PendingValue.
        /// </summary>
        public XmlTreeNode[,] RentCachedArray(int rows, int columns) {
            XmlTreeNode[,] array = null;
            int elementSize = System.IntPtr.Size;
            if (rows * columns * elementSize < 85000) {
                array = new XmlTreeNode[rows, columns];
            } else {
                int index = FindReusable(rows, columns);
                if (index < 0) {
                    array = new XmlTreeNode[rows, columns];
                    AddEntry(array, rows, columns);
                } else {
                    array = (XmlTreeNode[,])entries[index].Data;
                    MarkInUse(index);
                }
            }
            return array;
        }

        /// <summary>
        /// Same flow as RentCachedArray for byte grids, with one byte per element, so pooling
        /// starts at 85000 elements.
        /// </summary>
        public byte[,] RentByteArray(int rows, int columns) {
            byte[,] array = null;
            int elementSize = 1;
            if (rows * columns * elementSize < 85000) {
                array = new byte[rows, columns];
            } else {
                int index = FindReusable(rows, columns);
                if (index < 0) {
                    array = new byte[rows, columns];
                    AddEntry(array, rows, columns);
                } else {
                    array = (byte[,])entries[index].Data;
                    MarkInUse(index);
                }
            }

            return array;

        }
    }

    /// <summary>
    /// Decoder fallback that replaces undecodable bytes with a fixed character, one per
    /// FallbackCharCount bytes. Each CreateFallbackBuffer call replaces the tracked buffer, so
    /// FallbackUsed reflects only the most recently created buffer.
    /// </summary>
    public class CharDecoderFallback : System.Text.DecoderFallback {
        private CharDecoderFallbackBuffer buffer;
        private char replacementChar;
        /// <summary>
        /// Bytes per replacement char, passed on to each buffer, which treats 0 as 1.
        /// </summary>
        private int charCount = 1;

        public CharDecoderFallback(int fallbackCharCount, char replacement) {
            charCount = fallbackCharCount;
            replacementChar = replacement;
        }

        ~CharDecoderFallback() {
            buffer = null;
        }

        public override System.Text.DecoderFallbackBuffer CreateFallbackBuffer() {
            buffer = new CharDecoderFallbackBuffer(this, replacementChar);
            return buffer;
        }

        /// <summary>
        /// Upper bound reported to the decoder for chars from one fallback; fixed at 4 whatever
        /// charCount is.
        /// </summary>
        public override int MaxCharCount {
            get {
                return 4;
            }
        }

        public int FallbackCharCount {
            get {
                return charCount;
            }
        }

        /// <summary>
        /// Setting false clears the flag on the current buffer so a later decode can be tested
        /// separately; with no buffer yet, reads give false and writes are ignored.
        /// </summary>
        public bool FallbackUsed {
            get {
                return buffer != null && buffer.FallbackInvoked;
            }
            set {
                if (buffer != null) {
                    buffer.FallbackInvoked = value;
                }
            }
        }
    }

    /// <summary>
    /// Emits the replacement char for a run of unknown bytes. remaining is -1 when idle and counts
    /// down as GetNextChar is called; Remaining reports it clamped at 0.
    /// </summary>
    public class CharDecoderFallbackBuffer : System.Text.DecoderFallbackBuffer {
        private CharDecoderFallback owner;
        /// <summary>
        /// Set by each accepted Fallback call; read and cleared through
        /// CharDecoderFallback.FallbackUsed.
        /// </summary>
        public bool FallbackInvoked;
        private char replacementChar;
        private int remaining = -1;
        private int bytesPerChar = 1;

        public CharDecoderFallbackBuffer(CharDecoderFallback fallback, char replacement) {
            owner = fallback;
            replacementChar = replacement;
            bytesPerChar = fallback.FallbackCharCount;
            if (bytesPerChar == 0) {
                bytesPerChar = 1;
            }
            FallbackInvoked = false;
        }

        ~CharDecoderFallbackBuffer() {
            owner = null;
        }

        /// <summary>
        /// Refuses a new run while replacement chars from the previous one are still pending.
        /// </summary>
        public override bool Fallback(byte[] bytesUnknown, int index) {
            if (remaining >= 1) {
                return false;
            }
            FallbackInvoked = true;
            // The char count is the byte count divided by bytesPerChar, with shifts for 2 and 4
            // and plain division for other values above 2; a value of 1 or below leaves one char
            // per byte. Example: 6 bytes with bytesPerChar 4 give 1 char, while 1 byte with
            // bytesPerChar 2 gives 0, so true is returned yet GetNextChar yields '\0' at once.
            remaining = bytesUnknown.Length;
            if (bytesPerChar == 2) {
                remaining >>= 1;
            }
            if (bytesPerChar > 2) {
                if (bytesPerChar == 4) {
                    remaining >>= 2;
                } else { remaining /= bytesPerChar; }
            }
            return true;
        }

        /// <summary>
        /// Decrements before checking, so a run of 2 returns the replacement twice and then '\0',
        /// the end marker the decoder expects; further calls keep pushing remaining below -1.
        /// </summary>
        public override char GetNextChar() {
            remaining--;
            if (remaining < 0) {
                return '\0';
            }
            return replacementChar;
        }

        /// <summary>
        /// Steps back one char only while remaining has not fallen below -1, that is after at most
        /// one extra '\0' read.
        /// </summary>
        public override bool MovePrevious() {
            if (remaining >= -1) {
                remaining++;
                return true;
            }
            return false;
        }

        public override int Remaining {
            get {
                if (remaining >= 0) {
                    return remaining;
                }
                return 0;
            }
        }

        /// <summary>
        /// Returns to the idle state so the next Fallback call is accepted.
        /// </summary>
        public override void Reset() {
            remaining = -1;
        }
    }

    
    /// <summary>
    /// Holds DTD source text and parallel lists describing entities; the lists are only reset and
    /// padded here, while the parse methods write into caller-owned lists.
    /// </summary>
    public class DtdEntityParser{
        public System.Text.Encoding TextEncoding;
        public int startOffset;
        public int Length;
        public System.Collections.Generic.List<string> EntityNames;
        public System.Collections.Generic.List<string> EntityValues;
        public System.Collections.Generic.List<string> EntitySystemIds;
        public System.Collections.Generic.List<long> EntityOffsets;
        public System.Collections.Generic.List<int> EntityLines;
        public string DocumentPrefix;
        public string SourceText;
        public long LastEntityStart;
        public long LastEntityEnd;
        public long LastNameStart;
        public long LastValueStart;
        public long ReadPosition;
        public long WritePosition;
        /// <summary>
        /// Count reported by EntryCount; a negative value makes EntryCount fall back to the number
        /// of names.
        /// </summary>
        public int declaredCount;

        public DtdEntityParser(int count) {
            Initialize(count);
        }

        ~DtdEntityParser() {
            if (EntityNames != null) {
                EntityNames.Clear();
                EntityNames = null;
            }

            if (EntityValues != null) {
                EntityValues.Clear();
                EntityValues = null;
            }

            if (EntitySystemIds != null) {
                EntitySystemIds.Clear();
                EntitySystemIds = null;
            }
            if (EntityOffsets != null) {
                EntityOffsets.Clear();
                EntityOffsets = null;
            }
            if (EntityLines != null) {
                EntityLines.Clear();
                EntityLines = null;
            }
        }

        /// <summary>
        /// Initialize must run first because it zeroes startOffset and Length; calling it after the
        /// assignments would discard the arguments.
        /// </summary>
        public DtdEntityParser(System.Text.Encoding encoding, int offset, int length, int count) {
            Initialize(count);
            TextEncoding = encoding;
            startOffset = offset;
            Length = length;
        }

        /// <summary>
        /// Replaces every list with a new empty one and resets positions to -1 or 0, so it also
        /// clears a parser for reuse.
        /// </summary>
        public void Initialize(int count) {
            EntityNames = new System.Collections.Generic.List<string>();
            EntityValues = new System.Collections.Generic.List<string>();
            EntitySystemIds = new System.Collections.Generic.List<string>();
            EntityOffsets = new System.Collections.Generic.List<long>();
            EntityLines = new System.Collections.Generic.List<int>();
            DocumentPrefix = "";
            SourceText = "";
            LastNameStart = -1L;
            LastValueStart = -1L;
            LastEntityStart = -1L;
            LastEntityEnd = -1L;
            ReadPosition = 0L;
            WritePosition = 0L;
            declaredCount = count;
            startOffset = 0;
            Length = 0;
        }

        public int EntryCount {
            get {
                if (declaredCount >= 0) {
                    return declaredCount;
                }
                return NameCount;
            }
        }

        public int NameCount {
            get {
                return EntityNames.Count;
            }
        }

        /// <summary>
        /// Gives each empty list one placeholder item, an empty string or 0, so index 0 is always
        /// valid afterwards.
        /// </summary>
        public void EnsureNonEmpty() {
            if (EntityValues.Count == 0) {
                EntityValues.Add("");
            }
            if (EntityNames.Count == 0) {
                EntityNames.Add("");
            }
            if (EntitySystemIds.Count == 0) {
                EntitySystemIds.Add("");
            }
            if (EntityOffsets.Count == 0) {
                EntityOffsets.Add(0L);
            }
            if (EntityLines.Count == 0) {
                EntityLines.Add(0);
            }
        }

        /// <summary>
        /// Scans SourceText from index 2 for &lt;!ENTITY declarations, stepping over processing
        /// instructions, comments, CDATA sections and other tags, and records each entity's name
        /// with the line text around its declaration. A name already in names is overwritten in
        /// place, so the last declaration of a name wins and both lists stay parallel.
        /// </summary>
        public void ParseEntityDeclarations(ref System.Collections.Generic.List<string> names, ref System.Collections.Generic.List<string> declarations) {
            int tagEnd;
            int tagStart;
            int position = 2;
            int textLength = SourceText.Length;
            int found;
            int lineStart;
            int lineEnd;
            int skip;
            char marker;
            string entityName;
            string declaration;
            string entityTag = "<!ENTITY";
            // Each pass finds the next '<', sets tagEnd to where that construct ends, and moves
            // position past it plus skip extra chars for multi-char terminators.
            while (position < textLength) {
                skip = 0;
                tagEnd = SourceText.IndexOf('<', position);
                if (tagEnd >= 0) {
                    marker = SourceText[(tagEnd + 1)];
                    if (marker == '?') {
                        // tagEnd lands on the '?' of '?>', so skip 1 puts position just after '>'.
                        tagEnd = SourceText.IndexOf("?>", (tagEnd + 1), StringComparison.Ordinal);
                        skip = 1;
                    } else if (marker == '!') {
                        bool handled = false;
                        string head = SourceText.Substring(tagEnd, Math.Min(10, textLength - tagEnd));
                        if (head.StartsWith("<!--", StringComparison.Ordinal)) {
                            handled = true;
                            // On '-->', tagEnd sits at the first '-' and skip 2 moves past '>'; a
                            // '--' not followed by '>' leaves skip 0 and scanning resumes right
                            // after it.
                            tagEnd = SourceText.IndexOf("--", (tagEnd + 3), StringComparison.Ordinal);
                            if (tagEnd > 0 && SourceText[(tagEnd + 2)] == '>') {
                                skip = 2;
                            }
                        }
                        if (!handled && head.StartsWith("<![CDATA[", StringComparison.Ordinal)) {
                            handled = true;
                            // tagEnd points at ']]>' and skip 2 steps past it, so markup inside
                            // the section is never read as a declaration.
                            tagEnd = SourceText.IndexOf("]]>", (tagEnd + 1), StringComparison.Ordinal);
                            skip = 2;
                        }
                        if (!handled && head.StartsWith(entityTag, StringComparison.Ordinal)) {
                            handled = true;
                            tagStart = tagEnd;
                            char quote = '\0';
                            // Finds the closing '>' outside single or double quotes, so a '>'
                            // inside an entity value does not end the declaration; no closing '>'
                            // leaves tagEnd at -1.
                            for (tagEnd = tagStart + 1; tagEnd < textLength; tagEnd++) {
                                char current = SourceText[tagEnd];
                                if (quote != '\0') {
                                    if (current == quote) {
                                        quote = '\0';
                                    }
                                } else if (current == '"' || current == '\'') {
                                    quote = current;
                                } else if (current == '>') {
                                    break;
                                }
                            }
                            if (tagEnd >= textLength) {
                                tagEnd = -1;
                            }
                            if (tagEnd >= 0) {
                                head = SourceText.Substring((tagStart + entityTag.Length), (tagEnd - tagStart - entityTag.Length));
                                // Requires whitespace right after <!ENTITY; the leading '%' of a
                                // parameter entity is dropped so only the name is taken.
                                if (char.IsWhiteSpace(head[0])) {
                                    head = head.Trim();
                                    if (head[0] == '%') {
                                        head = head.Remove(0, 1).Trim();
                                    }
                                    found = head.IndexOfAny(new char[]{
                                    ' ',
                                    '\t',
                                    '\r',
                                    '\n'
                                    });
                                    // A declaration with nothing after the name is skipped.
                                    if (found >= 0) {
                                        entityName = head.Substring(0, found);
                                        lineStart = tagStart;
                                        lineEnd = tagEnd;
                                        // Widens the captured text to the whole line: back to just
                                        // after the previous line break or '>', and forward to the
                                        // next '\n', which is included, or up to but not including
                                        // the next '<', '>' or ']'. Example: an indented line "
                                        // <!ENTITY a 'x'>" followed by a newline yields the
                                        // indentation, the declaration and the newline.
                                        found = SourceText.LastIndexOfAny(new char[]{
                                        '\r',
                                        '\n',
                                        '>'
                                        }, tagStart);
                                        if (found >= 0) {
                                            lineStart = found + 1;
                                        }
                                        found = SourceText.IndexOfAny(new char[]{
                                        '\n',
                                        '<',
                                        '>',
                                        ']'
                                        }, tagEnd + 1);
                                        if (found >= 0) {
                                            if (SourceText[found] != '\n') {
                                                found--;
                                            }
                                            lineEnd = found;
                                        }
                                        declaration = SourceText.Substring(lineStart, (lineEnd - lineStart + 1));
                                        found = names.IndexOf(entityName);
                                        if (found < 0) {
                                            names.Add(entityName);
                                            declarations.Add(declaration);
                                        } else {
                                            names[found] = entityName;
                                            declarations[found] = declaration;
                                        }
                                    }
                                }
                            }
                        }
                        // Any other <! construct is skipped to the next '>'.
                        if (!handled) {
                            tagEnd = SourceText.IndexOf(">", (tagEnd + 1), StringComparison.Ordinal);
                        }
                    } else {
                        tagEnd = SourceText.IndexOf('>', (tagEnd + 1));
                    }
                    if (tagEnd >= 0) {
                        position = tagEnd + 1 + skip;
                    } else {
                        // No terminator found: advance one char and search again from there.
                        position++;
                    }

                } else {
                    position = textLength;
                }

            }
        }

        /// <summary>
        /// Parses SourceText with a dummy root element appended, so text holding only a prolog and
        /// DOCTYPE forms a complete document. The resolver is null so no external resources are
        /// fetched, and any parse failure yields an empty document instead of an exception.
        /// </summary>
        public PreservingXmlDocument LoadDocument() {
            PreservingXmlDocument document = new PreservingXmlDocument();
            document.XmlResolver = (System.Xml.XmlResolver)null;
            document.PreserveWhitespace = true;
            if (SourceText.Length > 0) {
                try {
                    document.LoadXml(SourceText + "<a></a>");
                } catch {
                    document = new PreservingXmlDocument();
                }
            }
            return document;
        }

        /// <summary>
        /// Adds to names and declarations every entity that System.Xml reports for the document
        /// type but names lacks, taking its text from ParseEntityDeclarations; a reported entity
        /// whose declaration the text scan cannot find is left out. The text is scanned only when
        /// at least one name is missing.
        /// </summary>
        public void CollectExternalEntities(ref System.Collections.Generic.List<string> names, ref System.Collections.Generic.List<string> declarations) {
            System.Xml.XmlDocument document;
            System.Xml.XmlNamedNodeMap entities;
            System.Collections.Generic.List<string> missing = new System.Collections.Generic.List<string>();
            System.Collections.Generic.List<string> parsedNames = new System.Collections.Generic.List<string>();
            System.Collections.Generic.List<string> parsedDeclarations = new System.Collections.Generic.List<string>();
            int found;
            string name;
            if (SourceText.Length > 0) {
                document = LoadDocument();
                System.Xml.XmlDocumentType documentType = document.DocumentType;
                if (documentType != null) {
                    entities = documentType.Entities;
                    if (entities != null) {
                        foreach (System.Xml.XmlNode entity in entities) {
                            name = entity.Name;
                            if (!names.Contains(name)) {
                                missing.Add(name);
                            }
                        }
                    }
                }
            }
            int missingCount = missing.Count;
            {
                int index;
                if (missingCount > 0) {
                    ParseEntityDeclarations(ref parsedNames, ref parsedDeclarations);
                    for (index = 0; index < missingCount; index++) {
                        name = missing[index];
                        found = parsedNames.IndexOf(name);
                        if (found >= 0) {
                            names.Add(name);
                            declarations.Add(parsedDeclarations[found]);
                        }
                    }
                }
            }
        }
    }
    
}

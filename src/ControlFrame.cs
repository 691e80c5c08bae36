namespace XmlEditor
{
    /// <summary>
    /// A search/replace option set: the texts, how they match, where they are looked for, the
    /// conditions on the surrounding names and the numbering of a replacement. The find dialogs
    /// build one per search, the script recorder keeps a copy as its snapshot.
    /// </summary>
    public class ControlFrame
    {
        public string FindText = "";
        public string ReplaceText = "";

        // How the find text matches.
        public bool MatchCase;
        public bool WholeWord;
        public bool MatchStart;
        public bool UseRegex;
        public bool RegexReplace;
        public bool UseEscapes;
        public bool SearchBackward;

        // Where it is looked for.
        public bool InSelection;
        public bool SkipReadOnly;
        public bool SearchNames;
        public bool SearchAttributes;
        public bool SearchComments;
        public bool SearchValues;
        public bool SearchStrings;
        public bool SearchLiterals;
        public bool SubSearch;

        // Patterns the parent, the ancestor and the outer ancestor name must match; "" for none.
        public string Condition1 = "";
        public string Condition2 = "";
        public string Condition3 = "";

        // Filters: nodes that cannot take the search and apply dialog's kind of operation are
        // skipped, and a search can keep to nodes with errors, changed nodes or marked nodes.
        public bool SkipUndeletable;
        public bool SkipUnmergeable;
        public bool SkipUnsuitable;
        public bool SkipUnpastable;
        public bool OnlyErrors;
        public bool OnlyChanged;
        public bool OnlyMarked;

        // What the search does with a match. Modified is cleared whenever a script changes the
        // options.
        public bool IsReplace;
        public bool ReplaceAll;
        public bool MarkAll;
        public bool Silent;
        public bool Modified;
        public bool IsSearchButton;
        public bool RestQuotes;
        public bool RestRegexp;
        public bool RestExactly;
        public int Mode;
        public int OperationId;
        public string NameText = "";
        public string ValueText = "";
        public string IndentText = "";
        public string UnindentText = "";

        // The options of the search dialog that takes replacement values from another document,
        // and, on those options, the document, the element and attribute names, and the outcome
        // of the last lookup.
        public ControlFrame ReplacePattern;
        public string FileName = "";
        public string ElementName = "";
        public string AttributeName = "";
        public string SourceText = "";
        public bool Found;

        // Numbering of the "#" placeholders of a replacement, one slot each for the first four:
        // whether the slot is used, its start value, step, current count and digits.
        public bool[] fldNum = new bool[4];
        public long[] numFix = new long[4];
        public long[] numInc = new long[4];
        public long[] numNum = new long[4];
        public short[] numDig = new short[4];
        public bool HasNums;

        public ControlFrame()
        {
        }

        public ControlFrame(ControlFrame source)
        {
            FindText = source.FindText;
            ReplaceText = source.ReplaceText;
            MatchCase = source.MatchCase;
            WholeWord = source.WholeWord;
            MatchStart = source.MatchStart;
            UseRegex = source.UseRegex;
            RegexReplace = source.RegexReplace;
            UseEscapes = source.UseEscapes;
            SearchBackward = source.SearchBackward;
            InSelection = source.InSelection;
            SkipReadOnly = source.SkipReadOnly;
            SearchNames = source.SearchNames;
            SearchAttributes = source.SearchAttributes;
            SearchComments = source.SearchComments;
            SearchValues = source.SearchValues;
            SearchStrings = source.SearchStrings;
            SearchLiterals = source.SearchLiterals;
            SubSearch = source.SubSearch;
            Condition1 = source.Condition1;
            Condition2 = source.Condition2;
            Condition3 = source.Condition3;
            SkipUndeletable = source.SkipUndeletable;
            SkipUnmergeable = source.SkipUnmergeable;
            SkipUnsuitable = source.SkipUnsuitable;
            SkipUnpastable = source.SkipUnpastable;
            OnlyErrors = source.OnlyErrors;
            OnlyChanged = source.OnlyChanged;
            OnlyMarked = source.OnlyMarked;
            IsReplace = source.IsReplace;
            ReplaceAll = source.ReplaceAll;
            MarkAll = source.MarkAll;
            Silent = source.Silent;
            Modified = source.Modified;
            IsSearchButton = source.IsSearchButton;
            RestQuotes = source.RestQuotes;
            RestRegexp = source.RestRegexp;
            RestExactly = source.RestExactly;
            Mode = source.Mode;
            OperationId = source.OperationId;
            NameText = source.NameText;
            ValueText = source.ValueText;
            IndentText = source.IndentText;
            UnindentText = source.UnindentText;
            ReplacePattern = source.ReplacePattern;
            FileName = source.FileName;
            ElementName = source.ElementName;
            AttributeName = source.AttributeName;
            SourceText = source.SourceText;
            Found = source.Found;
            fldNum = (bool[])source.fldNum.Clone();
            numFix = (long[])source.numFix.Clone();
            numInc = (long[])source.numInc.Clone();
            numNum = (long[])source.numNum.Clone();
            numDig = (short[])source.numDig.Clone();
            HasNums = source.HasNums;
        }

        /// <summary>
        /// Only values are searched: no names, attributes or comments.
        /// </summary>
        public bool ValuesOnly
        {
            get { return SearchValues && !SearchNames && !SearchAttributes && !SearchComments; }
        }

        /// <summary>
        /// Only element names are searched: no values, attributes or comments.
        /// </summary>
        public bool NamesOnly
        {
            get { return SearchNames && !SearchValues && !SearchAttributes && !SearchComments; }
        }

        /// <summary>
        /// Which sections of other differ from this frame: 1 the flags (with slot 1's use), 2 the
        /// three conditions, 4 the places searched. A missing frame differs in nothing.
        /// </summary>
        public int GetChanges(ControlFrame other)
        {
            int changes = 0;
            if (other == null)
            {
                return changes;
            }
            if (InSelection != other.InSelection || MatchCase != other.MatchCase || WholeWord != other.WholeWord ||
                MatchStart != other.MatchStart || SkipReadOnly != other.SkipReadOnly || UseRegex != other.UseRegex ||
                fldNum[0] != other.fldNum[0])
            {
                changes |= 1;
            }
            if (Condition1 != other.Condition1 || Condition2 != other.Condition2 || Condition3 != other.Condition3)
            {
                changes |= 2;
            }
            if (SearchAttributes != other.SearchAttributes || SearchNames != other.SearchNames || SearchComments != other.SearchComments ||
                SearchValues != other.SearchValues || SearchStrings != other.SearchStrings || SearchLiterals != other.SearchLiterals)
            {
                changes |= 4;
            }
            return changes;
        }

        /// <summary>
        /// Bit n is set for the numbering slot n (1 to 4) that other uses with a start value,
        /// step, count or digits other than this frame's.
        /// </summary>
        public int GetSlotChanges(ControlFrame other)
        {
            int changes = 0;
            for (int index = 0; index < 4; index++)
            {
                if (other.fldNum[index] &&
                    (numFix[index] != other.numFix[index] || numInc[index] != other.numInc[index] ||
                     numNum[index] != other.numNum[index] || numDig[index] != other.numDig[index]))
                {
                    changes |= 1 << (index + 1);
                }
            }
            return changes;
        }

        /// <summary>
        /// True when other names the same document, element, attribute and find text; a missing
        /// frame has nothing that differs.
        /// </summary>
        public bool HasSameBounds(ControlFrame other)
        {
            if (other == null)
            {
                return true;
            }
            return FileName == other.FileName && ElementName == other.ElementName &&
                AttributeName == other.AttributeName && FindText == other.FindText;
        }
    }
}

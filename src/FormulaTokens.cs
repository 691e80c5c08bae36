/*
 * Turns an already split formula into parallel arrays of upper-cased tokens, node slots and split
 * priorities, so a parser can pick the highest-priority operator in a range, find matching
 * parentheses and argument commas, and collapse parsed ranges. Each token's priority is its
 * bracket depth plus an offset from the PrecedenceTable, and parentheses are fixed at -1.
 * ReplaceWithNode and ClearRange blank parsed positions and set their priority to -1, so later
 * searches skip them. originalTokens keeps the unchanged text for parenthesis matching.
 */
using System;
using System.Linq;

namespace XmlEditor
{
    class FormulaTokens
    {
        /* count */
        private int tokenCount;
        /// <summary>
        /// Unchanged copy of the input words. Unlike tokens it is never blanked, so parentheses
        /// stay findable after ranges are collapsed.
        /// </summary>
        internal string[] originalTokens;
        public string[] tokens;
        /// <summary>
        /// Holds the parsed node for each position and stays null until ReplaceWithNode fills it.
        /// </summary>
        public ExpressionNode[] slots;
        /// <summary>
        /// Bracket depth plus operator offset for each token. The value -1 marks parentheses and
        /// consumed positions, which FindSplitOperator never picks.
        /// </summary>
        public int[] priorities;
        internal readonly string placeholderText;
        public FormulaTokens(string[] words, PrecedenceTable table)
        {
            byte[] offsets = table.GetPriorities();
            placeholderText = UiHelper.Decode(new byte[] { 0x57, 0x73, 0x69, 0x69, 0x73, 0x74, 0x7D, 0x3A, 0x75, 0x6A, 0x7F, 0x68, 0x7B, 0x6E, 0x75, 0x68, 0x25 }, 0x1A);
            tokenCount = words.Length;
            originalTokens = new string[words.Length];
            Array.Copy(words, originalTokens, words.Length);
            // tokens is the caller's own array, so the upper-casing below also changes the words
            // passed in.
            tokens = words;
            for (int i = 0; i < tokenCount; i++)
                tokens[i] = tokens[i].ToUpper();

            slots = new ExpressionNode[tokenCount];
            priorities = new int[tokenCount];

            // Each "(" raises the depth by offsets[1] and each ")" lowers it by offsets[7], so
            // tokens inside brackets get a higher priority than the same operator outside.
            int bracket = 0;
            for (int k = 0; k < tokenCount; k++)
            {
                bool h = false;
                int offset = 0;
                slots[k] = null;
                string word = tokens[k];

                if (MacroEngine.KnownObjects.Contains(word))
                    offset = offsets[9];
                else if (word.Contains('.'))
                {
                    // The substring keeps the leading dot, so "A.B.C" gives ".B.C", and the first
                    // split part is then checked as ".B".
                    string obj = word.Substring(word.IndexOf('.'));
                    string[] testObj = obj.Split(new char[] { '.' }, StringSplitOptions.RemoveEmptyEntries);
                    if (MacroEngine.KnownObjects.Contains(obj) ||
                        (testObj.Length > 0 && MacroEngine.KnownObjects.Contains("." + testObj[0])))
                        offset = offsets[9];
                }

                // A name only counts as an indexed function when the next token is "(". Its offset
                // replaces any known-object offset set above.
                if (IsIndexedFunction(word) && ((k + 1) < tokenCount) && tokens[k + 1] == "(")
                    offset = offsets[6];

                if (word == "(")
                {
                    h = true;
                    bracket += offsets[1];
                }

                if (word == ")")
                {
                    h = true;
                    bracket -= offsets[7];
                }

                if (word == "=")
                    offset = offsets[10];

                if (word == "==" || word == "!=" || word == "<>" || word == "<=" || word == ">=" || word == "<" || word == ">")
                    offset = offsets[4];

                if (word == UiHelper.Decode(new byte[] { 0xD6, 0xD7, 0xCC }, 0x98))
                    offset = offsets[0];

                if (word == "*" || word == "/" || word == UiHelper.Decode(new byte[] { 0xE8, 0xE7, 0xED }, 0xA9))
                    offset = offsets[5];

                if (word == "+" || word == "-" || word == UiHelper.Decode(new byte[] { 0xFD, 0xE0 }, 0xB2))
                    offset = offsets[8];

                // These later checks overwrite offsets[5] and offsets[8] for the plain symbols, so
                // only the third operator in each of the two checks above keeps those offsets.
                if (word == "*" || word == "/")
                    offset = offsets[2];

                if (word == "+" || word == "-")
                    offset = offsets[3];

                if (!h)
                    priorities[k] = bracket + offset;
                else
                    priorities[k] = -1;
                slots[k] = null;
            }
        }
        public int TokenCount { get { return tokenCount; } }
        /// <summary>
        /// True only for three-character words whose first letter is L, whose second is I, C or S,
        /// and whose last is a digit, such as "LI5".
        /// </summary>
        private bool IsIndexedFunction(string word)
        {
            if (string.IsNullOrEmpty(word))
                return false;
            int length;
            length = word.Length;
            if (length != 3)
                return false;
            if (char.IsDigit(word, length - 1))
            {
                if (word[0] != 'L')
                    return false;
                if (word[1] != 'I' &&
                    word[1] != 'C' &&
                    word[1] != 'S')
                    return false;
                return true;
            }
            return false;
        }
        /// <summary>
        /// Counts parentheses in originalTokens, forward from start or backward from end. It
        /// returns the index where the count drops to zero or below, or -1 if that never happens.
        /// For "( a ( b ) )" from index 0 the count goes 1, 2, 1, 0, so index 5 is returned.
        /// </summary>
        public int FindMatchingParen(int start, int end, bool backwards)
        {
            int bracket = 0;
            string[] words = originalTokens;
            if (backwards)
            {
                for (int i = end; i >= start; i--)
                {
                    if (words[i] == ")") bracket++;
                    if (words[i] == "(")
                    {
                        bracket--;
                        if (bracket <= 0) return i;
                    }
                }
                return -1;
            }
            else
            {
                for (int i = start; i <= end; i++)
                {
                    if (words[i] == "(") bracket++;
                    if (words[i] == ")")
                    {
                        bracket--;
                        if (bracket <= 0) return i;
                    }
                }
                return -1;
            }
        }
        /// <summary>
        /// Returns the first comma in the inclusive range without tracking depth. Commas inside
        /// collapsed ranges are blank and are skipped.
        /// </summary>
        public int FindArgumentSeparator(int start, int end)
        {
            for (int i = start; i <= end; i++)
            {
                if (tokens[i] == ",") return i;
            }
            return -1;
        }
        /// <summary>
        /// The strict comparison sends ties to the leftmost token. The result is -1 when every
        /// priority is -1 or start exceeds end.
        /// </summary>
        public int FindSplitOperator(int start, int end)
        {
            int bestIndex = -1;
            int bestPriority = -1;
            for (int i = start; i <= end; i++)
            {
                if (priorities[i] > bestPriority)
                {
                    bestPriority = priorities[i];
                    bestIndex = i;
                }
            }
            return bestIndex;
        }
        /// <summary>
        /// Blanking the token and setting its priority to -1 keeps FindSplitOperator from choosing
        /// this position again.
        /// </summary>
        public void ReplaceWithNode(int index, ExpressionNode node, NodeBuilder result)
        {
            slots[index] = node;
            tokens[index] = "";
            priorities[index] = -1;
            // When two non-operator nodes end up next to each other, an error (the placeholder
            // text) is added on each side where this happens.
            if (node.Kind != Defaults.Operator)
            {
                if (index > 0 &&
                    slots[index - 1] != null &&
                    slots[index - 1].Kind != Defaults.Operator)
                    result.AddError(placeholderText, index - 1);
                if (index + 1 < slots.Length &&
                    slots[index + 1] != null &&
                    slots[index + 1].Kind != Defaults.Operator)
                    result.AddError(placeholderText, index);
            }
        }
        /// <summary>
        /// Both ends are inclusive. The slots are nulled, whereas ReplaceWithNode keeps a node.
        /// </summary>
        public void ClearRange(int first, int last)
        {
            for (int i = first; i <= last; i++)
            {
                slots[i] = null;
                tokens[i] = "";
                priorities[i] = -1;
            }
        }
    }
}

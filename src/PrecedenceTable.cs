namespace XmlEditor
{
    /// <summary>
    /// Operator precedence of the script parser. FormulaTokens gives every token the offset of its
    /// operator plus the bracket depth, and the parser reduces the token with the highest value
    /// first, taking its nearest operands; so a higher offset binds tighter, and one bracket
    /// level (entries 1 and 7) lifts anything inside above every operator outside. The word
    /// operators bind looser than comparisons, since ExpressionParser.WrapOperand takes them as
    /// the ends of a comparison's operands.
    /// </summary>
    public class PrecedenceTable
    {
        private byte[] priorities;

        public PrecedenceTable()
        {
            priorities = new byte[]
            {
                8,  // 0: the unary word operator
                10, // 1: an opening bracket raises the depth
                7,  // 2: * and /
                6,  // 3: + and -
                5,  // 4: comparisons
                4,  // 5: the word operator tested along with * and /
                9,  // 6: a list function with its index, such as LI0(
                10, // 7: a closing bracket lowers the depth
                3,  // 8: the word operator tested along with + and -
                9,  // 9: a known object or property
                1   // 10: = (assignment)
            };
        }

        public byte[] GetPriorities()
        {
            return priorities;
        }
    }
}

using System.Text.RegularExpressions;

namespace XmlEditor
{
    /// <summary>
    /// One match (result line) of a search: the node, where the match starts in its text and how
    /// long it is. Start is -1 while nothing was found.
    /// </summary>
    public class Line
    {
        public XmlTreeNode Node;
        public int Start = -1;
        public int Length;
        // Start and length as first found, before a replacement moves them.
        public int OriginalIndex = -1;
        public int OriginalLength;
        public Match RegexMatch;
        // The text that was searched.
        public string Text = "";
        // In a text view: the line and column of the match and the matched text.
        public LoadOptions Details = new LoadOptions();
        public string Label = "";
        public bool IsActive;

        public Line(XmlTreeNode node)
        {
            Node = node;
        }

        public bool Found
        {
            get { return Node != null; }
        }

        /// <summary>
        /// True when a search that started at this line has come back to its node: there either
        /// with no match left (result without a node) or with one at or past this line's start.
        /// </summary>
        public bool ReachedStart(XmlTreeNode node, Line result)
        {
            if (node != Node)
            {
                return false;
            }
            return result.Node == null || result.Start >= Start;
        }
    }
}

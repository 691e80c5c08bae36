using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml;

namespace XmlEditor
{
    /// <summary>
    /// A replace operation on an editor with a search/replace option set. It keeps the replacement
    /// text the options held when it was made and whether that text is expanded against each match,
    /// and it has a number of its own to tell operations apart.
    /// </summary>
    public class EditOperation
    {
        private static int lastId;

        private XmlGridEditor editor;

        public readonly int Id;
        public readonly string ReplaceText;
        public readonly bool IsRegex;

        public EditOperation(XmlGridEditor editor, ControlFrame frame)
        {
            this.editor = editor;
            Id = System.Threading.Interlocked.Increment(ref lastId);
            ReplaceText = frame.ReplaceText;
            IsRegex = frame.RegexReplace;
        }

        /// <summary>
        /// Expands the replacement for a match: the matched text is taken from the node, or from
        /// the match itself in a text view. This also runs the lookup of frame's replace pattern.
        /// </summary>
        public string Apply(XmlTreeNode node, ControlFrame frame, Line match)
        {
            string matchedText = (node == null ? match.Label : node.Name.Substring(match.Start, match.Length));
            return ExpandReplacement(match.RegexMatch, frame, matchedText);
        }

        /// <summary>
        /// The replacement for one match. Each unescaped "#" of the first four takes the next number
        /// of its slot when the slot is used ("\#" is a plain "#"), group references are expanded
        /// against the match, and with a replace pattern "%" takes the value looked up for the
        /// matched text in the other document; a match with no value found is left as it is.
        /// </summary>
        public string ExpandReplacement(Match match, ControlFrame options, string matchedText)
        {
            string text = ExpandNumbers(ReplaceText, options);
            if (match != null && match.Success)
            {
                text = match.Result(text);
            }
            if (options.ReplacePattern != null)
            {
                LookUp(options.ReplacePattern, matchedText);
                if (options.ReplacePattern.Found)
                {
                    text = text.Replace("%", options.ReplacePattern.SourceText);
                }
                else
                {
                    text = matchedText;
                }
            }
            return text;
        }

        /// <summary>
        /// A slot's number is its start value plus its count, written with at least its digits;
        /// the count then moves on by the step.
        /// </summary>
        private static string ExpandNumbers(string text, ControlFrame options)
        {
            StringBuilder result = new StringBuilder(text.Length);
            int slot = 0;
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                if (c == '\\' && i + 1 < text.Length)
                {
                    i++;
                    if (text[i] != '#')
                    {
                        result.Append(c);
                    }
                    result.Append(text[i]);
                    continue;
                }
                if (c == '#' && slot < 4)
                {
                    if (options.fldNum[slot])
                    {
                        long number = options.numFix[slot] + options.numNum[slot];
                        result.Append(number.ToString("D" + options.numDig[slot].ToString()));
                        options.numNum[slot] += options.numInc[slot];
                        slot++;
                        continue;
                    }
                    slot++;
                }
                result.Append(c);
            }
            return result.ToString();
        }

        /// <summary>
        /// Searches the document named by the pattern's FileName for the pattern's find text, its
        /// "%" standing for the matched text. On the first hit the value is taken from the element
        /// ElementName or the attribute AttributeName on the hit's element or its ancestors, or is
        /// the hit's own text when no name is given. Found tells whether a value was taken.
        /// </summary>
        private void LookUp(ControlFrame pattern, string matchedText)
        {
            pattern.Found = false;
            pattern.SourceText = "";
            XmlGridEditor source = FindDocument(pattern.FileName);
            if (source == null || source.RootNode == null)
            {
                return;
            }
            ControlFrame frame = new ControlFrame(pattern);
            frame.ReplacePattern = null;
            frame.FindText = pattern.FindText.Replace("%", pattern.UseRegex ? Regex.Escape(matchedText) : matchedText);
            List<Line> hits = source.CollectMatches(source.RootNode, frame, false);
            if (hits.Count == 0)
            {
                return;
            }
            XmlTreeNode hit = hits[0].Node;
            if (pattern.ElementName.Length == 0 && pattern.AttributeName.Length == 0)
            {
                pattern.SourceText = hit.Name;
                pattern.Found = true;
                return;
            }
            XmlNode node = hit.XmlNode;
            XmlElement element = node as XmlElement;
            if (node is XmlAttribute)
            {
                element = ((XmlAttribute)node).OwnerElement;
            }
            else if (element == null && node != null)
            {
                element = node.ParentNode as XmlElement;
            }
            for (; element != null; element = element.ParentNode as XmlElement)
            {
                if (pattern.AttributeName.Length > 0 && element.HasAttribute(pattern.AttributeName))
                {
                    pattern.SourceText = element.GetAttribute(pattern.AttributeName);
                    pattern.Found = true;
                    return;
                }
                if (pattern.ElementName.Length > 0)
                {
                    XmlElement child = element[pattern.ElementName];
                    if (child != null)
                    {
                        pattern.SourceText = child.InnerText;
                        pattern.Found = true;
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// The open document of the editor's window whose file name is fileName, ignoring case.
        /// </summary>
        private XmlGridEditor FindDocument(string fileName)
        {
            MainForm mainForm = editor.Context;
            if (mainForm == null || mainForm.ActiveTabControl == null)
            {
                return null;
            }
            foreach (TabPage page in mainForm.ActiveTabControl.TabPages)
            {
                XmlGridEditor document = mainForm.GetTabForPage(page);
                if (document != null && string.Compare(document.DocumentText, fileName, true) == 0)
                {
                    return document;
                }
            }
            return null;
        }
    }
}

using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Xml;

namespace XmlEditor
{
	/// <summary>
	/// The UiHelper members that take the grid's node model (XmlTreeNode) or the search options
	/// (ControlFrame), kept apart so src/UiHelper.cs builds while those types do not.
	/// </summary>
	public static partial class UiHelper
	{
		/// <summary>
		/// Takes the node out of its parent together with the whitespace node that formats it
		/// (its indent or the whitespace after it). When collapseWhitespace is set, whitespace
		/// left standing twice in a row at that place is joined to one. A following node that
		/// was removed with it is no longer referred to by the neighbour's preceding node.
		/// </summary>
		public static void RemoveXmlNode(XmlNode node, XmlNode whitespace, XmlTreeNode neighbour, bool collapseWhitespace = false)
		{
			XmlNode next = node != null ? node.NextSibling : null;
			RemoveXmlNode(node, whitespace, next, collapseWhitespace);
			if (neighbour != null && neighbour.PrecedingXmlNode != null && neighbour.PrecedingXmlNode.ParentNode == null)
			{
				neighbour.PrecedingXmlNode = null;
			}
		}

		/// <summary>
		/// The index among the source node's children where a new child of the sub-table node goes:
		/// after the source of the nearest earlier sibling that has one, and after the new siblings
		/// placed there before it.
		/// </summary>
		public static int GetInsertIndex(XmlTreeNode node, int childIndex)
		{
			XmlTreeNode source = node.SourceNode;
			int sourceCount = source == null ? 0 : source.ChildCount;
			int newBefore = 0;
			for (int i = Math.Min(childIndex, node.ChildCount) - 1; i >= 0; i--)
			{
				XmlTreeNode previous = node.Children[i];
				if (previous.SourceNode != null && source != null)
				{
					int position = source.ChildrenOrEmpty.IndexOf(previous.SourceNode);
					if (position >= 0)
					{
						return Math.Min(position + 1 + newBefore, sourceCount);
					}
				}
				newBefore++;
			}
			return Math.Min(newBefore, sourceCount);
		}

		private static readonly Dictionary<string, Regex> regexCache = new Dictionary<string, Regex>();

		/// <summary>
		/// The first match of the pattern in the text from start on, case-sensitive only when the
		/// options say so; Match.Empty when the pattern is no valid expression.
		/// </summary>
		public static Match MatchRegex(string pattern, ref string text, int start, ControlFrame options)
		{
			RegexOptions regexOptions = options.MatchCase ? RegexOptions.None : RegexOptions.IgnoreCase | RegexOptions.CultureInvariant;
			string key = ((int)regexOptions).ToString() + ":" + pattern;
			Regex regex;
			lock (regexCache)
			{
				if (!regexCache.TryGetValue(key, out regex))
				{
					try
					{
						regex = new Regex(pattern, regexOptions);
					}
					catch (ArgumentException)
					{
						return Match.Empty;
					}
					if (regexCache.Count > 100)
					{
						regexCache.Clear();
					}
					regexCache[key] = regex;
				}
			}
			return regex.Match(text, start);
		}
	}
}

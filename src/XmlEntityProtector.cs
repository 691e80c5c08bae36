/*
 * Shields XML entity and character references from the XML parser by inserting private-use marker
 * strings, restores them afterwards, and lists the character references a document uses. The
 * declared entity names from LoadDocumentEntities are shared by every protect, mark and restore
 * method, so it must run before them. ApplyEntityChanges reloads the names and re-shields the
 * editor's tree when the declarations change. LoadCodePoints reads protected text twice: first to
 * count nodes and collect referenced code points, then on a stripped copy to find which of those
 * characters also appear directly.
 */
namespace XmlEditor
{
	using System;
	using System.Collections.Generic;
	using System.Text;
	using System.Xml;
	using System.Linq;
	using System.IO;
	using System.Globalization;

	public class XmlEntityProtector
	{
		private XmlGridEditor editor;

		/// <summary>
		/// Parallel to characters and to the used flags built in LoadCodePoints. An entry is
		/// negated when its character also appears directly in the text.
		/// </summary>
		public List<long> codePoints;
		/// <summary>
		/// Holds the string for each entry of codePoints, or an empty string when ConvertFromUtf32
		/// rejects the value.
		/// </summary>
		public List<string> characters;
		public List<string> builtInEntities;
		/// <summary>
		/// Names are stored with their trailing ';', so "&amp;" plus a name matches a whole
		/// reference.
		/// </summary>
		public List<string> documentEntityNames;

		private List<string> documentEntityValues;


		/// <summary>
		/// These counters are -1 until LoadCodePoints has run, and 0 or more afterwards.
		/// </summary>
		public int elementCount;
		public int attributeCount;
		public int textCount;
		public int commentCount;
		public int maxDepth;

		#region Constructeur et Destructeur

		public XmlEntityProtector(XmlGridEditor gridEditor)
		{
			editor = gridEditor;
			codePoints = new List<long>();
			characters = new List<string>();
			documentEntityNames = new List<string>();
			documentEntityValues = new List<string>();

			elementCount = -1;
			attributeCount = -1;
			textCount = -1;
			commentCount = -1;
			maxDepth = -1;

			builtInEntities = new List<string>();
			builtInEntities.Add("lt;");
			builtInEntities.Add("gt;");
			builtInEntities.Add("amp;");
			builtInEntities.Add("apos;");
			builtInEntities.Add("quot;");
		}

		~XmlEntityProtector()
		{
			editor = null;
			codePoints.Clear();
			codePoints = null;
			characters.Clear();
			characters = null;
			documentEntityNames.Clear();
			documentEntityNames = null;
			documentEntityValues.Clear();
			documentEntityValues = null;
			builtInEntities.Clear();
			builtInEntities = null;
		}

		#endregion

		public bool IsLinked {
			get {
				// True only when an editor is attached and that editor reports JSON mode.
				return (editor != null) && (editor.IsJsonMode);
			}
		}


		public int LoadDocumentEntities(XmlDocument document)
		{
			// Fresh lists replace the old ones, so ApplyEntityChanges can keep its own copy of the
			// previous names.
			documentEntityNames = new List<string>();
			documentEntityValues = new List<string>();
			XmlDocumentType dt = document.DocumentType;
			if ((dt != null) && (dt.Entities != null)) {
				int j = dt.Entities.Count;
				for (int i = 0; i < j; i++) {
					XmlNode n = dt.Entities.Item(i);
					try {
						// Name and value are both read before either Add. An entity that throws is
						// skipped entirely, which keeps the two lists the same length.
						string s = n.Name;
						string v = n.InnerText;
						documentEntityNames.Add(s + ";");
						documentEntityValues.Add(v);
					} catch {
					}
				}
			}

			return documentEntityNames.Count;
		}

		void ApplyEntityChangesToNode(XmlTreeNode node, List<string> removedEntities, List<string> addedEntities)
		{
			// Only text-bearing nodes whose name shows an '&' can hold a reference worth
			// re-shielding. The walk still descends into every child.
			if ((node.IsTextNode) && (node.XmlNode != null) && (node.NodeType != XmlNodeType.DocumentType)) {
				if (node.Name.Contains('&')) {
					if (node.IsAttribute) {
						XmlAttributeCollection ac = node.XmlNode.Attributes;
						if (ac != null) {
							// The attribute is looked up by the parent tree node's name within the
							// attributes of this node's XmlNode.
							XmlAttribute a = ac[node.Parent.Name];
							if (a != null) {
								string s = a.Value;
								string r = s;
								foreach (string x in addedEntities) {
									// Newly declared entities are shielded in the text, whether
									// written plain or already escaped as "&amp;".
									s = s.Replace("&" + x, "&\uf000B" + x);
									s = s.Replace("&amp;" + x, "&\uf000B" + x);
								}
								foreach (string x in removedEntities) {
									// This drops only the marker, leaving whichever "&" or "&amp;"
									// prefix preceded it.
									s = s.Replace("\uf000B" + x, x);
								}
								// The value is written back only when a replacement changed it.
								if (r != s) {
									a.Value = s;
								}
							}
						}
					} else {
						string s = node.XmlNode.Value;
						string r = s;
						foreach (string x in addedEntities) {
							s = s.Replace("&" + x, "&\uf000B" + x);
							s = s.Replace("&amp;" + x, "&\uf000B" + x);
						}
						foreach (string x in removedEntities) {
							s = s.Replace("\uf000B" + x, x);
						}
						if (r != s) {
							node.XmlNode.Value = s;
						}
					}
				}
			}
			foreach (XmlTreeNode c in node.ChildrenOrEmpty) {
				ApplyEntityChangesToNode(c, removedEntities, addedEntities);
			}
		}

		public void ApplyEntityChanges(XmlDocument document, XmlTreeNode root)
		{
			// Snapshot the names before LoadDocumentEntities replaces the list.
			List<string> oldNames = new List<string>(documentEntityNames);
			LoadDocumentEntities(document);
			List<string> newNames = new List<string>(documentEntityNames);
			List<string> removed = new List<string>();
			List<string> added = new List<string>();
			bool ok = false;

			int index;
			foreach (string s in oldNames) {
				index = documentEntityNames.IndexOf(s);
				if (index < 0) {
					removed.Add(s);
					ok = true;
				} else {
					// Matched names are blanked so that only new names remain for the next loop.
					// For old [a;, b;] and new [b;, c;], a; is removed and c; is added.
					newNames[index] = "";
				}
			}

			foreach (string s in newNames) {
				if (s.Length > 0) {
					added.Add(s);
					ok = true;
				}
			}

			// The tree is walked only when at least one declaration was added or removed.
			if (ok) {
				ApplyEntityChangesToNode(root, removed, added);
			}
		}

		public bool TryProtectEntities(ref string xml)
		{
			int k = xml.Length;
			// "&#" becomes "&amp;#" plus a marker, so the parser reads numeric references as plain
			// text instead of expanding them.
			xml = xml.Replace("&#", "&amp;#\uf000B");
			foreach (string s in documentEntityNames) {
				// This runs before the "&amp;" form below. Its output carries the marker between
				// "&amp;" and the name, so the next replacement cannot match it a second time.
				xml = xml.Replace("&" + s, "&amp;\uf000B" + s);
				xml = xml.Replace("&amp;" + s, "&amp;\uf000B" + s);
			}
			// Every replacement lengthens the string, so a changed length means at least one
			// reference was protected.
			int l = xml.Length;
			return (l != k);
		}

		public string MarkNumericEntities(string text)
		{
			string result = text;
			int i;
			string s;
			int length = text.Length;
			int start;
			int end;
			long value;
			// Offset counts the marker characters already inserted into result, so positions found
			// in the untouched text still line up. For "&#65;&#66;", the first insert goes at 2
			// and the second at 7 + 2 = 9.
			int offset = 0;
			start = -1;
			while (start < length) {
				start = text.IndexOf("&#", start + 1);
				if (start < 0) { break; }
				end = text.IndexOf(';', start);
				if (end < 0) { break; }
				// Only a lowercase 'x' selects hex. "&#X41;" falls to the decimal parse, fails,
				// and gets no marker.
				if (text[start + 2] == 'x') {
					s = text.Substring(start + 3, end - start - 3);
					if (Int64.TryParse(s, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out value)) {
						result = result.Insert(start + 2 + offset, "\uf000B");
						offset += "\uf000B".Length;
					}
				} else {
					s = text.Substring(start + 2, end - start - 2);
					if (Int64.TryParse(s, out value)) {
						result = result.Insert(start + 2 + offset, "\uf000B");
						offset += "\uf000B".Length;
					}
				}
			}
			// Named references are shielded after the numeric pass, so the offsets above only ever
			// refer to the untouched text.
			foreach (string e in documentEntityNames) {
				result = result.Replace("&" + e, "&\uf000B" + e);
			}
			foreach (string e in builtInEntities) {
				result = result.Replace("&" + e, "&\uf000B" + e);
			}
			return result;
		}

		public void RestoreEntities(ref string text)
		{
			// Both the bare and the "&amp;" protected forms of numeric references go back to "&#".
			text = text.Replace("&#\uf000B", "&#");
			text = text.Replace("&amp;#\uf000B", "&#");
			foreach (string s in documentEntityNames) {
				text = text.Replace("&amp;\uf000B" + s, "&" + s);
				text = text.Replace("&\uf000B" + s, "&" + s);
			}
			foreach (string s in builtInEntities) {
				text = text.Replace("&amp;\uf000B" + s, "&" + s);
				text = text.Replace("&\uf000B" + s, "&" + s);
			}
		}

		public string RestoreEntities(string text)
		{
			if (text != null) {
				string s = text.Replace("&#\uf000B", "&#");
				s = s.Replace("&amp;#\uf000B", "&#");
				foreach (string e in documentEntityNames) {
					s = s.Replace("&amp;\uf000B" + e, "&" + e);
					s = s.Replace("&\uf000B" + e, "&" + e);
				}
				// Unlike the ref overload, the "&amp;" form is not restored for built-in entities
				// here.
				foreach (string e in builtInEntities) {
					s = s.Replace("&\uf000B" + e, "&" + e);
				}
				return s;
			}
			return (null);
		}

		bool TryParseCodePoint(ref string text, int start, int end, out long codePoint)
		{
			bool ok = false;
			string s;
			// start points just past the marker. With "x41;", the hex branch parses "41" as 65.
			// Without an 'x', the digits are parsed as decimal.
			if (text[start] == 'x') {
				s = text.Substring(start + 1, end - start - 1);
				if (Int64.TryParse(s, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out codePoint)) {
					ok = true;
				}
			} else {
				s = text.Substring(start, end - start);
				if (Int64.TryParse(s, out codePoint)) {
					ok = true;
				}
			}
			return (ok);
		}


		void CollectCodePoints(string text, List<long> foundCodePoints, List<bool> usedFlags)
		{
			int pos = -1;
			int end;
			int markerLength = "\uf0008".Length;
			long value = 0;
			do {
				pos = text.IndexOf("\uf0008", pos + 1);
				if (pos >= 0) {
					end = text.IndexOf(';', pos);
					if (end < 0) { break; }
					if (TryParseCodePoint(ref text, pos + markerLength, end, out value)) {
						try {
							int j = (int)value;
							// A code point is kept once, and only when UiHelper does not count it
							// as regular. Each kept value gets a false flag in the parallel list.
							if (!foundCodePoints.Contains(j) && !UiHelper.IsRegularCharacter(j)) {
								foundCodePoints.Add(j);
								usedFlags.Add(false);
							}
						} catch {
						}
					}
				}
			} while (pos >= 0);
			// 0xf0001 and 0xf0000 serve as tags for the markers LoadCodePoints puts in place of
			// "&apos;" and "&quot;".
			if (!foundCodePoints.Contains(0xf0001) && (text.IndexOf("\uf0001", 0) >= 0)) {
				foundCodePoints.Add(0xf0001);
				usedFlags.Add(false);
			}
			if (!foundCodePoints.Contains(0xf0000) && (text.IndexOf("\uf0000", 0) >= 0)) {
				foundCodePoints.Add(0xf0000);
				usedFlags.Add(false);
			}
		}

		public void LoadCodePoints(ref string xml)
		{
			string s;
			List<bool> b = new List<bool>();
			XmlReaderSettings s1 = new XmlReaderSettings();
			s1.DtdProcessing = DtdProcessing.Parse;
			s1.CheckCharacters = false;
			s1.XmlResolver = null;
		
			codePoints.Clear();
			characters.Clear();
			elementCount = 0;
			attributeCount = 0;
			textCount = 0;
			commentCount = 0;
			maxDepth = 0;
			
			xml = xml.Replace("&amp;#\uf000B", "\uf0008");
			// Protected named references, and the escapes for '&', '<' and '>', are removed so
			// they contribute no characters to either pass.
			foreach (string e in documentEntityNames) {
				xml = xml.Replace("&amp;\uf000B" + e, "");
			}
			xml = xml.Replace("&amp;", "");
			xml = xml.Replace("&lt;", "");
			xml = xml.Replace("&gt;", "");
			xml = xml.Replace("&quot;", "\uf0000");
			xml = xml.Replace("&apos;", "\uf0001");
			// The reader parses the DTD without a resolver and with character checks off. Any
			// exception simply ends the read and keeps the counts gathered so far.
			XmlReader ir = XmlReader.Create(new StringReader(xml), s1);
			{
				int d;
				try {
					while (ir.Read()) {
						d = ir.Depth;
						if (d > maxDepth) {
							maxDepth = d;
						}
						if (ir.NodeType == XmlNodeType.Element) {
							elementCount++;
							int k = ir.AttributeCount;
							attributeCount += k;
							if (k > 0) {
								ir.MoveToFirstAttribute();
								for (int i = 0; i < k; i++) {
									s = ir.GetAttribute(i);
									CollectCodePoints(s, codePoints, b);
									ir.MoveToNextAttribute();
								}
							}
						}
						if (ir.NodeType == XmlNodeType.Text) {
							textCount++;
							s = ir.Value;
							CollectCodePoints(s, codePoints, b);
						}
						if (ir.NodeType == XmlNodeType.Comment) {
							commentCount++;
						}
					}
				} catch {
				}
				ir.Close();
			}
		
			// characters is rebuilt to stay index-aligned with codePoints.
			foreach (long l1 in codePoints) {
				int int32CodePoint = (int)l1;
				try {
					characters.Add(Char.ConvertFromUtf32(int32CodePoint));
				} catch {
					characters.Add("");
				}
			}

			{
				StringBuilder sb = new StringBuilder(xml);
				{
					int markerPos;
					int endPos;
					int markerLength;
					long value;
					int pos;
					int total;
					XmlTextReader xtr;

					markerPos = -1;
					{
						markerLength = "\uf0008".Length;
						value = 0;
						do {
							markerPos = xml.IndexOf("\uf0008", markerPos + 1);
							if (markerPos >= 0) {
								endPos = xml.IndexOf(';', markerPos);
								if ((endPos >= 0) && TryParseCodePoint(ref xml, markerPos + markerLength, endPos, out value)) {
									for (pos = markerPos + markerLength; pos <= endPos; pos++) {
										sb[pos] = ';';
									}
								}
							}
						} while (markerPos >= 0);
					}

					// Once the markers are stripped, each numeric reference is left as a run of
					// semicolons. Quote characters remaining in the text are then only ones
					// written directly. The caller's xml ends up holding this stripped text.
					xml = sb.ToString();
					xml = xml.Replace("\uf0008", "");
					xml = xml.Replace("\uf0000", "");
					xml = xml.Replace("\uf0001", "");
					sb = null;

					total = codePoints.Count;

					xtr = new XmlTextReader(new StringReader(xml));
					xtr.XmlResolver = null;
					xtr.EntityHandling = EntityHandling.ExpandCharEntities;
					xtr.WhitespaceHandling = WhitespaceHandling.All;
					ir = XmlReader.Create(xtr, s1);
					{
						try {
							while (ir.Read()) {
								if (ir.NodeType == XmlNodeType.Element) {
									int k = ir.AttributeCount;
									if (k > 0) {
										ir.MoveToFirstAttribute();
										for (int i = 0; i < k; i++) {
											s = ir.GetAttribute(i);
											MarkUsedCharacters(s, b);
											ir.MoveToNextAttribute();
										}
									}
								}
								if (ir.NodeType == XmlNodeType.Text) {
									s = ir.Value;
									MarkUsedCharacters(s, b);
								}
							}
						} catch {
						}
						ir.Close();
						xtr.Close();
						xtr = null;
						ir = null;
						// A code point whose character was found directly in the second pass is
						// stored negated.
						for (int i = 0; i < total; i++) {
							if (b[i]) {
								codePoints[i] = -codePoints[i];
							}
						}
					}
				}
			}
			
		}

		/// <summary>
		/// Flags are set only from false to true. The quote and apostrophe tags are tested against
		/// the literal characters, and every other entry against its converted string.
		/// </summary>
		private void MarkUsedCharacters(string text, List<bool> usedFlags)
		{
			int ll = codePoints.Count;
			for (int i = 0; i < ll; i++) {
				if (usedFlags[i] == false) {
					if (codePoints[i] == 0xf0000) {
						if (text.IndexOf('\"') >= 0) {
							usedFlags[i] = true;
						}
					} else if (codePoints[i] == 0xf0001) {
						if (text.IndexOf('\'') >= 0) {
							usedFlags[i] = true;
						}
					} else if ((characters[i].Length > 0) && (text.IndexOf(characters[i], StringComparison.Ordinal) >= 0)) {
						usedFlags[i] = true;
					}
				}
			}
		}

	}

}

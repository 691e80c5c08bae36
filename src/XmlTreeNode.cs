/*
 * Represents each cell of a grid-style XML editor as a tree node with its own child list, grid
 * position and spans, and group membership. Each node also links to the DOM node it edits and to
 * the DOM node just before it. Navigation walks siblings, parents and groups by IndexInParent, so
 * every change to a Children list must renumber IndexInParent, as InsertChildAt, RemoveChildAt,
 * MoveChildren and RegroupChildren do. Line counts and widths of Name are derived on demand and
 * cached packed in one integer. WriteToXmlNode, UpdateXmlNode, CreateMissingXmlNodes and
 * InsertChildXmlNode push edits back into the DOM, creating missing DOM nodes and keeping the
 * whitespace nodes between siblings in step with the cached InnerValue and TrailingWhitespace.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml;
using System.Text;
using System;
using System.Drawing;

namespace XmlEditor {
	/// <summary>
	/// A node's position in its parent's list is kept separately in IndexInParent. PreviousSibling,
	/// NextSibling and the walks built on them trust that value and do not search the list.
	/// </summary>
	public class XmlTreeNode:ColumnKey {
		/// <summary>
		/// May be null: ChildCount then returns 0 and ChildrenOrEmpty returns a fresh empty list,
		/// while AddChild and InsertChild create the list on first use.
		/// </summary>
		public List<XmlTreeNode> Children;
		/// <summary>
		/// DOM node this cell writes to. Attribute cells and their value cells hold the owning
		/// element here rather than an XmlAttribute, and a node value shares its parent's node, so
		/// several tree nodes can point at one DOM node.
		/// </summary>
		private XmlNode xmlNode;
		/// <summary>
		/// DOM node directly before xmlNode; when it is a whitespace node, its text is the
		/// indentation that InnerValue reports.
		/// </summary>
		private XmlNode precedingXmlNode;
		private XmlNodeType nodeType;
		/// <summary>
		/// Grid cell of the node; row and column are -1 when the node has no cell, as after Reset
		/// or ResetChildPositions. The spans count cells beyond the first, so a span of 0 covers
		/// one row or column in GetGridViewWidth and GetSpanHeight.
		/// </summary>
		private int row, column, columnSpan, rowSpan;
		private string name, innerValue, trailingWhitespace;
		/// <summary>
		/// IsInGroup is decided by this id alone (&gt;= 0), not by group being set, so callers test
		/// Group for null as well; ClearChildValues sets it to -1.
		/// </summary>
		private int groupId;
		/// <summary>
		/// Plain flags; only the IsCollapsed and IsVisited setters do more than store the value.
		/// </summary>
		private bool isTextNode, isAttribute, isCollapsed, isModified, isMarked, isWhitespace, isPlaceholder, isNodeValue, isVisited, isCreated, isSourceChanged;
		/// <summary>
		/// Own source index; the public SourceIndex reads it only while sourceNode is null,
		/// otherwise it takes sourceNode's SourceIndex.
		/// </summary>
		private int sourceIndex;
		private XmlTreeNode sourceNode;
		/// <summary>
		/// Position of this node in Group.Members; -1 outside a group, and negative also for a
		/// marked group's first child, which IsFirstChildOfGroup tests.
		/// </summary>
		private int groupIndex;
		private XmlTreeNode parent;
		private NodeGroup group;
		/// <summary>
		/// Text layout that GetBounds reads to place group members on the lines of their header.
		/// </summary>
		private TextLayout layout;
		/// <summary>
		/// lineMetricsCache packs the line count into bits 0 to 14 and the widest line from bit 15
		/// up; a value &lt;= 0 means it must be recomputed, and the Name setter resets it to -1
		/// when the text changes. linePrefixWidth is the scan start FirstUnmarkedIndex resumes
		/// from.
		/// </summary>
		private int indexInParent, lineMetricsCache, linePrefixWidth;
		/// <summary>
		/// Node this one was copied from by the copy constructor; RemoveChildAt sets
		/// IsSourceChanged on it through MarkOriginalChanged.
		/// </summary>
		public XmlTreeNode Original;
		/// <summary>
		/// Puts every field into its empty state: -1 for indexes and positions, null for links,
		/// false for flags and an empty name. The default, template and DOM constructors start from
		/// this state before filling fields in.
		/// </summary>
		private void Reset() {
			Original = null; Children = null; xmlNode = null; precedingXmlNode = null; nodeType = XmlNodeType.None; row = -1; column = -1; sourceIndex = -1; sourceNode = null;
			groupIndex = -1; innerValue = null; trailingWhitespace = null; parent = null; group = null; layout = null; indexInParent = -1; lineMetricsCache = -1; name=""; columnSpan=0; rowSpan=0; IsTextNode=false; IsAttribute=false; groupId=-1; IsCollapsed=false; IsModified=false; IsMarked=false; IsNodeValue=false; IsWhitespace=false; IsPlaceholder=false; IsVisited=false; IsSourceChanged=false; IsCreated=false; linePrefixWidth=0;Index=0;
		}
		/// <summary>
		/// Copies only identity and flag fields: source links, group position and id, parent index,
		/// name, node type and display flags. Grid position, DOM links, parent, children and cached
		/// whitespace stay as Reset left them, and a null template leaves the node untouched.
		/// </summary>
		private void CopyFrom(XmlTreeNode source) {
			if ( source!=null ) {
				sourceIndex=source.sourceIndex; sourceNode=source.sourceNode; groupIndex=source.groupIndex; groupId=source.groupId; indexInParent=source.indexInParent; name=source.name;
				IsTextNode=source.IsTextNode; IsAttribute=source.IsAttribute; IsCollapsed=source.IsCollapsed; IsMarked=source.IsMarked; IsNodeValue=source.IsNodeValue; IsWhitespace=source.IsWhitespace; IsPlaceholder=source.IsPlaceholder;
				nodeType=source.nodeType;
			}
		}
		public XmlTreeNode() {
			Reset();
		}
		/// <summary>
		/// Shallow copy: DOM links, layout, group and grid data are shared with source. With
		/// copyChildren the new list holds the same child objects, whose Parent is left unchanged.
		/// Original points back at source and IsSourceChanged starts false.
		/// </summary>
		public XmlTreeNode( XmlTreeNode source,bool copyChildren ) {
			Original=source; parent=source.parent; xmlNode=source.xmlNode; precedingXmlNode=source.precedingXmlNode; nodeType=source.nodeType;
			Children=null; if ( copyChildren && source.Children!=null ) { Children=new List<XmlTreeNode>(source.Children); }
			row=source.row; column=source.column; ColumnSpan=source.ColumnSpan; rowSpan=source.rowSpan; name=source.name; trailingWhitespace=source.trailingWhitespace; innerValue=source.innerValue; IsTextNode=source.IsTextNode; IsAttribute=source.IsAttribute; groupId=source.groupId;
			IsCollapsed=source.IsCollapsed; IsModified=source.IsModified; IsMarked=source.IsMarked; IsWhitespace=source.IsWhitespace; IsPlaceholder=source.IsPlaceholder; IsNodeValue=source.IsNodeValue; IsVisited=source.IsVisited; linePrefixWidth=source.linePrefixWidth; IsCreated=source.IsCreated;
			sourceIndex=source.sourceIndex; sourceNode=source.sourceNode; groupIndex=source.groupIndex; group=source.group; layout=source.layout; indexInParent=source.indexInParent; lineMetricsCache=source.lineMetricsCache; IsSourceChanged=false; Index=0;
		}
		/// <summary>
		/// Builds a node from the template's identity and flags and attaches it under newParent. A
		/// position past the end of the parent's children appends the node and clamps
		/// IndexInParent; otherwise InsertChildAt places it and shifts the later siblings' indexes.
		/// Example: with 3 children, position 7 ends at index 3.
		/// </summary>
		public XmlTreeNode( XmlTreeNode template,XmlTreeNode newParent,int position,string nodeName ) {
			Reset(); CopyFrom(template);
			Parent=newParent; Name=nodeName; IndexInParent=position;
			if (newParent!=null) {
				if (newParent.ChildCount<position) { IndexInParent=newParent.ChildCount; newParent.AddChild(this); }
				else { newParent.InsertChildAt(position,this,false); }
			}
		}
		/// <summary>
		/// Wraps a DOM node read from a document. A text node's name is its text with entities
		/// restored by protector, a document type is named "#doctype", and anything else takes the
		/// DOM name. Whitespace nodes and a null node keep the empty name and flags from Reset. The
		/// node is not attached to any parent here.
		/// </summary>
		public XmlTreeNode( int position, XmlNode node, XmlNode precedingNode, XmlEntityProtector protector ) {
			Reset(); xmlNode=node; precedingXmlNode=precedingNode; IndexInParent=position;
			if (node!=null && !UiHelper.IsWhitespaceNode(node) ) {
				XmlNodeType xmlntType=node.NodeType;
				switch(xmlntType) {
				case XmlNodeType.Text:
					Name=protector.RestoreEntities(node.InnerText); IsTextNode=true;
					break;
				case XmlNodeType.DocumentType:
					Name="#doctype"; IsTextNode=false;
					break;
				default:
					Name=node.Name; IsTextNode=false;
					break;
				}
			}
		}
		/// <summary>
		/// Clears the child list and drops all references to other tree nodes and DOM nodes; the
		/// finalizer calls it.
		/// </summary>
		private void Release() {
			if ( Children!=null ) { Children.Clear(); } Children=null;
			parent=null; layout=null; group=null;
			sourceNode=null; xmlNode=null; precedingXmlNode=null;
			Original=null;
		}
		~XmlTreeNode() { Release(); }
		/// <summary>
		/// Index of the first child that is a text node or a text marker, or -1. With more than 10
		/// children the last two are tried first and then the rest from the start, so a match at
		/// the end wins: with 12 children and text at 3 and 11, the result is 11.
		/// </summary>
		public int FirstSiblingMatchIndex { get { int count=ChildCount; if ( count>10 ) {
				for ( int i=count-2; i<count; i++ ) {
					XmlTreeNode child=Children[i];
					if ( child.IsTextNode || child.IsTextMarker ) {
						return i; }
				}
				count-=2;
			}
			for ( int i=0; i<count; i++ ) {
				XmlTreeNode child=Children[i];
				if ( child.IsTextNode || child.IsTextMarker ) {
					return i; }
			}
			return -1; } }
		/// <summary>
		/// Reads the parent's list at IndexInParent-1, so the result is right only while
		/// IndexInParent matches the node's real slot.
		/// </summary>
		public XmlTreeNode PreviousSibling { get { XmlTreeNode sibling = null;
			if (parent!=null && IndexInParent>0) { sibling=parent.Children[IndexInParent-1]; }
			return sibling; } }
		public XmlTreeNode NextSibling { get { XmlTreeNode sibling = null;
			if (parent!=null && IndexInParent+1<parent.ChildCount) { sibling=parent.Children[IndexInParent+1]; }
			return sibling; } }
		/// <summary>
		/// Next node after this one outside its subtree that is neither attribute nor text, found
		/// by repeated NextInTree steps; null at the end of the tree.
		/// </summary>
		public XmlTreeNode NextSiblingNode { get { XmlTreeNode node = this;
			do { node=node.NextInTree; }
			while ( node!=null && (node.IsAttribute|node.IsTextNode) );
			return node; } }
		/// <summary>
		/// Climbs by PreviousOrParent, skipping attributes, text and nodes whose content is
		/// whitespace only by IsWhitespaceOnly, which includes nodes with no children.
		/// </summary>
		public XmlTreeNode PreviousNonEmptyElement { get { XmlTreeNode node = this;
			do { node=node.PreviousOrParent; }
			while ( node!=null && (node.IsAttribute|node.IsTextNode|node.IsWhitespaceOnly) );
			return node; } }
		/// <summary>
		/// Like PreviousNonEmptyElement but accepts whitespace-only nodes; InsertChildXmlNode reads
		/// indentation from the result.
		/// </summary>
		public XmlTreeNode PreviousElement { get { XmlTreeNode node = this;
			do { node=node.PreviousOrParent; }
			while ( node!=null && (node.IsAttribute|node.IsTextNode) );
			return node; } }
		/// <summary>
		/// Next sibling, or else the next sibling of the nearest ancestor that has one; children
		/// are not entered, and null means the walk passed the root.
		/// </summary>
		public XmlTreeNode NextInTree { get { XmlTreeNode node = this; XmlTreeNode next = null;
			do { next=node.NextSibling; if (next==null) { node=node.Parent; } }
			while ( node!=null && next==null );
			return next; } }
		/// <summary>
		/// Pre-order successor: the first child when there is one, otherwise NextInTree.
		/// </summary>
		public XmlTreeNode NextInDocumentOrder { get {
			if ( ChildCount>0 ) { return Children[0]; }
			return NextInTree; } }
		/// <summary>
		/// Mirror of NextInTree: the previous sibling of this node or of the nearest ancestor that
		/// has one.
		/// </summary>
		public XmlTreeNode PreviousInTree { get { XmlTreeNode node = this; XmlTreeNode previous = null;
			do { previous=node.PreviousSibling; if (previous==null) { node=node.Parent; } }
			while ( node!=null && previous==null );
			return previous; } }
		/// <summary>
		/// Pre-order predecessor: the parent for a first child, otherwise the previous sibling's
		/// deepest last descendant, reached by following last children down.
		/// </summary>
		public XmlTreeNode PreviousNode { get {
			if ( PreviousSibling==null ) { return Parent; }
			XmlTreeNode node=PreviousInTree; int count;
			while ( node!=null && (count=node.ChildCount)>0 ) { node=node.Children[count-1]; }
			return node; } }
		/// <summary>
		/// Previous sibling, else the parent. The loop body runs once, because the parent fills
		/// previous, and null comes back only for a root.
		/// </summary>
		public XmlTreeNode PreviousOrParent { get { XmlTreeNode node = this; XmlTreeNode previous = null;
			do { previous=node.PreviousSibling;
				if ( previous==null ) { node=node.Parent; previous=node; } }
			while ( node!=null && previous==null );
			return previous; } }
		/// <summary>
		/// Steps to the next member of the node's group, but only for a text marker in a one-column
		/// group that is not the last member; anything else returns fallback.
		/// </summary>
		public XmlTreeNode NextInGroupOr( XmlTreeNode fallback ) {
			if ( IsInGroup && IsTextMarker && Group.ColumnCount == 1 && GroupIndex+1<Group.Count ) { return Group.Members[GroupIndex+1]; }
			return fallback; }
		public XmlTreeNode PreviousInGroupOr( XmlTreeNode fallback ) {
			if ( IsInGroup && IsTextMarker && Group.ColumnCount == 1 && GroupIndex>0 ) { return Group.Members[GroupIndex-1]; }
			return fallback; }
		/// <summary>
		/// The empty list returned for a null Children is new on each call and not stored, so
		/// adding to it changes nothing.
		/// </summary>
		public List<XmlTreeNode> ChildrenOrEmpty { get {
			if ( Children!=null ) { return Children; } return new List<XmlTreeNode>(); } }
		public int ChildCount { get { if ( Children==null ) { return 0; } return Children.Count; } }
		public int AttributeCount { get { if ( Children==null ) { return 0; }
			int count=0;
			foreach ( XmlTreeNode child in Children ) {
				if ( child.IsAttribute ) { count++; } }
			return count; } }
		/// <summary>
		/// Follows the SourceNode chain to its end, so a wrapper made by RegroupChildren or
		/// CreateChildNode reports the index of the node it was built from.
		/// </summary>
		public int SourceIndex { get {
			if ( sourceNode==null ) { return sourceIndex; } return sourceNode.SourceIndex; } }
		public XmlTreeNode SourceNode { get { return sourceNode; } set { sourceNode=value; } }
		public int OwnSourceIndex { get { return sourceIndex; } set { sourceIndex=value; } }
		public int GroupIndex { get { return groupIndex; } set { groupIndex=value; } }
		/// <summary>
		/// True for a non-text node with no source index, including one whose SourceNode reports a
		/// negative index.
		/// </summary>
		public bool IsEmptyTextRun { get { return !IsTextNode && SourceIndex < 0; } }
		public int GroupId { get { return groupId; } set { groupId=value; } }
		public int Row { get { return row; } set { row=value; } }
		public int Column { get { return column; } set { column=value; } }
		public int ColumnSpan { get { return columnSpan; } set { columnSpan=value; } }
		public int RowSpan { get { return rowSpan; } set { rowSpan=value; } }
		public string Name {
			get { return name; }
			// The cached line metrics are discarded only when the text really changes.
			set { if ( name!=value ) { lineMetricsCache=-1; } name=value; } }
		/// <summary>
		/// Read lazily: the first time, if the DOM sibling after xmlNode is a whitespace node, its
		/// value is cached. Null reads as an empty string. Setting "" stores a value, so the DOM is
		/// not consulted again, while setting null lets the next read look again.
		/// </summary>
		public string TrailingWhitespace { get { if ( trailingWhitespace==null && xmlNode!=null ) {
				XmlNode next=xmlNode.NextSibling;
				if ( UiHelper.IsWhitespaceNode(next) ) { trailingWhitespace=next.Value; } }
			if ( trailingWhitespace==null ) { return ""; } return trailingWhitespace; }
			set { trailingWhitespace=value; } }
		/// <summary>
		/// Whitespace before the node, cached from precedingXmlNode when that is a whitespace node
		/// and xmlNode is set; otherwise it reads as empty and later reads look again.
		/// </summary>
		public string InnerValue { get { if ( innerValue==null && xmlNode!=null && UiHelper.IsWhitespaceNode(precedingXmlNode) ) {
				innerValue=precedingXmlNode.Value; }
			if ( innerValue==null ) { return ""; } return innerValue; }
			set { innerValue=value; } }
		public XmlTreeNode Parent { get { return parent; } set { parent=value; } }
		public XmlNode XmlNode { get { return xmlNode; } set { xmlNode=value; } }
		/// <summary>
		/// A new preceding node refreshes innerValue only when a value was already cached: a
		/// whitespace node supplies its text, any other node clears the cache, and a null node
		/// keeps the old value.
		/// </summary>
		public XmlNode PrecedingXmlNode { get { return precedingXmlNode; } set { precedingXmlNode=value;
			if ( innerValue!=null && precedingXmlNode!=null ) {
				if ( UiHelper.IsWhitespaceNode(precedingXmlNode) ) { innerValue=precedingXmlNode.Value; }
				else { innerValue = null; } } } }
		public XmlNodeType NodeType { get { return nodeType; } set { nodeType=value; } }
		public NodeGroup Group { get { return group; } set { group=value; } }
		public TextLayout LayoutSource { get { return layout; } set { layout=value; } }
		public int IndexInParent { get { return indexInParent; } set { indexInParent=value; } }
		/// <summary>
		/// Checks in order: non-text returns 1, marked whitespace text 2, empty text 3, any other
		/// text 4.
		/// </summary>
		public int DisplayKind{ get{
			if ( !IsTextValue ) { return 1; }
			if ( (IsWhitespace && IsMarked) ) { return 2; }
			if ( Name.Length==0 ) { return 3; }
			return 4;
		}}
		/// <summary>
		/// Counts the lines of Name up to UiHelper.MaxCellLines and measures the widest line,
		/// capped at MaxCellLineLength, then stores both in lineMetricsCache. A CR followed by LF
		/// counts once, at the LF, and a lone CR counts as a break except as the last character.
		/// Widths after the first line include the preceding break, because lineStart stays on it.
		/// </summary>
		public int LineCount { get {
			if ( lineMetricsCache<=0 ) {
				int lines = 1;
				int iMaxLines = UiHelper.MaxCellLines;
				int iMaxLength = UiHelper.MaxCellLineLength;
				int maxWidth = -1;
				int lineStart=0;
				int len=name.Length;
				for ( int pos=0; pos<len; pos++ ) {
					char c = name[pos];
					if ( c=='\r' ) {
						if ( (pos+1)<len ) {
							if ( name[pos+1]!='\n' ) { c='\n'; } } }
					if ( c=='\n' ) {
						int lineLen=(pos-lineStart); lineStart=pos;
						if ( lineLen > maxWidth ) { maxWidth=lineLen; }
						lines++;
						// At the cap the last line is not measured: lineStart -1 skips the tail
						// check below.
						if ( lines>iMaxLines ) { lines=iMaxLines; lineStart=-1; break; }
					}
				}
				if ( maxWidth<0 ) { maxWidth=len; }
				// Measures the text after the last break. Example: "ab\ncde" gives 2 lines with
				// widths 2 and 4, so the cache holds 2 | (4 << 15).
				if ( lineStart>=0 && (len-lineStart) > maxWidth ) { maxWidth=len-lineStart; }
				if ( maxWidth>iMaxLength ) { maxWidth=iMaxLength; }
				lineMetricsCache= lines | (maxWidth << 15);
				return lines;
			}
			// The low 15 bits hold the line count.
			return lineMetricsCache & 0x0007fff;
		} }
		/// <summary>
		/// Reading LineCount refills the cache first when it is stale; the high bits hold the
		/// width.
		/// </summary>
		public int MaxLineWidth { get {
			if ( lineMetricsCache<=0 ) { int iLines = LineCount; }
			return lineMetricsCache >> 15;
		} }
		/// <summary>
		/// Text to show in a cell. When every line fits, text with MaxCellLines or more lines is
		/// cut before the LF at which the count reaches MaxCellLines, so a limit of 3 turns
		/// "a\nb\nc\nd" into "a\nb". A single overlong line is cut at MaxCellLineLength. Otherwise
		/// each overlong line is cut and followed by "...", stopping after MaxCellLines lines.
		/// </summary>
		public string FormattedText { get {
			int iMaxLines = UiHelper.MaxCellLines;
			int iMaxLength = UiHelper.MaxCellLineLength;
			if ( MaxLineWidth < iMaxLength ) {
				if ( LineCount >= iMaxLines ) {
					int len=name.Length;
					int lines=1;
					for ( int pos=0; pos<len; pos++ ) {
						if ( name[pos]=='\n' ) {
							lines++;
							if ( lines>=iMaxLines ) { return name.Substring(0,pos); }
						}
					}
				}
				return name;
			}
			if ( LineCount==1 ) {
				int iPos=iMaxLength;
				// Moves the cut one place on when it would land on the low half of a surrogate
				// pair, keeping the pair whole.
				if ( iPos<name.Length && Char.IsLowSurrogate(name,iPos) ) { iPos++; }
				return name.Substring(0,iPos);
			}
			StringBuilder strbld=new StringBuilder();
			int z2=name.Length;
			int lineCt=1; int iLineStart=0;
			for ( int pos=0; pos<z2; pos++ ) {
				if ( name[pos]=='\n' ) {
					if ( (pos-iLineStart)>iMaxLength ) {
						int iPos=iMaxLength;
						if ( Char.IsLowSurrogate(name,pos) ) { iPos++; }
						strbld.Append(name.Substring(iLineStart,iPos));
						strbld.Append("...\n");
					} else {
						// A line that fits is copied together with its LF.
						strbld.Append(name.Substring(iLineStart,(pos-iLineStart) + 1));
					}
					iLineStart=(pos+1);
					lineCt++;
					if ( lineCt > iMaxLines ) { break; }
				}
			}
			// Text after the last LF is added only when the line limit was not reached.
			if ( lineCt <= iMaxLines && iLineStart < z2 ) {
				if ( (z2-iLineStart)>iMaxLength ) {
					int iPos=iMaxLength;
					if ( Char.IsLowSurrogate(name,iLineStart+iPos) ) { iPos++; }
					strbld.Append(name.Substring(iLineStart,iPos));
					strbld.Append("...");
				} else {
					strbld.Append(name.Substring(iLineStart));
				}
			}
			return strbld.ToString();
		} }
		public string GetTruncatedText( int maxLines, int maxWidth ) {
			bool truncated; return GetTruncatedText(maxLines,maxWidth,out truncated);
		}
		/// <summary>
		/// Like FormattedText but with caller limits, and both CR and LF count as breaks; truncated
		/// reports whether anything was dropped. When every line is narrower than maxWidth, only
		/// the line count is cut: the text ends before the break at which the count reaches
		/// maxLines.
		/// </summary>
		public string GetTruncatedText( int maxLines, int maxWidth, out bool truncated ) {
			truncated=false;
			if ( MaxLineWidth < maxWidth ) {
				if ( LineCount > maxLines ) {
					int len=name.Length;
					int lines=1;
					for ( int pos=0; pos<len; pos++ ) {
						char c=name[pos];
						if ( (c=='\n') || (c=='\r') ) {
							lines++;
							if ( lines>=maxLines ) { truncated=true; return name.Substring(0,pos); }
							if ( c=='\r' ) {
								if ( (pos+1)<len ) {
									if ( name[pos+1]=='\n' ) { pos++; } } } }
					}
				}
				return name;
			}
			// Wide text is copied as ranges: splits holds pairs of start and end indexes, both
			// inclusive, joined at the end. A run of non-space characters reaching more than
			// maxWidth past the last blank or break closes a range there. The characters up to the
			// next whitespace are dropped, and that whitespace opens the next range.
			List<int> splits=new List<int>(); StringBuilder strbld=new StringBuilder();
			int z2=name.Length;
			int lineCt=1; bool bStrSpaces=false;
			bool bSplitNext=false;
			int iStrSpaceStart=0; int iStrSpaceEnd=0;
			splits.Add(0);
			for ( int pos=0; pos<z2; pos++ ) {
				char c=name[pos];
				if ( bSplitNext ) {
					if ( (c==' ') || (c=='\t') || (c=='\r') || (c=='\n') ) {
						splits.Add(pos); bSplitNext=false;
					} else { continue; }
				}
				// Tracks the current run of spaces and tabs; iStrSpaceEnd ends on its last
				// character.
				if ( (c==' ') || (c=='\t') ) {
					if ( !bStrSpaces ) { bStrSpaces=true; iStrSpaceStart=pos; }
					iStrSpaceEnd=pos;
				} else {
					if ( bStrSpaces ) {
						// A run of blanks wider than maxWidth counts as a wrapped line; past
						// maxLines the range closes and the scan stops.
						if ( (pos-iStrSpaceStart) > maxWidth ) {
							lineCt++;
							if ( lineCt>maxLines ) { splits.Add(pos); truncated=true; break; }
							bStrSpaces=false;
							iStrSpaceStart=iStrSpaceEnd+1;
						}
					}
					if ( (pos-iStrSpaceEnd) > maxWidth ) { splits.Add(pos); bSplitNext=true; }
					// In CR LF only the LF counts the line.
					if ( c=='\r' ) {
						if ( (pos+1)<z2 ) { if ( name[pos+1]=='\n' ) { continue; } }
					}
					if ( (c=='\r') || (c=='\n') ) {
						lineCt++; bStrSpaces=false; iStrSpaceEnd=pos;
						// Past the line limit the range ends before the break, stepping back over
						// the LF and any CR before it.
						if ( lineCt>maxLines ) {
							if ( c=='\n' ) { pos--; }
							if ( (pos>=0) && name[pos]=='\r' ) { pos--; }
							splits.Add(pos); truncated=true; break; }
					}
				}
			}
			// A range left open runs to the last character.
			if ( ( splits.Count % 2 ) != 0 ) { splits.Add(z2-1); }
			for ( int pos=0; pos<splits.Count; pos+=2 ) {
				// Each range is copied with both ends included.
				strbld.Append(name.Substring(splits[pos],(splits[pos+1]-splits[pos])+1));
			}
			return strbld.ToString();
		}
		public bool IsTextNode { get { return isTextNode; } set { isTextNode=value; } }
		public bool IsMultilineText{ get { return (IsTextNode && LineCount>1); } }
		public bool IsAttribute { get { return isAttribute; } set { isAttribute=value; } }
		public bool IsMarked { get { return isMarked; } set { isMarked=value; } }
		public bool IsNodeValue { get { return isNodeValue; } set { isNodeValue=value; } }
		public bool IsModified { get { return isModified; } set { isModified=value; } }
		public bool IsWhitespace { get { return isWhitespace; } set { isWhitespace=value; } }
		public bool IsPlaceholder { get { return isPlaceholder; } set { isPlaceholder=value; } }
		/// <summary>
		/// Collapsing clears the grid cell of every descendant through ResetChildPositions;
		/// expanding leaves them at -1.
		/// </summary>
		public bool IsCollapsed { get { return isCollapsed; } set { isCollapsed=value;
			if ( value ) { ResetChildPositions(); } } }
		public bool IsCreated { get { return isCreated; } set { isCreated=value; } }
		public bool IsSourceChanged { get { return isSourceChanged; } set { isSourceChanged=value; } }
		/// <summary>
		/// Clearing the flag also resets linePrefixWidth, the scan start of FirstUnmarkedIndex.
		/// </summary>
		public bool IsVisited { get { return isVisited; } set { isVisited=value;
			if ( !isVisited ) { linePrefixWidth=0; } } }
		public bool IsSpecialNode { get { return UiHelper.IsNamespaceDeclaration(Name,XmlNode); } }
		/// <summary>
		/// True when no node on the parent chain is collapsed. A parentless first child of a group,
		/// or a later group member with bChecked set, starts from its header's first child. The
		/// first collapsed ancestor makes it false, unless it is that child's direct parent, which
		/// still passes when it has a cell, its own parent is expanded and that parent passes this
		/// test.
		/// </summary>
		public bool IsLastInDocument { get {
			bool bChecked=false;
			XmlTreeNode node=this;
			if ( node.Parent==null ) {
				if ( node.IsFirstChildOfGroup ) {
					NodeGroup lInline=node.Group;
					if ( lInline!=null && lInline.Header!=null && lInline.Header.ChildCount>0 ) { node=lInline.Header.Children[0]; }
				}
			} else if ( node.IsLaterInGroup ) {
				NodeGroup lInline=node.Group;
				if ( lInline!=null && lInline.Header!=null && lInline.Header.ChildCount>0 ) {
					node=lInline.Header.Children[0];
					bChecked=true;
				}
			}
			while ( node.Parent!=null ) {
				node=node.Parent;
				if ( node.IsCollapsed ) {
					if ( bChecked && node.Parent!=null && node.Row>=0 && node.Column>=0 && !node.Parent.IsCollapsed && node.Parent.IsLastInDocument ) { return true; }
					return false;
				}
				bChecked=false;
			}
			return true; } }
		/// <summary>
		/// Expands every collapsed node from this one up to the root; a collapsed group member
		/// expands all members of its group. Returns the topmost node it expanded (the header for a
		/// group), or null when nothing was collapsed. A parentless group first child starts at its
		/// header.
		/// </summary>
		public XmlTreeNode ExpandAncestors() { XmlTreeNode eLast=null;
			XmlTreeNode node=this;
			if ( node.Parent==null ) {
				if ( node.IsFirstChildOfGroup ) {
					NodeGroup lInline=node.Group;
					if ( lInline!=null ) { node=lInline.Header; } } }
			do {
				if ( node.IsCollapsed ) {
					if ( node.IsInGroup ) {
						foreach ( XmlTreeNode eSub in node.Group.Members ) { eSub.IsCollapsed=false; }
						eLast=node.Group.Header;
					} else {
						node.IsCollapsed=false;
						eLast=node;
					}
				}
				node=node.Parent;
			} while ( node!=null );
			return eLast; }
		/// <summary>
		/// True only for exactly one child that is text and a node value; the ChildCount test is
		/// needed because HasOnlyTextChild is also true with no children.
		/// </summary>
		public bool HasTextContent { get { if ( HasOnlyTextChild && ChildCount>0 && Children[0].IsNodeValue ) { return true; } return false; } }
		/// <summary>
		/// Looks at whether the parent is a root whose DOM node has no owner document, which in
		/// System.Xml is the XmlDocument itself. Under such a parent the result is false only for a
		/// single text child that is no node value while the parent is not named "#document". Every
		/// other case there is true; without a parent it is false.
		/// </summary>
		public bool IsInDetachedRoot { get { if ( Parent!=null ) {
				if ( Parent.Parent==null && Parent.XmlNode!=null && Parent.XmlNode.OwnerDocument==null ) {
					if ( HasOnlyTextChild ) {
						if ( ChildCount==1 ) {
							if ( Children[0].IsNodeValue || Parent.Name=="#document" ) { return true; }
							return false; }
						return true; } return true; } } return false; } }
		/// <summary>
		/// A text marker is a marked non-text wrapper named "&lt;Text&gt;" whose first child holds
		/// the text; many methods unwrap it through Children[0].
		/// </summary>
		public bool IsTextMarker { get { return ( IsMarked && Name=="<Text>" && !IsTextNode ); } }
		/// <summary>
		/// A marked node with a source index and a group but no position in Group.Members.
		/// </summary>
		public bool IsFirstChildOfGroup { get { return ( SourceIndex>=0 && IsMarked && Group!=null && GroupIndex<0 ); } }
		public bool IsMarkedSourceRoot { get { return ( SourceIndex>=0 && IsMarked && GroupIndex<0 ); } }
		public bool IsInGroup { get { return groupId>=0; } }
		public bool IsLaterInGroup { get { return ( IsInGroup && GroupIndex>0 ); } }
		/// <summary>
		/// True when there are no children, as well as for a single text child.
		/// </summary>
		public bool HasOnlyTextChild { get { if ( ChildCount>0 ) { if ( ChildCount > 1 || !Children[0].IsTextNode ) { return false; } } return true; } }
		/// <summary>
		/// Like HasOnlyTextChild, but also accepts a single text marker.
		/// </summary>
		public bool HasSingleTextLikeChild { get { if ( ChildCount>0 ) { if ( ChildCount > 1 ) { return false; }
		if ( !Children[0].IsTextNode && !Children[0].IsTextMarker ) { return false; } } return true; } }
		public bool IsTextValue { get { return IsTextNode; } }
		/// <summary>
		/// Recursive: true when there are no attributes, every text child is empty and flagged
		/// whitespace, and every other child is whitespace-only and flagged whitespace. A null
		/// child list counts as whitespace only.
		/// </summary>
		public bool IsWhitespaceOnly { get { if ( Children==null ) { return true; } foreach ( XmlTreeNode child in Children ) {
				if ( child.IsAttribute ) { return false; }
				else if ( child.IsTextNode ) {
					if ( child.Name.Length > 0 ) { return false; }
					if ( child.IsWhitespace ) { continue; } else { return false; } }
				else if ( !child.IsWhitespaceOnly ) { return false; }
				else if ( !child.IsWhitespace ) { return false; } } return true; } }
		/// <summary>
		/// Maps this node's DOM node from sourceParent's children to the child at the same position
		/// under targetParent, walking both sibling lists in step. lastSourceNode and
		/// lastTargetNode carry the previous match, so calls for siblings in order continue from
		/// there. A miss after that point rescans from the first child up to the remembered one.
		/// previousTargetNode gets the target child before the match, or null on a miss.
		/// </summary>
		public XmlNode FindCorrespondingNode( XmlNode sourceParent, XmlNode targetParent,
		                            ref XmlNode lastSourceNode, ref XmlNode lastTargetNode, out XmlNode previousTargetNode ) {
			previousTargetNode=null;
			if ( targetParent==null ) { return null; }
			XmlNode xmlnMenuNode = targetParent.FirstChild;
			XmlNode xmlnLastXmlNode = sourceParent.FirstChild;
			if ( lastSourceNode!=null && lastTargetNode!=null ) { xmlnMenuNode=lastTargetNode; xmlnLastXmlNode=lastSourceNode; }
			// Example: sources A, B, C map to A', B', C'. After B matched, the pair holds B and
			// B'; the call for C compares B, moves both lists one on, returns C' and sets
			// previousTargetNode to B'.
			while ( xmlnLastXmlNode!=null ) {
				if ( xmlnLastXmlNode == xmlNode ) {
					lastSourceNode = xmlNode; lastTargetNode=xmlnMenuNode;
					return xmlnMenuNode; }
				previousTargetNode=xmlnMenuNode; xmlnMenuNode = xmlnMenuNode.NextSibling;
				xmlnLastXmlNode = xmlnLastXmlNode.NextSibling;
			}
			if ( lastSourceNode!=null ) {
				previousTargetNode=null;
				xmlnMenuNode = targetParent.FirstChild;
				xmlnLastXmlNode = sourceParent.FirstChild;
				while ( xmlnLastXmlNode!=null && xmlnLastXmlNode!=lastSourceNode ) {
					if ( xmlnLastXmlNode==xmlNode ) {
						lastSourceNode=xmlNode; lastTargetNode=xmlnMenuNode;
						return xmlnMenuNode; }
					previousTargetNode=xmlnMenuNode; xmlnMenuNode=xmlnMenuNode.NextSibling;
					xmlnLastXmlNode=xmlnLastXmlNode.NextSibling;
				}
			}
			previousTargetNode=null;
			return null;
		}
		/// <summary>
		/// Depth-first search by reference, this node first; a null argument finds the first node
		/// with no DOM node.
		/// </summary>
		public XmlTreeNode FindByXmlNode( XmlNode node ) {
			XmlTreeNode eFound=null;
			if ( xmlNode==node ) { return this; }
			foreach ( XmlTreeNode child in ChildrenOrEmpty ) {
				eFound=child.FindByXmlNode(node);
				if ( eFound!=null ) { break; }
			}
			return eFound;
		}
		/// <summary>
		/// Finds the node whose DOM element holds the given attribute object, this node first;
		/// subtrees below a node without a DOM node are not searched.
		/// </summary>
		public XmlTreeNode FindAttributeOwner( XmlAttribute attribute ) {
			XmlTreeNode eFound=null;
			XmlNode xmlnNode=xmlNode;
			if ( xmlnNode!=null ) {
				if ( XmlNode.Attributes!=null ) {
					foreach ( XmlAttribute xmlaAttr in xmlnNode.Attributes ) {
						if ( xmlaAttr==attribute ) { eFound=this; break; }
					}
				}
				if ( eFound==null ) {
					foreach ( XmlTreeNode child in ChildrenOrEmpty ) {
						eFound=child.FindAttributeOwner(attribute);
						if ( eFound!=null ) { break; }
					}
				}
			}
			return eFound;
		}
		/// <summary>
		/// Copies this subtree onto newXmlNode, a DOM subtree laid out like XmlNode's, giving each
		/// copy's Original the node it was copied from.
		/// </summary>
		public XmlTreeNode AppendNodeCopy( XmlNode newXmlNode ) {
			XmlTreeNode xd = CopyTree(newXmlNode,false);
			xd.XmlNode=newXmlNode;
			xd.PrecedingXmlNode=null;
			return xd;
		}
		/// <summary>
		/// Same as AppendNodeCopy, but each copy's Original is the Original of the copied node
		/// rather than that node itself.
		/// </summary>
		public XmlTreeNode AppendNodeCopyWithText( XmlNode newXmlNode ) {
			XmlTreeNode xd = CopyTree(newXmlNode,true);
			xd.XmlNode=newXmlNode;
			xd.PrecedingXmlNode=null;
			return xd;
		}
		/// <summary>
		/// Recursive worker: copies this node without children, then each child, bound to the
		/// matching DOM child under newXmlNode found by FindCorrespondingNode with a cursor shared
		/// across siblings. Children that use this node's own DOM node, such as attribute cells,
		/// get newXmlNode and the copy's preceding node.
		/// </summary>
		private XmlTreeNode CopyTree( XmlNode newXmlNode, bool keepOriginal ) {
			XmlTreeNode xdCopy;
			XmlTreeNode tagDoc=new XmlTreeNode(this,false);
			if ( keepOriginal ) { tagDoc.Original=Original; }
			XmlNode xmlnLastNode=null; XmlNode xmlnLastMenuNode=null;
			if ( Children != null ) {
				bool bSkipChangeTags=false;
				int iSkipCt=0;
				// When this node is grouped but its Original is not, text markers are replaced by
				// their first child unless that child is whitespace, and non-text whitespace
				// children are left out.
				if ( Original!=null && !Original.IsInGroup ) {
					if ( IsInGroup ) { bSkipChangeTags=true; } }
				foreach ( XmlTreeNode xd in Children ) {
					XmlTreeNode xdTarget=xd;
					if ( bSkipChangeTags ) {
						if ( xd.IsTextMarker ) {
							// Always pull the child out of the wrapper element.
							if ( (xd.ChildCount>0) && !xd.ChildrenOrEmpty[0].IsWhitespace ) { xdTarget=xd.ChildrenOrEmpty[0]; }
						}
					}
					XmlNode xmlnChildClippedNode=null; XmlNode xmlnMenuNode=null;
					if ( (xmlNode!=null) && (xdTarget.xmlNode!=null) ) {
						if ( xdTarget.xmlNode == xmlNode ) { xmlnChildClippedNode=newXmlNode; xmlnMenuNode=tagDoc.precedingXmlNode; }
						else { xmlnChildClippedNode = xdTarget.FindCorrespondingNode(xmlNode,newXmlNode,
						                                                   ref xmlnLastNode,
						                                                   ref xmlnLastMenuNode,
						                                                   out xmlnMenuNode);
						}
					}
					// Each left-out child lowers the index of later copies. Example: children at
					// 0, 1, 2 with 1 left out give copies at 0 and 1.
					if ( (bSkipChangeTags) && !xdTarget.IsTextNode && xdTarget.IsWhitespace ) {
						iSkipCt++;
					} else {
						xdCopy = xdTarget.CopyTree(xmlnChildClippedNode,keepOriginal);
						xdCopy.Parent=tagDoc; xdCopy.xmlNode=xmlnChildClippedNode; xdCopy.precedingXmlNode=xmlnMenuNode;
						// The index comes from the child in the list, even when its unwrapped
						// child was the one copied.
						xdCopy.IndexInParent=xd.IndexInParent; if ( bSkipChangeTags ) { xdCopy.IndexInParent-=iSkipCt; } tagDoc.AddChild(xdCopy);
					}
				}
			}
			return tagDoc;
		}
		/// <summary>
		/// Rebinds this subtree to newXmlNode, a DOM subtree laid out like XmlNode's. Children are
		/// rebound first, each to the DOM child at the same position, with a cursor shared across
		/// siblings. Children sharing this node's DOM node get newXmlNode and newPrecedingNode;
		/// children with no match get null.
		/// </summary>
		public void UpdateNodeText( XmlNode newXmlNode, XmlNode newPrecedingNode ) {
			XmlNode xmlnLastHTMLNode; XmlNode xmlnLastDisplayNode;
			XmlNode xmlnLastMenuNode=null; XmlNode xmlnLastDisplayMenuNode=null;
			if ( Children != null ) {
				foreach ( XmlTreeNode xd in Children ) {
					xmlnLastHTMLNode=null; xmlnLastDisplayNode=null;
					if ( (XmlNode!=null) && (xd.XmlNode!=null) ) {
						if ( xd.XmlNode == XmlNode ) { xmlnLastHTMLNode=newXmlNode; xmlnLastDisplayNode=newPrecedingNode; }
						else {
							xmlnLastHTMLNode = xd.FindCorrespondingNode(XmlNode,newXmlNode,
							                                  ref xmlnLastMenuNode,
							                                  ref xmlnLastDisplayMenuNode,
							                                  out xmlnLastDisplayNode);
						}
					}
					xd.UpdateNodeText(xmlnLastHTMLNode,xmlnLastDisplayNode);
				}
			}
			// Set last, because the children's lookups above compare against the old XmlNode; the
			// PrecedingXmlNode setter also refreshes cached indentation.
			XmlNode=newXmlNode; PrecedingXmlNode=newPrecedingNode;
		}
		/// <summary>
		/// Sets the preceding node here and down through attribute children that have a DOM node or
		/// are not whitespace; other children are not touched.
		/// </summary>
		public void SetNodeRecursiveFlag( XmlNode newPrecedingNode ) {
			PrecedingXmlNode=newPrecedingNode;
			foreach ( XmlTreeNode xd in ChildrenOrEmpty ) {
				if ( xd.IsAttribute ) {
					if ( (xd.XmlNode!=null) || (!xd.IsWhitespace) ) {
						xd.SetNodeRecursiveFlag(newPrecedingNode); } }
			}
		}
		/// <summary>
		/// Same walk as SetNodeRecursiveFlag, but sets XmlNode.
		/// </summary>
		public void SetNodeRecursive( XmlNode newXmlNode ) {
			XmlNode=newXmlNode;
			foreach ( XmlTreeNode xd in ChildrenOrEmpty ) {
				if ( xd.IsAttribute ) {
					if ( (xd.XmlNode!=null) || (!xd.IsWhitespace) ) {
						xd.SetNodeRecursive(newXmlNode); } }
			}
		}

		/// <summary>
		/// Same kind means equal attribute flag, text flag and name; NodeType is not compared.
		/// </summary>
		public bool IsSameKind( XmlTreeNode other) {
			if ( other==null ) { return false; }
			if ( IsAttribute==other.IsAttribute && IsTextNode==other.IsTextNode && Name==other.Name ) {
				return true; }
			return false;
		}
		/// <summary>
		/// True when an enabled neighbour (previous, next or both) matches in text flag, attribute
		/// flag, NodeType and name.
		/// </summary>
		public bool MatchesNeighbor( bool checkPrevious, bool checkNext ) {
			XmlTreeNode[] poss = new XmlTreeNode[2] { PreviousSibling, NextSibling };
			bool[] boolvar = new bool[2] { checkPrevious, checkNext };
			for ( int z=0; z<2; z++ ) { XmlTreeNode lPos=poss[z];
				if ( poss[z]!=null && boolvar[z] && IsTextNode==lPos.IsTextNode && IsAttribute==lPos.IsAttribute && NodeType==lPos.NodeType && Name==lPos.Name ) { return true; } }
			return false;
		}
		/// <summary>
		/// False in four cases: a marked node with a source index whose NodeType is not Element,
		/// Text, Attribute or None; a non-text node whose DOM node is not an element, text or
		/// attribute; a text node over an XML declaration; and a text marker with a source index. A
		/// text node over a comment stays editable.
		/// </summary>
		public bool IsEditable() { XmlNodeType xmlntnt;
			if ( IsMarked && SourceIndex>=0 ) {
				xmlntnt=NodeType;
				if ( (xmlntnt!=XmlNodeType.Element) && (xmlntnt!=XmlNodeType.Text) && (xmlntnt!=XmlNodeType.Attribute) && (xmlntnt!=XmlNodeType.None) ) { return false; }
			}
			XmlNode xmlnNode=XmlNode;
			if ( xmlnNode!=null ) {
				xmlntnt=xmlnNode.NodeType;
				if ( !IsTextNode && xmlntnt!=XmlNodeType.Element && xmlntnt!=XmlNodeType.Text && xmlntnt!=XmlNodeType.Attribute ) { return false; }
				if ( IsTextNode && xmlntnt==XmlNodeType.XmlDeclaration ) { return false; } }
			if ( SourceIndex >= 0 && IsTextMarker ) { return false; }
			return true;
		}
		/// <summary>
		/// Only the top-left cell counts; a position inside the spans returns false.
		/// </summary>
		public bool IsEditable( int atRow, int atColumn ) {
			if ( atRow != Row ) { return false; }
			if ( atColumn != Column ) { return false; }
			return IsEditable();
		}
		/// <summary>
		/// Non-text nodes over a document type or XML declaration cannot be written. Text nodes are
		/// stopped by an XML declaration, and by a document type only when excludeDocumentType is
		/// set. A text marker with a source index is also refused.
		/// </summary>
		public bool CanWriteNode( bool excludeDocumentType ) {
			XmlNode xmlnNode=XmlNode;
			if ( xmlnNode!=null ) { XmlNodeType xmlntnt=xmlnNode.NodeType;
				if ( !IsTextNode ) {
					if ( xmlntnt==XmlNodeType.DocumentType || xmlntnt==XmlNodeType.XmlDeclaration ) { return false; } }
				else {
					if ( xmlntnt==XmlNodeType.XmlDeclaration ) { return false; }
					if ( xmlntnt==XmlNodeType.DocumentType ) { if ( excludeDocumentType ) { return false; } } }
			}
			if ( SourceIndex >= 0 && IsTextMarker ) { return false; }
			return true;
		}
		/// <summary>
		/// True only when this node is not already a child of target and is neither a node value,
		/// attribute value text, source node nor text inside a "&lt;Text&gt;" parent.
		/// </summary>
		public bool CanMergeWith( XmlTreeNode target ) {
			bool bIsTagText=IsAttribute && IsTextNode;
			bool bTextInTag=false;
			if ( Parent!=null ) { bTextInTag=IsTextNode && Parent.Name=="<Text>"; }
			bool bTagStart=SourceIndex >= 0;
			if ( Parent != target && !IsNodeValue && !bIsTagText && !bTagStart && !bTextInTag ) { return true; }
			return false;
		}
		/// <summary>
		/// True for a node with children that is neither text nor attribute, is not named
		/// "&lt;Text&gt;", has NodeType None and is not yet in a group.
		/// </summary>
		public bool CanGroup() {
			bool bIsTagText=IsAttribute|IsTextNode;
			bool bTextInTag=Name=="<Text>";
			bool bIsDocType=(NodeType!=XmlNodeType.None);
			int ctTags=ChildCount;
			if ( !bIsTagText && !bTextInTag && !bIsDocType && !IsInGroup && ctTags>0 ) { return true; }
			return false;
		}
		/// <summary>
		/// A group's first child is not shown inline, and text other than an XML declaration is. A
		/// marked source node with only text content is refused when it has no children or is
		/// whitespace over an empty first child. Every remaining case is inline when it is not
		/// under a detached root (IsInDetachedRoot) or is a comment.
		/// </summary>
		public bool CanShowInline() {
			if ( !IsFirstChildOfGroup ) {
				if ( IsTextNode ) { if ( NodeType != XmlNodeType.XmlDeclaration ) {
						return true; }
				} else if ( ( SourceIndex >= 0 ) && IsMarked && HasOnlyTextChild ) {
					if ( ChildCount==0 ) { return false; }
					if ( IsWhitespace && Children[0].Name=="" ) { return false; }
				}
				if ( !IsInDetachedRoot || NodeType==XmlNodeType.Comment ) { return true; } }
			return false;
		}
		/// <summary>
		/// Attribute cells, node values, IsPlaceholder nodes, group first children and text in a
		/// "&lt;Text&gt;" parent stay put. So does a node whose DOM node has no parent or sits
		/// directly under its owner document.
		/// </summary>
		public bool CanMove() {
			bool bInText=false;
			if ( Parent!=null ) {
				bInText=IsTextNode && Parent.Name=="<Text>"; }
			if ( IsAttribute || IsNodeValue || IsPlaceholder || IsFirstChildOfGroup || bInText ) { return false; }
			XmlNode xmlnNode=XmlNode;
			if ( xmlnNode!=null ) {
				if ( xmlnNode.ParentNode==null || xmlnNode.ParentNode==UiHelper.GetOwnerDocument(xmlnNode) ) { return false; }
			}
			return true;
		}
		/// <summary>
		/// Climbs from this node toward ancestor; a parentless marked source node continues from
		/// its group header. With checkPositions, each step must sit at its IndexInParent in its
		/// parent's list, or the result is false. When a member's group header is ancestor the
		/// answer is true, unless the start node itself is a member other than the first. A member
		/// whose index or membership is no longer in Group.Members gives false.
		/// </summary>
		public bool IsDescendantOf( XmlTreeNode ancestor, bool checkPositions=false ) {
			XmlTreeNode tPos=this;
			while ( tPos != null ) {
				if ( tPos == ancestor ) { return true; }
				if ( tPos.Parent == null ) {
					if ( tPos.IsMarked && tPos.SourceIndex >= 0 && tPos.Group!=null ) {
						tPos=tPos.Group.Header;
						if ( tPos == ancestor ) { return true; }
					}
				} else if ( checkPositions ) {
					int ct=tPos.IndexInParent;
					if ( ct >= 0 && ct < tPos.Parent.ChildCount ) {
						if ( tPos.Parent.ChildrenOrEmpty[ct] != tPos ) { return false; }
					} else { return false; }
				}
				if ( tPos.IsInGroup && tPos.Group!=null ) {
					if ( tPos.Group.Header == ancestor ) {
						if ( this==tPos && GroupIndex!=0 ) { return false; }
						return true; }
					if ( tPos.GroupIndex >= tPos.Group.Count ) { return false; }
					if ( !tPos.Group.Members.Contains(tPos) ) { return false; }
				}
				tPos=tPos.Parent;
			}
			return false;
		}
		/// <summary>
		/// Walks up from this node, checking that each node is found at its IndexInParent in its
		/// parent. Group members are checked through their header, and under a text marker the slot
		/// is 0. Returns this when the walk reaches stopAt intact; otherwise it returns the node
		/// found in the slot, or null when the slot is out of range or a root comes first.
		/// </summary>
		public XmlTreeNode FindBrokenLink( XmlTreeNode stopAt) {
			XmlTreeNode eNextSibling;
			XmlTreeNode t = this;
			while ( t!=null && t!=stopAt ) {
				int iOrd;
				if ( t.IsFirstChildOfGroup || t.IsLaterInGroup ) {
					NodeGroup lInline=t.Group; if ( lInline!=null && lInline.Header!=null ) { t=lInline.Header; }
				}
				iOrd=t.IndexInParent;
				XmlTreeNode ePar=t.Parent;
				eNextSibling=null; if ( ePar!=null ) {
					if ( ePar.IsTextMarker ) { iOrd=0; }
					if ( iOrd>=0 && iOrd<ePar.ChildCount ) {
						eNextSibling=ePar.Children[iOrd];
					}
				}
				if ( t!=eNextSibling ) { return eNextSibling; }
				t=ePar;
			}
			if ( t==stopAt ) { return this; }
			return null;
		}
		/// <summary>
		/// Builds, for both nodes, the list of IndexInParent values from the node up to its root,
		/// then compares from the root end. Returns -1 when other's index is smaller at the first
		/// difference and 1 when it is larger. When one path contains the other, it returns 1 if
		/// other's path is at least as long, else 0. A null other gives -1.
		/// </summary>
		public int CompareOrder( XmlTreeNode other ) {
			if ( other==null ) { return -1; }
			if ( other==this ) { return 0; }
			List<int>[] orderLists=new List<int>[2];
			XmlTreeNode[] nodes=new XmlTreeNode[2];
			nodes[0]=other; nodes[1]=this;
			for ( int cur = 0; cur<=1; cur++ ) {
				orderLists[cur]=new List<int>();
				XmlTreeNode t=nodes[cur];
				// A group's first child is compared through the cell GetCell returns for the index
				// that IndexOf finds for its name.
				if ( t.IsFirstChildOfGroup ) {
					NodeGroup lInline=t.Group;
					if ( lInline!=null ) {
						int iTagPos=lInline.IndexOf(t.Name,t.IsAttribute);
						if ( iTagPos >= 0 ) {
							t=lInline.GetCell(0,iTagPos); }
					}
				}
				while ( t!=null ) {
					orderLists[cur].Add(t.IndexInParent);
					t=t.Parent;
				}
			}
			int iNodeOrd=orderLists[0].Count-1;
			int iThisOrd=orderLists[1].Count-1;
			// Example: with the same root r, this at r, 2, 0 and other at r, 1, 5 give lists [0,
			// 2, r] and [5, 1, r]; the roots tie, then 1 < 2 returns -1.
			for ( int iPos1=iNodeOrd, iPos2=iThisOrd; iPos1>=0 && iPos2>=0; iPos1--, iPos2-- ) {
				if ( orderLists[0][iPos1] < orderLists[1][iPos2] ) { return -1; }
				if ( orderLists[0][iPos1] > orderLists[1][iPos2] ) { return 1; }
			}
			if ( iNodeOrd >= iThisOrd ) { return 1; }
			return 0;
		}
		/// <summary>
		/// Replaces a DOM node with a new one of the same type named newName, moving children and
		/// attributes across and swapping it into the parent. A prefixed name takes its namespace
		/// from nsManager, or "-" when the prefix is unknown, and an unprefixed name keeps the old
		/// namespace. Any exception while creating the node abandons the rename.
		/// </summary>
		private void RenameXmlNode( XmlNode node, string newName, XmlNamespaceManager nsManager ) {
			XmlDocument doc = UiHelper.GetOwnerDocument(node);
			XmlNode xmlnChild;
			try {
				int i = newName.IndexOf(':');
				if ( i >= 0 ) {
					string strNsURI="-";
					string strToPrefix = newName.Substring(0, i);
					string strNewLocalName = newName.Substring(i + 1);
					if ( nsManager.HasNamespace(strToPrefix) ) { strNsURI=nsManager.LookupNamespace(strToPrefix); }
					xmlnChild=doc.CreateNode(node.NodeType,strNewLocalName,strNsURI);
					xmlnChild.Prefix=strToPrefix;
				} else {
					xmlnChild=doc.CreateNode(node.NodeType,newName,node.NamespaceURI);
				}
			} catch(Exception) { return; }
			// AppendChild moves each child out of the old node, so the loop ends when the old node
			// is empty.
			while ( node.HasChildNodes ) { xmlnChild.AppendChild(node.FirstChild); }
			if ( !xmlnChild.HasChildNodes ) {
				// Big slash was in opener and will be lost, replace with closing tag.
				if ( ( node.OuterXml.IndexOf("/>",StringComparison.Ordinal)<0 ) &&
				     ( xmlnChild.OuterXml.IndexOf("/>",StringComparison.Ordinal)>=0 ) ) {
					// RemoveAll on an element also clears attributes, which is why attributes are
					// moved over only after this step.
					xmlnChild.InnerText="";
					xmlnChild.RemoveAll();
				}
			}
			if ( node.Attributes!=null ) {
				// Appending an attribute takes it off the old element, so Count falls on each
				// pass.
				while ( node.Attributes.Count>0 ) {
					xmlnChild.Attributes.Append(node.Attributes[0]); } }
			XmlNode par = node.ParentNode;
			// Without a DOM parent nothing is replaced, and the tree keeps pointing at the old
			// node.
			if ( par!=null ) {
				par.ReplaceChild(xmlnChild,node);
				XmlNode=xmlnChild;
				// Attribute cells and their first child hold the element itself, so any that held
				// the old node are moved to the new one.
				foreach ( XmlTreeNode child in ChildrenOrEmpty ) {
					if ( child.IsAttribute ) {
						if ( child.XmlNode==node ) {
							child.XmlNode=xmlnChild;
						}
						if ( child.ChildCount>0 ) {
							if ( child.Children[0].XmlNode==node ) {
								child.Children[0].XmlNode=xmlnChild;
							}
						}
					}
				}
				node=null;
			}
		}
		/// <summary>
		/// Nearest sibling in the chosen direction that has a DOM node. If that sibling is an
		/// attribute cell, whose DOM node is the element, null is returned instead.
		/// </summary>
		public XmlTreeNode FindSiblingWithXmlNode( bool searchBackward ) {
			XmlTreeNode sibling;
			if ( searchBackward ) { sibling=PreviousSibling; }
			else { sibling=NextSibling; }
			while ( sibling!=null ) {
				if ( sibling.XmlNode != null ) {
					if ( sibling.IsAttribute ) { sibling=null; }
					break; }
				if ( searchBackward ) { sibling=sibling.PreviousSibling; }
				else { sibling=sibling.NextSibling; }
			}
			return sibling;
		}
		public string GetPrefix() {
			int iColPos = Name.IndexOf(':');
			if (iColPos < 0) { return ""; }
			return Name.Substring(0, iColPos); }
		/// <summary>
		/// A group member without a DOM node borrows a peer's: first an adjacent previous or next
		/// sibling with the same GroupId, then any other member of the group.
		/// </summary>
		private XmlTreeNode FindGroupPeerWithXmlNode() {
			if ( IsInGroup && Group!=null ) {
				int iCompare=GroupId;
				XmlTreeNode peer=PreviousSibling;
				if ( peer!=null && peer.GroupId==iCompare ) { if ( peer.XmlNode!=null ) { return peer; } }
				peer=NextSibling;
				if ( peer!=null && peer.GroupId==iCompare ) { if ( peer.XmlNode!=null ) { return peer; } }
				NodeGroup inlContainer=Group; int ct=inlContainer.Count;
				for ( int i=0; i<ct; i++ ) {
					peer=inlContainer.Members[i];
					if ( peer != this ) { if ( peer.XmlNode!=null ) { return inlContainer.Members[i]; } }
				} }
			return null; }
		/// <summary>
		/// Namespace URI and prefix of the nearest DOM context: this node's DOM node, else a group
		/// peer's, else the nearest ancestor's, with the peer winning when both exist. For a node
		/// that is not an element, the nearest element above it supplies both. An XmlAttribute has
		/// no ParentNode, so it keeps its own values.
		/// </summary>
		public string GetNamespace( out string prefix ) {
			XmlNode xmlnNode=null; string strNS="";
			prefix="";
			if ( XmlNode!=null ) { xmlnNode=XmlNode; }
			else {
				XmlTreeNode tPar=FindParentWithXmlNode();
				if ( tPar!=null ) { xmlnNode=tPar.XmlNode; }
				XmlTreeNode tRel=FindGroupPeerWithXmlNode();
				if ( tRel!=null ) { xmlnNode=tRel.XmlNode; }
			}
			if ( xmlnNode != null ) {
				strNS=xmlnNode.NamespaceURI;
				prefix=xmlnNode.GetPrefixOfNamespace(strNS);
				if ( xmlnNode.NodeType != XmlNodeType.Element ) {
					while ( xmlnNode.NodeType != XmlNodeType.Element ) {
						xmlnNode = xmlnNode.ParentNode;
						if ( xmlnNode==null ) { break; }
					}
					if ( xmlnNode!=null ) {
						strNS=xmlnNode.NamespaceURI;
						prefix=xmlnNode.GetPrefixOfNamespace(strNS);
					}
				}
			}
			return strNS; }
		/// <summary>
		/// Resolves prefix against this node's DOM node or the nearest ancestor's; empty when
		/// neither exists. Group peers are not consulted here.
		/// </summary>
		public string GetNamespaceOfPrefix( string prefix ) {
			XmlNode xmlnNode=null; string strNS="";
			if ( XmlNode!=null ) { xmlnNode=XmlNode; }
			else {
				XmlTreeNode tPar=FindParentWithXmlNode();
				if ( tPar!=null ) { xmlnNode=tPar.XmlNode; }
			}
			if ( xmlnNode != null ) {
				strNS=xmlnNode.GetNamespaceOfPrefix(prefix);
			}
			return strNS; }
		/// <summary>
		/// Creates a DOM node for this cell in the context namespace. A prefix in Name that differs
		/// from the context prefix takes its own namespace. An unprefixed name with NodeType None
		/// under a prefixed context gets that prefix, and Name changes too: under x:item in
		/// namespace U, a new child named "name" becomes "x:name" in U.
		/// </summary>
		public XmlNode CreateXmlNode( XmlDocument doc ) {
			XmlNode xmlnNode; string strName=Name;
			string tagPrefix; string strNS=GetNamespace(out tagPrefix);
			string attrPrefix = GetPrefix(); if ( attrPrefix.Length > 0 ) {
				if ( attrPrefix != tagPrefix ) { strNS=GetNamespaceOfPrefix(attrPrefix); } }
			else if ( tagPrefix.Length>0 ) {
				if ( NodeType==XmlNodeType.None ) { strName=tagPrefix + ":" + strName; Name=strName; } }
			xmlnNode=CreateXmlNode(doc,strName,strNS);
			return xmlnNode; }
		/// <summary>
		/// NodeType None means an element, and failing to create one returns null; other node types
		/// are created without a catch.
		/// </summary>
		public XmlNode CreateXmlNode( XmlDocument doc, string nodeName, string namespaceUri ) {
			XmlNode xmlnNode;
			if ( NodeType != XmlNodeType.None ) {
				xmlnNode=doc.CreateNode( NodeType, nodeName, namespaceUri); }
			else {
				try {
					xmlnNode=doc.CreateNode(XmlNodeType.Element,nodeName,namespaceUri); }
				catch { xmlnNode=null; }
			}
			return xmlnNode; }
		/// <summary>
		/// Recursive. A node outside any group whose only child is a text node value gets a fresh
		/// copy of its DOM node, and of any whitespace node before it, appended to its parent's DOM
		/// node. The parent's DOM node is created first if needed, and the text child shares the
		/// copy; this case needs a Parent. Other nodes that are no node value lose their DOM links
		/// and are flagged modified.
		/// </summary>
		public void DetachXmlNodes( bool indentTabs ) {
			bool bWriteBack=false;
			if ( !IsTextNode && !IsInGroup && !IsAttribute ) {
				if ( HasTextContent ) { bWriteBack=true; }
			}
			if ( bWriteBack ) {
				if ( XmlNode!=null ) {
					if ( Parent.XmlNode==null ) {
						Parent.CreateMissingXmlNodes(indentTabs); }
					if ( PrecedingXmlNode!=null && XmlNode!=PrecedingXmlNode ) {
						if ( UiHelper.IsWhitespaceNode(PrecedingXmlNode) ) {
							XmlNode xmlnText = UiHelper.CopyNode(PrecedingXmlNode);
							Parent.XmlNode.AppendChild(xmlnText);
							PrecedingXmlNode=xmlnText;
						} else {
							// A preceding node that is not whitespace is replaced by whatever is
							// last in the parent's DOM node before the copy goes in.
							PrecedingXmlNode=Parent.XmlNode.LastChild; } }
					XmlNode xmlnNew = UiHelper.CopyNode(XmlNode);
					Parent.XmlNode.AppendChild(xmlnNew);
					Children[0].XmlNode=xmlnNew; XmlNode=xmlnNew;
				}
			} else {
				if ( !IsNodeValue ) {
					XmlNode=null; PrecedingXmlNode=null;
					IsModified=true; }
			}
			if ( Children!=null ) {
				foreach ( XmlTreeNode tSub in Children ) {
					tSub.DetachXmlNodes(indentTabs); }
			}
		}
		/// <summary>
		/// Creates the DOM node for child, a child of this node, and places it beside the nearest
		/// sibling that has one. It also adjusts the whitespace nodes around it and the cached
		/// InnerValue and TrailingWhitespace of the nodes involved. Nothing happens when child
		/// already has a DOM node or this node has none. Returns false only when the element cannot
		/// be created.
		/// </summary>
		public bool InsertChildXmlNode( XmlTreeNode child, bool indentTabs ) {
			// A new element whose only child already has a DOM value node shares that node
			// rather than getting one of its own.
			if ( child.XmlNode==null && child.ChildCount==1 && child.Children[0].IsNodeValue && child.Children[0].XmlNode!=null ) { child.XmlNode=child.Children[0].XmlNode; return true; }
			if ( child.XmlNode==null && XmlNode!=null ) {
				XmlDocument doc=UiHelper.GetOwnerDocument(XmlNode);
				string strNS=XmlNode.NamespaceURI;
				XmlTreeNode tPar=child.FindGroupPeerWithXmlNode();
				// A group peer's namespace replaces the parent's, but only when the parent's is
				// non-empty.
				if ( tPar!=null && strNS.Length>0 ) {
					strNS=tPar.XmlNode.NamespaceURI;
				}
				// Template cloned wherever a new whitespace node is needed below.
				XmlNode xmlnBreezeClone=doc.CreateNode(XmlNodeType.Whitespace,"#whitespace",strNS);
				XmlNode xmlnClone;
				if ( child.IsTextNode ) {
					xmlnClone=doc.CreateNode(XmlNodeType.Text,child.Name,strNS);
					xmlnClone.Value=child.Name;
				} else {
					xmlnClone=child.CreateXmlNode(doc);
					if ( xmlnClone==null ) { return false; }
				}
				// A node value takes its parent's DOM node; otherwise the new node becomes the
				// child's, and the child is flagged created.
				if ( child.IsNodeValue ) {
					child.XmlNode=child.Parent.XmlNode;
				} else {
					child.XmlNode=xmlnClone;
					child.IsCreated=true;
				}
				// Case 1: a previous sibling with a DOM node exists, and the new node goes right
				// after it.
				XmlTreeNode tPrev=child.FindSiblingWithXmlNode(true);
				if ( tPrev!=null ) {
					if ( !child.IsTextNode ) {
						// Element after text: no whitespace goes between them. If the next element
						// after the text has trailing whitespace, that text plus one tab follows
						// the new node, reusing a whitespace node already there; otherwise a
						// whitespace node there is removed.
						if ( tPrev.IsTextNode ) {
							XmlNode xmlnPrev=tPrev.XmlNode;
							XmlNode xmlnNext=xmlnPrev.NextSibling;
							xmlnPrev.ParentNode.InsertAfter(xmlnClone,xmlnPrev);
							child.PrecedingXmlNode=xmlnPrev;
							child.innerValue="";
							tPrev.trailingWhitespace="";
							XmlTreeNode t=tPrev.NextSiblingNode;
							if ( t!=null ) {
								string strCompare=t.TrailingWhitespace;
								if ( strCompare.Length > 0 ) {
									strCompare += "\t";
									XmlNode xmlnWhite = null;
									if ( UiHelper.IsWhitespaceNode(xmlnNext) ) {
										xmlnWhite=xmlnNext;
										xmlnWhite.Value=strCompare;
									} else {
										xmlnWhite=xmlnBreezeClone.Clone();
										xmlnWhite.Value=strCompare;
										xmlnClone.ParentNode.InsertAfter(xmlnWhite,xmlnClone);
									}
									child.trailingWhitespace=strCompare;
									if ( child.NextSibling!=null ) {
										child.NextSibling.PrecedingXmlNode=xmlnWhite;
										child.NextSibling.innerValue=strCompare;
									}
								} else {
									if ( UiHelper.IsWhitespaceNode(xmlnNext) ) {
										xmlnNext.ParentNode.RemoveChild(xmlnNext);
										child.trailingWhitespace="";
									}
									if ( child.NextSibling!=null ) {
										child.NextSibling.PrecedingXmlNode=xmlnClone;
									}
								}
							}
						} else {
							// Element after element: the previous sibling's indentation goes
							// between them and becomes the new node's InnerValue. When indentTabs
							// is off or that indentation is empty, and the previous sibling has
							// nothing before it in the tree, its trailing whitespace is used
							// instead. With no whitespace at all, the two nodes sit directly
							// together.
							XmlNode xmlnPrev=tPrev.XmlNode;
							string strCompare=tPrev.InnerValue;
							if ( !indentTabs || (strCompare.Length<=0) ) { if ( tPrev.PreviousInTree==null ) { strCompare=tPrev.TrailingWhitespace; } }
							if ( strCompare.Length>0 ) {
								XmlNode xmlnWhite=xmlnBreezeClone.Clone();
								xmlnWhite.Value=strCompare;
								xmlnPrev.ParentNode.InsertAfter(xmlnWhite,xmlnPrev);
								tPrev.trailingWhitespace=strCompare;
								xmlnPrev.ParentNode.InsertAfter(xmlnClone,xmlnWhite);
								child.PrecedingXmlNode=xmlnWhite;
								child.innerValue=strCompare;
							} else {
								xmlnPrev.ParentNode.InsertAfter(xmlnClone,xmlnPrev);
								child.PrecedingXmlNode=xmlnPrev; child.innerValue="";
								tPrev.trailingWhitespace="";
							}
						}
					} else {
						// Text after anything: whitespace nodes on both sides are removed, so the
						// text touches its neighbours and the next sibling follows the text
						// directly.
						XmlNode xmlnPrev=tPrev.XmlNode;
						XmlNode xmlnWhite=xmlnPrev.NextSibling;
						if ( UiHelper.IsWhitespaceNode(xmlnWhite) ) {
							xmlnWhite.ParentNode.RemoveChild(xmlnWhite);
							tPrev.trailingWhitespace="";
						}
						xmlnPrev.ParentNode.InsertAfter(xmlnClone,xmlnPrev);
						child.PrecedingXmlNode=xmlnPrev;
						child.innerValue=""; child.trailingWhitespace="";
						xmlnWhite=xmlnClone.NextSibling;
						if ( UiHelper.IsWhitespaceNode(xmlnWhite) ) {
							xmlnWhite.ParentNode.RemoveChild(xmlnWhite);
						}
						if ( child.NextSibling!=null ) {
							child.NextSibling.PrecedingXmlNode=xmlnClone;
							child.NextSibling.innerValue="";
						}
					}
				} else {
					// Case 2: no previous sibling has a DOM node, so the new node goes before the
					// next sibling that has one.
					tPrev=child.FindSiblingWithXmlNode(false);
					if ( tPrev!=null ) {
						if ( !child.IsTextNode ) {
							// Element before text: the order becomes whitespace, new element,
							// text. The whitespace is the previous element's indentation plus a
							// tab; when that element exists with empty indentation, the whitespace
							// node is removed again.
							if ( tPrev.IsTextNode ) {
								XmlNode xmlnNext=tPrev.XmlNode;
								XmlNode xmlnWhite=xmlnBreezeClone.Clone();
								xmlnWhite.Value="";
								xmlnNext.ParentNode.InsertBefore(xmlnWhite,xmlnNext);
								xmlnNext.ParentNode.InsertAfter(xmlnClone,xmlnWhite);
								tPrev.PrecedingXmlNode=xmlnClone;
								tPrev.innerValue="";
								child.PrecedingXmlNode=xmlnWhite;
								child.trailingWhitespace="";
								tPrev=child.PreviousElement;
								if ( tPrev != null ) {
									string strCompare=tPrev.InnerValue;
									if ( strCompare.Length>0 ) {
										strCompare+="\t";
										xmlnWhite.Value=strCompare;
										child.innerValue=strCompare;
									} else {
										xmlnWhite.ParentNode.RemoveChild(xmlnWhite);
										child.innerValue="";
										child.PrecedingXmlNode=null;
									}
								}
							} else {
								// Element before element: the new node copies the next sibling's
								// indentation. If the next sibling had a preceding DOM node, the
								// order becomes that node, new element, whitespace, next sibling;
								// otherwise it becomes new element, whitespace, next sibling.
								// Without indentation, the new node goes straight before the next
								// one.
								XmlNode xmlnNext=tPrev.XmlNode;
								string strCompare=tPrev.InnerValue;
								if ( strCompare.Length>0 ) {
									XmlNode xmlnWhite=xmlnBreezeClone.Clone();
									xmlnWhite.Value=strCompare;
									if ( tPrev.PrecedingXmlNode!=null ) {
										XmlNode xmlnParent=tPrev.PrecedingXmlNode.ParentNode;
										xmlnParent.InsertAfter(xmlnClone,tPrev.PrecedingXmlNode);
										xmlnParent.InsertAfter(xmlnWhite,xmlnClone);
										child.PrecedingXmlNode=tPrev.PrecedingXmlNode;
										tPrev.PrecedingXmlNode=xmlnWhite;
										child.innerValue=strCompare;
										child.trailingWhitespace=strCompare;
									} else {
										xmlnNext.ParentNode.InsertBefore(xmlnClone,xmlnNext);
										xmlnNext.ParentNode.InsertAfter(xmlnWhite,xmlnClone);
										child.PrecedingXmlNode=null;
										tPrev.PrecedingXmlNode=xmlnWhite;
										child.innerValue="";
										child.trailingWhitespace=strCompare;
									}
								} else {
									xmlnNext.ParentNode.InsertBefore(xmlnClone,xmlnNext);
									child.PrecedingXmlNode=null;
									tPrev.PrecedingXmlNode=xmlnClone;
									child.innerValue="";
									child.trailingWhitespace=""; tPrev.innerValue="";
								}
							}
						} else {
							// Text before anything: the new node goes after the next sibling's
							// preceding node, or straight before it, and a whitespace node before
							// it is removed.
							XmlNode xmlnNext=tPrev.XmlNode;
							XmlNode xmlnExisting=tPrev.PrecedingXmlNode;
							if ( xmlnExisting!=null ) {
								xmlnExisting.ParentNode.InsertAfter(xmlnClone,xmlnExisting);
							} else {
								xmlnNext.ParentNode.InsertBefore(xmlnClone,xmlnNext);
							}
							if ( UiHelper.IsWhitespaceNode(xmlnExisting) ) { xmlnExisting.ParentNode.RemoveChild(xmlnExisting); }
							child.PrecedingXmlNode=null;
							child.innerValue=""; child.trailingWhitespace="";
							tPrev.PrecedingXmlNode=xmlnClone;
							tPrev.innerValue="";
						}
					} else {
						// Case 3: no sibling has a DOM node, so the new node is appended at the
						// end of this node's DOM node.
						if ( !child.IsTextNode ) {
							string strCompare="";
							string strWhite;
							// Indentation comes from the previous element. When that element has
							// no indentation and only whitespace content, PreviousNonEmptyElement
							// is used instead.
							tPrev=child.PreviousElement;
							if ( tPrev!=null && tPrev.InnerValue.Length==0 && tPrev.IsWhitespaceOnly ) {
								tPrev=child.PreviousNonEmptyElement;
							}
							if ( tPrev!=null ) {
								strWhite=tPrev.InnerValue;
								strCompare=strWhite;
								child.innerValue="";
								child.PrecedingXmlNode=null;
								if ( strWhite.Length>0 ) {
									// With indentTabs, when the indentation source is the parent
									// itself and is grouped, a neighbouring member's first child,
									// or that child's next sibling with a DOM node, supplies the
									// indentation unchanged. Otherwise AppendIndent adds one tab.
									// Without indentTabs, a tab is added only when the source is
									// not a sibling.
									if ( indentTabs ) {
										bool bDone=false;
										bool bParentInter=false;
										if ( tPrev==child.Parent ) {
											if ( tPrev.IsInGroup ) {
												if ( tPrev.IsInGroup && tPrev.Group!=null ) {
													NodeGroup lineInline=tPrev.Group;
													int iPos=tPrev.GroupIndex;
													if ( iPos > 0 ) { tPrev=lineInline.Members[iPos-1];
														bParentInter=true; } else if ( (iPos+1) < lineInline.Count ) { tPrev=lineInline.Members[iPos+1];
														bParentInter=true; } }
											}
											if ( bParentInter && tPrev.ChildCount>0 ) {
												XmlTreeNode tSib=tPrev.ChildrenOrEmpty[0];
												string strSib=tSib.InnerValue;
												if ( strSib.Length>0 ) {
													strWhite=strSib;
													bDone=true; } else {
													tSib=tSib.FindSiblingWithXmlNode(false);
													if ( tSib!=null ) {
														strSib=tSib.InnerValue;
														if ( strSib.Length>0 ) {
															strWhite=strSib;
															bDone=true; } } }
											} }
										if ( !bDone ) { AppendIndent( ref strWhite, "\t" ); }
									} else {
										if ( tPrev.Parent != child.Parent ) { strWhite+="\t"; }
									}
									XmlNode xmlnWhite=xmlnBreezeClone.Clone();
									xmlnWhite.Value=strWhite;
									child.innerValue=strWhite;
									XmlNode xmlnLast=XmlNode.LastChild;
									// A whitespace node already at the end of this DOM node gives
									// way to the new one.
									if ( UiHelper.IsWhitespaceNode(xmlnLast) ) { xmlnLast.ParentNode.RemoveChild(xmlnLast); }
									XmlNode.AppendChild(xmlnWhite);
									child.PrecedingXmlNode=xmlnWhite;
								}
							}
							XmlNode.AppendChild(xmlnClone);
							// Without indentTabs, whitespace after the new node is copied from the
							// source element. That is its own indentation when it closes a group
							// run (its next sibling has another GroupId), else its trailing
							// whitespace, plus a tab when it has no next sibling and is not a
							// sibling.
							if ( tPrev!=null && !indentTabs ) {
								int ordNextChild=(tPrev.NextSibling!=null) ? tPrev.NextSibling.GroupId : -1;
								if ( (tPrev.GroupId>=0) && (tPrev.GroupId!=ordNextChild) && strCompare.Length > 0 ) {
									strWhite=strCompare;
								} else {
									strWhite=tPrev.TrailingWhitespace;
								}
								child.trailingWhitespace="";
								if ( strWhite.Length>0 ) {
									if ( tPrev.NextSibling==null ) {
										if ( indentTabs ) { AppendIndent( ref strWhite, "\t" ); }
										else if ( tPrev.Parent != child.Parent ) { strWhite+="\t"; }
									}
									XmlNode xmlnWhite=xmlnBreezeClone.Clone();
									xmlnWhite.Value=strWhite;
									child.trailingWhitespace=strWhite;
									XmlNode.AppendChild(xmlnWhite);
								}
							}
						} else {
							// Text: a trailing whitespace node is removed first. A node value, or
							// text under a parent with a NodeType, sets this DOM node's Value
							// instead of adding a child.
							XmlNode xmlnLast=XmlNode.LastChild;
							if ( UiHelper.IsWhitespaceNode(xmlnLast) ) { xmlnLast.ParentNode.RemoveChild(xmlnLast); xmlnLast=XmlNode.LastChild; }
							if ( child.IsNodeValue || ( child.IsTextNode && child.Parent.NodeType != XmlNodeType.None ) ) {
								XmlNode.Value=xmlnClone.Value;
							} else {
								XmlNode.AppendChild(xmlnClone); }
							child.PrecedingXmlNode=xmlnLast; child.trailingWhitespace=""; child.innerValue="";
						}
					}
				}
			}
			return true; }
		/// <summary>
		/// Adds indent to whitespace. The string is split at the first fixed separator, and that
		/// first part at the second. If that gives at least four pieces, indent goes onto the first
		/// piece and the string is rebuilt with both separators; otherwise indent is appended at
		/// the end. Returns which of the two happened.
		/// </summary>
		private bool AppendIndent( ref string whitespace, string indent ) {
			string[] strarySplit=whitespace.Split(new string[] { "\t\n\r\r\t\n\n\r\t" },StringSplitOptions.None);
			string[] strarryTabbed=strarySplit[0].Split(new string[] { " \n\r\r \n\n\r " },StringSplitOptions.None);
			if ( strarryTabbed.Length>=4 ) {
				whitespace="";
				int iLen=strarryTabbed.Length;
				strarryTabbed[0]=strarryTabbed[0] + indent;
				for ( int i=0; i<iLen-1; i++ ) {
					whitespace=whitespace + strarryTabbed[i] + " \n\r\r \n\n\r ";
				}
				whitespace=whitespace + strarryTabbed[iLen-1];
				whitespace=whitespace + "\t\n\r\r\t\n\n\r\t" + strarySplit[1];
				return true;
			}
			whitespace = whitespace + indent; return false; }
		/// <summary>
		/// Inserts a new attribute named attrName with value attrValue into this node's DOM element
		/// at attrPos. When there is no DOM node yet, this node is written first, then its first
		/// text child. A negative position becomes 0 and a position past the end appends: with 2
		/// attributes, 1 inserts before the second and 5 appends.
		/// </summary>
		public void ReplaceAttributeValue( EditorSettings settings, XmlEntityProtector protector, XmlNamespaceManager nsManager,
		                         int attrPos, string attrName, string attrValue ) {
			if ( XmlNode==null ) {
				WriteToXmlNode( settings,protector,nsManager);
				if ( XmlNode==null ) {
					foreach ( XmlTreeNode xd in ChildrenOrEmpty ) {
						if ( xd.IsTextNode ) {
							xd.WriteToXmlNode(settings,protector,nsManager);
							break;
						}
					}
				}
			}
			if ( XmlNode!=null ) {
				XmlDocument doc = UiHelper.GetOwnerDocument(XmlNode);
				XmlAttributeCollection xmlcMap = XmlNode.Attributes;
				XmlAttribute xmlaNew = UiHelper.CreateAttribute(doc,attrName,XmlNode);
				xmlaNew.Value=attrValue;
				if ( xmlcMap!=null ) {
					int ctAttrs=xmlcMap.Count;
					if ( attrPos<0 )  { attrPos=0; }
					if ( attrPos>=ctAttrs ) {
						xmlcMap.Append(xmlaNew); return; }
					XmlAttribute xmlaPos=xmlcMap[attrPos];
					xmlcMap.InsertBefore(xmlaNew,xmlaPos);
				}
			}
		}
		/// <summary>
		/// Stores Name into attribute, with numeric entities marked by protector. xml:space takes
		/// only "preserve" or "default", in any case. Any other text puts "preserve" into the
		/// attribute, and into Name too unless keepName, and returns false.
		/// </summary>
		public bool ApplyAttributeValue( XmlAttribute attribute, bool keepName, XmlEntityProtector protector ) {
			if ( attribute.Name.ToLower()=="xml:space" ) { string strPres=Name.ToLower();
				if ( strPres!="preserve" && strPres!="default" ) {
					if ( keepName ) { attribute.Value="preserve"; }
					else { Name="preserve"; attribute.Value=Name; }
					return false;
				}
			}
			// Value of an "xmlns:" attribute: an empty value is stored as "-". Attributes on the
			// element that use the declared prefix are renamed to unique names before the value is
			// set and given their old names back afterwards.
			if ( IsTextNode && Parent!=null ) {
				if ( Parent.Name.StartsWith("xmlns:",StringComparison.Ordinal) ) {
					if ( Name.Length == 0 ) {
						if ( Parent.Name.StartsWith("xmlns:",StringComparison.Ordinal) ) {
							Name="-"; } }
					if ( XmlNode != null ) {
						XmlAttributeCollection clMap=XmlNode.Attributes;
						List<XmlAttribute> clXmlns=new List<XmlAttribute>();
						List<XmlAttribute> clRewrap=new List<XmlAttribute>();
						List<string> clRewrapPrefix=new List<string>();
						string strPrefixFind=attribute.LocalName + ":";
						foreach ( XmlAttribute xmlaAttr in clMap ) {
							if ( xmlaAttr.Name.StartsWith(strPrefixFind,StringComparison.Ordinal) ) {
								clXmlns.Add(xmlaAttr);
							}
						}
						foreach ( XmlAttribute xmlaAttr in clXmlns ) {
							string strNewPrefix=UiHelper.CreateUniqueName(true,(List<string>)null,clMap);
							clRewrapPrefix.Add(xmlaAttr.Name);
							clRewrap.Add(RenameAttribute(strNewPrefix,xmlaAttr.Name));
						}
						attribute.Value=protector.MarkNumericEntities(Name);
						for ( int i=0; i<clRewrap.Count; i++ ) {
							XmlAttribute xmlaFind=clRewrap[i]; string strPrefix=clRewrapPrefix[i];
							RenameAttribute( strPrefix, xmlaFind.Name );
						}
						return true;
					}
				}
			}
			attribute.Value=protector.MarkNumericEntities(Name);
			return true;
		}
		/// <summary>
		/// Replaces the attribute oldName on the DOM element with a new one named newName and the
		/// same value, inserted before the old one so its position stays. Returns null when there
		/// is no DOM node, the names are equal or no attribute is called oldName.
		/// </summary>
		public XmlAttribute RenameAttribute( string newName, string oldName ) {
			XmlAttribute xmlaNew=null;
			if ( XmlNode!=null && newName!=oldName ) {
				// Rename the attribute itself.
				XmlDocument doc=UiHelper.GetOwnerDocument(XmlNode);
				XmlAttribute xmlaFind=XmlNode.Attributes[oldName];
				if ( xmlaFind!=null ) {
					xmlaNew=UiHelper.CreateAttribute(doc,newName,xmlaFind);
					xmlaNew.Value=xmlaFind.Value;
					XmlNode.Attributes.InsertBefore(xmlaNew,xmlaFind);
					XmlNode.Attributes.Remove(xmlaFind);
				}
			}
			return xmlaNew;
		}
		/// <summary>
		/// Searches only the leading run of attribute children, stopping at the first child that is
		/// not an attribute.
		/// </summary>
		public int IndexOfAttribute( string attrName ) {
			int ct = ChildCount;
			XmlTreeNode child;
			for ( int i=0; i<ct; i++ ) {
				child=Children[i];
				if ( !child.IsAttribute ) { break;
				} else if ( child.Name==attrName ) { return i; }
			}
			return -1;
		}
		/// <summary>
		/// Creates missing DOM nodes top-down until this node has one: each pass takes the highest
		/// node above it without a DOM node and creates it under its parent. A text marker met this
		/// way ends the loop; with one child, that child is created under the marker's parent and
		/// flagged created, and with other counts nothing is created. Returns true when anything
		/// was created or a marker ended the loop.
		/// </summary>
		public bool CreateMissingXmlNodes( bool indentTabs ) {
			bool bAnyDelete=false;
			if ( XmlNode==null ) {
				XmlTreeNode top;
				while ( true ) {
					top = FindTopWithoutXmlNode();
					if ( top==null ) { break; }
					if ( top.XmlNode!=null ) { break;
					} else if ( top.IsTextMarker ) {
						// A text marker with other than one child is not written, and the search
						// stops.
						if ( top.ChildCount != 1 ) { bAnyDelete=true; break; }
						top.Parent.InsertChildXmlNode(top.Children[0],indentTabs);
						top.Children[0].IsWhitespace=false; top.Children[0].IsModified=false;
						top.Children[0].IsMarked=false; top.Children[0].IsCreated=true;
						bAnyDelete=true;
						break;
					} else {
						// A failed creation ends the loop; a successful one clears the node's
						// whitespace, modified and marked flags.
						if ( !top.Parent.InsertChildXmlNode( top, indentTabs ) ) { break;
						} else { top.IsCreated=true; top.IsWhitespace=false; top.IsModified=false; top.IsMarked=false; }
					}
					bAnyDelete=true;
				}
			}
			return bAnyDelete;
		}
		/// <summary>
		/// Replaces the document type with a copy whose internal subset is Name, and points this
		/// node and its parent at it. If the new internal subset is rejected, Name is reset from
		/// the old subset with entities restored, and false is returned.
		/// </summary>
		public bool ReplaceDocumentType( XmlEntityProtector protector ) {
			if ( XmlNode!=null ) {
				XmlDocument doc=UiHelper.GetOwnerDocument(XmlNode);
				XmlDocumentType xmldoctype=(XmlDocumentType) XmlNode;
				try {
					XmlDocumentType doctypeClone = doc.CreateDocumentType(xmldoctype.Name,xmldoctype.PublicId,xmldoctype.SystemId,Name);
					doc.ReplaceChild(doctypeClone,doc.DocumentType);
					XmlNode=doctypeClone; Parent.XmlNode=doctypeClone;
					return true;
				} catch {
					Name=protector.RestoreEntities(xmldoctype.InternalSubset);
					if ( Name==null ) { Name=""; } } }
			return false; }
		/// <summary>
		/// Pushes this node's Name into the DOM. Attribute value text sets the attribute named
		/// after the parent cell, creating it when this cell has no DOM node yet. Other text sets
		/// the text value or the document type, and an element whose Name differs from its DOM name
		/// is renamed. Returns true only when missing nodes were created, a document type was
		/// replaced or an element was renamed.
		/// </summary>
		public bool WriteToXmlNode( EditorSettings settings, XmlEntityProtector protector, XmlNamespaceManager nsManager ) {
			bool rtn=false;
			if ( IsAttribute ) {
				if ( IsTextNode ) {
					if ( XmlNode!=null ) {
						if ( XmlNode.Attributes[Parent.Name] != null ) {
							ApplyAttributeValue(XmlNode.Attributes[Parent.Name],false,protector);
							IsModified=false; IsWhitespace=false; IsMarked=false; } }
					else if ( Parent!=null ) {
						// The attribute goes on the grandparent's DOM node, which is created first
						// if missing, with protector.IsLinked passed as indentTabs.
						XmlTreeNode tPar=Parent.Parent;
						if (tPar.XmlNode==null) {
							tPar.CreateMissingXmlNodes(protector.IsLinked); }
						XmlTreeNode eSet; XmlNode xmlnPar=tPar.XmlNode;
						XmlDocument doc=UiHelper.GetOwnerDocument(xmlnPar);
						XmlAttribute xmlaNew;
						// Under a text marker, the attribute takes the grandparent's name, and the
						// search for an earlier attribute starts at the grandparent.
						if ( Parent.IsTextMarker ) {
							eSet=tPar;
							xmlaNew=UiHelper.CreateAttribute(doc,tPar.Name,xmlnPar);
						} else {
							eSet=Parent;
							xmlaNew=UiHelper.CreateAttribute(doc,Parent.Name,xmlnPar);
						}
						ApplyAttributeValue(xmlaNew,false,protector);
						// The new attribute goes right after the attribute of the nearest earlier
						// attribute sibling that has a DOM node. It is prepended when there is no
						// such sibling and appended when that sibling's attribute is not found.
						while (eSet!=null) {
							eSet=eSet.PreviousSibling;
							if ( eSet!=null && eSet.IsAttribute && eSet.XmlNode!=null ) { break; }
						}
						if ( eSet==null ) {
							xmlnPar.Attributes.Prepend(xmlaNew);
						} else {
							XmlAttribute xmlaPos=xmlnPar.Attributes[eSet.Name];
							if ( xmlaPos!=null ) {
								xmlnPar.Attributes.InsertAfter(xmlaNew, xmlaPos); }
							else { xmlnPar.Attributes.Append(xmlaNew); }
						}
						// The value cell and the attribute cell both take the element's DOM node
						// and its preceding node.
						XmlNode=tPar.XmlNode;
						PrecedingXmlNode=tPar.PrecedingXmlNode;
						Parent.XmlNode = XmlNode;
						Parent.PrecedingXmlNode = PrecedingXmlNode;
						IsModified=false; IsWhitespace=false; IsMarked=false;
						Parent.IsWhitespace=false; Parent.IsMarked=false;
						Parent.IsModified=false;
					}
				}
			} else {
				if ( IsTextNode ) {
					if ( XmlNode == null ) {
						// Text without a DOM node is created only when it is not flagged
						// whitespace or is non-empty.
						if ( !IsWhitespace || Name.Length > 0 ) {
							rtn |= CreateMissingXmlNodes(protector.IsLinked);
							if ( XmlNode != null ) {
								XmlNode.Value=protector.MarkNumericEntities(Name); }
						}
					} else if ( NodeType == XmlNodeType.DocumentType ) {
						if ( ReplaceDocumentType(protector) ) {
							protector.ApplyEntityChanges(XmlNode.OwnerDocument, RootNode());
							IsModified=false; rtn=true; } }
					else {
						XmlNode.Value=protector.MarkNumericEntities(Name);
						IsModified=false; }
				}
				// A comment has no name to rename: its label, a hidden text, is no XML name.
				if ( !IsTextNode && XmlNode != null && XmlNode.NodeType != XmlNodeType.Comment && Name != XmlNode.Name ) {
					// A name that XmlConvert rejects is reset to the DOM name, which cancels the
					// rename.
					try { XmlConvert.VerifyName(Name);
					} catch (Exception) { Name = XmlNode.Name; }
					if ( Name != XmlNode.Name ) {
						// All members of a group share one element name, so each member, and its DOM
						// node, is renamed.
						if ( IsInGroup ) {
							for ( int i=0; i<Group.Members.Count; i++ ) {
								XmlTreeNode xd=Group.Members[i];
								xd.Name=Name;
								if ( xd.XmlNode != null ) {
									xd.RenameXmlNode(xd.XmlNode, Name, nsManager); } }
						} else {
							RenameXmlNode(XmlNode, Name, nsManager); }
						IsModified=false; rtn=true; }
				}
			}
			return rtn; }
		/// <summary>
		/// Brings this node's DOM node in line with its text. With skipUnmodified an unmodified
		/// node returns at once; a modified one is first written by WriteToXmlNode. changedEntities
		/// reports that escaping changed the text, addedPlaceholder that an extra attribute was
		/// added to an element, and the result that the DOM changed.
		/// </summary>
		public bool UpdateXmlNode( EditorSettings settings, XmlEntityProtector protector, XmlNamespaceManager nsManager,
		                         bool skipUnmodified, out bool changedEntities, out bool addedPlaceholder ) {
			bool rtn=false;
			changedEntities=false; addedPlaceholder=false;
			if ( !IsModified ) { if ( skipUnmodified ) { return rtn; } }
			if ( IsModified ) { rtn=WriteToXmlNode(settings,protector,nsManager); }
			if ( !IsAttribute ) {
				if ( IsTextNode ) {
					if ( (!skipUnmodified) && !IsNodeValue ) {
						// Whitespace text whose DOM element serializes ending in " />" has that
						// element changed. It is cleared with InnerText "" when the element was
						// created and ShortEmptyNewTags is set, or when ShortEmptyAllTags is set;
						// otherwise it gets an extra attribute with a fixed name and value.
						if ( IsWhitespace ) {
							XmlTreeNode tPar = FindParentWithXmlNode();
							if ( tPar!=null ) {
								if ( tPar.XmlNode.OuterXml.IndexOf( " />",StringComparison.Ordinal ) >= 0 ) {
									XmlNode xmlnNode=tPar.XmlNode;
									if ( xmlnNode.OuterXml.EndsWith( " />",StringComparison.Ordinal ) ) {
										// && binds tighter than ||, so ShortEmptyAllTags alone is
										// enough.
										if ( tPar.IsCreated && settings.ShortEmptyNewTags || settings.ShortEmptyAllTags ) {
											xmlnNode.InnerText=""; }
										else {
											XmlDocument doc=UiHelper.GetOwnerDocument(tPar.XmlNode);
											XmlAttribute xmlaAttr=doc.CreateAttribute("0j00--u");
											xmlaAttr.Value="\uF0002";
											xmlnNode.Attributes.Append(xmlaAttr);
											addedPlaceholder=true;
										}
										rtn=true;
									}
								}
							}
						}
						// The escaped text is compared with the DOM text with entities restored
						// and written back only when they differ. A DOM node with no Value, such
						// as an element, gets InnerText instead, and XmlNode then moves to its new
						// first child.
						if ( IsTextNode && XmlNode != null ) {
							string strName = Name;
							if ( !IsNodeValue && !skipUnmodified ) {
								changedEntities=changedEntities || settings.EscapeText(ref strName, protector, true, true );
							}
							if ( NodeType != XmlNodeType.DocumentType ) {
								string strRaw = protector.RestoreEntities(XmlNode.Value);
								if ( strName != strRaw ) {
									if ( XmlNode.Value != null ) {
										XmlNode.Value = protector.MarkNumericEntities(strName);
									} else {
										XmlNode.InnerText = protector.MarkNumericEntities(strName);
										XmlNode = XmlNode.FirstChild; }
									rtn=true; } } } } } }
			if ( IsAttribute && XmlNode != null ) {
				// If empty element has a non-empty attribute, OuterXml will never output the short tag form.
				if ( !skipUnmodified && XmlNode.Attributes != null && XmlNode.Value == null ) {
					// When this is the last attribute of an element that serializes ending in "
					// />", an extra attribute with a fixed name and value is appended after it.
					int ctAttrs = XmlNode.Attributes.Count;
					if ( ctAttrs > 0 && XmlNode.Attributes[ctAttrs-1].Name == Name &&
					     XmlNode.OuterXml.EndsWith(" />",StringComparison.Ordinal) ) {
						XmlDocument doc = UiHelper.GetOwnerDocument(XmlNode);
						XmlAttribute xmlaAttr = doc.CreateAttribute("0j00--u");
						xmlaAttr.Value = "\uF0002";
						XmlNode.Attributes.Append(xmlaAttr);
						addedPlaceholder=true;
					}
				}
				if ( IsTextNode && XmlNode.Attributes != null ) {
					XmlAttribute xmlaAttr = XmlNode.Attributes[Parent.Name];
					if ( xmlaAttr != null ) {
						string strName = Name;
						if ( !IsNodeValue && !skipUnmodified ) {
							changedEntities=changedEntities || settings.EscapeText(ref strName, protector, true, true );
							// Line feeds and carriage returns (codes 10 and 13) that neither the
							// settings nor protector escape are replaced with fixed marker
							// strings; any change in length sets changedEntities.
							if ( !settings.EscapeLineFeeds && !protector.codePoints.Contains(10) ) {
								if ( !settings.EscapeCustomChars || !settings.CustomEscapeCodes.Contains(10) ) {
									int iLen=strName.Length; strName=strName.Replace( "\n",   "\uF0006" );
									changedEntities=changedEntities || (iLen!=strName.Length); } }
							if ( !settings.EscapeCarriageReturns && !protector.codePoints.Contains(13) ) {
								if ( !settings.EscapeCustomChars || !settings.CustomEscapeCodes.Contains(13) ) {
									int iLen=strName.Length; strName=strName.Replace( "\r",   "\uF0005" );
									changedEntities=changedEntities || (iLen!=strName.Length); } } }
						// Written only when the result differs from the attribute value with
						// entities restored.
						string strRaw = protector.RestoreEntities(xmlaAttr.Value);
						if ( strName != strRaw ) {
							xmlaAttr.Value = protector.MarkNumericEntities(strName); rtn=true; } } } }
			return rtn; }
		/// <summary>
		/// Total pixel width of the grid columns from Column through Column+ColumnSpan, clamped to
		/// the grid. Example: Column 2 with ColumnSpan 1 adds columns 2 and 3.
		/// </summary>
		public int GetGridViewWidth( DataGridView gridView ) {
			int iWidth = 0;
			int iFirst = Column;
			int iLast = Column + ColumnSpan;
			if ( iFirst < 0 ) { iFirst = 0; }
			if ( iLast >= gridView.Columns.Count ) { iLast = gridView.Columns.Count - 1; }
			for ( int i = iFirst; i <= iLast; i++ ) {
				iWidth += gridView.Columns[i].Width; }
			return iWidth; }
		/// <summary>
		/// Same for rows: the heights of rows Row through Row+RowSpan, clamped to the grid.
		/// </summary>
		public int GetSpanHeight( GridModel grid ) {
			int iWidth = 0;
			int iFirst = Row;
			int iLast = Row + RowSpan;
			if ( iFirst < 0 ) { iFirst = 0; }
			if ( iLast >= grid.RowCount ) { iLast = grid.RowCount - 1; }
			for ( int i = iFirst; i <= iLast; i++ ) {
				iWidth += grid.RowHeights[i]; }
			return iWidth; }
		/// <summary>
		/// Height of the node's first row, with the index clamped into the grid.
		/// </summary>
		public int GetRowHeight( GridModel grid ) {
			int iWidth = 0;
			int iFirst = Row;
			if ( iFirst < 0 ) { iFirst = 0; }
			if ( iFirst >= grid.RowCount ) { iFirst = grid.RowCount - 1; }
			iWidth = grid.RowHeights[iFirst];
			return iWidth; }
		/// <summary>
		/// For a group member, rebuilds Children in group column order. rangeStarts and rangeEnds
		/// give each column's (SourceIndex) run of children, and presentFlags marks which columns
		/// are present. Each missing column between runs gets a marked whitespace wrapper whose
		/// SourceNode is that column's key, holding an empty text child. Example: columns A, B, C,
		/// children [A1, C1] and flags [1, 0, 1] give [A1, B wrapper, C1].
		/// </summary>
		public List<XmlTreeNode> RegroupChildren( int[] presentFlags, int[] rangeStarts, int[] rangeEnds ) {
			if ( !IsInGroup ) { return null; }
			List<XmlTreeNode> lReturn = new List<XmlTreeNode>();
			List<XmlTreeNode> lMovedFirst = new List<XmlTreeNode>();
			List<XmlTreeNode> lOriginal = Group.Keys;
			int ctLevels = Group.ColumnCount;
			int iPrevLevel; int iPrev=-1;
			int iFirstPos=0;
			int ctSize=ChildCount; XmlTreeNode tFirst = ( ChildCount > 0 ) ? Children[0] : null;
			for ( int i=0; i<ctLevels; i++ ) {
				if ( iFirstPos < ctSize ) { iPrevLevel = Children[iFirstPos].SourceIndex; }
				else { iPrevLevel=ctLevels; }
				// Wrappers fill the columns before the next child's column. A child from a column
				// already passed is taken without advancing i.
				if ( iPrevLevel > iPrev ) {
					for ( ; i<iPrevLevel; i++ ) {
						if ( presentFlags[i] == 0 ) {
							XmlTreeNode tWrap = new XmlTreeNode();
							tWrap.Name = lOriginal[i].Name;
							tWrap.IsMarked=true; tWrap.IsTextNode=false;
							tWrap.IsWhitespace = true;
							XmlTreeNode t = lOriginal[i];
							bool bAttribute = t.IsAttribute;
							XmlNodeType xmlntType=t.NodeType;
							tWrap.SourceNode = t;
							tWrap.IsAttribute=bAttribute;
							tWrap.NodeType=xmlntType;
							tWrap.Parent=this;
							if ( tWrap.IsTextMarker ) {
								tWrap.IsPlaceholder=true; }
							lMovedFirst.Add(tWrap);
							// Wrappers copy whitespace from the last child taken, or from the
							// first child when none has been taken yet and there are at least two.
							if ( iFirstPos>0 ) {
								tWrap.TrailingWhitespace=tFirst.TrailingWhitespace;
								tWrap.InnerValue=tFirst.InnerValue;
							}
							else if ( ChildCount>1 ) {
								tWrap.TrailingWhitespace=Children[0].TrailingWhitespace;
								tWrap.InnerValue=Children[0].InnerValue;
							}
							XmlTreeNode tNew = new XmlTreeNode();
							tNew.Name=""; tNew.IsMarked = true; tNew.IsTextNode=true;
							tNew.IsAttribute=bAttribute;
							tNew.IsWhitespace = true; tNew.Parent = tWrap;
							tNew.NodeType=xmlntType;
							if ( xmlntType != XmlNodeType.None ) { tNew.IsNodeValue=true; }
							tNew.IndexInParent = 0; tWrap.Children=new List<XmlTreeNode>(); tWrap.Children.Add(tNew);
							lReturn.Add(tNew);
						}
					}
					// A column index at or past ColumnCount means every child was taken.
					if ( iPrevLevel >= ctLevels ) { break; }
					if ( iPrevLevel > iPrev ) { iPrev = iPrevLevel; } } else { i--; }
				int iStart = rangeStarts[iPrevLevel]; int ctMember = rangeEnds[iPrevLevel]-iStart;
				if ( ctMember < 2 ) {
					lMovedFirst.Add(Children[iStart]);
				} else {
					lMovedFirst.AddRange(Children.GetRange(iStart,ctMember));
				}
				iFirstPos+=ctMember; tFirst = Children[iFirstPos-1];
			}
			// Children left after the last run keep their order at the end; all indexes are then
			// renumbered and the new text children returned.
			if ( iFirstPos < ctSize ) {
				int ctAdd = ctSize - iFirstPos;
				if ( ctAdd < 2 ) {
					lMovedFirst.Add(Children[iFirstPos]);
				} else {
					lMovedFirst.AddRange(Children.GetRange(iFirstPos,ctAdd));
				}
			}
			Children = lMovedFirst;
			ctSize=ChildCount;
			for ( int i=0; i<ctSize; i++ ) { Children[i].IndexInParent=i; }
			return lReturn; }
		/// <summary>
		/// Adds a wrapper for group column groupLevel before the first child at or after that
		/// column, or at the end when there is none, and returns its new empty text child. The
		/// wrapper copies whitespace from the child before it, or from the following one when it
		/// comes first.
		/// </summary>
		public XmlTreeNode CreateChildNode( int groupLevel ) {
			if ( !IsInGroup ) { return null; }
			XmlTreeNode tWrap=new XmlTreeNode();
			tWrap.Name=Group.GetColumnName(groupLevel);
			tWrap.IsMarked = true; tWrap.IsTextNode=false; tWrap.IsWhitespace = true;
			tWrap.SourceNode = Group.GetColumnNode(groupLevel);
			tWrap.IsAttribute=tWrap.SourceNode.IsAttribute;
			tWrap.NodeType=tWrap.SourceNode.NodeType;
			tWrap.Parent = this;
			if ( tWrap.IsTextMarker ) {
				tWrap.IsPlaceholder=true; }
			int iPos=0;
			iPos = IndexOfNodeAtOrAfter(groupLevel);
			iPos = InsertChildAt(iPos, tWrap, false);
			if ( iPos>0 ) {
				tWrap.TrailingWhitespace=Children[iPos-1].TrailingWhitespace;
				tWrap.InnerValue=Children[iPos-1].InnerValue;
			}
			else if ( ChildCount>1 ) {
				tWrap.TrailingWhitespace=Children[1].TrailingWhitespace;
				tWrap.InnerValue=Children[1].InnerValue;
			}
			XmlTreeNode tNew;
			tNew = tWrap.AppendTextChild();
			return tNew; }
		/// <summary>
		/// Appends an empty, marked whitespace text child with this node's attribute flag and
		/// NodeType; any NodeType other than None makes it a node value.
		/// </summary>
		public XmlTreeNode AppendTextChild() {
			XmlTreeNode tNew = new XmlTreeNode();
			tNew.Name=""; tNew.IsMarked = true; tNew.IsTextNode=true;
			tNew.IsAttribute=IsAttribute;
			tNew.IsWhitespace = true; tNew.Parent = this;
			tNew.NodeType=NodeType;
			if ( tNew.NodeType != XmlNodeType.None ) { tNew.IsNodeValue=true; }
			tNew.IndexInParent = ChildCount; AddChild(tNew);
			return tNew; }
		/// <summary>
		/// Position of the first child whose group column, found by name and attribute flag, is at
		/// or after groupLevel; -1 when there is none or the node is not in a group.
		/// </summary>
		public int IndexOfNodeAtOrAfter( int groupLevel ) {
			if ( !IsInGroup ) { return -1; }
			int iPos = -1;
			int ctLevels = ChildCount;
			for ( int i=0; i<ctLevels; i++ ) {
				if ( Group.IndexOf(Children[i].Name,Children[i].IsAttribute)>=groupLevel ) {
					iPos=i; break; } }
			return iPos; }
		/// <summary>
		/// Puts newChild into oldChild's slot with its index and parent. A next sibling whose
		/// preceding node was oldChild's DOM node, or which had one while oldChild had none, now
		/// follows newChild's DOM node. Unless keepPreceding is set, newChild takes oldChild's
		/// preceding node; oldChild's own links are left alone.
		/// </summary>
		public void ReplaceChildNode( XmlTreeNode newChild, XmlTreeNode oldChild, bool keepPreceding=false ) {
			XmlTreeNode lNext = oldChild.NextSibling;
			if ( lNext != null ) {
				if ( lNext.PrecedingXmlNode == oldChild.XmlNode ||
				     ( lNext.PrecedingXmlNode != null && oldChild.XmlNode == null ) ) {
					lNext.PrecedingXmlNode = newChild.XmlNode; } }
			newChild.IndexInParent=oldChild.IndexInParent;
			Children[oldChild.IndexInParent]=newChild;
			newChild.Parent=this;
			if ( !keepPreceding ) { newChild.PrecedingXmlNode=oldChild.PrecedingXmlNode; } }
		/// <summary>
		/// An out-of-range position, negative or at or past the end, appends. Later siblings'
		/// indexes rise by one unless keepIndexes is set. Returns where the child went.
		/// </summary>
		public int InsertChildAt( int position, XmlTreeNode child, bool keepIndexes=false ) {
			int ctKids = ChildCount;
			if ( position >= 0 && position < ctKids ) {
				Children.Insert(position,child);
			} else {
				position=ChildCount;
				AddChild(child);
			}
			ctKids++;
			child.IndexInParent = position;
			child.Parent = this;
			if ( !keepIndexes ) {
				for ( int iPos = position+1; iPos<ctKids; iPos++ ) {
					Children[iPos].IndexInParent+=1; } }
			return position;
		}
		/// <summary>
		/// Moves the listed children of this node as one block to insertPos, keeping their order in
		/// moves and the others' relative order, then renumbers all indexes from 0. If any moved
		/// child sat before insertPos, the child at insertPos lands before the block. Example: [a,
		/// b, c, d] moving a to 2 gives [b, c, a, d]; moving d to 1 gives [a, d, b, c].
		/// </summary>
		public void MoveChildren( List<XmlTreeNode>[] moves, int insertPos ) {
			int iMoves=moves.Length;
			if ( iMoves==0 ) { return; }
			int iSize = ChildCount;
			List<XmlTreeNode> lTmp=new List<XmlTreeNode>();
			int[] posList=new int[iSize];
			Array.Clear(posList,0,iSize);
			int iFirstPushDown=0;
			int iPos=insertPos;
			for ( int i=0; i<iMoves; i++ ) {
				for ( int ct=moves[i].Count, j=0; j<ct; j++ ) {
					XmlTreeNode moved=moves[i][j];
					// Each moved child's IndexInParent must be its current slot.
					int origOrder=moved.IndexInParent; posList[origOrder]=1;
					if ( origOrder < insertPos ) { iFirstPushDown=1; }
					iPos++;
				}
			}
			iPos=0;
			for ( int i=0; i<insertPos+iFirstPushDown; i++ ) {
				if ( posList[i] == 0 ) {
					lTmp.Add(Children[i]); Children[i].IndexInParent=iPos; iPos++; }
			}
			for ( int i=0; i<iMoves; i++ ) {
				for ( int ct=moves[i].Count, j=0; j<ct; j++ ) {
					XmlTreeNode moved=moves[i][j];
					lTmp.Add(moved); moved.IndexInParent=iPos; iPos++; }
			}
			for ( int i=insertPos+iFirstPushDown; i<iSize; i++ ) {
				if ( posList[i] == 0 ) {
					lTmp.Add(Children[i]); Children[i].IndexInParent=iPos; iPos++; }
			}
			Children=lTmp;
		}
		/// <summary>
		/// MoveChildren, with the XML following: each moved node that has one goes, with the
		/// whitespace before it, right after the XML of the nearest earlier sibling that has one
		/// in the same parent, or first in the parent.
		/// </summary>
		public void ReorderChildren( List<XmlTreeNode>[] moves, int insertPos ) {
			MoveChildren(moves,insertPos);
			if ( XmlNode==null ) { return; }
			foreach ( List<XmlTreeNode> lMoved in moves ) {
				foreach ( XmlTreeNode moved in lMoved ) {
					XmlNode xmlnNode=moved.XmlNode;
					if ( xmlnNode==null ) { continue; }
					// An attribute cell's XML node is the element; its attribute follows the
					// attribute cell before it.
					if ( moved.IsAttribute ) {
						XmlAttribute xmlaMoved=XmlNode.Attributes[moved.Name];
						if ( xmlaMoved==null ) { continue; }
						XmlTreeNode tPrevAttr=moved.PreviousSibling;
						XmlAttribute xmlaPrev=( tPrevAttr!=null && tPrevAttr.IsAttribute ) ? XmlNode.Attributes[tPrevAttr.Name] : null;
						if ( xmlaPrev!=null ) { XmlNode.Attributes.InsertAfter(xmlaMoved,xmlaPrev); }
						else { XmlNode.Attributes.Prepend(xmlaMoved); }
						continue; }
					// Moved nodes whose DOM node is not a direct child of this DOM node keep their
					// DOM place.
					if ( xmlnNode.ParentNode!=XmlNode ) { continue; }
					XmlNode xmlnWhite=moved.PrecedingXmlNode;
					// The preceding node travels along only when it is a separate whitespace node
					// under the same DOM parent.
					if ( xmlnWhite==xmlnNode || !UiHelper.IsWhitespaceNode(xmlnWhite) || xmlnWhite.ParentNode!=XmlNode ) { xmlnWhite=null; }
					XmlTreeNode tPrev=moved.FindSiblingWithXmlNode(true);
					XmlNode xmlnPrev=( tPrev!=null && tPrev.XmlNode.ParentNode==XmlNode ) ? tPrev.XmlNode : null;
					// A null reference in InsertAfter puts the node first in the parent.
					XmlNode.InsertAfter(xmlnNode,xmlnPrev);
					if ( xmlnWhite!=null ) { XmlNode.InsertBefore(xmlnWhite,xmlnNode); }
				}
			}
		}
		/// <summary>
		/// Unwraps each text marker into its first child in the same slot. Removes children flagged
		/// whitespace and, unless keepWhitespaceAfter, attribute cells or DOM-less elements whose
		/// single text-like child is whitespace. Indexes drop by the number removed before them:
		/// [x, w, y] with w removed leaves y at index 1.
		/// </summary>
		public void RemoveWhitespaceChildren( bool keepWhitespaceAfter ) {
			int iCt = ChildCount; int iShift=0;
			for ( int i=0; i<iCt; i++ ) {
				XmlTreeNode child = Children[i];
				if ( child.IsTextMarker ) {
					XmlTreeNode eVal = child.ChildrenOrEmpty[0];
					int x=child.IndexInParent - iShift;
					Children[i]=eVal;
					eVal.IndexInParent=x;
					eVal.Parent = this;
				} else {
					bool bWhite=child.IsWhitespace;
					bool bWhiteAfter=false;
					if ( !child.IsTextNode ) {
						if ( child.HasSingleTextLikeChild && (!keepWhitespaceAfter) ) {
							if ( child.IsAttribute || child.XmlNode==null ) {
								XmlTreeNode eFirst=child.FirstChildUnwrapped;
								if ( eFirst != null && eFirst.IsWhitespace ) { bWhiteAfter=true; }
							}
						}
					}
					if ( bWhite || bWhiteAfter ) {
						Children.RemoveAt(i); iCt--; iShift++; i--; continue;
					}
				}
				child.IndexInParent-=iShift;
			}
		}
		/// <summary>
		/// For a group member, true when the SourceIndex values of the non-whitespace children
		/// never decrease: [0, 2, 2] passes and [0, 2, 1] fails. Non-members return true.
		/// </summary>
		public bool IsGroupOrdered() {
			int iDepth=GroupIndex;
			if ( iDepth>=0 ) {
				int ctKids=ChildCount;
				int iOldNext=-1;
				for ( int i=0; i<ctKids; i++ ) {
					XmlTreeNode child = Children[i];
					if ( !child.IsWhitespace ) {
						if ( child.SourceIndex < iOldNext ) {
							return false; }
						iOldNext=child.SourceIndex;
					}
				}
			}
			return true;
		}
		/// <summary>
		/// For a group member, sorts the children into ColumnCount lists by SourceIndex, in child
		/// order, so every SourceIndex must lie in 0..ColumnCount-1. Returns null outside a group
		/// or without a Group.
		/// </summary>
		public List<XmlTreeNode>[] GetChildrenBySourceIndex() {
			int iDepth=GroupIndex;
			if ( iDepth>=0 ) {
				int ctKids=ChildCount;
				NodeGroup ilnRoot=Group;
				if ( ilnRoot != null ) {
					int ctSize  = ilnRoot.ColumnCount;
					List<XmlTreeNode>[] prsOutOfOrder=new List<XmlTreeNode>[ctSize];
					for ( int i=0; i<ctSize; i++ ) { prsOutOfOrder[i]=new List<XmlTreeNode>(); }
					for ( int i=0; i<ctKids; i++ ) {
						XmlTreeNode xd=Children[i];
						prsOutOfOrder[xd.SourceIndex].Add(xd);
					}
					return prsOutOfOrder; } }
			return null; }
		public void MarkOriginalChanged() {
			XmlTreeNode lWatch = Original;
			if ( lWatch != null ) {
				lWatch.IsSourceChanged = true;
			}
		}
		/// <summary>
		/// Ignores out-of-range positions; otherwise flags the removed child's Original and lowers
		/// the later siblings' indexes.
		/// </summary>
		public void RemoveChildAt( int position ) {
			int ctKids = ChildCount;
			if ( position >= 0 && position < ctKids ) {
				Children[position].MarkOriginalChanged();
				Children.RemoveAt(position); ctKids--;
				for ( int iPos = position; iPos<ctKids; iPos++ ) {
					Children[iPos].IndexInParent-=1; } }
		}
		/// <summary>
		/// Neither AddChild nor InsertChild sets the child's Parent or IndexInParent.
		/// </summary>
		public void AddChild( XmlTreeNode child ) {
			if ( Children == null ) {
				Children = new List<XmlTreeNode>(); }
			Children.Add(child);
		}
		public void InsertChild( int position, XmlTreeNode child ) {
			if ( Children == null ) {
				Children = new List<XmlTreeNode>(); }
			Children.Insert(position,child);
		}
		public XmlTreeNode FindParentWithXmlNode() {
			XmlTreeNode ancestor = Parent;
			while ( ancestor != null ) {
				if ( ancestor.XmlNode != null ) { break; }
				ancestor=ancestor.Parent;
			}
			return ancestor;
		}
		/// <summary>
		/// Climbs from this node while ancestors lack a DOM node and returns the highest node
		/// reached: the child of the nearest ancestor that has one, or the root.
		/// CreateMissingXmlNodes creates nodes from there down.
		/// </summary>
		public XmlTreeNode FindTopWithoutXmlNode() {
			XmlTreeNode top = this; XmlTreeNode ancestor=top.Parent;
			while ( ancestor != null ) {
				if ( ancestor.XmlNode != null ) { break; }
				top = ancestor; ancestor = ancestor.Parent;
			}
			return top;
		}
		/// <summary>
		/// Compares a query rectangle with the node's cells, taking spans as inclusive ends.
		/// Returns 0 when the node has no cell or the two are apart, 2 when the query lies inside,
		/// and 1 when they overlap. Example: Row 3, RowSpan 2 against atRow 4, rowCount 1 fits,
		/// since 4 and 5 lie within 3..5.
		/// </summary>
		public int ComputeOverlap( int atRow, int atColumn, int rowCount, int columnCount ) {
			if ( Row < 0 || Column < 0 ) { return 0; }
			if ( Row <= atRow && (atRow+rowCount) <= (Row+RowSpan) &&
			     Column <= atColumn && (atColumn+columnCount) <= (Column+ColumnSpan) ) { return 2; }
			if ( atColumn > Column+ColumnSpan || Column > atColumn+columnCount ||
			     atRow > Row+RowSpan || Row > atRow+rowCount ) { return 0; }
			return 1; }
		/// <summary>
		/// Climbs from this node, with group members replaced by their header, to the first node
		/// whose cells contain the query; null when none does.
		/// </summary>
		public XmlTreeNode FindContainingNode( int atRow, int atColumn, int rowCount,
		                               int columnCount ) {
			XmlTreeNode tPos = this; int ordXY;
			while ( tPos != null ) {
				if ( tPos.IsInGroup && tPos.Group.Header != null ) { tPos=tPos.Group.Header; }
				ordXY = tPos.ComputeOverlap(atRow, atColumn, rowCount, columnCount);
				if ( ordXY == 2 ) { break; }
				tPos = tPos.Parent; }
			return tPos; }
		/// <summary>
		/// Nearest node with a source index, this one included.
		/// </summary>
		public XmlTreeNode FindSourceAncestor() {
			XmlTreeNode node = this;
			while ( node!=null ) {
				if ( node.SourceIndex >= 0 ) { return node; }
				node=node.Parent;
			}
			return null; }
		/// <summary>
		/// Header of the group of the nearest strict ancestor that is in a group; null when no
		/// ancestor is.
		/// </summary>
		public XmlTreeNode ParentElement() {
			XmlTreeNode node = this;
			do {
				if ( node.Parent==null ) { return null; }
				node=node.Parent;
			}
			while ( !node.IsInGroup );
			return node.Group.Header;
		}
		public NodeGroup ParentGroup() {
			XmlTreeNode tagDisp=ParentElement();
			if ( tagDisp != null ) {
				return tagDisp.Group;
			}
			return null; }
		/// <summary>
		/// Like ParentElement, but returns that grouped ancestor itself.
		/// </summary>
		public XmlTreeNode FindParentElementOrRoot() {
			XmlTreeNode node = this;
			do {
				if ( node.Parent==null ) { return null; }
				node=node.Parent;
			}
			while ( !node.IsInGroup );
			return node;
		}
		/// <summary>
		/// Climbs to the first node with a source index whose ParentElement is element. Returns
		/// that node when it has a column, else the most recent node with a column seen below it,
		/// or null. Reaching the root first returns null.
		/// </summary>
		public XmlTreeNode FindVisibleAncestorIn( XmlTreeNode element ) {
			XmlTreeNode xdInside = null;
			XmlTreeNode ePar=this;
			while ( true ) {
				if ( ePar.Column >= 0 ) { xdInside=ePar; }
				if ( ePar.SourceIndex >= 0 ) { if ( ePar.ParentElement()==element ) {
						if ( ePar.Column >= 0 ) { return ePar; } return xdInside; } }
				if ( ePar.Parent == null ) { return null; }
				ePar = ePar.Parent;
			}
		}
		/// <summary>
		/// Climbs to the top, stepping from a group member to its header before each parent step.
		/// </summary>
		public XmlTreeNode RootNode() {
			XmlTreeNode node = this;
			while ( node.Parent!=null ){
				if ( node.IsInGroup ) { node=node.Group.Header; }
				node=node.Parent;
			}
			return node; }
		/// <summary>
		/// Records the path from this node to the root as child indexes, group positions and column
		/// indexes, then replays it from the root downward. The replay takes group members by
		/// position, columns through GetColumnNode and children by index. Any exception, such as an
		/// index out of range, returns this node.
		/// </summary>
		public XmlTreeNode ResolveCurrentNode() { List<int> iPos = new List<int>();
			List<int> iInlinePos = new List<int>();
			List<int> iInlineParent=new List<int>();
			XmlTreeNode eMax;
			try {
				eMax=this;
				XmlTreeNode t=eMax;
				while ( true ) {
					int iCmp;
					iCmp=eMax.IndexInParent;
					// A text child of a text marker is recorded at slot 0.
					if ( eMax.IsTextNode && eMax.Parent.IsTextMarker ) { iCmp=0; }
					iPos.Add(iCmp);
					iInlineParent.Add(eMax.GroupIndex);
					if ( eMax==this && eMax.IsMarked && eMax.SourceIndex>=0 ) {
						iInlinePos.Add(eMax.SourceIndex);
						iInlineParent.Add(-1);
						eMax=eMax.Group.Header;
						iPos.Add(eMax.IndexInParent);
					}
					if ( eMax.IsInGroup ) { eMax=eMax.Group.Header; }
					iInlinePos.Add(-1);
					if ( eMax==null ) { break; }
					t=eMax; eMax = eMax.Parent;
					if (eMax==null) { break; }
				}
				int ctPos=iPos.Count;
				eMax=t;
				for ( int iStep=ctPos-2; iStep>=0; iStep-- ) {
					int iPosVal=iPos[iStep];
					int iInlineVal=iInlinePos[iStep];
					int iParentInlinePos=iInlineParent[iStep+1];
					if ( iParentInlinePos >=0 ) {
						eMax = eMax.Group.Members[iParentInlinePos];
						eMax = eMax.Children[iPosVal];
					} else if ( iInlineVal >=0 ) {
						XmlTreeNode eNext = eMax.Group.GetColumnNode( iInlineVal );
						if ( eNext != null ) { eMax=eNext; }
					} else {
						eMax = eMax.Children[iPosVal];
					}
				}
			}
			catch {
				eMax=this;
			}
			return eMax; }
		/// <summary>
		/// Internal subset of the document held by the root's DOM node, cast to XmlDocument; empty
		/// when there is no DOM node, document type or subset.
		/// </summary>
		public string GetInternalSubset() {
			string strInternalSubset="";
			XmlTreeNode eTreeBase=RootNode();
			if ( eTreeBase != null ) {
				if ( eTreeBase.XmlNode != null ) {
					XmlDocumentType xdocDTD=((XmlDocument)eTreeBase.XmlNode).DocumentType;
					if ( xdocDTD != null ) {
						strInternalSubset=xdocDTD.InternalSubset;
						if ( strInternalSubset==null ) { strInternalSubset=""; } } }
			}
			return strInternalSubset; }
		/// <summary>
		/// First text child, unwrapping a text marker; a group run is skipped by jumping to the
		/// index of its LastRowNode.
		/// </summary>
		public XmlTreeNode FirstTextChild {
			get {
				for ( int i=0, iLast=ChildCount; i<iLast; i++ ) {
					XmlTreeNode ti=Children[i];
					if ( ti.IsTextMarker ) {
						return ti.Children[0];
					} else if ( ti.IsTextNode ) {
						return ti;
					} else if ( ti.IsInGroup && ti.Group!=null ) {
						i=ti.Group.LastRowNode.IndexInParent; } }
				return null; } }
		/// <summary>
		/// Like FirstTextChild but starts at startIndex and returns the slot; a marker's own slot
		/// counts.
		/// </summary>
		public int IndexOfTextChild( int startIndex ) {
			for ( int i=startIndex, iLast=ChildCount; i<iLast; i++ ) {
				XmlTreeNode ti=Children[i];
				if ( ti.IsTextMarker ) {
					return i;
				} else if ( ti.IsTextNode ) {
					return i;
				} else if ( ti.IsInGroup && ti.Group!=null ) {
					i=ti.Group.LastRowNode.IndexInParent; } }
			return -1; }
		/// <summary>
		/// Puts the marker's first child into the marker's slot in the parent and returns it; a
		/// collapsed parent left with only text is expanded. Nodes that are not markers return
		/// themselves.
		/// </summary>
		public XmlTreeNode UnwrapTextMarker() {
			if ( IsTextMarker ) {
				XmlTreeNode t=ChildrenOrEmpty[0];
				int iNewPos=IndexInParent;
				Parent.Children[iNewPos]=t;
				t.IndexInParent=iNewPos;
				t.Parent = Parent;
				if ( Parent.IsCollapsed && Parent.HasOnlyTextChild ) {
					Parent.IsCollapsed=false;
				}
				return t;
			}
			return this; }
		public XmlTreeNode FirstChildUnwrapped {	get { XmlTreeNode first=null;
				if ( ChildCount>0 ) { first=Children[0];
					if ( first.IsTextMarker ) { first=first.Children[0]; } }
				return first; } }
		/// <summary>
		/// Unwraps only a marker without a source index.
		/// </summary>
		public XmlTreeNode FirstChildUnwrappedIfUnsourced {	get { XmlTreeNode first=null;
				if ( ChildCount>0 ) { first=Children[0];
					if ( first.IsTextMarker && first.SourceIndex<0 ) { first=first.Children[0]; } }
				return first; } }
		public XmlTreeNode ParentSkippingUnsourcedMarker {	get { XmlTreeNode ancestor=null;
				ancestor=Parent;
				if ( ancestor!=null && ancestor.IsTextMarker && ancestor.SourceIndex<0 ) { ancestor=ancestor.Parent; } return ancestor; } }
		/// <summary>
		/// The parent, or the grandparent when the parent is any text marker.
		/// </summary>
		public XmlTreeNode GrandParent{ get { XmlTreeNode ancestor=null;
				ancestor=Parent;
				if ( ancestor!=null && ancestor.IsTextMarker ) { ancestor=ancestor.Parent; }
				return ancestor; } }
		/// <summary>
		/// The node's own name for text; else the first text child's name; else the label of the
		/// first text marker child; else empty.
		/// </summary>
		public string Label() {
			if ( IsTextNode ) { return Name; }
			foreach ( XmlTreeNode xd in ChildrenOrEmpty ) {
				if ( xd.IsTextNode ) { return xd.Name; } }
			foreach ( XmlTreeNode xd in ChildrenOrEmpty ) {
				if ( xd.IsTextMarker ) { return xd.Label(); } }
			return "";
		}
		/// <summary>
		/// Nearest node with a cell: this one, then a direct child when searchChildren is set, then
		/// ancestors, where later group members jump to their header.
		/// </summary>
		public XmlTreeNode FindMatchingNode( bool searchChildren ) {
			if ( Row>=0 && Column>=0 ) { return this; }
			XmlTreeNode tPos;
			if ( searchChildren ) { foreach ( XmlTreeNode t in ChildrenOrEmpty ) {
					if ( t.Row>=0 && t.Column>=0 ) { return t; } } }
			tPos=this; while ( tPos!=null ) {
				if ( tPos.Row>=0 && tPos.Column>=0 ) { break; }
				if ( tPos.GroupIndex>0 && tPos.Group!=null ) { tPos=tPos.Group.Header; }
				else { tPos=tPos.Parent; } }
			return tPos; }
		/// <summary>
		/// Cell rectangle in grid units: X is Column, Y is Row and the size is the spans. A node
		/// without a cell borrows one from the nearest ancestor. A later group member that passes
		/// IsLastInDocument sits on its header's layout line: top is header row + 2 + the line's
		/// top, one column right of the header and Group.ColumnCount wide. Example: header row 5
		/// and line top 3 give top 10.
		/// </summary>
		public Rectangle GetBounds() {
			if ( Row>=0 && Column>=0 ) { return new Rectangle(Column,Row,
			                                             ColumnSpan,RowSpan); }
			XmlTreeNode tPos=this; while ( tPos!=null ) {
				if ( tPos.Row>=0 && tPos.Column>=0 ) {
					if ( tPos.GroupIndex==0 && tPos.LayoutSource!=null && !tPos.IsCollapsed ) {
						if ( tPos.LayoutSource.Lines.Count>tPos.GroupIndex ) {
							Rectangle lastCaretPos = tPos.LayoutSource.GetBounds(-1,-1,0,-1);
							int iStartHeight=lastCaretPos.Top;
							int iHeight=lastCaretPos.Height-1;
							int iTop=tPos.Group.Header.Row+2+iStartHeight;
							int iLeft=tPos.Group.Header.Column+1;
							int iWidth=tPos.Group.ColumnCount;
							return new Rectangle(iLeft,iTop,iWidth,iHeight);
						} else {
							return new Rectangle(tPos.Column,tPos.Row,tPos.ColumnSpan,tPos.RowSpan); } }
					return new Rectangle(tPos.Column,tPos.Row,tPos.ColumnSpan,tPos.RowSpan);
				} else if ( tPos.GroupIndex>0 && tPos.Group!=null ) {
					TextLayout lCaret = tPos.Group.Header.LayoutSource;
					if ( tPos.IsLastInDocument && lCaret != null && !tPos.Group.Header.IsCollapsed ) {
						if ( lCaret.Lines.Count>tPos.GroupIndex  ) {
							Rectangle lastCaretPos = lCaret.GetBounds(-1,-1,tPos.GroupIndex,-1);
							int iStartHeight=lastCaretPos.Top;
							int iHeight=lastCaretPos.Height-1;
							int iTop=tPos.Group.Header.Row+2+iStartHeight;
							int iLeft=tPos.Group.Header.Column+1;
							int iWidth=tPos.Group.ColumnCount;
							return new Rectangle(iLeft,iTop,iWidth,iHeight);
						} else { tPos=tPos.Group.Header; } }
					else { tPos=tPos.Group.Header; }
				} else { tPos=tPos.Parent; } }
			return new Rectangle(-1,-1,-1,-1); }
		public XmlTreeNode FindChildByValue( int value ) {
			// First child whose SourceIndex equals value, or null.
			XmlTreeNode xdTag=ChildrenOrEmpty.Find( x=>(x.SourceIndex==value) );
			return xdTag;
		}
		public XmlTreeNode FindChildByNameAndFlag( string childName, bool isAttribute ) {
			XmlTreeNode xdFind;
			// "<Text>" finds the first non-attribute text child and ignores isAttribute.
			if ( childName=="<Text>" ) {
				xdFind=ChildrenOrEmpty.Find( x=>(x.IsTextNode && !x.IsAttribute) );
			} else {
				xdFind=ChildrenOrEmpty.Find( x=>(x.Name==childName && x.IsAttribute==isAttribute) );
			}
			return xdFind;
		}
		/// <summary>
		/// Names of the non-text children in order, attributes prefixed with "@", skipping
		/// whitespace ones unless skipWhitespace is false. An empty name is not added, and when
		/// that child is grouped the scan jumps to its group's LastRowNode index.
		/// </summary>
		public List<string> GetChildNames( bool skipWhitespace = true ) {
			XmlTreeNode t;
			List<string> tagNames = new List<string>();
			string strToAdd = "";
			int iCtKids = ChildCount;
			for ( int i=0; i<iCtKids; i++ ) {
				t=Children[i];
				if ( !t.IsTextNode ) {
					if ( skipWhitespace ) { if ( t.IsWhitespace ) { continue; } }
					string strAdd = t.Name;
					if ( t.IsAttribute ) { strAdd = "@" + strAdd; }
					if ( strAdd != strToAdd ) { tagNames.Add(strAdd); }
					else if ( t.IsInGroup && t.Group!=null ) { i=t.Group.LastRowNode.IndexInParent; } } }
			return tagNames; }
		/// <summary>
		/// Looks only at the first AttributeCount children, which assumes attributes come first.
		/// </summary>
		public XmlTreeNode FindChildByName( string childName ) {
			int ctKids = AttributeCount;
			for ( int i=0; i<ctKids; i++ ) {
				XmlTreeNode xd = ChildrenOrEmpty[i];
				if ( xd.Name==childName ) { return xd; } }
			return null; }
		public int LinePrefixWidth {
			get { return linePrefixWidth; } set { linePrefixWidth=value; } }
		/// <summary>
		/// Resets this node's scan start and clears IsVisited on its children, which also clears
		/// their own scan starts.
		/// </summary>
		public void ClearVisited() { linePrefixWidth=0;
			foreach ( XmlTreeNode ti in ChildrenOrEmpty ) {
				ti.IsVisited=false; } }
		/// <summary>
		/// Index of the first unvisited child at or after linePrefixWidth, saved there so later
		/// calls start from it. Returns ChildCount when every child is visited, without moving the
		/// start.
		/// </summary>
		public int FirstUnmarkedIndex {
			get { int ctKids=ChildCount;
				for ( int i=linePrefixWidth; i<ctKids; i++ ) {
					if ( Children[i].IsVisited==false ) { linePrefixWidth=i; return i; } }
				return ChildCount; } }
		/// <summary>
		/// Grouped nodes use HeaderFont; other non-text nodes use ElementFont, or AttributeFont
		/// when marked with a source index; remaining text uses TextFont.
		/// </summary>
		public Font ResolveFont( EditorSettings settings ) {
			Font fntTag = settings.TextFont;
			if ( IsInGroup ) { fntTag=settings.HeaderFont; }
			if ( !IsInGroup && !IsTextNode ) { fntTag=settings.ElementFont; }
			if ( !IsInGroup && !IsTextNode && SourceIndex>=0 && IsMarked ) { fntTag=settings.AttributeFont; }
			return fntTag;
		}
		/// <summary>
		/// Collects the names of the parent's non-text children with the same attribute flag, this
		/// node included, each also without its prefix, and passes them to
		/// UiHelper.CreateUniqueName. Needs a Parent.
		/// </summary>
		public string DocumentTypeInfo( bool forAttributes ) {
			List<string> lAttrNames=new List<string>();
			foreach ( XmlTreeNode ti in Parent.ChildrenOrEmpty ) {
				if ( ti.IsAttribute==forAttributes && !ti.IsTextNode ) {
					lAttrNames.Add(ti.Name);
					int iCol = ti.Name.IndexOf(':');
					if ( iCol > 0 ) {
						lAttrNames.Add(ti.Name.Substring(iCol+1));
					}
				}
			}
			return UiHelper.CreateUniqueName(forAttributes, lAttrNames,(XmlAttributeCollection)null); }
		/// <summary>
		/// With merge, empty text or a whitespace-only element becomes marked whitespace and
		/// unmodified. Otherwise the node becomes unmarked, non-whitespace and modified, and so,
		/// recursively, does a whitespace parent with no source index.
		/// </summary>
		public void SetMarkedState( bool merge ) {
			bool bAllWhiteMerged=false;
			if ( IsTextNode ) {
				bAllWhiteMerged = merge && Name.Length==0;
			} else {
				bAllWhiteMerged = merge && IsWhitespaceOnly;
			}
			if ( bAllWhiteMerged ) {
				IsMarked=true; IsWhitespace=true; IsModified=false;
			} else {
				IsMarked=false; IsWhitespace=false; IsModified=true;
				// Hide tags if we're showing text.
				if ( Parent!=null ) {
					if ( Parent.IsWhitespace && Parent.SourceIndex<0 ) {
						Parent.SetMarkedState(false); } } }
		}
		/// <summary>
		/// Flags this node modified and climbs through whitespace parents without a source index.
		/// An element that is already modified stops the climb; text nodes continue in every case.
		/// </summary>
		public void MarkAncestorsModified() {
			if ( IsTextNode ) {
				IsModified=true;
			} else {
				if ( IsModified ) { return; }
				IsModified=true;
			}
			if ( Parent!=null ) {
				if ( Parent.IsWhitespace && Parent.SourceIndex<0 ) {
					Parent.MarkAncestorsModified();
				} }
		}
		/// <summary>
		/// Setting GroupId to -1 takes each child out of IsInGroup; Group and GroupIndex stay as
		/// they were.
		/// </summary>
		public void ClearChildValues() {
			if ( Children!=null ) {
				foreach ( XmlTreeNode ti in Children ) {
					ti.GroupId=-1; } }
		}
		/// <summary>
		/// Clears the cells of all descendants, not of this node.
		/// </summary>
		public void ResetChildPositions() {
			foreach ( XmlTreeNode ti in ChildrenOrEmpty ) {
				ti.Row=-1; ti.Column=-1;
				ti.ResetChildPositions(); }
		}
	}
}

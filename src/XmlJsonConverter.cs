/*
 * Converts between JSON text and an XML document, carrying the JSON layout whitespace inside XML
 * whitespace nodes so that a round trip can reproduce the original spacing. TryParse scans the
 * JSON source into a flat list of entries held in parallel lists (name, value, depth, next entry
 * at the same depth, padding, text offset). AssignElementNames then renames entries that are not
 * valid XML names, and BuildDocument with AppendElements turns the list into a
 * PreservingXmlDocument. ConvertElement goes the other way: CollectChildren and WriteNode walk an
 * XML element, write JSON into a StringBuilder and record entries and offsets, and the generated
 * JSON then replaces the source text. ComputeErrorPosition and GetNodePath read the entry lists
 * left by whichever conversion ran last, so they need a prior conversion.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;

namespace XmlEditor
{
	/// <summary>
	/// Every list field below is indexed by entry number. Entry 0 is the root, and entries appear
	/// in document order, with each entry's depth saying how deep it is nested.
	/// </summary>
	public class XmlJsonConverter
	{
		/// <summary>
		/// Holds the JSON source for TryParse; ConvertElement overwrites it with the JSON it
		/// generates, and later position lookups read that text.
		/// </summary>
		private string text;
		private int textLength;
		/// <summary>
		/// Parse cursor into text, advanced by SkipWhitespace, NextChar, Expect and the Parse
		/// methods.
		/// </summary>
		private int position;
		private Indenter indenter;
		private bool hasError;
		private string errorMessage;
		public int errorLine;
		public int errorColumn;
		/// <summary>
		/// Zero-based line of the current cursor, advanced by SkipWhitespace while parsing and by
		/// AppendNewLine while writing; SetError reports it.
		/// </summary>
		private int currentLine;
		/// <summary>
		/// Offset where the current line starts; SetError measures the error column from here.
		/// </summary>
		private int lineStart;
		private int maxDepth;
		private int elementCount;
		private int attributeCount;
		private int textCount;
		private string rootName;
		private string itemName;
		private string keyAttribute;
		private string arrayAttribute;
		private string objectAttribute;
		/// <summary>
		/// XML node whose position in the generated JSON ConvertElement reports through startLine
		/// and startColumn; targetOffset stays 0 until that node is written.
		/// </summary>
		private XmlNode targetNode;
		private int targetOffset;
		/// <summary>
		/// Zero-based line and column results of ConvertElement and ComputeErrorPosition.
		/// </summary>
		public int startLine;
		public int startColumn;
		private StringBuilder output;
		private PreservingXmlDocument document;
		/// <summary>
		/// Per-entry object whitespace filled by the JSON parser: slot 0 before the key, 1 between
		/// key and colon, 2 after the colon, 3 after the value, and 4, when not null, inside an
		/// empty object.
		/// </summary>
		private List<string[]> paddings;
		/// <summary>
		/// Per-entry array whitespace: slot 0 before an array item (plus the inner text of an empty
		/// array), slot 1 after the item, before its ',' or ']'.
		/// </summary>
		private List<string[]> arrayPaddings;
		/// <summary>
		/// Entry names as used in JSON; keys that start with a digit, '.', '-' or '_', or are
		/// empty, carry an extra leading '_'.
		/// </summary>
		private List<string> names;
		/// <summary>
		/// Filled only in one of two ways. After TryParse it holds the XML-safe replacement for a
		/// renamed entry. After ConvertElement it holds the XML element name of a keyed entry.
		/// Otherwise the slot is null.
		/// </summary>
		private List<string> originalNames;
		/// <summary>
		/// Scalar text of an entry, or null for objects, arrays and entries without a single text
		/// value.
		/// </summary>
		private List<string> values;
		/// <summary>
		/// Set for single-item or empty arrays so the XML element gets the array attribute and
		/// converts back to an array.
		/// </summary>
		private List<bool> isArray;
		private List<bool> isEmptyObject;
		/// <summary>
		/// Nesting depth per entry; a child sits exactly one deeper than the entry that contains
		/// it, and children directly follow their parent.
		/// </summary>
		private List<int> depths;
		/// <summary>
		/// Index of the next entry recorded at the same depth, or -1. The link follows document
		/// order at that depth, so it can cross into the next parent; callers that need true
		/// siblings also compare depths.
		/// </summary>
		private List<int> nextSiblings;
		private int lastAtDepthCapacity;
		/// <summary>
		/// Last entry index seen at each depth, used to link nextSiblings; grown by the LastAtDepth
		/// setter.
		/// </summary>
		private int[] lastAtDepth;
		/// <summary>
		/// Text offset per entry. While parsing it ends at the value's end; while writing it points
		/// into the generated output. FindEntryAtOffset binary-searches it, so it must ascend.
		/// </summary>
		private List<int> offsets;
		/// <summary>
		/// Set after a comma when the next entry's offset is not yet known; a leaf written while it
		/// is set adds its own entry.
		/// </summary>
		private bool offsetPending;
		/// <summary>
		/// When set, depth-1 elements built from JSON get neither key nor array attributes.
		/// </summary>
		private bool unwrapSingles;
		/// <summary>
		/// The converter is built around one source text; each TryParse or ConvertElement call
		/// resets the per-conversion state.
		/// </summary>
		public XmlJsonConverter( string sourceText )
		{
			text = sourceText;
			textLength = text.Length;
			Initialize();
		}
		~XmlJsonConverter()
		{
			text = "";
			document = null;
			output = null;
			targetNode = null;
			lastAtDepth = null;
			if( paddings != null )
			{
				paddings.Clear();
				paddings = null;
			}
			if( arrayPaddings != null )
			{
				arrayPaddings.Clear();
				arrayPaddings = null;
			}
			if( names != null )
			{
				names.Clear();
				names = null;
			}
			if( originalNames != null )
			{
				originalNames.Clear();
				originalNames = null;
			}
			if( values != null )
			{
				values.Clear();
				values = null;
			}
			if( depths != null )
			{
				depths.Clear();
				depths = null;
			}
			if( nextSiblings != null )
			{
				nextSiblings.Clear();
				nextSiblings = null;
			}
			if( isArray != null )
			{
				isArray.Clear();
				isArray = null;
			}
			if( isEmptyObject != null )
			{
				isEmptyObject.Clear();
				isEmptyObject = null;
			}
			if( offsets != null )
			{
				offsets.Clear();
				offsets = null;
			}
		}
		/// <summary>
		/// Called only from the constructor; the entry lists stay null until a conversion calls
		/// ResetEntries.
		/// </summary>
		private void Initialize()
		{
			document = null;
			output = null;
			indenter = null;
			InitializeNames();
			ResetCounters();
			ResetError();
		}
		/// <summary>
		/// Starts a fresh set of entry lists; both TryParse and ConvertElement call this before
		/// recording anything.
		/// </summary>
		private void ResetEntries()
		{
			paddings = new List<string[]>();
			arrayPaddings = new List<string[]>();
			names = new List<string>();
			originalNames = new List<string>();
			values = new List<string>();
			depths = new List<int>();
			nextSiblings = new List<int>();
			isArray = new List<bool>();
			isEmptyObject = new List<bool>();
			// Initial depth capacity; the LastAtDepth setter grows the array when parsing goes
			// deeper.
			lastAtDepthCapacity = 50;
			lastAtDepth = new int[ lastAtDepthCapacity ];
			Array.Clear( lastAtDepth, 0, lastAtDepthCapacity );
			offsets = new List<int>();
		}
		/// <summary>
		/// The root, item, key, array and object marker names are produced at runtime by
		/// UiHelper.Decode from fixed byte arrays.
		/// </summary>
		private void InitializeNames()
		{
			rootName		= UiHelper.Decode( new byte[]{98,95,95,68}, 48 );
			itemName		= UiHelper.Decode( new byte[]{171,207,207,171}, 226 );
			keyAttribute	= UiHelper.Decode( new byte[]{208,201,213,212,148,212,219,215,223,148,151,151}, 186 );
			arrayAttribute	= UiHelper.Decode( new byte[]{119,110,114,115,51,124,111,111,124,100,51,48,48}, 29 );
			objectAttribute	= UiHelper.Decode( new byte[]{170,179,175,174,238,165,173,176,180,185,238,237,237}, 192 );
			maxDepth = 0;
			attributeCount = 0;
			elementCount = 0;
			textCount = 0;
		}
		private void ResetCounters()
		{
			maxDepth = 0;
			attributeCount = 0;
			elementCount = 0;
			textCount = 0;
		}
		private void ResetError()
		{
			hasError			= false;
			errorLine			= -1;
			errorColumn			= -1;
		}
		/// <summary>
		/// Null until TryParse has built a document.
		/// </summary>
		public PreservingXmlDocument Document
		{
			get
			{
				if( document == null )
				{
					return null;
				}
				return document;
			}
		}
		public string SourceText
		{
			get { return text; }
		}
		public bool HasError
		{
			get { return hasError; }
		}
		public string ErrorMessage
		{
			get { return errorMessage; }
		}
		/// <summary>
		/// Links the previous entry at the given depth to the entry just added, so nextSiblings
		/// chains entries at the same depth. Setting it before LastAtDepth matters, since that
		/// setter overwrites the slot read here.
		/// </summary>
		private int LinkSibling
		{
			set
			{
				int previous = lastAtDepth[ value ];
				// Index 0 is the root and is never linked, which also makes an unset slot (0) a
				// no-op.
				if( previous > 0 )
				{
					nextSiblings[ previous ] = EntryCount - 1;
				}
			}
		}
		/// <summary>
		/// Moves the last added entry's offset to the current cursor, i.e. just past the value that
		/// was parsed.
		/// </summary>
		private void UpdateLastOffset()
		{
			int entry = EntryCount - 1;
			offsets[ entry ] = position;
		}
		/// <summary>
		/// Records the entry just added as the latest at this depth. For example, with capacity 50
		/// a depth of 45 grows the array to 95 slots before the store.
		/// </summary>
		private int LastAtDepth
		{
			set
			{
				if( value >= lastAtDepthCapacity - 5 )
				{
					lastAtDepthCapacity = value + 50;
					Array.Resize( ref lastAtDepth, lastAtDepthCapacity );
				}
				lastAtDepth[ value ] = EntryCount - 1;
			}
		}
		private int EntryCount
		{
			get { return names.Count; }
		}
		public string ArrayAttributeName
		{
			get { return arrayAttribute; }
		}
		public string KeyAttributeName
		{
			get { return keyAttribute; }
		}
		/// <summary>
		/// Returns the only element child, or null when there are none or more than one; text,
		/// comments and whitespace children are ignored.
		/// </summary>
		public XmlNode GetSingleChildElement( XmlNode parent )
		{
			if( parent == null )
			{
				return null;
			}
			XmlNode found = null;
			int count = 0;
			foreach( XmlNode child in parent.ChildNodes )
			{
				if( child.NodeType == XmlNodeType.Element )
				{
					count++;
					if( count > 1 )
					{
						return null;
					}
					found = child;
				}
			}
			return found;
		}
		private void AddOffset( int offset )
		{
			RecordOffset( offset, true );
		}
		private void DeferOffset( int offset )
		{
			RecordOffset( offset, false );
		}
		/// <summary>
		/// With add, records an offset relative to the current output length and clears the pending
		/// flag; without it, only marks that the next entry's offset is still owed.
		/// </summary>
		private void RecordOffset( int offset, bool add )
		{
			if( add )
			{
				offsets.Add( output.Length + offset );
				offsetPending = false;
			}
			else
			{
				offsetPending = true;
			}
		}
		/// <summary>
		/// Rewrites the last recorded offset to the current output end plus the given amount, used
		/// once a value has been written.
		/// </summary>
		private void ReplaceLastOffset( int offset )
		{
			offsets[ offsets.Count - 1 ] = output.Length + offset;
			offsetPending = false;
		}
		/// <summary>
		/// Builds the error message from the current line and a column measured from lineStart to
		/// errorPosition.
		/// </summary>
		private void SetError( int errorPosition, string message )
		{
			hasError = true;
			errorLine = currentLine;
			errorColumn = 0;
			int column = 0;
			{
				// A position before lineStart leaves both columns at 0. errorColumn keeps the raw
				// character count, while the message uses UiHelper.GetDisplayLength of the same
				// text.
				int length = errorPosition - lineStart;
				if( length > 0 )
				{
					errorColumn = length;
					string line = text.Substring( lineStart, length );
					column = UiHelper.GetDisplayLength( ref line );
				}
			}
			errorMessage = message + " Line " + ( errorLine + 1 ) + ", position " + column + ".";
		}
		/// <summary>
		/// Adds a parser entry; null paddings become empty slots so later array indexing in
		/// AppendElements does not fail, and slot 4 stays null to mean "no empty-object padding".
		/// </summary>
		private void AddEntry( string[] padding, string[] arrayPadding, string name, int depth )
		{
			if( padding == null )
			{
				paddings.Add( new string[]{ "", "", "", "", null } );
			}
			else
			{
				paddings.Add( padding );
			}
			if( arrayPadding == null )
			{
				arrayPaddings.Add( new string[]{ "", "" } );
			}
			else
			{
				arrayPaddings.Add( arrayPadding );
			}
			names.Add( name );
			values.Add( null );
			isArray.Add( false );
			isEmptyObject.Add( false );
			{
				LinkSibling = depth;
				nextSiblings.Add( -1 );
				depths.Add( depth );
				LastAtDepth = depth;
			}
			// The offset starts at the cursor, which is at the start of the value;
			// UpdateLastOffset later moves it to the value's end.
			offsets.Add( position );
		}
		/// <summary>
		/// Adds a writer entry for an XML node at the given depth, recording its JSON name, its
		/// original element name when keyed, its single text value and its array and empty-object
		/// flags.
		/// </summary>
		private void AddNodeEntry( XmlNode node, int depth, int offset )
		{
			bool isKeyed;
			bool hasArrayAttribute = false;
			bool isEmptyObjectNode = false;
			string nodeName = node.Name;
			{
				XmlElement element = node as XmlElement;
				string name = GetElementName( element, out isKeyed, out hasArrayAttribute );
				if( element != null )
				{
					XmlAttribute objectAttributeNode = element.GetAttributeNode( objectAttribute );
					// Only an element with the object attribute and no text at all counts as an
					// empty object.
					isEmptyObjectNode = ( objectAttributeNode != null && element.InnerText.Length == 0 );
				}
				// Keyed names get the same '_' prefix rule as ParseObject applies to JSON keys, so
				// names and originalNames line up in both directions.
				if( isKeyed )
				{
					if( name.Length == 0 )
					{
						name = "_";
					}
					else
					{
						char first = name[ 0 ];
						if( char.IsDigit( first ) || first == '.' || first == '-' || first == '_' )
						{
							name = "_" + name;
						}
					}
					names.Add( name );
					originalNames.Add( nodeName );
				}
				else
				{
					names.Add( nodeName );
					originalNames.Add( null );
				}
			}
			depths.Add( depth );
			// Only a node whose sole child is text records a value; ComputeErrorPosition uses its
			// escaped length to find where the value starts.
			if( node.ChildNodes.Count == 1 && node.ChildNodes[ 0 ].NodeType == XmlNodeType.Text )
			{
				values.Add( node.InnerText );
			}
			else
			{
				values.Add( null );
			}
			isArray.Add( hasArrayAttribute );
			isEmptyObject.Add( isEmptyObjectNode );
			{
				LinkSibling = depth;
				nextSiblings.Add( -1 );
				LastAtDepth = depth;
			}
			// The offset is relative to the output written so far; -1 points at the '[' just
			// appended.
			AddOffset( offset );
		}
		public string ConvertElement( XmlNode element, XmlNode target, Indenter indentation )
		{
			bool lossy;
			return ConvertElement( element, target, indentation, out lossy );
		}
		/// <summary>
		/// Writes element and its subtree as JSON, returns that text and makes it the new source
		/// text. lossy turns true when attributes, mixed text or other node kinds had to be folded
		/// or dropped.
		/// </summary>
		public string ConvertElement( XmlNode element, XmlNode target, Indenter indentation, out bool lossy )
		{
			lossy = false;
			targetNode = target;
			targetOffset = 0;
			startLine = 0;
			startColumn = 0;
			// The indenter passed in is copied into a new Indenter before use.
			indenter = new Indenter( indentation );
			bool hasPadding = false;
			output = new StringBuilder();
			currentLine = 0;
			lineStart = 0;
			ResetEntries();
			List<XmlElement>	children;
			List<string[]>		childPaddings;
			List<string[]>		childArrayPaddings;
			string[] lastPadding;
			string[] lastArrayPadding;
			// Decides whether the element itself becomes a JSON object (true) or an array or
			// scalar (false).
			bool isObject = CollectChildren( element, out children, out childPaddings, out childArrayPaddings, out lastPadding, out lastArrayPadding, ref lossy );
			// BuildDocument writes whitespace nodes whose parts are joined by these two fixed
			// sequences. Splitting on the array separator gives object part, previous item's
			// trailing text and item's leading text. Splitting the object part gives previous
			// value's trailing text, before key, before colon, after colon and empty-object inner
			// text.
			string[] separator = new string[]{ " \n\r\r \n\n\r " };
			string[] arraySeparator = new string[]{ "\t\n\r\r\t\n\n\r\t" };
			string leadingWhitespace = "";
			string trailingWhitespace = "";
			string[] padding = new string[]{ "" };
			string[] arrayPadding = new string[]{ "" };
			// Ordinary indentation splits into a single part, so only whitespace in the encoded
			// form yields four or more parts and sets hasPadding.
			XmlNode previous = element.PreviousSibling;
			if( previous != null && previous.NodeType == XmlNodeType.Whitespace )
			{
				leadingWhitespace = previous.InnerText;
				arrayPadding = leadingWhitespace.Split( arraySeparator, StringSplitOptions.None );
				padding = arrayPadding[ 0 ].Split( separator, StringSplitOptions.None );
			}
			if( padding.Length >= 4 )
			{
				hasPadding = true;
			}
			output.Append( padding[ 0 ] );
			// The element itself is entry 0 at depth 0 with its offset at the current output end.
			AddNodeEntry( element, 0, 0 );
			// isSimple is computed only for elements that are not objects: no children and no
			// attributes, or a single non-element child. An object is never simple, so the indent
			// after the opening brace is always written.
			bool isSimple = false;
			if( !isObject )
			{
				if( element.ChildNodes.Count == 0 && element.Attributes.Count == 0 )
				{
					isSimple = true;
				}
				else if( element.ChildNodes.Count == 1 && element.ChildNodes[ 0 ].NodeType != XmlNodeType.Element )
				{
					isSimple = true;
				}
			}
			if( isObject )
			{
				output.Append( indenter.GetIndent( 0 ) );
				output.Append( "{" );
				// When the layout came from encoded whitespace, that whitespace already supplies
				// the line break after '{'.
				if( !hasPadding )
				{
					if( text.Length > 0 )
					{
						AppendNewLine();
						if( !isSimple )
						{
							AppendIndent( 1 );
						}
					}
				}
			}
			// An offset of 0 stands for "target not found", so a target written at output position
			// 0 is not reported.
			if( element == targetNode )
			{
				targetOffset = output.Length;
			}
			// Top-level call: depth 1, indent 1 inside braces or 0 without, and mode 0 so
			// WriteNode adds no braces of its own.
			WriteNode( element, padding, arrayPadding, 1, isObject ? 1 : 0, 0, ref lossy );
			if( isObject )
			{
				output.Append( "}" );
			}
			// Only a document's root element carries trailing whitespace that belongs to the JSON
			// text.
			if( element.ParentNode == element.OwnerDocument )
			{
				XmlNode next = element.NextSibling;
				if( UiHelper.IsWhitespaceNode( next ) )
				{
					trailingWhitespace = next.InnerText;
					arrayPadding = trailingWhitespace.Split( arraySeparator, StringSplitOptions.None );
					padding = arrayPadding[ 0 ].Split( separator, StringSplitOptions.None );
					output.Append( padding[ 0 ] );
				}
			}
			// From here on, ComputeErrorPosition and GetNodePath work against the generated JSON.
			text = output.ToString();
			if( targetNode != null && targetOffset > 0 )
			{
				// Skipping an opening quote puts the reported column on the first character of the
				// key or string.
				if( text[ targetOffset ] == '"' )
				{
					targetOffset++;
				}
				GetLineAndColumn( text, targetOffset, out startLine, out startColumn );
			}
			return text;
		}
		/// <summary>
		/// Writes the JSON for node's children, or for node's value when it has no element
		/// children. Modes: 0 top level, 1 object member value, 2 item in a run of same-named
		/// siblings, 4 lone item flagged by the array attribute.
		/// </summary>
		private void WriteNode( XmlNode node, string[] padding, string[] arrayPadding, int depth, int indent, int mode, ref bool lossy )
		{
			if( node == null )
			{
				return;
			}
			List<XmlElement>	children;
			List<string[]>		childPaddings;
			List<string[]>		childArrayPaddings;
			string[]			lastPadding;
			string[]			lastArrayPadding;
			bool wrapped = false;
			bool isObject;
			// Five slots mean the encoded whitespace also held the inner text of an empty object.
			bool hasObjectPadding = ( padding.Length >= 5 );
			isObject = CollectChildren( node, out children, out childPaddings, out childArrayPaddings, out lastPadding, out lastArrayPadding, ref lossy );
			int count = children.Count;
			int extraIndent = 0;
			if( count > 0 )
			{
				// An object nested as a member (mode 1) or as an array item (2 or 4) gets its own
				// braces. Array items indent one level deeper through extraIndent.
				if( isObject && mode != 0 )
				{
					if( mode == 1 ) extraIndent = 0; else extraIndent = 1;
					wrapped = true;
					output.Append( "{" );
					if( childPaddings[ 0 ].Length < 4 )
					{
						AppendNewLine();
						AppendIndent( indent + extraIndent );
					}
				}
				bool arrayOpened = false;
				bool previousRepeats = false;
				bool repeats;
				// The loop looks one child ahead: the next child's leading whitespace holds the
				// current child's trailing whitespace, and the whitespace after the last child
				// comes from lastPadding.
				string[] nextPadding				= childPaddings[ 0 ];
				string[] nextArrayPadding			= childArrayPaddings[ 0 ];
				bool nextHasPadding					= ( nextPadding.Length >= 4 );
				bool nextHasArrayPadding			= ( nextArrayPadding.Length >= 2 );
				bool nextHasArrayInner				= ( nextArrayPadding.Length >= 3 );
				for( int index = 0; index < count; index++ )
				{
					string[] currentPadding			= nextPadding;
					string[] currentArrayPadding	= nextArrayPadding;
					bool hasPadding					= nextHasPadding;
					bool hasArrayPadding			= nextHasArrayPadding;
					bool hasArrayInner				= nextHasArrayInner;
					if( index + 1 < count )
					{
						nextPadding					= childPaddings[ index + 1 ];
						nextArrayPadding			= childArrayPaddings[ index + 1 ];
					}
					else
					{
						nextPadding					= lastPadding;
						nextArrayPadding			= lastArrayPadding;
					}
					nextHasPadding = nextPadding.Length >= 4;
					nextHasArrayPadding = nextArrayPadding.Length >= 2;
					nextHasArrayInner = nextArrayPadding.Length >= 3;
					bool isKeyed;
					XmlElement child = children[ index ];
					string name = GetElementName( child, out isKeyed );
					if( child == targetNode ) targetOffset = output.Length;
					// A run is a sequence of adjacent children with the same element name. repeats
					// says this child continues into the next one, previousRepeats says this child
					// continues a run.
					repeats = index + 1 < count ? child.Name == children[ index + 1 ].Name : false;
					// This child starts a new run or stands alone.
					if( !previousRepeats )
					{
						XmlAttribute arrayAttributeNode = child.GetAttributeNode( arrayAttribute );
						if( repeats || arrayAttributeNode != null )
						{
							// Unkeyed item children directly under a non-object node are a bare
							// JSON array, so '[' is written without a key.
							if( name == itemName && !isKeyed && !wrapped && !isObject )
							{
								if( hasArrayPadding )
								{
									output.Append( currentArrayPadding[ 1 ] );
								}
								if( !hasPadding && mode == 1 )
								{
									AppendNewLine();
									AppendIndent( depth + extraIndent );
								}
								output.Append( "[" );
								arrayOpened = true;
							}
							else if( hasPadding )
							{
								if( child == targetNode )
								{
									targetOffset = output.Length + currentPadding[ 0 ].Length;
								}
								// Encoded layout restores the exact spacing around the key and
								// colon; slot 0 was already written after the previous value.
								output.Append( currentPadding[ 1 ] + "\"" + name + "\"" + currentPadding[ 2 ] + ":" + currentPadding[ 3 ] + "[" );
							}
							else
							{
								output.Append( "\"" + name + "\": [" );
							}
							// Offset -1 makes the entry point at the '[' just written.
							AddNodeEntry( child, depth, -1 );
							{
								// isEmpty means no children and no attributes; hasNoChildren
								// ignores attributes. Either decides whether a newline follows
								// '['.
								bool isEmpty = child.ChildNodes.Count == 0 && child.Attributes.Count == 0;
								bool hasNoChildren = child.ChildNodes.Count == 0;
								if( hasArrayInner )
								{
									output.Append( currentArrayPadding[ 2 ] );
								}
								else if( !hasNoChildren )
								{
									AppendNewLine();
									AppendIndent( indent + 1 + extraIndent );
								}
								if( !isEmpty )
								{
									// The first item is written in mode 2 when more items follow,
									// or mode 4 when it is alone because of the array attribute.
									WriteNode( child, currentPadding, currentArrayPadding, depth + 1, indent + 1 + extraIndent, repeats ? 2 : 4, ref lossy );
								}
								else
								{
									if( repeats )
									{
										output.Append( "\"\"" );
									}
									// An empty item of a run becomes "" and its offset is moved
									// inside those quotes; an empty lone item writes nothing,
									// giving [].
									ReplaceLastOffset( 1 );
								}
								// The run continues: write the separator and add the next
								// sibling's entry now, since the next loop pass writes it as a
								// middle or last item without adding one.
								if( repeats )
								{
									if( nextHasArrayPadding )
									{
										output.Append( nextArrayPadding[ 1 ] );
									}
									output.Append( "," );
									AddNodeEntry( children[ index + 1 ], depth, 0 );
									if( nextHasArrayInner )
									{
										output.Append( nextArrayPadding[ 2 ] );
									}
									else
									{
										AppendNewLine();
										AppendIndent( indent + 1 + extraIndent );
									}
								}
								else
								{
									// A single-item array closes here right away.
									if( nextHasArrayPadding )
									{
										output.Append( nextArrayPadding[ 1 ] );
									}
									else if( !hasNoChildren )
									{
										AppendNewLine();
										AppendIndent( indent + extraIndent );
									}
									output.Append( "]" );
									if( nextHasPadding )
									{
										output.Append( nextPadding[ 0 ] );
									}
									if( index + 1 < count )
									{
										output.Append( "," );
										if( !nextHasPadding )
										{
											AppendNewLine();
											AppendIndent( indent + extraIndent );
										}
										// The next member's entry is added by its own pass, so
										// only the pending flag is set here.
										DeferOffset( 0 );
									}
									else if( !( hasPadding | hasArrayInner ) )
									{
										// Last member of the node: the closing line breaks depend
										// on whether this call added its own braces and how deep
										// it is.
										if( wrapped )
										{
											if( extraIndent == 0 && indent > 0 )
											{
												AppendNewLine();
												AppendIndent( indent - 1 );
											}
											else
											{
												AppendNewLine();
												AppendIndent( indent );
											}
										}
										else if( depth == 1 && indent + extraIndent == 1 )
										{
											AppendNewLine();
										}
									}
								}
							}
						}
						else
						{
							// A plain member: the key, then the value written recursively in mode
							// 1.
							if( hasPadding )
							{
								if( child == targetNode )
								{
									targetOffset = output.Length + currentPadding[ 1 ].Length;
								}
								output.Append( currentPadding[ 1 ] + "\"" + name + "\"" + currentPadding[ 2 ] + ":" + currentPadding[ 3 ] );
							}
							else
							{
								output.Append( "\"" + name + "\": " );
							}
							AddNodeEntry( child, depth, 0 );
							WriteNode( child, currentPadding, currentArrayPadding, depth + 1, indent + 1 + extraIndent, 1, ref lossy );
							if( nextHasPadding )
							{
								output.Append( nextPadding[ 0 ] );
							}
							if( index + 1 < count )
							{
								output.Append( "," );
								if( !nextHasPadding )
								{
									AppendNewLine();
									AppendIndent( indent + extraIndent );
								}
								DeferOffset( 0 );
							}
							else if( !( hasPadding | hasArrayInner ) )
							{
								AppendNewLine();
								AppendIndent( indent - 1 + extraIndent );
							}
						}
					}
					else if( repeats )
					{
						// Middle item of a run: its entry was added by the previous pass.
						int lengthBefore = output.Length;
						WriteNode( child, currentPadding, currentArrayPadding, depth + 1, indent + 1 + extraIndent, 2, ref lossy );
						// An item that produced no text is written as an empty object.
						if( output.Length == lengthBefore )
						{
							output.Append( "{}" );
						}
						if( nextHasArrayPadding )
						{
							output.Append( nextArrayPadding[ 1 ] );
						}
						output.Append( "," );
						AddNodeEntry( children[ index + 1 ], depth, 0 );
						if( nextHasArrayInner )
						{
							output.Append( nextArrayPadding[ 2 ] );
						}
						else
						{
							AppendNewLine();
							AppendIndent( indent + 1 + extraIndent );
						}
					}
					else
					{
						// Last item of a run, followed by the closing ']'.
						WriteNode( child, currentPadding, currentArrayPadding, depth + 1, indent + 1 + extraIndent, 2, ref lossy );
						if( nextHasArrayPadding )
						{
							output.Append( nextArrayPadding[ 1 ] );
						}
						else
						{
							AppendNewLine();
							AppendIndent( indent + extraIndent );
						}
						output.Append( "]" );
						if( nextHasPadding )
						{
							output.Append( nextPadding[ 0 ] );
						}
						if( index + 1 < count )
						{
							output.Append( "," );
							if( !nextHasArrayInner )
							{
								AppendNewLine();
								AppendIndent( indent + extraIndent );
							}
							DeferOffset( 0 );
						}
						else if( !( hasPadding | hasArrayInner ) )
						{
							// Outdent only when this call is not itself an array item and opened
							// no bare array, or when it added its own braces.
							bool outdent = ( mode != 2 && mode != 4 && !arrayOpened ) || wrapped;
							if( outdent && indent > 0 )
							{
								AppendNewLine();
								AppendIndent( indent - 1 + extraIndent );
							}
						}
						arrayOpened = false;
					}
					previousRepeats = repeats;
				}
				if( wrapped )
				{
					output.Append( "}" );
				}
			}
			else
			{
				// Leaf: the value is the first non-whitespace child's text, or "" when there is
				// none.
				XmlNode firstChild = node.FirstChild;
				while( firstChild != null && firstChild.NodeType == XmlNodeType.Whitespace )
				{
					firstChild = firstChild.NextSibling;
				}
				string value = firstChild != null ? firstChild.InnerText : "";
				// Record the target only once; the first hit wins.
				if( targetOffset <= 0 )
				{
					if( targetNode == node )
					{
						targetOffset = output.Length;
					}
					else
					{
						foreach( XmlNode child in node.ChildNodes )
						{
							if( child == targetNode ) targetOffset = output.Length;
						}
					}
				}
				// Empty text becomes "" by default. The object attribute gives {} with any saved
				// inner whitespace. A self-closing element gives {} in mode 2 and nothing in mode
				// 4, so <x/> in a run is {} but <x></x> is "".
				if( value.Length == 0 )
				{
					XmlElement element = node as XmlElement;
					XmlAttribute objectAttributeNode = null;
					if( element != null )
					{
						objectAttributeNode = element.GetAttributeNode( objectAttribute );
					}
					value = "\"\"";
					if( objectAttributeNode != null )
					{
						value = "{";
						if( hasObjectPadding )
						{
							value += padding[ 4 ];
						}
						value += "}";
					}
					else if( node.OuterXml.EndsWith( "/>" ) )
					{
						if( mode == 2 )
						{
							value = "{";
							if( hasObjectPadding )
							{
								value += padding[ 4 ];
							}
							value += "}";
						}
						if( mode == 4 )
						{
							value = "";
						}
					}
				}
				else
				{
					// Text spelling true, false, null or a full number is written bare. Other text
					// is quoted and escaped, so "12a" is quoted because IsNumber rejects it.
					bool quote = true;
					char first = value[ 0 ];
					if( first == 't' || first == 'f' || first == 'n' )
					{
						if( value == "true" || value == "false" || value == "null" )
						{
							quote = false;
						}
					}
					else if( first == '-' || first >= '0' && first <= '9' )
					{
						if( IsNumber( value ) )
						{
							quote = false;
						}
					}
					if( quote )
					{
						value = "\"" + EscapeJsonString( value ) + "\"";
					}
				}
				output.Append( value );
				// With a pending offset this leaf adds its own entry one level up; otherwise the
				// entry added for it gets its offset moved to the end of the value.
				if( offsetPending )
				{
					AddNodeEntry( node, depth - 1, 0 );
				}
				else
				{
					ReplaceLastOffset( 0 );
				}
			}
			children.Clear();
			children = null;
		}
		/// <summary>
		/// Turns stored text back into the inside of a JSON string, undoing the markers that
		/// ParseString and ParseValue added.
		/// </summary>
		public string EscapeJsonString( string value )
		{
			// Remove the marker ParseString inserts after every "&#", and the bare form after "&".
			value = value.Replace( "&#\uF000B", "&#" );
			value = value.Replace( "&\uF000B", "&" );
			// ParseValue prefixes an apostrophe to strings that look like literals; dropping one
			// here makes "'42" write back as the string "42".
			if( value.StartsWith( "'", StringComparison.Ordinal ) )
			{
				value = value.Substring( 1 );
			}
			bool hasBackslash = value.Contains( '\\' );
			if( hasBackslash )
			{
				value = value.Replace( "\\u0008", "\u0001b" );
				value = value.Replace( "\\u000C", "\u0001f" );
				// Unicode escape sequences are passed through unaltered
				int length = value.Length;
				int index = value.IndexOf( "\\u", StringComparison.Ordinal );
				if( index >= 0 )
				{
					char[] chars = value.ToCharArray();
					bool changed = false;
					for( ; index >= 0 && index + 6 <= length; index = value.IndexOf( "\\u", index + 1, StringComparison.Ordinal ) )
					{
						bool valid = true;
						for( int digit = 0; digit < 4; digit++ )
						{
							char c = chars[ index + 2 + digit ];
							if( ( c < '0' || c > '9' ) && ( c < 'a' || c > 'f' ) && ( c < 'A' || c > 'F' ) )
							{
								valid = false;
								break;
							}
						}
						if( valid )
						{
							chars[ index ] = '\x01';
							changed = true;
						}
					}
					if( changed )
					{
						value = new string( chars );
					}
				}
				// All other backslashes are doubled, so a literal backslash in the text survives
				// as \\.
				value = value.Replace( "\\", "\\\\" );
			}
			value = value.Replace( "\"", "\\\"" );
			value = value.Replace( "\t", "\\t" );
			value = value.Replace( "\r", "\\r" );
			value = value.Replace( "\n", "\\n" );
			if( hasBackslash )
			{
				value = value.Replace( "\u0001", "\\" );
			}
			return value;
		}
		private void GetLineAndColumn( string source, int offset, out int line, out int column )
		{
			if( offset <= 0 )
			{
				line = 0;
				column = 0;
				return;
			}
			int length = source.Length;
			if( offset >= length ) offset = length;
			string head = source.Substring( 0, offset );
			int headLength = head.Length;
			// Each removed CRLF shortens the head by two, hence the halving; lone CR or LF
			// characters are counted after that.
			head = head.Replace( "\r\n", "" );
			int withoutPairs = head.Length;
			int lines = ( headLength - withoutPairs ) >> 1;
			head = head.Replace( "\r", "" );
			head = head.Replace( "\n", "" );
			lines += ( withoutPairs - head.Length );
			line = lines;
			// With no break before offset, lastBreak is -1 and the column equals the offset.
			int lastBreak = source.LastIndexOfAny( new char[]{ '\r', '\n' }, offset - 1 );
			column = offset - 1 - lastBreak;
		}
		/// <summary>
		/// Maps an XML node to the line and column of its key (or value) in text. It records the
		/// node's element index at every level, then replays those indexes over nextSiblings from
		/// entry 0.
		/// </summary>
		public void ComputeErrorPosition( XmlNode node )
		{
			XmlNode child;
			int elementIndex, childCount, index;
			bool skipKey = false;
			startLine = 0;
			startColumn = 0;
			List<int> elementIndexes = new List<int>();
			// Each pass counts the element siblings before node in its parent, then climbs one
			// level; the document node, which has no parent, ends the climb.
			for( XmlNode parent = node.ParentNode; parent != null; parent = node.ParentNode )
			{
				elementIndex = 0;
				childCount = parent.ChildNodes.Count;
				for( index = 0; index < childCount; index++ )
				{
					child = parent.ChildNodes[ index ];
					if( child == node )
					{
						// A text node is located by its value, not by a key.
						if( child.NodeType != XmlNodeType.Text )
						{
							break;
						}
						skipKey = true;
						break;
					}
					if( child.NodeType == XmlNodeType.Element )
					{
						elementIndex++;
					}
				}
				elementIndexes.Add( elementIndex );
				node = parent;
				if( node == null )
				{
					break;
				}
			}
			childCount = elementIndexes.Count;
			int entry = 0;
			// Walk from the outermost level inward: step along nextSiblings elementIndex times,
			// then descend to the first child, which is the next entry when it is deeper.
			for( index = childCount - 1; index >= 0; index-- )
			{
				elementIndex = elementIndexes[ index ];
				for( int step = 0; step < elementIndex; step++ )
				{
					entry = nextSiblings[ entry ];
				}
				// When the next entry is not deeper, the node has no entry of its own, so its
				// parent's value is used and the key is skipped.
				if( index > 0 && entry + 1 < EntryCount )
				{
					if( depths[ entry ] < depths[ entry + 1 ] )
					{
						entry++;
					}
					else
					{
						skipKey = true;
					}
				}
			}
			if( entry >= 0 && entry < EntryCount )
			{
				// The offset marks the end of the value. Subtracting the escaped value length,
				// plus one for a closing quote, lands on its first character: a quoted "hi" ending
				// at 14 gives 14-3=11.
				int offset = offsets[ entry ];
				int valueLength = 0;
				if( values[ entry ] != null )
				{
					string value = values[ entry ];
					value = EscapeJsonString( value );
					valueLength = value.Length;
				}
				if( offset > 0 )
				{
					if( text[ offset - 1 ] == '"' ) valueLength++;
				}
				offset -= valueLength;
				if( !skipKey )
				{
					int end = offset;
					if( end > 0 )
					{
						if( text[ end - 1 ] == '"' ) end--;
					}
					// Look back to the last quote before the value to decide what precedes it.
					int quote = text.Substring( 0, end ).LastIndexOf( '"' );
					if( quote >= 0 )
					{
						quote++;
						string between = text.Substring( quote, end - quote ).Trim();
						// A comma before the value means an array item with no key; skip forward
						// over whitespace to the value.
						if( between.EndsWith( ",", StringComparison.Ordinal ) )
						{
							while( offset < textLength && char.IsWhiteSpace( text, offset ) )
							{
								offset++;
							}
						}
						else if( between.StartsWith( ":", StringComparison.Ordinal ) )
						{
							// A colon means an object member. Step back over the key: for "ab": 1
							// starting at 0, quote-1 is 3 and the length 2 gives 1, the 'a'.
							offset = quote - 1;
							valueLength = 0;
							string name = names[ entry ];
							// A '_' that was added to the name does not appear in the JSON key, so
							// it is not counted.
							if( name.StartsWith( "_", StringComparison.Ordinal ) )
							{
								string originalName = originalNames[ entry ];
								if( originalName == null )
								{
									valueLength--;
								}
								else if( originalName.StartsWith( "_", StringComparison.Ordinal ) )
								{
									valueLength--;
								}
							}
							valueLength += name.Length;
							offset -= valueLength;
						}
					}
				}
				GetLineAndColumn( text, offset, out startLine, out startColumn );
			}
		}
		/// <summary>
		/// Every line break goes through here so currentLine and lineStart keep tracking the
		/// output.
		/// </summary>
		private void AppendNewLine()
		{
			output.Append( indenter.NewLine );
			currentLine++;
			lineStart = output.Length;
		}
		private void AppendIndent( int depth )
		{
			output.Append( indenter.GetIndent( depth ) );
		}
		/// <summary>
		/// Same as the public overload, and also reports whether the element carries the array
		/// attribute; null yields "" with both flags false.
		/// </summary>
		private string GetElementName( XmlElement element, out bool isKeyed, out bool hasArrayAttribute )
		{
			if( element == null )
			{
				isKeyed = false;
				hasArrayAttribute = false;
				return "";
			}
			string name = GetElementName( element, out isKeyed );
			XmlAttribute arrayAttributeNode = element.GetAttributeNode( arrayAttribute );
			hasArrayAttribute = ( arrayAttributeNode != null );
			return name;
		}
		/// <summary>
		/// The JSON name of an element: the key attribute's value when present, otherwise the
		/// element name without one leading '_'.
		/// </summary>
		public string GetElementName( XmlElement element, out bool isKeyed )
		{
			if( element == null )
			{
				isKeyed = false;
				return "";
			}
			XmlAttribute keyAttributeNode = element.GetAttributeNode( keyAttribute );
			isKeyed = keyAttributeNode != null;
			string name = element.Name;
			if( isKeyed )
			{
				name = keyAttributeNode.Value;
			}
			else
			{
				// This reverses the '_' that ParseObject adds to keys starting with a digit or
				// punctuation, so "_1" is written back as "1".
				if( name.StartsWith( "_", StringComparison.Ordinal ) )
				{
					name = name.Substring( 1 );
				}
			}
			return name;
		}
		/// <summary>
		/// Gathers the element children of node with the whitespace before each, returns whether
		/// node is a JSON object, and sets lossy when content had to be reshaped or dropped.
		/// </summary>
		private bool CollectChildren( XmlNode node, out List<XmlElement> children,
												out List<string[]> childPaddings,
												out List<string[]> childArrayPaddings,
												out string[] lastPadding,
												out string[] lastArrayPadding,
												ref bool lossy )
		{
			XmlNodeType nodeType;
			string textValue = null;
			children				= new List<XmlElement>();
			childPaddings			= new List<string[]>();
			childArrayPaddings		= new List<string[]>();
			lastPadding				= new string[]{ "", "", "", "", null };
			lastArrayPadding		= new string[]{ "", "" };
			string whitespace		= "";
			string[] separator		= new string[]{ " \n\r\r \n\n\r " };
			string[] arraySeparator	= new string[]{ "\t\n\r\r\t\n\n\r\t" };
			// Ordinary attributes become synthetic keyed children named "_" plus the attribute
			// name, with the key "@" plus that name; the converter's own marker attributes and two
			// further fixed names are skipped.
			foreach( XmlAttribute attribute in node.Attributes )
			{
				string attributeName = attribute.Name;
				if( attributeName != arrayAttribute && attributeName != keyAttribute && attributeName != objectAttribute && attributeName != "0j00--u" && attributeName != "0j00--v" )
				{
					childPaddings.Add( new string[]{ "" } );
					childArrayPaddings.Add( new string[]{ "" } );
					XmlElement attributeElement = node.OwnerDocument.CreateElement( "_" + attributeName );
					XmlAttribute keyAttributeNode = node.OwnerDocument.CreateAttribute( keyAttribute );
					keyAttributeNode.Value = "@" + attributeName;
					attributeElement.InnerText = attribute.Value;
					attributeElement.Attributes.Append( keyAttributeNode );
					children.Add( attributeElement );
					lossy = true;
				}
			}
			foreach( XmlNode child in node.ChildNodes )
			{
				nodeType = child.NodeType;
				if( nodeType == XmlNodeType.Element )
				{
					// No whitespace before an element gives a one-slot padding, which callers read
					// as "no saved layout".
					if( whitespace.Length == 0 )
					{
						childPaddings.Add( new string[]{ "" } );
						childArrayPaddings.Add( new string[]{ "" } );
					}
					else
					{
						string[] arrayParts = whitespace.Split( arraySeparator, StringSplitOptions.None );
						string[] parts = arrayParts[ 0 ].Split( separator, StringSplitOptions.None );
						childPaddings.Add( parts );
						childArrayPaddings.Add( arrayParts );
					}
					children.Add( child as XmlElement );
					whitespace = "";
				}
				else if( nodeType == XmlNodeType.Whitespace || nodeType == XmlNodeType.SignificantWhitespace )
				{
					whitespace = child.InnerText;
					// Whitespace that ends the child list is kept separately as the trailing
					// layout of the last child.
					if( child.NextSibling == null )
					{
						lastArrayPadding = whitespace.Split( arraySeparator, StringSplitOptions.None );
						lastPadding = lastArrayPadding[ 0 ].Split( separator, StringSplitOptions.None );
					}
				}
				else if( nodeType == XmlNodeType.Text )
				{
					// Only the last text child survives; it is used only when element children
					// exist too.
					textValue = child.InnerText;
				}
				else
				{
					lossy = true;
				}
			}
			int count = children.Count;
			// No element children means node is a leaf and WriteNode writes its value.
			if( count == 0 ) return false;
			// Mixed content: the text becomes an extra keyed child after the elements, and is not
			// part of the name comparison below.
			if( textValue != null )
			{
				childPaddings.Add( new string[]{ "" } );
				childArrayPaddings.Add( new string[]{ "" } );
				XmlElement textElement = node.OwnerDocument.CreateElement( "_Text_" );
				XmlAttribute textKey = node.OwnerDocument.CreateAttribute( keyAttribute );
				textKey.Value = "<Text>";
				textElement.InnerText = textValue;
				textElement.Attributes.Append( textKey );
				children.Add( textElement );
				lossy = true;
			}
			// Is there a repeated child node with same name?
			string firstName = children[ 0 ].Name;
			// Any differing name among the original children makes node an object with one key per
			// run.
			for( int index = count - 1; index > 0; index-- )
			{
				if( firstName != children[ index ].Name )
				{
					return true;
				}
			}
			XmlElement firstChild = children[ 0 ];
			{
				bool isKeyed;
				bool hasArrayAttribute;
				string name = GetElementName( firstChild, out isKeyed, out hasArrayAttribute );
				// All children share one name. The node is an object unless that name is the
				// unkeyed item name, apart from the special-case depth rules that follow.
				if( isKeyed )
				{
					return true;
				}
				if( name != itemName )
				{
					return true;
				}
				// Nodes named DummyColumn or DummyRow, and their children, are forced to objects
				// near the top of the tree, using depth limits from UiHelper.GetDepth.
				if( node.Name == "DummyColumn" || node.Name == "DummyRow" )
				{
					if( UiHelper.GetDepth( node ) <= 3 )
					{
						return true;
					}
				}
				XmlNode parent = node.ParentNode;
				string parentName = parent != null ? parent.Name : "";
				if( parentName == "DummyColumn" || parentName == "DummyRow" )
				{
					if( UiHelper.GetDepth( node ) <= 4 )
					{
						return true;
					}
				}
				// A lone item child near the top stays an object member unless the array attribute
				// asks for an array.
				if( count == 1 && UiHelper.GetDepth( node ) <= 1 && !hasArrayAttribute )
				{
					return true;
				}
			}
			// All children are unkeyed items, so node is written as a JSON array.
			return false;
		}
		public bool TryParse( XmlEntityProtector statistics )
		{
			return TryParse( statistics, null, false );
		}
		/// <summary>
		/// Parses text into entries and builds Document from them. It returns false with HasError,
		/// ErrorMessage and the error position set when the JSON is rejected. previous supplies
		/// earlier renames to reuse; unwrap sets unwrapSingles.
		/// </summary>
		public bool TryParse( XmlEntityProtector statistics, XmlJsonConverter previous, bool unwrap )
		{
			unwrapSingles = unwrap;
			position = 0;
			currentLine = 0;
			lineStart = position;
			ResetError();
			ResetEntries();
			// Whitespace before the root value becomes slot 0 of the root's padding.
			string leadingWhitespace = SkipWhitespace();
			string[] padding = new string[]{ leadingWhitespace, "", "", "", null };
			string[] arrayPadding = new string[]{ "", "" };
			// The root is entry 0 at depth 0; parsing in mode 0 with depth 1 puts top-level
			// members at depth 1.
			AddEntry( padding, arrayPadding, rootName, 0 );
			if( ParseValue( 0, rootName, 0, 1 ) == false )
			{
				return false;
			}
			string trailingWhitespace = "";
			// ParseValue in mode 0 has already rejected anything but whitespace after the root
			// value.
			if( position < textLength )
			{
				trailingWhitespace = text.Substring( position );
			}
			AssignElementNames( previous );
			BuildDocument( trailingWhitespace );
			if( statistics != null )
			{
				// Depth is reported one higher than the deepest entry.
				statistics.maxDepth			= maxDepth + 1;
				statistics.attributeCount	= attributeCount;
				statistics.elementCount		= elementCount;
				statistics.textCount		= textCount;
				statistics.commentCount		= 0;
			}
			return true;
		}
		/// <summary>
		/// Returns a slash-separated element path for the entry covering offset, or "" when no
		/// entry exists.
		/// </summary>
		public string GetNodePath( long offset )
		{
			int entry = FindEntryAtOffset( ( int )offset );
			if( entry < 0 || entry >= EntryCount )
			{
				return "";
			}
			string path = "";
			BuildPath( ref path, 0, entry );
			return path;
		}
		/// <summary>
		/// Appends one "/name[n]" step per level, from start down to target, recursing one level
		/// per call.
		/// </summary>
		private void BuildPath( ref string path, int start, int target )
		{
			string name, siblingName;
			int count = EntryCount;
			int position;
			int current = start;
			int last = current;
			// Find the last entry on start's level at or before target; that is the ancestor of
			// target, or target itself, on this level.
			while( current >= 0 && current <= target )
			{
				last = current;
				current = nextSiblings[ current ];
			}
			name = originalNames[ last ];
			if( name == null )
			{
				name = names[ last ];
			}
			position = 0;
			int next = start;
			// Count same-named entries along the chain up to that ancestor. For root children a,
			// b, a and target the second a, the step is "/a[2]"; a first occurrence gets no index.
			do
			{
				if( next < 0 || target < next )
				{
					path = path + "/" + name + ( position > 1 ? "[" + position.ToString() + "]" : "" );
					if( start + 1 <= target )
					{
						BuildPath( ref path, start + 1, target );
					}
					return;
				}
				start = next;
				siblingName = originalNames[ start ];
				if( siblingName == null )
				{
					siblingName = names[ start ];
				}
				if( siblingName == name )
				{
					position++;
				}
				next = nextSiblings[ start ];
			}
			while( start >= 0 && start < count );
		}
		/// <summary>
		/// Gives every entry whose name is not a valid XML name a replacement in originalNames,
		/// reusing renames from previous and keeping replacements unique.
		/// </summary>
		private void AssignElementNames( XmlJsonConverter previous )
		{
			HashSet<string> plainNames			= new HashSet<string>();
			Dictionary<string, string>
							renamed				= new Dictionary<string, string>();
			HashSet<string>	existingNames		= new HashSet<string>( names );
			int count							= EntryCount;
			// Names already used by the previous conversion are kept unchanged
			if( previous != null && previous.names != null )
			{
				List<string>
					previousNames				= previous.names;
				List<string>
					previousOriginalNames		= previous.originalNames;
				int	previousCount				= previous.EntryCount;
				for( int index = 0; index < previousCount; index++ )
				{
					string originalName			= previousOriginalNames[ index ];
					if( originalName != null )
					{
						string name				= previousNames[ index ];
						if( renamed.ContainsKey( name ) == false )
						{
							renamed.Add( name, originalName );
						}
					}
				}
			}
			for( int index = 0; index < count; index++ )
			{
				string key;
				string name;
				bool changed;
				originalNames.Add( null );
				name = names[ index ];
				key = name;
				// Names already accepted unchanged need no work.
				if( plainNames.Contains( name ) == true )
				{
					continue;
				}
				// A name renamed before, in this pass or the previous conversion, gets the same
				// replacement.
				if( renamed.ContainsKey( name ) == true )
				{
					originalNames[ index ] = renamed[ name ];
				}
				else
				{
					if( IsValidName( name ) == true )
					{
						plainNames.Add( name );
					}
					else
					{
						// When UiHelper.MakeValidName had to change the name, suffixes ".2", ".3"
						// and so on are tried until the result clashes with no accepted name, no
						// original name and no earlier replacement.
						string validName = UiHelper.MakeValidName( name, out changed );
						if( changed == false )
						{
							plainNames.Add( name );
						}
						else
						{
							name = validName;
							int suffix = 1;
							while( plainNames.Contains( name ) || existingNames.Contains( name ) || renamed.ContainsValue( name ) )
							{
								suffix++;
								name = validName + "." + suffix.ToString();
							}
							renamed.Add( key, name );
							originalNames[ index ] = name;
						}
					}
				}
			}
			plainNames.Clear();
			existingNames.Clear();
			renamed.Clear();
		}
		/// <summary>
		/// Valid means only ASCII letters, digits, '_', '.' and '-'; an empty name passes.
		/// </summary>
		private bool IsValidName( string name )
		{
			for( int index = 0, length = name.Length; index < length; index++ )
			{
				char c			= name[ index ];
				if( ( c < '0' || c > '9' ) && ( c < 'A' || c > 'Z' ) && ( c < 'a' || c > 'z' ) && c != '_' && c != '.' && c != '-' )
				{
					return false;
				}
			}
			return true;
		}
		/// <summary>
		/// Returns the first entry whose offset is at or after the given offset, clamped to the
		/// last entry; -1 only before any conversion.
		/// </summary>
		private int FindEntryAtOffset( int offset )
		{
			if( offsets == null )
			{
				return -1;
			}
			int index = offsets.BinarySearch( offset );
			if( index < 0 )
			{
				index = ~index;
			}
			if( index >= offsets.Count )
			{
				index = offsets.Count - 1;
			}
			return index;
		}
		/// <summary>
		/// Builds a new PreservingXmlDocument from the entry list, keeping whitespace nodes and
		/// recounting the statistics.
		/// </summary>
		private void BuildDocument( string trailingWhitespace )
		{
			document = new PreservingXmlDocument();
			document.PreserveWhitespace = true;
			document.XmlResolver = null;
			ResetCounters();
			int count = EntryCount;
			// The top element is the root element.
			int rootDepth = depths[ 0 ];
			string name = names[ 0 ];
			string value = values[ 0 ];
			// The root's leading whitespace is stored in the encoded form with three empty slots
			// after it, so ConvertElement later finds four object parts and writes the text back
			// as is.
			string whitespace = paddings[ 0 ][ 0 ] + " \n\r\r \n\n\r  \n\r\r \n\n\r  \n\r\r \n\n\r " + "\t\n\r\r\t\n\n\r\t" + "\t\n\r\r\t\n\n\r\t";
			if( whitespace.Length > 0 )
			{
				document.AppendChild( document.CreateWhitespace( whitespace ) );
			}
			XmlNode root = document.CreateElement( name );
			elementCount++;
			if( value != null )
			{
				root.InnerText = value;
				textCount++;
			}
			document.AppendChild( root );
			if( trailingWhitespace.Length > 0 )
			{
				whitespace = trailingWhitespace + " \n\r\r \n\n\r  \n\r\r \n\n\r  \n\r\r \n\n\r " + "\t\n\r\r\t\n\n\r\t" + "\t\n\r\r\t\n\n\r\t";
				document.AppendChild( document.CreateWhitespace( whitespace ) );
			}
			// AppendElements raises maxDepth as it builds deeper elements.
			maxDepth = rootDepth;
			AppendElements( root, rootDepth, 1, count );
		}
		// Returns the index of the last entry that was appended below the parent
		private int AppendElements( XmlNode parent, int parentDepth, int start, int end )
		{
			int depth;
			string value;
			string name;
			string originalName;
			string whitespace;
			string[] padding;
			string[] arrayPadding;
			// Whitespace that follows a value is carried to the next sibling's whitespace node, or
			// to a closing node after the last child.
			string pendingPadding		= "";
			string pendingArrayPadding	= "";
			bool closesLevel			= false;
			{
				XmlNode element;
				for( int index = start; index < end; index++ )
				{
					depth = depths[ index ];
					// A next-link of -1 means no later entry at this depth; the depth check after
					// the recursive call catches links that cross into another parent.
					closesLevel = nextSiblings[ index ] == -1;
					// Children are found at deeper depth
					if( depth > parentDepth )
					{
						bool unwrap = false;
						if( unwrapSingles )
						{
							unwrap = depth == 1;
						}
						originalName	= originalNames[ index ];
						name			= names[ index ];
						padding			= paddings[ index ];
						arrayPadding	= arrayPaddings[ index ];
						// The node before each element joins previous trailing text, before key,
						// before colon, after colon and, for empty objects, the inner text, then
						// the array parts, in the layout ConvertElement splits apart.
						whitespace = pendingPadding + " \n\r\r \n\n\r " + padding[ 0 ] + " \n\r\r \n\n\r " + padding[ 1 ] + " \n\r\r \n\n\r " + padding[ 2 ];
						if( padding[ 4 ] != null ) whitespace += " \n\r\r \n\n\r " + padding[ 4 ];
						whitespace += "\t\n\r\r\t\n\n\r\t" + pendingArrayPadding + "\t\n\r\r\t\n\n\r\t" + arrayPadding[ 0 ];
						pendingPadding = padding[ 3 ];
						pendingArrayPadding = arrayPadding[ 1 ];
						if( whitespace.Length > 0 )
						{
							parent.AppendChild( document.CreateWhitespace( whitespace ) );
						}
						// Entries with a replacement name become elements of that name, with the
						// JSON name kept in the key attribute minus its leading '_'.
						if( originalName == null )
						{
							element = document.CreateElement( name );
							elementCount++;
						}
						else
						{
							element = document.CreateElement( originalName );
							if( unwrap == false )
							{
								XmlAttribute keyAttributeNode = document.CreateAttribute( keyAttribute );
								keyAttributeNode.Value = name[ 0 ] == '_' ? name.Substring( 1 ) : name;
								element.Attributes.Append( keyAttributeNode );
								attributeCount++;
							}
							elementCount++;
						}
						// The array attribute makes single-item and empty arrays convert back to
						// arrays.
						if( isArray[ index ] && unwrap == false )
						{
							element.Attributes.Append( document.CreateAttribute( arrayAttribute ) );
							attributeCount++;
						}
						value = values[ index ];
						if( value != null )
						{
							element.InnerText = value;
							textCount++;
						}
						// The object attribute is added only when there is no text, matching the
						// check in AddNodeEntry.
						if( isEmptyObject[ index ] && string.IsNullOrEmpty( value ) )
						{
							element.Attributes.Append( document.CreateAttribute( objectAttribute ) );
							attributeCount++;
						}
						parent.AppendChild( element );
						if( maxDepth < depth )
						{
							maxDepth = depth;
						}
						// The recursion consumes the element's whole subtree and returns the last
						// index it used, so the loop resumes after it.
						index = AppendElements( element, depth, index + 1, end );
						if( closesLevel == false && index + 1 < end )
						{
							closesLevel = depths[ index + 1 ] < depth;
						}
						// After the last child at this level, its trailing whitespace goes into a
						// closing node, which CollectChildren reads as lastPadding.
						if( closesLevel == true && pendingPadding.Length + pendingArrayPadding.Length > 0 )
						{
							whitespace = pendingPadding + " \n\r\r \n\n\r  \n\r\r \n\n\r  \n\r\r \n\n\r ";
							whitespace = whitespace + "\t\n\r\r\t\n\n\r\t" + pendingArrayPadding + "\t\n\r\r\t\n\n\r\t";
							parent.AppendChild( document.CreateWhitespace( whitespace ) );
						}
					}
					else
					{
						// Hand back the index before the shallower entry so the caller's loop
						// increment lands on it.
						return index - 1;
					}
				}
			}
			return end;
		}
		/// <summary>
		/// Parses an object starting at '{', adding one entry per key at depth. emptyPadding is
		/// non-null only for {} and then holds its inner whitespace.
		/// </summary>
		private bool ParseObject( int mode, int depth, out string emptyPadding )
		{
			char c;
			bool first			= true;
			emptyPadding		= null;
			position++; // Skip {
			do
			{
				string key;
				string name;
				string[] padding		= new string[]{ "", "", "", "", null };
				padding[ 0 ]			= SkipWhitespace();
				c						= NextChar( "Unterminated object." );
				if( c == '}' )
				{
					// A '}' is accepted here only before any key; after a comma the next character
					// must be a quote.
					if( first )
					{
						emptyPadding	= padding[ 0 ];
						return true;
					}
				}
				first					= false;
				if( c != '"' )
				{
					SetError( position - 1, "Expected '\"'." );
					return false;
				}
				// Keys are read raw, so escape sequences stay in the name as written.
				if( ParseString( out key, true ) == false )
				{
					return false;
				}
				padding[ 1 ]			= SkipWhitespace();
				if( Expect( ':', "Expected ':'." ) == false )
				{
					return false;
				}
				padding[ 2 ]			= SkipWhitespace();
				name					= key;
				// An empty key becomes "_", and keys starting with a digit, '.', '-' or '_' get a
				// '_' prefix: "1a" becomes "_1a" and "_x" becomes "__x".
				if( name.Length == 0 )
				{
					name				= "_";
				}
				else
				{
					char firstChar		= name[ 0 ];
					if( char.IsDigit( firstChar ) || firstChar == '.' || firstChar == '-' || firstChar == '_' )
					{
						name			= "_" + name;
					}
				}
				AddEntry( padding, null, name, depth );
				// Read right after AddEntry, this is the new member's own index, the head of any
				// run an array value adds at this depth.
				int previous			= lastAtDepth[ depth ];
				int entry				= EntryCount - 1;
				if( ParseValue( entry, name, 1, depth + 1 ) == false )
				{
					return false;
				}
				padding[ 3 ]			= SkipWhitespace();
				int count				= EntryCount;
				// An array value adds same-named siblings at this depth; each gets a copy of the
				// member's key padding so every repeated XML element carries it.
				for( int index = previous; index > 0 && index < count; index = nextSiblings[ index ] )
				{
					if( names[ index ] != name )
					{
						break;
					}
					paddings[ index ][ 0 ] = padding[ 0 ];
					paddings[ index ][ 1 ] = padding[ 1 ];
					paddings[ index ][ 2 ] = padding[ 2 ];
					paddings[ index ][ 3 ] = padding[ 3 ];
				}
				c						= NextChar( "Unterminated object." );
				if( c == '}' )
				{
					return true;
				}
			}
			while( c == ',' );
			SetError( position - 1, "Expected ','." );
			return false;
		}
		/// <summary>
		/// Parses an array: the first item uses entry, and each item after a comma gets a new entry
		/// of the same name one level up, i.e. a sibling of entry. depth is the depth of the items'
		/// own children.
		/// </summary>
		private bool ParseArray( int entry, string name, int mode, int depth, out string emptyPadding )
		{
			int count					= 0;
			bool first					= true;
			string[] padding			= new string[]{ "", "" };
			emptyPadding				= null;
			position++; // Skip [
			while( true )
			{
				padding[ 0 ]			= SkipWhitespace();
				// A ']' right away is an empty array, flagged so it converts back to [].
				if( position < textLength && text[ position ] == ']' )
				{
					if( first )
					{
						isArray[ entry ] = true;
						emptyPadding	= padding[ 0 ];
						position++;
						return true;
					}
				}
				first					= false;
				if( ParseValue( entry, name, 2, depth ) == false )
				{
					return false;
				}
				padding[ 1 ]			= SkipWhitespace();
				// Item whitespace is stored on the entry of the item just parsed.
				arrayPaddings[ entry ][ 0 ] = padding[ 0 ];
				arrayPaddings[ entry ][ 1 ] = padding[ 1 ];
				count++;
				char c					= NextChar( "Unterminated array." );
				if( c == ']' )
				{
					// A single-item array is flagged; longer ones are recognised as runs of
					// same-named siblings.
					if( count <= 1 )
					{
						isArray[ entry ] = true;
					}
					return true;
				}
				if( c != ',' )
				{
					SetError( position - 1, "Expected ','." );
					return false;
				}
				AddEntry( null, null, name, depth - 1 );
				entry = EntryCount - 1;
			}
		}
		/// <summary>
		/// Parses one value into entry. mode is 0 for the root, 1 for an object member and 2 for an
		/// array item, and depth is where child entries go.
		/// </summary>
		private bool ParseValue( int entry, string name, int mode, int depth )
		{
			string parsed;
			string literal = "";
			if( position >= text.Length )
			{
				SetError( 0, "Unexpected end of file." );
				return false;
			}
			char c = text[ position ];
			switch( c )
			{
				case '{':
					if( ParseObject( mode, depth, out parsed ) == false )
					{
						return false;
					}
					// Only an empty object returns padding; it is recorded as slot 4 and the entry
					// is flagged.
					if( parsed != null )
					{
						if( parsed.Length > 0 )
						{
							paddings[ entry ][ 4 ] = parsed;
						}
						UpdateLastOffset();
						isEmptyObject[ entry ] = true;
					}
				break;

				case '[':
				{
					int arrayMode = mode;
					// Arrays outside object members get a wrapper entry with the item name; an
					// array under a key instead becomes a run of elements with that key's name.
					if( mode == 0 || mode == 2 || mode == 4 )
					{
						name = itemName;
						arrayMode = 2;
						AddEntry( null, null, itemName, depth );
						entry = EntryCount - 1;
						depth++;
					}
					if( ParseArray( entry, name, arrayMode, depth, out parsed ) == false )
					{
						return false;
					}
					if( parsed != null )
					{
						if( parsed.Length > 0 )
						{
							arrayPaddings[ entry ][ 0 ] += parsed;
						}
						UpdateLastOffset();
					}
				}
				break;

				case '"':
					position++;
					if( ParseString( out parsed, false ) )
					{
						// Strings that start with an apostrophe or spell a literal get an
						// apostrophe prefix, so they stay strings when converted back: "42" is
						// stored as '42.
						bool quoted = false;
						if( parsed.StartsWith( "'", StringComparison.Ordinal ) )
						{
							quoted = true;
						}
						else
						{
							quoted = IsJsonLiteral( parsed );
						}
						values[ entry ] = ( quoted == true ? "'" : "" ) + parsed;
						UpdateLastOffset();
					}
					else
					{
						return false;
					}
				break;

				// Literals are only selected here and checked after the switch.
				case 'n':
					literal = "null";
					break;
				case 't':
					literal = "true";
					break;
				case 'f':
					literal = "false";
					break;
				case '-':
				case '0':
				case '1':
				case '2':
				case '3':
				case '4':
				case '5':
				case '6':
				case '7':
				case '8':
				case '9':
				{
					string number;
					int numberEnd;
					int errorPosition;
					string message;
					// ParseNumber reports its own error position and message.
					if( ParseNumber( ref text, position, out number, out numberEnd, out errorPosition, out message ) == false )
					{
						SetError( errorPosition, message );
						return false;
					}
					values[ entry ] = number;
					position = numberEnd;
					UpdateLastOffset();
				}
				break;
				default:
					SetError( position, "Unexpected character." );
					return false;
			}
			if( literal.Length > 0 )
			{
				int length = textLength - position < literal.Length ? textLength - position : literal.Length;
				if( String.Equals( text.Substring( position, length ), literal, StringComparison.Ordinal ) == true )
				{
					position += literal.Length;
					if( position >= textLength )
					{
						SetError( position, "Unexpected end of file" );
						return false;
					}
					char next = text[ position ];
					// A literal must be followed by whitespace, ',', '}' or ']', so "nullx" is
					// rejected.
					if( next == ' ' || next == '\t' || next == '\r' || next == '\n' || next == ',' || next == '}' || next == ']' )
					{
						values[ entry ] = literal;
						UpdateLastOffset();
					}
					else
					{
						SetError( position, "Unexpected character." );
						return false;
					}
				}
				else
				{
					SetError( position, "Unexpected text constant. Only 'true', 'false', 'null' are allowed." );
					return false;
				}
			}
			// At the root, only whitespace may follow the value.
			if( mode == 0 && position < textLength )
			{
				string rest = text.Substring( position );
				rest = rest.Trim();
				if( rest.Length > 0 )
				{
					SetError( position, "Additional characters at the end are not expected." );
					return false;
				}
			}
			return true;
		}
		/// <summary>
		/// Returns the next character and advances, or sets the error and returns '\0' at the end
		/// of text.
		/// </summary>
		private char NextChar( string message )
		{
			if( position >= textLength )
			{
				SetError( position, message );
				return '\0';
			}
			return text[ position++ ];
		}
		/// <summary>
		/// Consumes the expected character; at end of text the caller's message is used, otherwise
		/// a generic one.
		/// </summary>
		private bool Expect( char expected, string message )
		{
			if( position >= textLength )
			{
				SetError( position, message );
				return false;
			}
			if( text[ position ] != expected )
			{
				SetError( position, "Expected '" + expected + "'." );
				return false;
			}
			position++;
			return true;
		}
		/// <summary>
		/// True for true, false, null, or text that is entirely one number.
		/// </summary>
		public bool IsJsonLiteral( string value )
		{
			if( value == "false" || value == "true" || value == "null" )
			{
				return true;
			}
			return IsNumber( value );
		}
		private bool IsNumber( string value )
		{
			int end;
			int errorPosition;
			string number;
			string message;
			// The number must span the whole text: "12a" parses as "12", whose length differs, so
			// it is not a number.
			return ParseNumber( ref value, 0, out number, out end, out errorPosition, out message ) == true && value.Length == number.Length;
		}
		/// <summary>
		/// Scans a JSON number from start and stops at the first other character. Rejects misplaced
		/// signs, dots and exponents and leading zeros: "-0.5e+3" passes, while "01" and "00" fail.
		/// </summary>
		private bool ParseNumber( ref string source, int start, out string number, out int endIndex, out int errorIndex, out string message )
		{
			int exponentIndex = -1;
			bool hasFraction = false;
			bool hasDigit = false;
			bool hasZero = false;
			bool ended = false;
			int length = source.Length;
			int end = start;
			string unrecognized = "Unrecognized number.";
			number = "";
			message = "";
			endIndex = start;
			errorIndex = 0;
			if( length == 0 )
			{
				return false;
			}
			for( int index = start; index < length && !ended; index++ )
			{
				char c = source[ index ];
				switch( c )
				{
					// '-' is allowed only first or right after the exponent letter.
					case '-':
					if( index != start && ( exponentIndex < 0 || index != exponentIndex + 1 ) )
					{
						errorIndex = index;
						message = unrecognized;
						return false;
					}
					break;
					case '+':
					if( exponentIndex < 0 || index != exponentIndex + 1 )
					{
						errorIndex = index;
						message = unrecognized;
						return false;
					}
					break;
					// An exponent needs a digit before it and may appear once.
					case 'E': case 'e':
					if( exponentIndex >= 0 )
					{
						errorIndex = index;
						message = unrecognized;
						return false;
					}
					if( hasDigit || hasZero )
					{
						exponentIndex = index;
					}
					else
					{
						errorIndex = index;
						message = unrecognized;
						return false;
					}
					break;
					// One decimal point, before any exponent and after a digit.
					case '.':
					if( hasFraction || exponentIndex >= 0 )
					{
						errorIndex = index;
						message = unrecognized;
						return false;
					}
					if( hasDigit || hasZero )
					{
						hasFraction = true;
					}
					else
					{
						errorIndex = index;
						message = unrecognized;
						return false;
					}
					break;
					// A zero before any other digit counts as the leading zero, and a second one
					// there is an error.
					case '0':
					if( hasDigit == false && hasFraction == false )
					{
						if( hasZero == false )
						{
							hasZero = true;
						}
						else
						{
							errorIndex = index;
							message = unrecognized + " Multiple leading zero is not allowed.";
							return false;
						}
					}
					break;
					// A nonzero digit after a leading zero is an error unless a fraction or
					// exponent came first.
					case '1': case '2': case '3': case '4': case '5': case '6': case '7': case '8': case '9':
					if( hasZero == true && hasFraction == false && exponentIndex < 0 )
					{
						errorIndex = index;
						message = unrecognized + " Leading zero is not allowed.";
						return false;
					}
					hasDigit = true;
					break;
					// Any other character ends the number, unless the previous character leaves it
					// incomplete (sign, dot or exponent letter).
					default:
					char previous;
					if( index > 1 )
					{
						previous = source[ index - 1 ];
					}
					else
					{
						errorIndex = index;
						message = unrecognized;
						return false;
					}
					switch( previous )
					{
						case '+':
						case '-':
						case '.':
						case 'e':
						case 'E':
						errorIndex = index;
						message = unrecognized;
						return false;
					}
					ended = true;
					end = index;
					break;
				}
			}
			// The number ran to the end of the text, so its last character must also complete it.
			if( ended == false )
			{
				char last = source[ length - 1 ];
				if( last == '+' || last == '-' || last == '.' || last == 'e' || last == 'E' )
				{
					errorIndex = length;
					message = unrecognized;
					return false;
				}
				end = length;
			}
			number = source.Substring( start, end - start );
			endIndex = end;
			return true;
		}
		/// <summary>
		/// Consumes whitespace at position and returns it, counting line breaks so a CRLF counts
		/// once.
		/// </summary>
		private string SkipWhitespace()
		{
			char c;
			char previous		= ' ';
			int start			= position;
			for( int index = start; index < textLength; index++ )
			{
				c = text[ index ];
				if( char.IsWhiteSpace( c ) == false )
				{
					string			whitespace;
					whitespace		= text.Substring( position, index - position );
					position		= index;
					return whitespace;
				}
				// CR, or LF not after CR, starts a new line; LF after CR only moves lineStart past
				// it.
				if( c == '\r' || c == '\n' && previous != '\r' )
				{
					currentLine++;
					lineStart		= index + 1;
				}
				else if( c == '\n' )
				{
					lineStart		= index + 1;
				}
				previous			= c;
			}
			return "";
		}
		private bool ParseString( out string result, bool raw )
		{
			int end;
			char c;
			result				= "";
			if( position >= textLength )
			{
				SetError( position, "Unterminated string." );
				return false;
			}
			end					= -1;
			{
				for( int index = position; index < textLength; index++ )
				{
					c				= text[ index ];
					// Unescaped control characters are rejected as in JSON.
					if( c < ' ' && c >= '\x0' )
					{
						SetError( index, "Characters in the range 0x00 - 0x1F must be escaped." );
						return false;
					}
					else if( c == '"' )
					{
						// A quote closes the string only after an even number of backslashes: in
						// ab\"c" the first quote follows one backslash and is skipped.
						int back			= index - 1;
						for( ; back >= 0; back-- )
						{
							// Count the backslashes before the quote
							if( text[ back ] != '\\' )
							{
								break;
							}
						}
						if( ( index - back ) % 2 == 1 )
						{
							end			= index;
							break;
						}
					}
				}
			}
			if( end < 0 )
			{
				SetError( position, "Unterminated string. Ending quotation mark not found." );
				return false;
			}
			result		= text.Substring( position, end - position );
			if( raw == false )
			{
				int firstBackslash = result.IndexOf( '\\' );
				if( firstBackslash >= 0 )
				{
					bool escaped = false;
					int length = result.Length;
					char[] chars = result.ToCharArray();
					for( int index = firstBackslash; index < length; index++ )
					{
						c = chars[ index ];
						if( escaped == true )
						{
							switch( c )
							{
								case '\\':
								chars[ index - 1 ] = '\x01';
								break;
								case '"':
								chars[ index - 1 ] = '\x01';
								break;
								case 'b':
								chars[ index ] = '\x02';
								break;
								case 'f':
								chars[ index ] = '\x03';
								break;
								case 't':
								chars[ index - 1 ] = '\x01';
								chars[ index ] = '\t';
								break;
								case 'r':
								chars[ index - 1 ] = '\x01';
								chars[ index ] = '\r';
								break;
								case 'n':
								chars[ index - 1 ] = '\x01';
								chars[ index ] = '\n';
								break;
								case '/':
								chars[ index - 1 ] = '\x01';
								break;
								// The four hex digits are only validated; the escape stays as
								// written for EscapeJsonString to pass through.
								case 'u':
								if( index + 4 < length )
								{
									for( int digit = index + 1; digit <= index + 4; digit++ )
									{
										if( ( chars[ digit ] < '0' || chars[ digit ] > '9' ) && ( chars[ digit ] < 'a' || chars[ digit ] > 'f' ) && ( chars[ digit ] < 'A' || chars[ digit ] > 'F' ) )
										{
											// result starts at position, so position plus the
											// index gives the offset in text.
											SetError( position + digit, "Hexadecimal digit expected." );
											return false;
										}
									}
								}
								else
								{
									SetError( position + index, "Four hexadecimal digits expected." );
									return false;
								}
								index += 4;
								break;
								default:
								SetError( position + index, "Character can't be escaped by backslash." );
								return false;
							}
							escaped = false;
						}
						else
						{
							escaped = ( c == '\\' );
						}
					}
					result = new string( chars );
					result = result.Replace( "\x01", "" );
					result = result.Replace( "\\\x02", "\\u0008" );
					result = result.Replace( "\\\x03", "\\u000C" );
				}
			}
			// Every "&#" gets a marker appended so that the text cannot be read as a character
			// reference in XML; EscapeJsonString removes it.
			result = result.Replace( "&#", "&#\uF000B" );
			position = end + 1;
			return true;
		}
	}
}

/*
 * Carries out grid commands that rewrite the values in selected cells or insert nodes next to the
 * cursor: Base64 conversion, GUID filling, quote-prefix commenting of JSON literals, XML fragment
 * indenting, row insertion in groups, and adding comments, attributes and elements. The range
 * commands share one sequence. They record the action with the dispatcher, call PrepareEdit for a
 * non-empty range, and walk each selected cell whose node starts at that cell. Each change is
 * written back with WriteToXmlNode, CommitChanges runs only when a count is above zero, and
 * EndEdit follows. The internal entry points save the edit position, run a private worker and
 * close the editor, and InsertNode relies on WrapNode to place the new node among the attributes
 * and children.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using System.Xml;

namespace XmlEditor
{
	public partial class XmlGridEditor : IDisposable
	{
		/// <summary>
		/// Converts the selected non-empty editable text cells to or from Base64 in the given
		/// encoding and returns how many cells failed to decode. A cell counts as changed only on
		/// success. When a changed attribute value sits under a parent whose name starts with
		/// xmlns:, that parent and the old value are collected so the namespace data can be redone
		/// after commit.
		/// </summary>
		private int ConvertValues(Encoding encoding, bool decode)
		{
			int errorCount=0;
			int changed=0;
			bool failed;
			XmlTreeNode node;
			int firstRow=selection.StartRow;
			int firstColumn=selection.StartColumn;
			int lastRow=selection.EndRow;
			int lastColumn=selection.EndColumn;
			List<XmlTreeNode> namespaceNodes=new List<XmlTreeNode>();
			List<string> oldValues=new List<string>();
			// Decoding records 10 and encoding records 11, so the two directions are told apart.
			Context.Dispatcher.RecordAction(this, EditCommand.AddIdLine, 
				new object[] { decode ? 10 : 11 });
			// A range with EndRow below StartRow, such as StartRow 5 and EndRow 4, or with a
			// negative end is empty, and the loops below then do nothing.
			if(lastRow >= firstRow && lastColumn >= firstColumn && lastRow >= 0 && lastColumn >= 0)
			{
				PrepareEdit(false, false);
			}
			for(int row=firstRow; row <= lastRow; row++)
			{
				for(int column=firstColumn; column <= lastColumn; column++)
				{
					if(selection.IsCellSelected(row, column))
					{
						node=selection.GetNode(row, column);
						// A merged node covers several grid positions, and requiring its own Row
						// and Column makes each node handled once, at the cell where it starts.
						if(node != null && node.Row == row && node.Column == column && 
							node.IsTextNode && node.IsEditable() && node.Name.Length > 0)
						{
							string oldValue=node.Name;
							bool apply=false;
							if(decode)
							{
								// On text that is not Base64 the decoder returns it unchanged, so
								// Name keeps the same text and only the error count grows.
								node.Name=DecodeValue(node.Name, encoding, out failed);
								if(failed)
								{
									errorCount++;
								}
								else
								{
									apply=true;
								}
							}
							else
							{
								node.Name=EncodeValue(node.Name, encoding);
								apply=true;
							}
							if(apply)
							{
								IsModified=true;
								changed++;
								node.IsModified=true;
								node.WriteToXmlNode(Scheme, Changes, namespaceManager);
								XmlTreeNode parent=node.Parent;
								if (node.IsAttribute && parent != null)
								{
									string parentName = parent.Name;
									// Ordinal comparison matches the prefix exactly, with no
									// culture rules.
									if (parentName.StartsWith("xmlns:", 
										StringComparison.Ordinal))
									{
										namespaceNodes.Add(parent);
										oldValues.Add(oldValue);
									}
								}
							}
						}
					}
				}
			}
			if(changed > 0)
			{
				CommitChanges();
				// After commit, a changed namespace declaration needs more steps in this order:
				// the tree is applied, RemoveAttributeValues gets the nodes with their old values,
				// the root is replaced and the change tracker is rebuilt from the new root.
				if (namespaceNodes.Count > 0)
				{
					ApplyNodeChanges(rootNode);
					RemoveAttributeValues(namespaceNodes, oldValues);
					ReplaceRootNode(RootNode, false);
					ChangeTracker.Rebuild(RootNode);
				}
			}
			EndEdit();
			RebuildGrid(false, true);
			return errorCount;
		}

		/// <summary>
		/// Reads value as Base64 and returns the bytes it stands for as text in encoding. When value
		/// is no Base64, failed is set and value comes back unchanged.
		/// </summary>
		private string DecodeValue(string value, Encoding encoding, out bool failed)
		{
			// FromBase64String throws FormatException when the length or the characters are not
			// valid Base64; for example "abc" fails because its length is not a multiple of four.
			// Exceptions of other types pass through.
			failed=false;
			try
			{
				return encoding.GetString(Convert.FromBase64String(value));
			}
			catch(FormatException)
			{
				failed=true;
				return value;
			}
		}

		/// <summary>
		/// Returns the bytes of value in encoding, written as Base64.
		/// </summary>
		private string EncodeValue(string value, Encoding encoding)
		{
			// For example, "hi" in UTF-8 is the bytes 0x68 0x69, which come out as "aGk=".
			return Convert.ToBase64String(encoding.GetBytes(value));
		}

		/// <summary>
		/// Shows the wait cursor while the empty selected cells are filled with new GUIDs, then
		/// puts the previous cursor back.
		/// </summary>
		internal void InsertGuids(bool upperCase, bool withBraces, 
			bool withHyphens)
		{
			Cursor previousCursor=UiHelper.SetCursor(Cursors.WaitCursor);
			SaveEditPosition();
			InsertGuidValues(upperCase, withBraces, withHyphens);
			CloseEditor(false);
			UiHelper.SetCursor(previousCursor);
		}

		private void InsertGuidValues(bool upperCase, bool withBraces, 
			bool withHyphens)
		{
			XmlTreeNode node;
			int count=0;
			int firstRow=selection.StartRow;
			int firstColumn=selection.StartColumn;
			int lastRow=selection.EndRow;
			int lastColumn=selection.EndColumn;
			// Each case and brace combination records its own number: upper case with braces 4,
			// lower case with braces 5, upper case without braces 6, lower case without braces 7.
			// withHyphens does not change it.
			int commandId=4;
			if(upperCase)
			{
				if(withBraces)
				{
					commandId=4;
				}
			}
			if(!upperCase)
			{
				if(withBraces)
				{
					commandId=5;
				}
			}
			if(upperCase && !withBraces)
			{
				commandId=6;
			}
			if(!upperCase && !withBraces)
			{
				commandId=7;
			}
			Context.Dispatcher.RecordAction(this, EditCommand.AddIdLine, new object[] { commandId });
			if(lastRow >= firstRow && lastColumn >= firstColumn && lastRow >= 0 && lastColumn >= 0)
			{
				PrepareEdit(false, false);
			}
			for(int row=firstRow; row <= lastRow; row++)
			{
				for(int column=firstColumn; column <= lastColumn; column++)
				{
					if(selection.IsCellSelected(row, column))
					{
						node=selection.GetNode(row, column);
						// Only empty, non-whitespace text cells get a GUID, so cells that already
						// hold text are left alone.
						if(node != null && node.Row == row && 
							node.Column == column && node.Name.Length == 0 && 
							!node.IsWhitespace && node.IsTextNode && 
							node.IsEditable())
						{
							// Guid.ToString() gives the 36-character lowercase form with hyphens.
							// For example, 0f8fad5b-d9cb-469f-a165-70867728950e with upper case,
							// braces and no hyphens becomes {0F8FAD5BD9CB469FA16570867728950E}.
							string guid=(withBraces ? "{" : "") + 
								Guid.NewGuid().ToString() + 
								(withBraces ? "}" : "");
							if(upperCase)
							{
								guid=guid.ToUpperInvariant();
							}
							if(!withHyphens)
							{
								guid=guid.Replace("-", "");
							}
							node.Name=guid;
							IsModified=true;
							count++;
							node.IsModified=true;
							node.WriteToXmlNode(Scheme, Changes, namespaceManager);
						}
					}
				}
			}
			if(count > 0)
			{
				CommitChanges();
			}
			EndEdit();
			// Unlike ConvertValues, the grid is only repainted here and not rebuilt.
			Grid.Invalidate();
		}

		/// <summary>
		/// Returns at once, with nothing recorded, unless a fragment parser exists and the editor
		/// is in JSON mode. The grid is repainted only when at least one cell changed.
		/// </summary>
		internal void ToggleComments(bool remove)
		{
			if(FragmentParser == null || !IsJsonMode)
			{
				return;
			}
			Cursor previousCursor=UiHelper.SetCursor(Cursors.WaitCursor);
			SaveEditPosition();
			if(CommentOutNodes(remove) > 0)
			{
				CloseEditor(false);
				Grid.Invalidate();
			}
			else
			{
				CloseEditor(false);
			}
			UiHelper.SetCursor(previousCursor);
		}

		/// <summary>
		/// Adds a leading single quote to values that IsJsonLiteral accepts, or strips it when
		/// remove is true, and returns the number of cells changed. When removing, 'x becomes x
		/// only if IsJsonLiteral accepts x; otherwise the cell keeps its quote.
		/// </summary>
		private int CommentOutNodes(bool remove)
		{
			int count=0;
			XmlTreeNode node;
			int firstRow=selection.StartRow;
			int firstColumn=selection.StartColumn;
			int lastRow=selection.EndRow;
			int lastColumn=selection.EndColumn;
			// Removing records 8 and adding records 9.
			Context.Dispatcher.RecordAction(this, EditCommand.AddIdLine, 
				new object[] { remove ? 8 : 9 });
			if(lastRow >= firstRow && lastColumn >= firstColumn && lastRow >= 0 && lastColumn >= 0)
			{
				PrepareEdit(false, false);
			}
			for(int row=firstRow; row <= lastRow; row++)
			{
				for(int column=firstColumn; column <= lastColumn; column++)
				{
					if(selection.IsCellSelected(row, column))
					{
						node=selection.GetNode(row, column);
						if(node != null && node.Row == row && 
							node.Column == column && node.IsTextNode && 
							node.IsEditable() && node.Name.Length > 0)
						{
							string value=node.Name;
							if(remove)
							{
								if(value.StartsWith("'", StringComparison.Ordinal))
								{
									value=value.Substring(1);
									if(FragmentParser.IsJsonLiteral(value))
									{
										node.Name=value;
										count++;
										node.IsModified=true;
										node.WriteToXmlNode(Scheme, Changes, namespaceManager);
									}
								}
							}
							else
							{
								// A value that already starts with a quote gets another one only
								// if IsJsonLiteral accepts the whole text including that quote.
								if(FragmentParser.IsJsonLiteral(value))
								{
									node.Name="'"+value;
									count++;
									node.IsModified=true;
									node.WriteToXmlNode(Scheme, Changes, namespaceManager);
								}
							}
						}
					}
				}
			}
			if(count > 0)
			{
				CommitChanges();
				IsModified=true;
			}
			EndEdit();
			return count;
		}

		/// <summary>
		/// Re-indents the selected text cells that hold XML markup and returns how many changed. A
		/// value counts as markup when its first non-whitespace character is &lt; and its last is
		/// &gt;. It is loaded as a document and, if that fails, inside a temporary wrapper element,
		/// so that several top-level elements can still load.
		/// </summary>
		internal int FormatXmlFragments()
		{
			string formatted;
			XmlTreeNode node;
			HashSet<string> seen=new HashSet<string>();
			// seen and results always get the same keys. results maps each original value to its
			// output, which equals the original when the value was not markup or could not be
			// loaded.
			Dictionary<string, string> results=new Dictionary<string, string>();
			int count=0;
			int firstRow=selection.StartRow;
			int firstColumn=selection.StartColumn;
			int lastRow=selection.EndRow;
			int lastColumn=selection.EndColumn;
			Context.Dispatcher.RecordAction(this, EditCommand.AddIdLine,
				new object[] { 12 });
			// One document is reused for every cell because LoadXml replaces its content each
			// time. A null XmlResolver keeps external resources from being fetched, and
			// PreserveWhitespace false lets the writer lay out the indentation itself.
			PreservingXmlDocument document=new PreservingXmlDocument();
			document.XmlResolver=null;
			document.PreserveWhitespace=false;
			if(lastRow >= firstRow && lastColumn >= firstColumn && lastRow >= 0 && lastColumn >= 0)
			{
				PrepareEdit(false, false);
			}
			for(int row=firstRow; row <= lastRow; row++)
			{
				for(int column=firstColumn; column <= lastColumn; column++)
				{
					if(selection.IsCellSelected(row, column))
					{
						node=selection.GetNode(row, column);
						if(node != null && node.Row == row && 
							node.Column == column && node.IsTextNode && 
							node.IsEditable() && node.Name.Length > 0)
						{
							string value=node.Name;
							if(seen.Contains(value))
							{
								// A repeated value takes the cached result, so equal text in
								// several cells is parsed once and a value that failed is not
								// tried again.
								formatted=results[value];
								if(formatted != value)
								{
									node.Name=formatted;
									IsModified=true;
									count++;
									node.MarkAncestorsModified();
									node.WriteToXmlNode(Scheme, Changes, namespaceManager);
								}
							}
							else
							{
								formatted=value;
								bool startsWithTag=false;
								bool endsWithTag=false;
								int length=value.Length;
								// For example, "  <a/> " sets both flags, while "text <a/>" stops
								// at the t and is left as it is.
								for(int index=0; index < length; index++)
								{
									if(!Char.IsWhiteSpace(value, index))
									{
										if(value[index] != '<')
										{
											break;
										}
										startsWithTag=true;
										break;
									}
								}
								if(startsWithTag)
								{
									for(int index=length-1; index >= 0; index--)
									{
										if(!Char.IsWhiteSpace(value, index))
										{
											if(value[index] != '>')
											{
												break;
											}
											endsWithTag=true;
											break;
										}
									}
								}
								if(startsWithTag)
								{
									if(endsWithTag)
									{
										string wrapperName="";
										string openTag="";
										string closeTag="";
										bool wrapped=false;
										bool failed=false;
										try
										{
											// A value such as <a/><b/> has two root elements and
											// throws here, which leads to the wrapped attempt.
											document.LoadXml(value);
										}
										catch
										{
											try
											{
												wrapped=true;
												// The wrapper name is x plus a fresh GUID, so it
												// starts with a letter as XML names must and is
												// unlikely to clash with names in the value.
												wrapperName="x"+
													Guid.NewGuid().ToString();

												openTag="<"+wrapperName+">";
												closeTag="</"+wrapperName+">";
												document.LoadXml(openTag+value+closeTag);
											}
											catch
											{
												failed=true;
											}
										}
										if(!failed)
										{
											// Any exception while writing or trimming is
											// swallowed, so the cell keeps its text and the
											// remaining cells are still processed.
											try
											{
												StringBuilder builder=
													new StringBuilder();
												string newLine=FormatSettings.NewLine;
												XmlWriterSettings settings=
													new XmlWriterSettings();

												settings.Indent=true;
												// Uses one indent level from the editor's format
												// settings and its newline. The declaration is left
												// out here and added back below, and CheckCharacters
												// false stops the writer throwing on characters
												// outside the XML range.
												settings.IndentChars=
													FormatSettings.GetIndent(1);

												settings.OmitXmlDeclaration=true;
												settings.NewLineChars=newLine;
												settings.NewLineHandling=
													NewLineHandling.Replace;

												settings.CheckCharacters=false;
												XmlWriter writer=
													XmlWriter.Create(builder, settings);

												// Disposing the writer in finally flushes its
												// buffered output into builder before the text is
												// read.
												try
												{
													document.Save(writer);
												}
												finally
												{
													if(writer != null)
													{
														writer.Dispose();
													}
												}
												formatted=builder.ToString();
												// Wrapped output looks like <xW>, newline, indented
												// children, newline, </xW>. The text between the
												// opening tag with its newline and the last closing
												// tag is kept, so the children stay indented one
												// level and end with a newline.
												if(wrapped)
												{
													string prefix=openTag+newLine;
													int start=formatted.IndexOf(
														prefix, 
														StringComparison.Ordinal);

													if(start >= 0)
													{
														int end=formatted.LastIndexOf(
															closeTag, 
															StringComparison.Ordinal);

														if(end >= 0)
														{
															formatted=formatted.Substring(start+
																prefix.Length, end-
																start-prefix.Length);

														}
													}
												}
												// A value that begins with an XML declaration loads
												// it as the first child, and it is put back in front
												// because the writer omitted it.
												if(document.FirstChild != null)
												{
													if(document.FirstChild.
														NodeType == 
														XmlNodeType.XmlDeclaration)
													{
														formatted=document.FirstChild.
															OuterXml+
															FormatSettings.NewLine+formatted;

													}
												}
												// Cells are counted and marked modified only when
												// the text really differs, so values that are
												// already formatted stay untouched.
												if(formatted != value)
												{
													node.Name=formatted;
													IsModified=true;
													count++;
													node.MarkAncestorsModified();
													node.WriteToXmlNode(Scheme, Changes, namespaceManager);
												}
											}
											catch
											{
											}
										}
									}
								}
								// Every value that reaches this branch is cached, including values
								// that were not markup.
								seen.Add(value);
								results.Add(value, formatted);
							}
						}
					}
				}
			}
			if(count > 0)
			{
				CommitChanges();
			}
			EndEdit();
			// The rebuild and the scroll back to the cell happen only when at least one value
			// changed.
			if(count > 0)
			{
				RebuildGrid(false, true);
				ShowCell(false);
			}
			return count;
		}

		internal void MoveSelectedNode(bool before)
		{
			SaveEditPosition();
			MoveNodeInternal(before);
			CloseEditor(false);
		}

		/// <summary>
		/// Works only when the cursor's node belongs to a group. It finds the row's position among
		/// the group's lines, calls InsertParsedRows with a tab separator there, and returns the
		/// group member at the new position, or null when nothing was inserted.
		/// </summary>
		private XmlTreeNode MoveNodeInternal(bool before)
		{
			XmlTreeNode node;
			XmlTreeNode result=null;
			Context.Dispatcher.RecordAction(this, EditCommand.MoveNode, 
				new object[] { before ? 0 : 1, 0 });
			if(selection.CurrentRow >= 0 && selection.StartColumn >= 0)
			{
				node=selection.GetNode(selection.CurrentRow, 
					selection.StartColumn);
				if(node != null && node.IsInGroup)
				{
					PrepareEdit(false, true);
					// The cursor row minus the header row minus 2 gives the line offset. For
					// example, a header at row 10 and the cursor at row 14 give 2, while the
					// header row or the row below it give a negative offset, which forces rowIndex
					// to -1.
					int offset=selection.CurrentRow-
						node.Group.Header.Row-2;
					int rowIndex=node.LayoutSource.IndexOfLine(offset);
					int shift=0;
					if(offset < 0)
					{
						rowIndex=-1;
					}
					if(rowIndex >= 0)
					{
						// Inserting before steps the index back one, for example from 3 to 2, and
						// shift -1 keeps that direction for placing the cursor below.
						if(before)
						{
							rowIndex--;
							shift=-1;
						}
					}
					// The separator paste option is switched off for the insertion and restored
					// afterwards, whether or not rows were inserted.
					bool separatorPaste=Options.UseSeparatorPaste;
					Options.UseSeparatorPaste=false;
					int inserted=InsertParsedRows(node.Group, rowIndex, "\t");
					if(inserted > 0)
					{
						IsModified=true;
						if(rowIndex >= 0)
						{
							if(shift == 0)
							{
								offset=selection.EndRow-node.Row;
							}
							else
							{
								offset=selection.StartRow-node.Row-1;
							}
							// The result is the member just after rowIndex. With rowIndex -1 the
							// first member is returned and offset 1 is used to place the cell.
							result=node.Group.Members[rowIndex+1];
						}
						else
						{
							offset=1;
							result=node.Group.Members[0];
						}
						RebuildGrid(false, true);
						ShowCell(node.Group, node.Row+offset+1, node.Column, 
							0, node.ColumnSpan, false);

						if(shift == 0)
						{
							ScrollToCell(node.Row+offset+1, node.Column, 0, 
								node.ColumnSpan);

							RefreshCell();
						}
						if(rowIndex < 0)
						{
							node.Group.Members[inserted].Row=-1;
							node.Group.Members[inserted].Column=-1;
						}
						CommitChanges();
					}
					Options.UseSeparatorPaste=separatorPaste;
					EndEdit();
				}
			}
			return result;
		}

		internal XmlTreeNode AddComment(bool after)
		{
			SaveEditPosition();
			XmlTreeNode comment=InsertCommentNode(after);
			CloseEditor(false);
			return comment;
		}

		/// <summary>
		/// Inserts an empty comment next to the cursor's node, then selects it and returns it, or
		/// returns null. Nothing is inserted for a declaration when inserting before, for node
		/// values, for attribute text, for nodes with a source index, or for text whose parent is
		/// named &lt;Text&gt;.
		/// </summary>
		private XmlTreeNode InsertCommentNode(bool after)
		{
			XmlTreeNode current, parent;
			XmlTreeNode comment=null;
			Context.Dispatcher.RecordAction(this, EditCommand.MoveNode, 
				new object[] { after ? 1 : 0, 2 });
			if(selection.CurrentRow >= 0 && selection.StartColumn >= 0)
			{
				current=selection.GetNode(selection.CurrentRow, 
					selection.StartColumn);
				if(current != null)
				{
					bool isAttributeText=(current.IsAttribute & current.IsTextNode);
					bool isTextContent=false;
					if(current.Parent != null)
					{
						if(current.IsTextNode)
						{
							isTextContent=(current.Parent.Name == "<Text>");
						}
					}
					bool hasSource=(current.SourceIndex >= 0);
					bool isDeclaration=(current.NodeType == XmlNodeType.XmlDeclaration && 
						!after);

					if(!isDeclaration && !current.IsNodeValue && !isAttributeText && !hasSource && !isTextContent)
					{
						NavigateImmediate(false, true);
						int index, count;
						// For an attribute, the comment goes at the position of the first
						// following non-attribute child. For example, children [attr a, attr b,
						// elem c] with current a give index 2, and with no such child the last
						// child's position is used.
						if(current.IsAttribute)
						{
							parent=current.Parent;
							count=parent.ChildCount;
							if(count > 0)
							{
								index=parent.Children[count-1].IndexInParent;
							}
							else
							{
								index=0;
							}
							for(int i=current.IndexInParent+1; i < count; i++)
							{
								if(!parent.Children[i].IsAttribute)
								{
									index=parent.Children[i].IndexInParent;
									break;
								}
							}
						}
						else
						{
							index=current.IndexInParent;
							if(after)
							{
								// After a grouped node the comment goes past the whole group. With
								// siblings 0 to 4 and the group at 1 to 3, the walk stops on 4 and
								// uses index 4. If the group runs to the last sibling, its
								// position plus one is used.
								if(current.IsInGroup)
								{
									XmlTreeNode last=current;
									while(last.GroupId == current.GroupId && 
										last.NextSibling != null)
									{
										last=last.NextSibling;
									}
									index=last.IndexInParent;
									if(last.GroupId == current.GroupId && 
										last.NextSibling == null)
									{
										index++;
									}
								}
								else
								{
									index++;
								}
							}
						}
						// The comment gets one empty text child for its content, and the variable
						// parent is reused for that child. CreateMissingXmlNodes then builds the
						// backing XML nodes.
						comment=new XmlTreeNode(null, current.Parent, index, "#comment");
						comment.SetMarkedState(false);
						comment.NodeType=XmlNodeType.Comment;
						parent=new XmlTreeNode(null, comment, 0, "");
						parent.IsNodeValue = true;
						parent.IsTextNode = true;
						parent.NodeType=XmlNodeType.Comment;
						parent.SetMarkedState(false);
						comment.CreateMissingXmlNodes(IsJsonMode);
						IsModified=true;
						RebuildGrid(false, true);
						// Selection and scrolling use the new node's Row, Column and spans, read
						// after the rebuild.
						selection.SelectRange(false, true, comment.Row, 
							comment.Column, comment.RowSpan, comment.ColumnSpan);

						selection.SetCursor(comment.Row, comment.Column, 
							comment.RowSpan, comment.ColumnSpan);

						EndEdit();
						RefreshCell();
						ScrollToCell(comment.Row, comment.Column, comment.RowSpan, 
							comment.ColumnSpan);

					}
				}
			}
			return comment;
		}

		/// <summary>
		/// Same as the overload below, discarding the updated flag.
		/// </summary>
		private XmlTreeNode WrapNode(XmlTreeNode node, bool 
			asAttribute, bool after, string name, string 
			value)
		{
			bool updated;
			XmlTreeNode result=WrapNode(node, asAttribute, after, 
				name, value, out updated);

			return result;
		}

		/// <summary>
		/// Creates a new attribute or element beside node, with a text child holding value, and
		/// returns it. For an attribute, a given name that already exists on the parent only has
		/// its value replaced; updated is then set and null is returned. An empty name gets a
		/// generated one.
		/// </summary>
		private XmlTreeNode WrapNode(XmlTreeNode node, bool 
			asAttribute, bool after, string name, string 
			value, out bool updated)
		{
			updated=false;
			XmlTreeNode parent;
			XmlTreeNode result=null;
			XmlTreeNode child, attribute;
			int index, count;
			string newName, newValue;
			int previous;
			XmlTreeNode existing;
			int next;
			XmlTreeNode last;
			XmlTreeNode placeholder;
			if(asAttribute)
			{
				parent=node.Parent;
				// A non-attribute node gets the new attribute right after the nearest attribute
				// before it, or at the first child's position if there is none. For example,
				// children [attr a, elem b, elem c] with node c give index 1.
				if(!node.IsAttribute)
				{
					count=parent.ChildCount;
					if(count > 0)
					{
						index=parent.Children[0].IndexInParent;
					}
					else
					{
						index=0;
					}
					for(previous=node.IndexInParent-1; previous >= 0; previous--)
					{
						if(parent.Children[previous].IsAttribute)
						{
							index=parent.Children[previous].IndexInParent+1;
							break;
						}
					}
				}
				else
				{
					index=node.IndexInParent;
					if(after)
					{
						index++;
					}
				}
				if(name.Length > 0)
				{
					newName=name;
					existing=null;

					// Only attribute name nodes are compared, not their text children, and ==
					// matches the name exactly, case included.
					foreach(XmlTreeNode sibling in parent.ChildrenOrEmpty)
					{
						if(sibling.IsAttribute && !sibling.IsTextNode && newName == 
							sibling.Name)
						{
							existing=sibling;
							break;
						}
					}

					// A same-named attribute with no text child is not updated, and a new
					// attribute with that name is created instead.
					if(existing != null && existing.ChildCount > 0)
					{
						existing.Children[0].Name=value;
						existing.Children[0].WriteToXmlNode(Scheme, Changes, namespaceManager);
						updated=true;
						IsModified=true;
						return null;
					}
				}
				else if(parent.XmlNode != null)
				{
					// The generated name is unique among the parent's XML attributes. Without an
					// XML node, DocumentTypeInfo(true) supplies it.
					newName=UiHelper.CreateUniqueName(true, null, 
						parent.XmlNode.Attributes);

				}
				else
				{
					newName=node.DocumentTypeInfo(true);
				}
				attribute=new XmlTreeNode(null, parent, index, newName);
				attribute.IsAttribute=true;
				attribute.IsModified=true;
				attribute.XmlNode=parent.XmlNode;
				attribute.PrecedingXmlNode=parent.PrecedingXmlNode;
				// The value is written into the parent's XML node at index before the tree's text
				// child is built.
				parent.ReplaceAttributeValue(Scheme, Changes, namespaceManager, index, attribute.Name, value);
				result=attribute;
				if (parent.IsWhitespace)
				{
					parent.SetMarkedState(false);
					parent.CreateMissingXmlNodes(IsJsonMode);
				}
				if(value.Length > 0)
				{
					newValue=value;
				}
				else
				{
					newValue="";
				}
				child=new XmlTreeNode(null, attribute, 0, newValue);
				child.IsAttribute=true;
				child.IsTextNode=true;
				child.XmlNode = attribute.XmlNode;
				IsModified=true;
			}
			else
			{
				if(node.IsAttribute)
				{
					parent=node.Parent;
					count=parent.ChildCount;
					if(count > 0)
					{
						index=parent.Children[count-1].IndexInParent;
					}
					else
					{
						index=0;
					}
					for(next=node.IndexInParent+1; next < count; next++)
					{
						if(!parent.Children[next].IsAttribute)
						{
							index=parent.Children[next].IndexInParent;
							break;
						}
					}
					// Elements never go among the attributes. For example, with 2 attributes an
					// index of 1 is raised to 2.
					if(index < parent.AttributeCount)
					{
						index=parent.AttributeCount;
					}
				}
				else
				{
					index=node.IndexInParent;
					if(after)
					{
						if(node.IsInGroup)
						{
							last=node;
							while(last.GroupId == node.GroupId && 
								last.NextSibling != null)
							{
								last=last.NextSibling;
							}
							index=last.IndexInParent;
							if(last.GroupId == node.GroupId && 
								last.NextSibling == null)
							{
								index++;
							}
						}
						else
						{
							index++;
						}
					}
				}
				if(name.Length > 0)
				{
					newName=name;
				}
				else
				{
					newName=node.DocumentTypeInfo(false);
				}
				placeholder=null;
				// With the bottom panel open, an empty first child of a whitespace parent is kept
				// here and removed once the new element is in place.
				if(IsBottomPanelOpen && node.Parent != null && 
					node.Parent.IsWhitespace && 
					node.Parent.ChildCount > 0 && 
					String.IsNullOrEmpty(
						node.Parent.Children[0].Name))
				{
					placeholder=node.Parent.Children[0];
				}
				result=new XmlTreeNode(null, node.Parent, index, newName);
				result.SetMarkedState(false);
				result.CreateMissingXmlNodes(IsJsonMode);
				if(node.Parent.SourceIndex >= 0)
				{
					if(node.Parent.IsWhitespace)
					{
						if(!node.Parent.IsEditable())
						{
							node.Parent.SetMarkedState(false);
						}
					}
				}
				if(node.Parent.IsWhitespace)
				{
					node.Parent.SetMarkedState(false);
					node.Parent.CreateMissingXmlNodes(IsJsonMode);
				}
				if(value.Length > 0)
				{
					newValue=value;
				}
				else
				{
					newValue="";
				}
				child=new XmlTreeNode(null, result, 0, newValue);
				child.IsTextNode=true;
				child.SetMarkedState(false);
				if(placeholder != null)
				{
					placeholder.Parent.RemoveChildAt(placeholder.IndexInParent);
				}
				IsModified=true;
			}
			return result;
		}

		internal void AddNode(bool asAttribute, bool after)
		{
			SaveEditPosition();
			InsertNode(asAttribute, after);
			CloseEditor(false);
		}

		/// <summary>
		/// Only a node for which CanMergeWith(rootNode) is true gets a new sibling. With an empty
		/// name, WrapNode never takes its update path, so result is not null when it is used below.
		/// </summary>
		private XmlTreeNode InsertNode(bool asAttribute, bool after)
		{
			XmlTreeNode current;
			XmlTreeNode result=null;
			// The second value is 1 for an attribute and 0 for an element, and the comment insert
			// records 2 in that slot.
			Context.Dispatcher.RecordAction(this, EditCommand.MoveNode,
				new object[] { after ? 1 : 0, 
				asAttribute ? 1 : 0 });

			if(selection.CurrentRow >= 0 && selection.StartColumn >= 0)
			{
				current=selection.GetNode(selection.CurrentRow, 
					selection.StartColumn);

				if(current != null && current.CanMergeWith(rootNode))
				{
					NavigateImmediate(false, true);
					result=WrapNode(current, asAttribute, after, "", "");
					RebuildGrid(false, true);
					selection.SelectRange(false, true, result.Row, 
						result.Column, result.RowSpan, result.ColumnSpan);

					selection.SetCursor(result.Row, result.Column, 
						result.RowSpan, result.ColumnSpan);

					EndEdit();
					RefreshCell();
					ScrollToCell(result.Row, result.Column, result.RowSpan, 
						result.ColumnSpan);

				}
			}
			return result;
		}
	}
}

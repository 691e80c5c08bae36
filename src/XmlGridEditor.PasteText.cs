/*
 * Pastes delimited text over the grid's current selection and inserts new group rows built from
 * another node's children. PasteText splits the text into lines and fields, walks the selected
 * cells in row and column order, and writes each decoded field into the node at that cell as a new
 * name. Namespace-declaration renames are collected during the walk and applied to the whole tree
 * afterwards. InsertRepeatedRows moves each source child's XML and tree children into a new row
 * cloned from a group member, then renumbers the siblings and group members that follow.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Drawing2D;
using System.Drawing.Printing;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml;

namespace XmlEditor {
	public partial class XmlGridEditor : IDisposable {
		private void PasteText(string text, bool compact) {
			XmlTreeNode node;
			string[] lines;
			string[] fields;
			string value;
			bool rowWritten;
			List<XmlTreeNode> renamedParents = new List<XmlTreeNode>();
			List<string> oldNames = new List<string>();
			// A trailing newline leaves an empty last element, which the next check drops, so
			// "a\r\nb\r\n" on Windows counts two lines.
			lines = text.Split(new string[] { Environment.NewLine }, StringSplitOptions.None);
			int lineCount = lines.Length;
			if (lines[lineCount - 1].Length == 0) {
				lineCount--;
			}
			int columnCount;
			if (Options.UseSeparatorPaste && Options.SeparatorPasteText.Length > 0) {
				// The column count comes only from the first line; later lines may have a
				// different number of fields.
				columnCount = lines[0].Split(new string[] { Options.SeparatorPasteText }, StringSplitOptions.None).Length;
			} else {
				columnCount = lines[0].Split(new char[] { '\t' }, StringSplitOptions.None).Length;
			}
			int rowSpan = selection.EndRow - selection.StartRow + 1;
			XmlTreeNode owner;
			int firstRow, lastRow;
			if (compact && selection.RangeStart != null) {
				owner = selection.RangeStart.ParentElement();
				if (owner != null) {
					// In compact mode the selected display rows are mapped through the owner's
					// layout to data lines, offset by the owner's row plus two, so rowSpan counts
					// data lines rather than screen rows.
					firstRow = owner.LayoutSource.IndexOfLine(selection.StartRow - owner.Row - 2);
					lastRow = owner.LayoutSource.IndexOfLine(selection.EndRow - owner.Row - 2);
					rowSpan = lastRow - firstRow + 1;
				}
			}
			int fieldCount;
			int lineIndex = 0;
			for (int row = selection.StartRow; row <= selection.EndRow; row++) {
				int fieldIndex;
				// Lines repeat only when there is a single line or the row span is an exact
				// multiple: three rows with one line fill all three, six rows with three lines
				// repeat twice, but five rows with three lines leave the last two rows unwritten.
				if (lineIndex >= lineCount) {
					if (lineCount == 1)
						lineIndex = 0;
					if (rowSpan % lineCount == 0)
						lineIndex = 0;
				}
				if (lineIndex < lineCount) {
					if (Options.UseSeparatorPaste && Options.SeparatorPasteText.Length > 0) {
						fields = lines[lineIndex].Split(new string[] { Options.SeparatorPasteText }, StringSplitOptions.None);
					} else {
						fields = lines[lineIndex].Split(new char[] { '\t' }, StringSplitOptions.None);
					}
					fieldCount = fields.Length;
					fieldIndex = 0;
				} else {
					// A fieldIndex of -1 makes the first column fall through to the skip below, so
					// rows past the pasted lines are left unchanged.
					fields = null;
					fieldCount = 0;
					fieldIndex = -1;
				}
				rowWritten = false;
				for (int column = selection.StartColumn; column <= selection.EndColumn; column++) {
					bool written = false;

					node = selection.GetNode(row, column);
					if (node != null) {
						if (column == selection.StartColumn) {
							// A cell covered by a node that starts in an earlier column is skipped
							// without using up a field.
							if (!selection.IsCellOrigin(node.Row, column))
								continue;
						}
						if (row == selection.StartRow) {
							if (node.IsMarked) {
								if (node.SourceIndex >= 0) {
									// A marked node with a source index on the first selected row
									// stops the rest of that row from being pasted.
									column = selection.EndColumn;
									continue;
								}
							}
						}
					}
					// A single value (one line, one column) is reused for every cell, so "x"
					// pasted over a 2 by 3 block writes "x" six times.
					if (fieldIndex >= fieldCount && lineCount == 1 && columnCount == 1) {
						fieldIndex = 0;
					}

					if (fieldIndex >= 0 && fieldIndex < fieldCount) {
						value = fields[fieldIndex];
						value = UiHelper.DecodeCellText(value, Options.UseSeparatorCopy);
					} else {
						column = selection.EndColumn;
						continue;
					}

					if (selection.IsCellOrigin(row, column)) {
						node = selection.GetNode(row, column);
						// Only the node that begins exactly at this cell is written; merged or
						// spanning cells are not.
						if (node != null && node.Row == row && node.Column == column) {
							written = true;

							if (node.IsTextNode) {
								if (!node.IsMarked || (node.IsMarked && node.IsEditable())) {
									if (node.Name != value) {
										string oldName = node.Name;
										node.Name = value;
										node.IsModified = true;
										node.WriteToXmlNode(Scheme, Changes, namespaceManager);
										XmlTreeNode parent = node.Parent;
										// An attribute node here is an XML attribute. Renaming a
										// child of a namespace declaration is recorded so the
										// declarations can be rebuilt after the loop.
										if (node.IsAttribute && parent != null) {
											string parentName = parent.Name;
											if (parentName.StartsWith("xmlns:", StringComparison.Ordinal)) {
												renamedParents.Add(parent);
												oldNames.Add(oldName);
											}
										}
									}
								}
							}

							if (!node.IsTextNode) {
								if (value.Length > 0) {
									// The first child of a group renames every member of the group
									// together with itself, as long as the value differs from its
									// current name.
									if (node.IsFirstChildOfGroup) {
										if (node.Name != value) {
											for (int itemCount = node.Group.Members.Count, itemIndex = 0; itemIndex < itemCount; itemIndex++) {
												XmlTreeNode item = node.Group.Members[itemIndex];
												item.Name = value;
												item.IsModified = true;
												item.WriteToXmlNode(Scheme, Changes, namespaceManager);
											}
											node.Name = value;
											node.IsModified = true;
											node.WriteToXmlNode(Scheme, Changes, namespaceManager);
										}
									}
									if (node.IsMarked) {
										if (node.SourceIndex >= 0) {
											// A text marker keeps its own name, so only other
											// marked column nodes are renamed, and only when
											// CanRenameNode allows the new name.
											if (node.IsTextMarker) value = node.Name;
											if (node.Name != value) {
												if (CanRenameNode(node, value)) {
													for (int itemCount = node.Group.Members.Count, itemIndex = 0; itemIndex < itemCount; itemIndex++) {
														XmlTreeNode item = node.Group.Members[itemIndex];
														for (int childIndex = 0; childIndex < item.ChildCount; childIndex++) {
															// Every member's child with the same source index is
															// renamed, so the whole column changes, and the
															// group's column record is updated to match.
															if (item.Children[childIndex].SourceIndex == node.SourceIndex) {
																item.Children[childIndex].Name = value;
																item.Children[childIndex].IsModified = true;
																item.Children[childIndex].WriteToXmlNode(Scheme, Changes, namespaceManager);
															}
														}
													}
													node.Group.RenameColumn(node.SourceIndex, value, node.IsAttribute);
													node.Name = value;
													node.IsModified = true;
													node.WriteToXmlNode(Scheme, Changes, namespaceManager);
												}
											}
										}
									}
									// A node whose first child is marked keeps its current name.
									if (!node.IsFirstChildOfGroup && !node.IsTextNode && node.ChildCount > 0 && node.Children[0].IsMarked)
										value = node.Name;
									if (node.IsAttribute) {
										if (value.StartsWith("xmlns:", StringComparison.Ordinal)) {
											if (node.Parent.XmlNode != null) {
												XmlAttributeCollection attributes = node.Parent.XmlNode.Attributes;
												if (attributes != null) {
													// A new xmlns: name that already exists as an
													// attribute on the parent element is refused by
													// restoring the current name.
													XmlAttribute existing = attributes[value];
													if (existing != null) {
														value = node.Name;
													}
												}
											}
										}
									}
									if (!node.IsFirstChildOfGroup) {
										if (node.Name != value) {
											node.Name = value;
											node.IsModified = true;
											node.WriteToXmlNode(Scheme, Changes, namespaceManager);
										}
									}
								}
							}
						}
					}
					// Without compact mode every visited cell consumes a field; in compact mode
					// only cells that were written do, so skipped cells do not shift the values.
					if (!compact | (compact && written)) {
						fieldIndex++;
					}
					rowWritten = rowWritten | written;
				}
				if (!compact | (compact && rowWritten)) {
					lineIndex++;
				}
			}
			if (renamedParents.Count > 0) {
				// Pending changes are applied before the old namespace values are removed; the
				// root is then replaced and the change tracker rebuilt from the new tree.
				ApplyNodeChanges(rootNode);
				RemoveAttributeValues(renamedParents, oldNames);
				ReplaceRootNode(RootNode, false);
				ChangeTracker.Rebuild(RootNode);
			}
		}
		/// <summary>
		/// Returns how many rows were added; returns 0 when source has no children, group is null
		/// or index is outside -1 up to group.Count - 1. An index of -1 inserts before the first
		/// member.
		/// </summary>
		private int InsertRepeatedRows(NodeGroup group, int index, XmlTreeNode source) {
			XmlNode xml = null;
			XmlTreeNode template;
			XmlTreeNode row = null;
			XmlTreeNode sourceRow;
			int position, startIndex, sourceIndex, itemIndex, itemCount, childCount;
			int inserted = 0;
			if (source.ChildCount == 0)
				return 0;
			if (group != null) {
				if (index >= -1 && index < group.Count) {
					startIndex = index;
					if (index >= 0) {
						template = group.Members[index];
						position = template.IndexInParent;
					} else {
						template = group.Members[0];
						position = template.IndexInParent - 1;
					}
					inserted = 0;

					for (sourceIndex = 0; sourceIndex < source.ChildCount; sourceIndex++) {
						sourceRow = source.Children[sourceIndex];
						inserted++;
						row = new XmlTreeNode();
						row.Group = group;
						// Each new row copies its identity, parent, type and name from the
						// template member, not from the source row.
						row.OwnSourceIndex = template.SourceIndex;

						row.GroupId = template.GroupId;
						row.Parent = template.Parent;

						row.NodeType = template.NodeType;
						row.Name = template.Name;

						row.IndexInParent = position + 1;
						row.GroupIndex = index + 1;

						// The row is inserted into the tree before its XML is attached; if the
						// attach fails, the row is taken out again and the count is decreased.
						row.Parent.InsertChild(position + 1, row);

						bool attached = row.Parent.InsertChildXmlNode(row, IsJsonMode);
						row.IsModified = true;
						if (!attached) {
							row.Parent.Children.RemoveAt(position + 1);
							inserted--;
						} else {
							// The row joins the group only once its XML is attached, so a failed
							// attach leaves both the tree and the group unchanged.
							row.Group.Members.Insert(index + 1, row);

							xml = sourceRow.XmlNode;

							if (xml != null) {
								// Each pass moves the first child into the new row's XML; a child
								// that cannot be moved is removed from the source instead, so the
								// loop always shrinks the source and ends.
								while (xml.HasChildNodes) {
									try {
										row.XmlNode.AppendChild(xml.FirstChild);
									} catch {
										xml.RemoveChild(xml.FirstChild);
									}
								}
								if (xml.Attributes != null) {
									while (xml.Attributes.Count > 0) {
										row.XmlNode.Attributes.Append(xml.Attributes[0]);
									}
								}
							}
							childCount = sourceRow.ChildCount;
							int childIndex = 0;
							while (childIndex < childCount) {
								XmlTreeNode child = sourceRow.Children[childIndex];
								row.AddChild(child);
								child.Parent = row;
								// A child that shares the source row's XML node, such as a text
								// cell, is pointed at the new row's XML node, and so is a single
								// grandchild sharing it.
								if ((object)child.XmlNode == (object)sourceRow.XmlNode) {
									XmlTreeNode copy = row.Children[childIndex];
									copy.XmlNode = row.XmlNode;
									if (child.ChildCount == 1 && copy.ChildCount == 1) {
										if ((object)child.Children[0].XmlNode == (object)sourceRow.XmlNode) {
											copy.Children[0].XmlNode = row.XmlNode;
										}
									}
								}
								childIndex++;
							}
							// Advancing position and index makes the next source row go directly
							// after this one, keeping the pasted order.
							position++;
							index++;
						}
					}
					if (inserted > 0) {
						XmlTreeNode parent = row.Parent;
						itemCount = parent.ChildCount;
						// Example: a template at parent position 4 and two rows added puts the new
						// rows at 5 and 6, so parent children from position 7 onward get 2 added
						// to IndexInParent, and members after the two new ones get 2 added to
						// GroupIndex.
						position = group.Members[startIndex + 1].IndexInParent;
						itemIndex = position + inserted;
						while (itemIndex < itemCount) {
							parent.Children[itemIndex].IndexInParent += inserted;
							itemIndex++;
						}
						itemCount = group.Members.Count;
						itemIndex = startIndex + inserted + 1;
						while (itemIndex < itemCount) {
							group.Members[itemIndex].GroupIndex += inserted;
							itemIndex++;
						}
					}
				}
			}
			return inserted;
		}
	}
}

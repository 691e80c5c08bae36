/*
 * Keeps the grid editor's display profile, its paths and its undo history in step with what the
 * user does. Two profile boxes mirror each other: each handler loads the chosen profile, then sets
 * the other box under a Tag guard so the profile is not loaded twice. ComputePath turns a line and
 * column in XML text into a slash path with name[n] positions, and TryGetLocation walks such a
 * path back to a start and end position. Cell moves and edits go into Host's history along with
 * the selection's paths, and StepOnce replays entries. Most history accesses first poll until
 * Host.IsWorking clears.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using System.Xml;

namespace XmlEditor
{
	public partial class XmlGridEditor : IDisposable
	{
		/// <summary>
		/// The format settings are updated before the Tag check, so they follow this box even when
		/// ModeBox sets it during a sync. An index outside the profile list falls back to the
		/// current Scheme.
		/// </summary>
		private void SourceSelectionChanged(object sender, EventArgs e)
		{
			int index = NamespaceBox.SelectedIndex;
			if (FormatSettings != null)
			{
				EditorSettings settings = ((index >= 0 && index < columnDefinitions.Count) ? columnDefinitions[index] : Scheme);
				FormatSettings.NewLine = settings.LineBreak;
				FormatSettings.IndentChar = settings.IndentChar;
				// IndentSize takes the tab count when the indent char is a tab and the space count
				// otherwise. IndentChar is set just before, so this test sees the new value.
				FormatSettings.IndentSize = (((FormatSettings.IndentChar == '\t') ? settings.IndentTabCount : settings.IndentSpaceCount));
			}
			// A non-empty Tag means code, not the user, is setting the index, so no profile is
			// loaded again here.
			if (((string)NamespaceBox.Tag).Length > 0)
			{
				return;
			}
			// Loading needs a built tree. With no rootNode, only the format settings above change.
			if (index >= 0 && index < columnDefinitions.Count && rootNode != null)
			{
				// The wait cursor covers the whole load: the profile is applied to the host, the
				// grid is rebuilt, then the text buffer and editor take the profile's font and
				// colours.
				Cursor previousCursor = UiHelper.SetCursor(Cursors.WaitCursor);
				Scheme = new EditorSettings(columnDefinitions[index], false, fontStyler);
				Scheme.CreateFonts();
				Scheme.ApplyTo(hostControl);
				RebuildGrid(false, true);
				Buffer.ApplyFont(Scheme.EditorFont);
				Buffer.SetBackground(Scheme.BackgroundColor);
				Buffer.SetForeground(Scheme.TextColor);
				Editor.SetBackground(Scheme.EditBackgroundColor);
				Editor.SetForeground(Scheme.EditTextColor);
				UiHelper.SetCursor(previousCursor);
				// ModeBox is set under its own Tag guard, so TargetSelectionChanged does not load
				// the same profile a second time. The Tag is cleared right after.
				ModeBox.Tag = ("1");
				ModeBox.SelectedIndex = index;
				ModeBox.Tag = "";
			}
		}

		/// <summary>
		/// Mirrors SourceSelectionChanged for ModeBox, but it needs Buffer rather than rootNode,
		/// does not rebuild the grid and leaves FormatSettings alone. When the sync below changes
		/// NamespaceBox's index, that box's format update still runs, because it sits ahead of its
		/// guard.
		/// </summary>
		private void TargetSelectionChanged(object sender, EventArgs e)
		{
			int index = ModeBox.SelectedIndex;
			if (((string)ModeBox.Tag).Length > 0)
			{
				return;
			}
			if (index >= 0 && index < columnDefinitions.Count && Buffer != null)
			{
				Cursor previousCursor = UiHelper.SetCursor(Cursors.WaitCursor);
				Scheme = new EditorSettings(columnDefinitions[index], false, fontStyler);
				Scheme.CreateFonts();
				Scheme.ApplyTo(hostControl);
				Buffer.ApplyFont(Scheme.EditorFont);
				Buffer.SetBackground(Scheme.BackgroundColor);
				Buffer.SetForeground(Scheme.TextColor);
				Editor.SetBackground(Scheme.EditBackgroundColor);
				Editor.SetForeground(Scheme.EditTextColor);
				UiHelper.SetCursor(previousCursor);
				NamespaceBox.Tag = ("1");
				NamespaceBox.SelectedIndex = index;
				NamespaceBox.Tag = "";
			}
		}

		/// <summary>
		/// Lists the display profiles in both profile boxes and selects index in each. The Tag
		/// guards keep the selection handlers from loading the profile again.
		/// </summary>
		private void FillSettingsBoxes(List<EditorSettings> profiles, int index)
		{
			// The schema editor's preview has no profile list; its boxes stay empty.
			if (profiles == null)
			{
				return;
			}
			// Both guards stay set through the refill and both SelectedIndex writes. The selection
			// handlers those writes raise therefore return at once instead of loading a profile.
			NamespaceBox.Tag = "1";
			ModeBox.Tag = "1";
			NamespaceBox.Items.Clear();
			ModeBox.Items.Clear();
			foreach (EditorSettings profile in profiles)
			{
				NamespaceBox.Items.Add(profile.Name);
				ModeBox.Items.Add(profile.Name);
			}
			NamespaceBox.SelectedIndex = index;
			ModeBox.SelectedIndex = index;
			NamespaceBox.Tag = "";
			ModeBox.Tag = "";
		}

		/// <summary>
		/// Looks up the current Scheme's profile by name, comparing upper-cased names, and loads
		/// it. index goes up by one for each profile looked at, so on a match it holds that
		/// profile's position, which FillSettingsBoxes then selects in both boxes.
		/// </summary>
		public void SelectByText()
		{
			string currentName = Scheme.Name.ToUpper();
			int index = -1;
			bool found = false;
			if (columnDefinitions != null)
			{
				foreach (EditorSettings settings in columnDefinitions)
				{
					index++;
					if (settings.Name.ToUpper() == currentName)
					{
						Scheme = new EditorSettings(settings, false, fontStyler);
						found = true;
						break;
					}
				}
				// With no name match, the first profile is loaded and selected, so
				// columnDefinitions must hold at least one entry here.
				if (!found)
				{
					index = 0;
					Scheme = new EditorSettings(columnDefinitions[0], false, fontStyler);
				}
				Scheme.CreateFonts();
				Scheme.ApplyTo(hostControl);
				FillSettingsBoxes(columnDefinitions, index);
				RebuildGrid(false, true);
				Editor.SetBackground(Scheme.EditBackgroundColor);
				Editor.SetForeground(Scheme.EditTextColor);
				Buffer.ApplyFont(Scheme.EditorFont);
				Buffer.SetBackground(Scheme.BackgroundColor);
				Buffer.SetForeground(Scheme.TextColor);
			}
		}

		private bool MatchStep(XmlReader reader, string step, int depth)
		{
			bool found;
			string indexText;
			string name = step;
			int count = 1;
			int bracket = name.IndexOf('[');
			if (bracket > 0)
			{
				indexText = name.Substring(bracket + 1);
				name = name.Substring(0, bracket);
				bracket = indexText.IndexOf(']');
				if (bracket >= 0)
				{
					indexText = indexText.Substring(0, bracket);
				}
				if (!int.TryParse(indexText, out count))
				{
					count = 1;
				}
				if (count <= 0)
				{
					return false;
				}
			}
			// An attribute step ignores count. The reader moves to content, then onto the named
			// attribute of the node it sits on.
			if (name[0] == '@')
			{
				reader.MoveToContent();
				if (!reader.MoveToAttribute(name.Substring(1)))
				{
					return false;
				}
			}
			else
			{
				bool isComment = name == "comment()";
				bool isInstruction = name == "processing-instruction()";
				bool isText = name == "text()";
				for (int n = 0; n < count; n++)
				{
					found = false;
					// These node tests always read once first, so the node the reader is already
					// on is never taken. The reader then goes on to the next node of that type or
					// to the end.
					if (isComment || isInstruction || isText)
					{
						reader.Read();
						if (isComment)
						{
							while (!reader.EOF && reader.NodeType != XmlNodeType.Comment)
							{
								reader.Read();
							}
							if (reader.NodeType == XmlNodeType.Comment)
							{
								found = true;
							}
						}
						else if (isInstruction)
						{
							while (!reader.EOF && reader.NodeType != XmlNodeType.ProcessingInstruction)
							{
								reader.Read();
							}
							if (reader.NodeType == XmlNodeType.ProcessingInstruction)
							{
								found = true;
							}
						}
						else
						{
							while (!reader.EOF && reader.NodeType != XmlNodeType.Text)
							{
								reader.Read();
							}
							if (reader.NodeType == XmlNodeType.Text)
							{
								found = true;
							}
						}
					}
					else
					{
						// ReadToFollowing moves on to the next element with that name in document
						// order. Any exception from the reader here counts as no match.
						try
						{
							found = reader.ReadToFollowing(name);
						}
						catch
						{
							return false;
						}
					}
					if (!found)
					{
						return false;
					}
					// A match deeper than 1, or whose depth is not below the step count, is not
					// counted; n is put back so the loop looks for another. With a one-step path
					// only depth 0 counts. With longer paths depth 0 or 1 count, which on a
					// subtree reader are the subtree's own element and its children.
					if (reader.Depth > 1 || reader.Depth >= depth)
					{
						n--;
					}
				}
			}
			return true;
		}

        /// <summary>
        /// Walks steps down nested subtree readers, one step per level, and fills in where the last
        /// matched node starts and ends. Each level moves to the next element, opens ReadSubtree on
        /// it and matches steps[stepIndex] inside. On a match stepIndex goes up and the method
        /// calls itself on that subtree. Each nested call (stepIndex above 0) records its entry
        /// position as the start, so the deepest call leaves the last matched node's start. The do
        /// loop body runs once, since every branch in it returns or ends the loop.
        /// </summary>
        private bool SeekPath(XmlReader reader, string[] steps, ref int stepIndex, ref int startLine, ref int startColumn, ref int matchedStep, ref int endLine, ref int endColumn)
        {
            int stepCount = steps.Length;
            if (stepIndex > 0)
            {
                IXmlLineInfo lineInfo = (IXmlLineInfo)reader;
                if (lineInfo.HasLineInfo())
                {
                    startLine = lineInfo.LineNumber;
                    startColumn = lineInfo.LinePosition;
                    matchedStep = stepIndex;
                }
            }
            // All steps have matched. Skip moves past the matched node, and the position it lands
            // on is taken as the end, moved back one column when that is an end tag. stepIndex
            // becomes -1 on success.
            if (stepIndex >= stepCount)
            {
                IXmlLineInfo endInfo = (IXmlLineInfo)reader;
                if (endInfo.HasLineInfo())
                {
                    reader.Skip();
                    endLine = endInfo.LineNumber;
                    endColumn = endInfo.LinePosition;
                    if (reader.NodeType == XmlNodeType.EndElement)
                    {
                        endColumn--;
                    }
                }
                stepIndex = -1;
                return true;
            }
            do
            {
                // A one-step path is matched on the reader itself rather than on a subtree. Under
                // MatchStep's depth rule only nodes at depth 0 count. Start and end are read
                // before and after Skip.
                if (steps.Length <= 1)
                {
                    if (MatchStep(reader, steps[stepIndex], stepCount))
                    {
                        IXmlLineInfo matchInfo = (IXmlLineInfo)reader;
                        if (matchInfo.HasLineInfo())
                        {
                            startLine = matchInfo.LineNumber;
                            startColumn = matchInfo.LinePosition;
                            matchedStep = stepIndex;
                            reader.Skip();
                            endLine = matchInfo.LineNumber;
                            endColumn = matchInfo.LinePosition;
                        }
                        return true;
                    }
                    return false;
                }
                // Uses the non-short-circuit & and stops on the first element or at the end of
                // input.
                while (!reader.EOF & !(reader.NodeType == XmlNodeType.Element))
                {
                    reader.Read();
                }
                if (!reader.EOF)
                {
                    // The subtree reader's depths restart at 0 for this element, which is what
                    // MatchStep's depth check relies on.
                    XmlReader subtree = reader.ReadSubtree();
                    if (MatchStep(subtree, steps[stepIndex], stepCount))
                    {
                        stepIndex++;
                        if (SeekPath(subtree, steps, ref stepIndex, ref startLine, ref startColumn, ref matchedStep, ref endLine, ref endColumn))
                        {
                            subtree.Close();
                            return true;
                        }
                    }
                    subtree.Close();
                    return false;
                }
            }
            while (!reader.EOF);
            return false;
        }

        /// <summary>
        /// Decides whether the reader's current node is at or past the target line and column, and
        /// if so turns the names and depths gathered so far into a path. It returns null while the
        /// reader is still before the target, and a string, possibly empty, once the target is
        /// reached. The node itself is added only when it sits at the column. Otherwise the path
        /// names the last node recorded before it.
        /// </summary>
        private string BuildPathSegment(XmlReader reader, IXmlLineInfo lineInfo, int line, int column, List<string> names, List<int> depths)
        {
            string path = "";
            if ((lineInfo.LineNumber == line && lineInfo.LinePosition >= column) || lineInfo.LineNumber > line)
            {
                bool sameLine = lineInfo.LineNumber == line;
                bool atPosition = false;
                if (sameLine)
                {
                    if (lineInfo.LinePosition == column)
                    {
                        atPosition = true;
                    }
                    // A comment counts as reached when the column is up to three before its
                    // reported position, and a processing instruction when it is up to one before.
                    // Other nodes must match exactly.
                    if (reader.NodeType == XmlNodeType.Comment && lineInfo.LinePosition - 3 <= column)
                    {
                        atPosition = true;
                    }
                    if (reader.NodeType == XmlNodeType.ProcessingInstruction && lineInfo.LinePosition - 1 <= column)
                    {
                        atPosition = true;
                    }
                }
                if (atPosition)
                {
                    if (reader.NodeType == XmlNodeType.Comment)
                    {
                        names.Add("comment()");
                        depths.Add(reader.Depth);
                    }
                    if (reader.NodeType == XmlNodeType.ProcessingInstruction)
                    {
                        names.Add("processing-instruction()");
                        depths.Add(reader.Depth);
                    }
                    if (reader.NodeType == XmlNodeType.Element)
                    {
                        names.Add(reader.Name);
                        depths.Add(reader.Depth);
                    }
                    if (reader.NodeType == XmlNodeType.Attribute)
                    {
                        names.Add("@" + reader.Name);
                        depths.Add(reader.Depth);
                    }
                    if (reader.NodeType == XmlNodeType.Text)
                    {
                        names.Add("text()");
                        depths.Add(reader.Depth);
                    }
                }
                // The path is built backwards from the last entry. Deeper entries are skipped, and
                // entries at the same depth with the same name raise position. The first shallower
                // entry is the parent: the current step is prefixed and the parent becomes
                // current. For names root(0), item(1), @id(2), item(1), name(2), the result is
                // /root/item[2]/name.
                int count = names.Count;
                if (count > 0)
                {
                    int lastDepth = 1;
                    string name = names[count - 1];
                    int depth = depths[count - 1];
                    int position = 1;
                    for (int index = count - 2; index >= 0; index--)
                    {
                        int itemDepth;
                        itemDepth = depths[index];
                        if (itemDepth > depth)
                        {
                            continue;
                        }
                        if (itemDepth == depth)
                        {
                            if (name == names[index])
                            {
                                position++;
                            }
                            continue;
                        }
                        if (position > 1)
                        {
                            path = "/" + name + "[" + position.ToString() + "]" + path;
                        }
                        else
                        {
                            path = "/" + name + path;
                        }
                        lastDepth = depth;
                        depth = itemDepth;
                        name = names[index];
                        position = 1;
                    }
                    // Adds the outermost entry the loop reached, with its own position.
                    if (lastDepth > 0)
                    {
                        if (position > 1)
                        {
                            path = "/" + name + "[" + position.ToString() + "]" + path;
                        }
                        else
                        {
                            path = "/" + name + path;
                        }
                    }
                }
                return path;
            }
            return null;
        }

        /// <summary>
        /// Reads xml from the start and returns the slash path of the node at line and column, as
        /// BuildPathSegment builds it. Each node is tested against the target before it is
        /// recorded, so the lists only hold nodes that come before it. Text nodes are recorded only
        /// when they are the target, so text() can only end a path. An element's attributes are
        /// tested and recorded one by one after the element. A reader error, or reaching the end
        /// first, gives "".
        /// </summary>
        public string ComputePath(string xml, int line, int column)
        {
            string path;
            List<string> names = new List<string>();
            List<int> depths = new List<int>();
            // DTDs are parsed, but with XmlResolver null nothing outside the string is loaded.
            // CheckCharacters off lets the reader accept characters outside the XML range.
            XmlReaderSettings settings = new XmlReaderSettings();
            settings.DtdProcessing = DtdProcessing.Parse;
            settings.CheckCharacters = false;
            settings.ValidationType = ValidationType.None;
            settings.XmlResolver = null;
            XmlReader reader = XmlReader.Create(new StringReader(xml), settings);
            IXmlLineInfo lineInfo = (IXmlLineInfo)reader;
            try
            {
                if (lineInfo.HasLineInfo())
                {
                    while (reader.Read())
                    {
                        path = BuildPathSegment(reader, lineInfo, line, column, names, depths);
                        if (path != null)
                        {
                            reader.Close();
                            return path;
                        }
                        if (reader.NodeType == XmlNodeType.Comment)
                        {
                            names.Add("comment()");
                            depths.Add(reader.Depth);
                        }
                        if (reader.NodeType == XmlNodeType.ProcessingInstruction)
                        {
                            names.Add("processing-instruction()");
                            depths.Add(reader.Depth);
                        }
                        if (reader.NodeType == XmlNodeType.Element)
                        {
                            names.Add(reader.Name);
                            depths.Add(reader.Depth);
                            int attributeCount = reader.AttributeCount;
                            if (attributeCount > 0)
                            {
                                reader.MoveToFirstAttribute();
                                for (int index = 0; index < attributeCount; index++)
                                {
                                    path = BuildPathSegment(reader, lineInfo, line, column, names, depths);
                                    if (path != null)
                                    {
                                        reader.Close();
                                        return path;
                                    }
                                    names.Add("@" + reader.Name);
                                    depths.Add(reader.Depth);
                                    // The reader is left on the last attribute; the next Read
                                    // still moves on past the element.
                                    reader.MoveToNextAttribute();
                                }
                            }
                        }
                    }
                }
            }
            catch
            {
            }
            reader.Close();
            return "";
        }

        public bool TryGetLocation(string path, string xml, out int startLine, out int startColumn, out int endLine, out int endColumn)
        {
            path = path.Replace("/xmlns:", "/");
            string[] steps = path.Split(new char[1]
            {
                '/'
            }, StringSplitOptions.RemoveEmptyEntries);
            XmlReaderSettings settings = new XmlReaderSettings();
            settings.DtdProcessing = DtdProcessing.Parse;
            settings.CheckCharacters = false;
            settings.XmlResolver = null;
            XmlReader reader = XmlReader.Create(new StringReader(xml), settings);
            startLine = -1;
            startColumn = -1;
            endLine = -1;
            endColumn = -1;
            int stepIndex = 0;
            int matchedStep = -1;
            // stepIndex starts at 0, so the first step is matched against the root element.
            bool found = SeekPath(reader, steps, ref stepIndex, ref startLine, ref startColumn, ref matchedStep, ref endLine, ref endColumn);
            reader.Close();
            if (found && startLine < 0)
            {
                startLine = 0;
                if (startColumn < 0)
                {
                    startColumn = 0;
                }
            }
            return found;
        }

        /// <summary>
        /// Gives the paths of the selection's start, current and end cells for a history record.
        /// When the selection's start row or column lies above or left of the RangeStart cell, the
        /// start path comes from that row and column instead. currentPath reuses startPath when the
        /// current node is the range start, and endPath reuses currentPath when it is the range
        /// end, so no path is computed twice.
        /// </summary>
        private void GetPathStrings(out string startPath, out string currentPath, out string endPath)
        {
            XmlTreeNode start = selection.RangeStart;
            startPath = GetPath(selection.RangeStart);
            if (start != null && selection.StartRow >= 0 && selection.StartColumn >= 0 && (selection.StartColumn < start.Column || selection.StartRow < start.Row))
            {
                startPath = GetPath(selection.StartRow, selection.StartColumn);
            }
            if (selection.RangeStart != selection.CurrentNode)
            {
                currentPath = GetPath(selection.CurrentNode);
            }
            else
            {
                currentPath = startPath;
            }
            if (selection.CurrentNode != selection.RangeEnd)
            {
                endPath = GetPath(selection.RangeEnd);
            }
            else
            {
                endPath = currentPath;
            }
        }

        /// <summary>
        /// Closes an edit step. It clears ChangeTracker and, when undo is on and Host can undo and
        /// is synced, waits for Host to be idle. It then records an entry built from the current
        /// undo entry, passing false as the first Record argument where ShowNode passes true.
        /// </summary>
        public void EndEdit()
		{
			ChangeTracker.Clear();
			if (Scheme.UndoEnabled && Options.UseUndo && Host.CanUndo && Host.IsSynced)
            {
				while (Host.IsWorking)
				{
					Thread.Sleep(10);
				}
				HistoryEntry entry = Host.UndoCurrentEntry;
				string text = entry.Label;
				GetPathStrings(out var startPath, out var currentPath, out var endPath);
				bool isInternal = entry.IsTransient;
				bool suppress = entry.IsBoundary;
				XmlNode xmlNode = entry.Node;
				XmlTreeNode target = null;
				// A transient entry names a grid cell: the cell at the recorded row and column is
				// looked up again and its path used, or the XML node is dropped when the cell has
				// none. Other entries name an XML node by path, with an empty label meaning the
				// root.
				if (isInternal)
				{
					XmlTreeNode recorded = entry.Tree;
					target = selection.GetNode(recorded.Row, recorded.Column);
					if (target.XmlNode != null)
					{
						text = GetNodePath(target, false);
					}
					else
					{
						xmlNode = null;
					}
				}
				else
				{
					xmlNode = ((text.Length <= 0) ? rootNode.XmlNode : GetNodeByPath(text, true));
					target = rootNode.FindByXmlNode(xmlNode);
				}
				RestoreNodeValues(xmlNode, Scheme, true);
				Host.Record(false, target, xmlNode, text, IsModified, isInternal, false, startPath, endPath, currentPath, suppress);
			}
		}

		/// <summary>
		/// Sets the boundary flag on the redo list's current entry once Host is idle. It acts only
		/// when undo is enabled in both Scheme and Options.
		/// </summary>
		public void SetSuppression(bool suppress)
		{
			if (Scheme.UndoEnabled & Options.UseUndo)
			{
				while (Host.IsWorking)
				{
					Thread.Sleep(10);
				}
				Host.Redo.CurrentIsBoundary = suppress;
			}
		}

		/// <summary>
		/// Climbs from the focused node to the nearest element cell that has an XmlNode, has Kind
		/// 0, and is neither text, an attribute nor a plain text marker. Returns null when there is
		/// none.
		/// </summary>
		public XmlTreeNode GetTargetNode(bool skipParent)
		{
			bool skip = false;
			XmlTreeNode node = selection.CurrentNode;
			if (node == null)
			{
				return null;
			}
			// A group's first child with no parent (a column head) stands for the group's owner,
			// the element holding its rows.
			if (node.IsFirstChildOfGroup && node.Parent == null)
			{
				node = node.Group.Header.Parent;
			}
			// skip is set for a non-attribute text node when skipParent is asked, or when
			// FindSiblingRun reports true for the parent. It matters only when the node is the
			// range start, where it makes the climb begin two levels up instead of one.
			skip = ((!node.IsTextNode || node.IsAttribute) ? false : skipParent);
			if (!skip && FindSiblingRun(node.Parent))
			{
				skip = true;
			}
			if (node == selection.RangeStart)
            {
                node = node.Parent;
                if (skip && node != null)
                {
                    node = node.Parent;
                }
            }
			while (node != null && (node.IsTextNode || node.IsAttribute || (node.IsTextMarker && !node.IsPlaceholder) || node.XmlNode == null || node.NodeType != 0))
			{
				node = node.Parent;
			}
			// A placeholder that ends the climb hands over to its parent, which is then checked
			// only for an XmlNode.
			if (node != null)
			{
				if (node.IsPlaceholder)
				{
					node = node.Parent;
				}
				if (node.XmlNode == null)
				{
					return null;
				}
			}
			else
			{
				return null;
			}
			return node;
		}

		/// <summary>
		/// Shows the target node (skipParent true) at once. With toParent, a node whose SourceIndex
		/// is 0 or more gives way to its parent. Suppression is always off.
		/// </summary>
		private void NavigateBack(bool toParent, bool combine) {
			XmlTreeNode node = GetTargetNode(true);
			if (node != null && toParent && node.SourceIndex >= 0) {
				node = node.Parent;
			}
			if (node != null) {
				ShowNodeImmediate(node, combine, false);
			}
		}

        public void PrepareEdit(bool skipParent, bool combine)
        {
            NavigateCore(skipParent, combine, true);
        }

        public void NavigateImmediate(bool skipParent, bool combine)
        {
            NavigateCore(skipParent, combine, false);
        }

        /// <summary>
        /// Finds the target node and shows it through ShowNodeDeferred (Record2) or
        /// ShowNodeImmediate (Record), always with suppress false. Nothing happens when there is no
        /// target.
        /// </summary>
        private void NavigateCore(bool skipParent, bool combine, bool deferred)
		{
			XmlTreeNode node = GetTargetNode(skipParent);
			if (node != null)
			{
				if (deferred)
				{
					ShowNodeDeferred(node, combine, false);
				}
				else
				{
					ShowNodeImmediate(node, combine, false);
				}
			}
		}

        public void NavigateDeferred(bool skipParent, bool combine, bool suppress)
        {
            NavigateWithWait(skipParent, combine, suppress, true);
        }

        public void NavigateImmediateWithWait(bool skipParent, bool combine, bool suppress)
        {
            NavigateWithWait(skipParent, combine, suppress, false);
        }

        /// <summary>
        /// Works as NavigateCore but passes suppress on. When there is no target it still waits
        /// until Host is idle before returning.
        /// </summary>
        private void NavigateWithWait(bool skipParent, bool combine, bool suppress, bool deferred)
		{
			XmlTreeNode node = GetTargetNode(skipParent);
			if (node != null)
			{
				if (deferred)
				{
					ShowNodeDeferred(node, combine, suppress);
				}
				else
				{
					ShowNodeImmediate(node, combine, suppress);
				}
            }
            else
            {
                while (Host.IsWorking)
                {
                    Thread.Sleep(10);
                }
            }
		}

        public void ShowNodeDeferred(XmlTreeNode node, bool combine, bool suppress)
        {
            ShowNode(node, combine, suppress, true);
        }

        public void ShowNodeImmediate(XmlTreeNode node, bool combine, bool suppress)
        {
            ShowNode(node, combine, suppress, false);
        }

        /// <summary>
        /// Records a move to node. activeNode is set and the change tracker marked dirty. When undo
        /// is on and Host is idle, the node's path and the selection's paths go into Record2
        /// (deferred) or Record. node must not be null, as its XmlNode is read.
        /// </summary>
        private void ShowNode(XmlTreeNode node, bool combine, bool suppress, bool deferred)
		{
			activeNode = node;
			// CloseEditor tells the search results about the node once the step is over.
			nodeDirty = true;
			ChangeTracker.IsDirty = true;
			if (Scheme.UndoEnabled && Options.UseUndo)
			{
				while (Host.IsWorking)
				{
					Thread.Sleep(10);
				}
				string text = GetNodePath(node, false);
				// While a cell is being edited, the selection is put back on that cell and
				// scrolled to it, so GetPathStrings, called next, records the edited cell's range.
				if (HasSelection)
				{
					XmlTreeNode edited = Editor.Tag as XmlTreeNode;
					if (edited != null)
					{
						selection.SelectRange(edited.Row, edited.Column, edited.RowSpan, edited.ColumnSpan);
						selection.EnsureVisible(edited.Row, edited.Column, edited.RowSpan, edited.ColumnSpan);
					}
				}
				GetPathStrings(out var startPath, out var currentPath, out var endPath);
				RestoreNodeValues(node.XmlNode, Scheme, true);
				if (deferred)
				{
					Host.Record2(true, node, node.XmlNode, text, IsModified, false, combine, startPath, endPath, currentPath, suppress);
				}
				else
				{
					Host.Record(true, node, node.XmlNode, text, IsModified, false, combine, startPath, endPath, currentPath, suppress);
				}
				if (HasSelection && !isCommittingEdit)
				{
					selection.Invalidate(true);
				}
			}
		}

        public void SelectNodeDeferred(XmlTreeNode node, bool suppress)
        {
            SelectNode(node, suppress, true);
        }

        public void SelectNodeImmediate(XmlTreeNode node, bool suppress)
        {
            SelectNode(node, suppress, false);
        }

        /// <summary>
        /// Decides how selecting node is recorded; activeNode becomes the node's parent, not the
        /// node. A text node normally goes to ShowNodeText. It goes up to its element instead
        /// (NavigateCore, skipParent false) when the parent is a text marker, when the node is
        /// marked and created, or when an uncreated parent's first non-attribute text child is
        /// created with an empty name. A marked, created parent unmarks node, applies it and turns
        /// combining off.
        /// </summary>
        private void SelectNode(XmlTreeNode node, bool suppress, bool deferred)
		{
			bool navigateUp = false;
			bool marked = false;
			bool combine = true;
			XmlTreeNode parent = node.Parent;
			activeNode = parent;
			if (parent != null)
			{
				while (Host.IsWorking)
				{
					Thread.Sleep(10);
				}
				if (parent.IsTextMarker)
				{
					navigateUp = true;
				}
				if (parent.IsMarked & parent.IsCreated)
				{
					marked = true;
					node.SetMarkedState(false);
					ApplyNodeChanges(node);
					combine = false;
				}
				else if (!parent.IsCreated)
				{
					foreach (XmlTreeNode child in parent.ChildrenOrEmpty)
					{
						if (child.IsTextNode & !child.IsAttribute)
						{
							if (!child.IsCreated || child.Name.Length != 0)
							{
								break;
							}
							navigateUp = true;
							break;
						}
					}
				}
			}
			if (node.IsMarked && node.IsCreated && !marked)
			{
				navigateUp = true;
			}
			if (!node.IsTextNode || navigateUp)
			{
				NavigateCore(false, combine, deferred);
			}
            else if (marked)
			{
				NavigateImmediate(true, combine);
			}
            else
            {
				ShowNodeText(node, combine, suppress, deferred);
            }
		}

        /// <summary>
        /// Records a text cell by its grid path alone: no XML node, an empty label, the transient
        /// flag on, and the same path as start, end and current.
        /// </summary>
        private void ShowNodeText(XmlTreeNode node, bool combine, bool suppress, bool deferred) {
            ChangeTracker.IsDirty = true;
            if (Scheme.UndoEnabled & Options.UseUndo && node != null) {
                string path = GetPath(node);
                if (deferred) {
                    Host.Record2(true, node, null, "", IsModified, true, combine, path, path, path, suppress);
                }
                else {
                    Host.Record(true, node, null, "", IsModified, true, combine, path, path, path, suppress);
                }
            }
        }

        /// <summary>
        /// One undo (undo) or redo step. The snapshot the history holds for the step goes back
        /// into the document: the XML node at the entry's path, or the whole document for the
        /// root; an entry that kept a tree copy gives its cell the copy's text. The tree and the
        /// grid are built again, the cells the step recorded are selected, and the modified flag
        /// goes back to what the entry noted. Returns true when the step is joined to the next
        /// one in its direction, so the caller steps on; false also when there is no step left.
        /// </summary>
        private bool StepOnce(bool undo)
        {
            HistoryList history = undo ? Host.Undo : Host.Redo;
            // No entry in range means no step is left, which also ends the caller's loop.
            if (!history.IsInRange)
            {
                return false;
            }
            while (Host.IsWorking)
            {
                Thread.Sleep(10);
            }
            HistoryEntry entry = history.CurrentEntry;
            // A marked entry leaves the document as it is; the tree is still rebuilt and the
            // selection restored below.
            if (!entry.IsMarked)
            {
                // A transient entry puts the saved cell text back into the cell found by its path
                // and writes it through to that cell's XML node.
                if (entry.IsTransient)
                {
                    XmlTreeNode cell = string.IsNullOrEmpty(entry.Summary) ? null : FindNode(entry.Summary, true);
                    if (cell != null && entry.Tree != null)
                    {
                        cell.Name = entry.Tree.Name;
                        cell.IsModified = true;
                        cell.WriteToXmlNode(Scheme, Changes, namespaceManager);
                    }
                }
                else if (entry.Node != null)
                {
                    XmlDocument document = Document;
                    // An empty label, or a path that no longer resolves, replaces the document's
                    // whole content with imported copies of the snapshot's children. Otherwise
                    // only the node at the path is swapped for an imported copy.
                    XmlNode current = string.IsNullOrEmpty(entry.Label) ? document : GetNodeByPath(entry.Label, true);
                    if (current is XmlDocument || current == null)
                    {
                        document.RemoveAll();
                        foreach (XmlNode child in entry.Node.ChildNodes)
                        {
                            document.AppendChild(document.ImportNode(child, true));
                        }
                    }
                    else
                    {
                        // The tree is built again from the whole document, so the groups outside
                        // the snapshot put their open or closed state into it as well; their column
                        // names are reset first, as the step may have changed the columns.
                        ResetLeadingNodes(rootNode);
                        history.AddMarkers(rootNode, ref document);
                        current.ParentNode.ReplaceChild(document.ImportNode(entry.Node, true), current);
                    }
                    UpdateDocument();
                }
            }
            // EndRecord moves both cursors and restores the group states the snapshot carried.
            Host.EndRecord(undo, rootNode);
            ReplaceRootNode(rootNode, false);
            ChangeTracker.Rebuild(rootNode);
            RebuildGrid(false, false);
            IsModified = entry.IsHidden;
            // The title, detail and summary paths are looked up only after the rebuild. They give
            // the start, end and cursor cells of the restored selection.
            XmlTreeNode start = string.IsNullOrEmpty(entry.Title) ? null : FindNode(entry.Title, true);
            XmlTreeNode end = string.IsNullOrEmpty(entry.Detail) ? null : FindNode(entry.Detail, true);
            XmlTreeNode cursor = string.IsNullOrEmpty(entry.Summary) ? null : FindNode(entry.Summary, true);
            if (start != null)
            {
                selection.ClearSelection(false);
                ApplyCell(start, false, true, true, false, false, false);
                if (end != null && end != start)
                {
                    selection.SelectNode(end, true);
                }
                // The cursor goes back to the cell it was on, as SelectNode left it on end.
                if (cursor != null)
                {
                    selection.CurrentNode = cursor;
                }
                RefreshCell();
            }
            // Undo goes on while the entry just applied is marked. Redo goes on while the undo
            // list's entry after UndoPosition is marked.
            if (undo)
            {
                return entry.IsMarked;
            }
            HistoryEntry next;
            return Host.Undo.TryGetEntry(Host.UndoPosition + 1, out next) && next.IsMarked;
        }

        /// <summary>
        /// The same test StepBackward makes: redo is possible and undo is enabled in both Scheme
        /// and Options.
        /// </summary>
        internal bool CanEditPath => Host.CanRedo & Scheme.UndoEnabled & Options.UseUndo;

        /// <summary>
        /// Applies redo steps, repeating while StepOnce reports a joined step, with grid drawing
        /// suspended throughout. steps counts only the calls that returned true. After a single
        /// unjoined step activeNode is left as it was; after a joined run it goes to the root.
        /// </summary>
        public void StepBackward()
        {
            if (!(Host.CanRedo & Scheme.UndoEnabled & Options.UseUndo))
            {
                return;
            }
            UiHelper.SuspendDrawing(Grid);
            int steps = 0;
            while (StepOnce(false))
            {
                steps++;
            }
            if (steps > 0)
            {
                activeNode = RootNode;
            }
            UiHelper.ResumeDrawing(Grid);
        }

        internal bool CanNavigate => Host.CanUndo & Scheme.UndoEnabled & Options.UseUndo;

        /// <summary>
        /// Applies undo steps the same way as StepBackward, guarded by CanNavigate.
        /// </summary>
        public void StepForward()
        {
            if (!CanNavigate)
            {
                return;
            }
            UiHelper.SuspendDrawing(Grid);
            int steps = 0;
            while (StepOnce(true))
            {
                steps++;
            }
            if (steps > 0)
            {
                activeNode = RootNode;
            }
            UiHelper.ResumeDrawing(Grid);
        }

        /// <summary>
        /// Passes any pending history work on to Host.
        /// </summary>
        public void CommitChanges()
		{
			Host.CommitPending();
		}
	}
}

/*
 * Handles the context menus, keys, mouse, drag-and-drop and tooltips of the schema tree
 * (LeftPane), the error list (ItemsTertiary) and the output list, and opens schema sources or
 * error locations in editor tabs. The menu-opening handlers reset every item, then show, enable
 * and tag items according to the tree node or list row under the mouse pointer. The click handlers
 * check that the item is enabled, read that tag back and pass it to OpenItem or to another action.
 * OpenItem takes either a SchemaSource or a boxed int error index and opens it through OpenSource.
 * It attaches the active validator to grid documents and, for error indices, moves to the error
 * with GoToErrorLocation. OpenSource reuses a matching "Copy of" tab when one exists; otherwise it
 * downloads remote content through LoadFromWeb or serializes the in-memory schema.
 */
using System;
using System.Xml;
using System.Windows.Forms;
using System.IO;
using System.Text;
using System.Net;

namespace XmlEditor
{
    /// <summary>
    /// Extended form class.
    /// </summary>
    public partial class MainForm : System.Windows.Forms.Form
    {
        #region Methods

        #region LFormEventHandler_

        /// <summary>
        /// Runs as the tree menu opens. Setting e.Cancel when no tab is active stops the menu from
        /// appearing at all.
        /// </summary>
        private void BuildTreeMenu(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (GetActiveTab() == null)
            {
                e.Cancel = true;
                return;
            }
            ContextMenuStrip menu = sender as ContextMenuStrip;
            // When the sender is not a ContextMenuStrip, or its Tag is already set, the handler
            // returns without rebuilding, so the items keep the state left by the previous
            // opening.
            if (menu == null || menu.Tag != null)
            {
                return;
            }

            // Tags are cleared first so that a click handler cannot act on a node chosen during an
            // earlier opening; every click handler ignores a null tag.
            ContextCopy.Tag = null;
            ContextRename.Tag = null;
            tabMenuItem.Tag = null;
            HelpTopicsMenuItem.Tag = null;
            TreeMenuItem8.Tag = null;
            CheckUpdatesMenuItem.Tag = null;
            ContextSendTo.Tag = null;

            TrayMenuOpen.ToolTipText = "";
            ContextCopy.ToolTipText = "";
            ContextRename.ToolTipText = "";
            ContextOpen.ToolTipText = "";
            tabMenuItem.ToolTipText = "";
            HelpTopicsMenuItem.ToolTipText = "";
            TreeMenuItem8.ToolTipText = "";
            CheckUpdatesMenuItem.ToolTipText = "";
            ContextSendTo.ToolTipText = "";

            // Default layout: Copy and Open are shown, with Copy disabled until a suitable node is
            // found, while Rename, the tab item, the enable/disable items and the update item are
            // hidden. The checks below only switch items on from this base.
            ContextSendTo.Visible = false;
            ContextCopy.Visible = true;
            UiHelper.DisableItem(ContextCopy);

            ContextRename.Visible = false;
            UiHelper.DisableItem(ContextRename);

            TrayMenuOpen.Visible = true;
            ContextOpen.Visible = true;

            tabMenuItem.Visible = false;
            UiHelper.DisableItem(tabMenuItem);

            HelpTopicsMenuItem.Visible = false;
            TreeMenuItem8.Visible = false;
            TreeMenuSeparator1.Visible = false;
            TreeMenuSeparator2.Visible = true;

            CheckUpdatesMenuItem.Visible = false;
            UiHelper.EnableItem(CheckUpdatesMenuItem);

            // With no active editor, only Send To is left visible, enabled only while SearchButton
            // is enabled. The node checks below still run afterwards and can show some items
            // again.
            if (LeftPane.ActiveEditor == null)
            {
                ContextCopy.Visible = false;
                ContextRename.Visible = false;
                ContextOpen.Visible = false;
                tabMenuItem.Visible = false;
                HelpTopicsMenuItem.Visible = false;
                TreeMenuItem8.Visible = false;
                TreeMenuSeparator1.Visible = false;
                TreeMenuSeparator2.Visible = false;
                CheckUpdatesMenuItem.Visible = false;
                ContextSendTo.Visible = true;

                if (SearchButton.Enabled)
                {
                    UiHelper.EnableItem(ContextSendTo);
                }
                else
                {
                    UiHelper.DisableItem(ContextSendTo);
                }
            }

            // The node is taken from the current mouse position, converted to tree client
            // coordinates, rather than from SelectedNode. Right-clicking a node that is not
            // selected therefore still targets it.
            TreeNode node = LeftPane.GetNodeAt(LeftPane.PointToClient(Control.MousePosition));
            if (node != null)
            {
                if (node.Tag is SchemaSource)
                {
                    SchemaSource source = node.Tag as SchemaSource;
                    // File and embedded sources get an enabled, tagged Copy item. Other sources
                    // swap Copy for Rename, and a source that is remote but not top-level also
                    // gets the update item.
                    if (source.IsFileSource || source.IsEmbedded)
                    {
                        UiHelper.EnableItem(ContextCopy);
                        UiHelper.SetItemTag(ContextCopy, node.Tag);
                    }
                    else
                    {
                        ContextCopy.Visible = false;

                        ContextRename.Visible = true;
                        UiHelper.EnableItem(ContextRename);
                        UiHelper.SetItemTag(ContextRename, node.Tag);

                        if (source.IsRemote && !source.IsTopLevel)
                        {
                            CheckUpdatesMenuItem.Visible = true;
                            UiHelper.SetItemTag(CheckUpdatesMenuItem, node.Tag);
                        }
                    }

                    // The tab item is visible for every schema source, but only top-level sources
                    // enable it and give it a tag.
                    tabMenuItem.Visible = true;
                    if (source.IsTopLevel)
                    {
                        UiHelper.EnableItem(tabMenuItem);
                        UiHelper.SetItemTag(tabMenuItem, node.Tag);

                        UiHelper.EnableItem(HelpTopicsMenuItem);
                        // The label follows this node's IsEnabled. The click handler toggles
                        // LeftPane.SelectedNode, which is not necessarily the node under the
                        // pointer.
                        if (source.IsEnabled)
                        {
                            HelpTopicsMenuItem.Text = "Disable schema (Space)";
                        }
                        else
                        {
                            HelpTopicsMenuItem.Text = "Enable schema (Space)";
                        }
                        HelpTopicsMenuItem.Visible = true;
                        TreeMenuSeparator1.Visible = true;

                        if (StatusBarModel.Count > 0)
                        {
                            // The label comes from the first entry alone. If Entries[0] is
                            // disabled, it offers "Enable all schemas". OnTreeMenuItem8Click reads
                            // the same entry, so both places must stay in step.
                            bool enableAll = !StatusBarModel.Entries[0].IsEnabled;
                            if (enableAll)
                            {
                                TreeMenuItem8.Text = "Enable all schemas";
                            }
                            else
                            {
                                TreeMenuItem8.Text = "Disable all schemas";
                            }
                            UiHelper.EnableItem(TreeMenuItem8);

                            TreeMenuItem8.Visible = true;
                        }
                    }
                }
                else
                {
                    // Nodes whose Tag is not a SchemaSource never offer Copy.
                    ContextCopy.Visible = false;
                }
                // A root node (no Parent) hides Copy and the tab item, whatever the checks above
                // decided.
                if (node.Parent == null)
                {
                    ContextCopy.Visible = false;
                    tabMenuItem.Visible = false;
                }
            }
        }

        /// <summary>
        /// Serves two layouts. In wide mode it backs the output list and cancels when that list is
        /// empty. Otherwise it backs the error list and cancels without an active editor or tab,
        /// because isEditing below reads both.
        /// </summary>
        private void BuildListMenu(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (IsWideMode)
            {
                if (OutputList.Items.Count == 0)
                {
                    e.Cancel = true;
                    return;
                }

                ContextSelectAll.Text = UiHelper.Decode(new byte[] { 155, 183, 168, 161, 248, 185, 180, 180 }, 216);
                // Wide mode gives the select-all item its own label and hides the error-specific
                // items and the flat item.
                ContextProperties.Visible = false;
                ContextRefresh.Visible = false;
                flatMenuItem.Visible = false;
            }
            else
            {
                if (LeftPane.ActiveEditor == null || GetActiveTab() == null)
                {
                    e.Cancel = true;
                    return;
                }

                ContextSelectAll.Text = UiHelper.Decode(new byte[] { 241, 221, 194, 203, 146, 215, 192, 192, 221, 192, 193 }, 178);

                flatMenuItem.Visible = true;

                // isEditing is computed before the Tag guard, but it is used only after that guard
                // passes. While anything is being edited, the flat item is disabled and its
                // tooltip explains why.
                bool isEditing = LeftPane.ActiveEditor.IsEditing || GetActiveTab().IsEditing;
                ContextMenuStrip menu = sender as ContextMenuStrip;
                if (menu == null || menu.Tag != null)
                {
                    return;
                }
                ContextProperties.Tag = null;
                ContextRefresh.Tag = null;

                ContextProperties.ToolTipText = "";
                ContextRefresh.ToolTipText = "";
                ContextSelectAll.ToolTipText = "";

                // Default: Properties is shown but disabled and Refresh is hidden. The error
                // source of the row under the pointer decides which of the two ends up active.
                ContextProperties.Visible = true;
                UiHelper.DisableItem(ContextProperties);
                ContextRefresh.Visible = false;
                UiHelper.DisableItem(ContextRefresh);
                ContextSelectAll.Visible = true;

                if (isEditing)
                {
                    UiHelper.DisableItem(flatMenuItem);
                    flatMenuItem.ToolTipText = "Ignored for xsd schema";
                }
                else
                {
                    UiHelper.EnableItem(flatMenuItem);
                    flatMenuItem.ToolTipText = "";
                }

                DropDownList2 list = menu.SourceControl as DropDownList2;
                if (list != null)
                {
                    // Row index under the pointer, or negative when there is none. The same index
                    // is passed to Model.GetErrorSource, so list rows must line up with the
                    // validator's error order.
                    int index = list.IndexFromPoint(list.PointToClient(Control.MousePosition));
                    if (index >= 0)
                    {
                        XmlGridEditor editor = ActiveEditor;
                        if (editor != null)
                        {
                            string source = editor.Model.GetErrorSource(index);
                            if (!string.IsNullOrEmpty(source))
                            {
                                // The error source must be an absolute URI string for the Uri
                                // constructor.
                                Uri sourceUri = new Uri(source);
                                // An existing local file enables Properties, tagged with the row
                                // index. A missing file leaves Properties disabled, with a tooltip
                                // naming the path. Any non-file URI replaces Properties with
                                // Refresh, also tagged with the index. Both tags are ints, so
                                // OpenItem takes its error-index path.
                                if (sourceUri.IsFile)
                                {
                                    source = UiHelper.GetLocalPath(sourceUri);
                                    if (UiHelper.IsExistingFile(source))
                                    {
                                        UiHelper.EnableItem(ContextProperties);
                                        UiHelper.SetItemTag(ContextProperties, index);
                                    }
                                    else
                                        ContextProperties.ToolTipText = "File '" + source + "' not found";
                                }
                                else
                                {
                                    ContextProperties.Visible = false;
                                    ContextRefresh.Visible = true;
                                    UiHelper.EnableItem(ContextRefresh);
                                    UiHelper.SetItemTag(ContextRefresh, index);
                                }
                            }
                        }
                    }
                }
                // Clears the list's tooltip whenever the error-list menu is rebuilt.
                ToolTipHelper.SetToolTip(list, (string)null);
            }
        }

        /// <summary>
        /// In split mode with tips off, a click opens the selected row. AutoExtent is cleared first
        /// so that GoToErrorLocation focuses the editor rather than returning focus to the list.
        /// </summary>
        private void OnItemsMouseClick(object sender, MouseEventArgs e)
        {
            if (IsSplitMode && !ItemsTertiary.ShowTips)
            {
                ItemsTertiary.AutoExtent = false;
                OpenItem(ItemsTertiary.SelectedIndex);
            }
        }

        /// <summary>
        /// Does nothing while ShowTips is on. Any key sets AutoExtent, so navigation that reaches
        /// GoToErrorLocation returns focus to the list, unless the opening keys below clear it
        /// again.
        /// </summary>
        private void OnItemsKeyDown(object sender, KeyEventArgs e)
        {
            if (!ItemsTertiary.ShowTips)
            {
                ItemsTertiary.AutoExtent = true;
                // && binds tighter than ||, so Space opens the row in any mode, while Return needs
                // split mode. SuppressKeyPress keeps the key from going on to the list as a
                // KeyPress.
                if (IsSplitMode && e.KeyCode == Keys.Return || e.KeyCode == Keys.Space)
                {
                    ItemsTertiary.AutoExtent = false;
                    OpenItem(ItemsTertiary.SelectedIndex);
                    e.SuppressKeyPress = true;
                    e.Handled = true;
                }
                //ctrl + C
                if (e.Control && e.KeyCode == Keys.C)
                {
                    ItemsTertiary.ExportItemsAsText();
                    e.SuppressKeyPress = true;
                    e.Handled = true;
                }
            }
        }

        private void OnOutputKeyDown(object sender, KeyEventArgs e)
        {
            //ctrl + C
            if (e.Control && e.KeyCode == Keys.C)
            {
                // Ctrl+C on the output list copies its items through ExportItemsAsText instead of
                // the default key handling.
                OutputList.ExportItemsAsText();
                e.SuppressKeyPress = true;
                e.Handled = true;
            }
        }

        /// <summary>
        /// The tag is the error row index stored by BuildListMenu. The enabled check stops a stale
        /// or disabled item from opening anything.
        /// </summary>
        private void OnContextPropertiesClick(object sender, System.EventArgs e)
        {
            if (UiHelper.IsItemEnabled(ListContextMenu, ContextProperties))
            {
                object tag = UiHelper.GetItemTag(ContextProperties);
                if (tag != null)
                {
                    OpenItem(tag);
                }
            }
        }

        /// <summary>
        /// Refresh carries the same kind of int row index as Properties; it is the variant offered
        /// for non-file error sources.
        /// </summary>
        private void OnContextRefreshClick(object sender, System.EventArgs e)
        {
            if (UiHelper.IsItemEnabled(ListContextMenu, ContextRefresh))
            {
                object tag = UiHelper.GetItemTag(ContextRefresh);
                if (tag != null)
                {
                    OpenItem(tag);
                }
            }
        }

        /// <summary>
        /// Ctrl+C copies node text, Delete calls ActivateTreeNode on the selection, and Space
        /// toggles its enabled state (as the enable/disable menu item does). Return expands or
        /// collapses the selection; each check is independent, so more than one can run for a
        /// single key.
        /// </summary>
        private void OnTreeKeyDown(object sender, KeyEventArgs e)
        {
            //ctrl + C
            if (e.Control && e.KeyCode == Keys.C)
            {
                LeftPane.CopyNodeText();
            }
            if (e.KeyCode == Keys.Delete)
            {
                ActivateTreeNode(LeftPane.SelectedNode);
            }
            //enable/disable
            if (e.KeyCode == Keys.Space)
            {
                ToggleNodeChecked(LeftPane.SelectedNode);
            }
            //enter
            if (e.KeyCode == Keys.Return)
            {
                TreeNode selected = LeftPane.SelectedNode;
                // Root nodes are left out of the Return expand/collapse toggle.
                if (selected != null && selected.Parent != null)
                {
                    if (selected.IsExpanded)
                    {
                        selected.Collapse();
                    }
                    else
                    {
                        selected.Expand();
                    }
                }
            }
        }

        private void OnCheckUpdatesClick(object sender, System.EventArgs e)
        {
            // The remote, non-top-level condition from BuildTreeMenu is checked again against the
            // tag. SkipSchemaReload is set before CloseEditor(false), so the flag is already in
            // place while the editor closes.
            if (UiHelper.IsItemEnabled(contextMenu, CheckUpdatesMenuItem))
            {
                object tag = UiHelper.GetItemTag(CheckUpdatesMenuItem);
                if (tag != null && ActiveEditor != null)
                {
                    SchemaSource source = tag as SchemaSource;
                    if (source != null && source.IsRemote && !source.IsTopLevel)
                    {
                        ActiveEditor.Model.SkipSchemaReload = true;
                        ActiveEditor.CloseEditor(false);
                    }
                }
            }
        }

        /// <summary>
        /// Copy and Rename both hand their SchemaSource tag to OpenItem. They differ only in which
        /// sources BuildTreeMenu gives them to: file or embedded sources for Copy, other sources
        /// for Rename.
        /// </summary>
        private void OnContextCopyClick(object sender, System.EventArgs e)
        {
            if (UiHelper.IsItemEnabled(contextMenu, ContextCopy))
            {
                object tag = UiHelper.GetItemTag(ContextCopy);
                if (tag != null)
                {
                    OpenItem(tag);
                }
            }
        }

        private void OnContextRenameClick(object sender, System.EventArgs e)
        {
            if (UiHelper.IsItemEnabled(contextMenu, ContextRename))
            {
                object tag = UiHelper.GetItemTag(ContextRename);
                if (tag != null)
                {
                    OpenItem(tag);
                }
            }
        }

        /// <summary>
        /// An item that is not a SchemaSource must be a boxed int error index; it opens the error's
        /// source with mode 0 and then navigates to the error. A SchemaSource opens with mode 2.
        /// Without an active editor, an index opens nothing.
        /// </summary>
        private void OpenItem(object item)
        {
            XmlGridEditor current = ActiveEditor;
            SchemaValidator validator = current != null ? current.Model : null;
            SchemaSource source = item as SchemaSource;
            XmlGridEditor opened = null;
            int errorIndex = -1;
            bool goToError = false;

            if (source == null)
            {
                if (current != null)
                {
                    // The cast requires a boxed int, as stored by BuildListMenu's SetItemTag
                    // calls.
                    errorIndex = (int)item;
                    string sourceUri = validator.GetErrorSource(errorIndex);
                    opened = OpenSource(null, sourceUri, 0);
                    goToError = true;
                }
            }
            else
            {
                opened = OpenSource(source, null, 2);
            }
            if (opened != null)
            {
                // Attaches only when IsTableView is true. GoToErrorLocation uses the same test to
                // choose between the grid and the text path.
                if (opened.IsTableView)
                {
                    if (validator != null)
                    {
                        validator.AttachDocument(opened);
                    }
                }

                // Only the error-index path sets goToError, so schema sources are opened without
                // navigation.
                if (goToError && errorIndex >= 0)
                {
                    GoToErrorLocation(validator, opened, errorIndex);
                }
            }
        }


        /// <summary>
        /// In split mode with tips off, a right-click selects the row under the pointer so that the
        /// selection matches the menu's row. A left press on a row sets AutoExtent, which
        /// OnItemsMouseClick clears again before opening.
        /// </summary>
        private void OnItemsMouseDown(object sender, MouseEventArgs e)
        {
            if (IsSplitMode && !ItemsTertiary.ShowTips)
            {
                if (e.Button == MouseButtons.Right)
                {
                    int index = ItemsTertiary.IndexFromPoint(e.X, e.Y);
                    if (index >= 0)
                    {
                        ItemsTertiary.SelectedIndex = index;
                    }
                }
                else
                {
                    int index = ItemsTertiary.IndexFromPoint(e.X, e.Y);
                    if (index >= 0)
                    {
                        ItemsTertiary.AutoExtent = true;
                    }
                }
            }
        }

        private void OnOutputMouseClick(object sender, MouseEventArgs e)
        {
            if (IsWideMode)
            {
                int index = OutputList.IndexFromPoint(e.X, e.Y);
                // The index is bounded by PendingItems.Count rather than by the list's row count,
                // and null entries are skipped.
                if (index >= 0 && index < PendingItems.Count)
                {
                    NodeBuilder item = PendingItems[index];
                    if (item != null)
                    {
                        XmlGridEditor editor = OpenDocument(ActiveTabControl, item.FilePath, "", 0, 2, false);
                        if (editor != null)
                        {
                            editor.TryApplyText("", item.LineNumber - 1, Math.Max(item.Column - 1, 0), 1);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the control that opened the menu owning the clicked item, or null when the
        /// sender is not an item of a ContextMenuStrip. This lets one copy handler serve any list
        /// or tree.
        /// </summary>
        private Control GetSourceControl(object sender)
        {
            Control sourceControl = null;
            ToolStripItem menuItem = sender as ToolStripItem;
            if (menuItem != null)
            {
                ContextMenuStrip owner = menuItem.Owner as ContextMenuStrip;
                if (owner != null)
                {
                    sourceControl = owner.SourceControl;
                }
            }
            return sourceControl;
        }

        private void OnCopyListClick(object sender, System.EventArgs e)
        {
            Control sourceControl = GetSourceControl(sender);
            DropDownList2 list = sourceControl as DropDownList2;
            if (list != null)
            {
                list.ExportItemsAsText();
            }
        }

        private void OnCopyTreeClick(object sender, System.EventArgs e)
        {
            Control sourceControl = GetSourceControl(sender);
            NodeTreeView tree = sourceControl as NodeTreeView;
            if (tree != null)
            {
                tree.CopyNodeText();
            }
        }

        private void OnTreeMenuItem7Click(object sender, System.EventArgs e)
        {
            // The enable/disable item toggles LeftPane.SelectedNode, the same action as the Space
            // key.
            if (UiHelper.IsItemEnabled(contextMenu, HelpTopicsMenuItem))
            {
                ToggleNodeChecked(LeftPane.SelectedNode);
            }
        }

        private void OnTreeMenuItem8Click(object sender, System.EventArgs e)
        {
            if (UiHelper.IsItemEnabled(contextMenu, TreeMenuItem8))
            {
                if (StatusBarModel.Count > 0)
                {
                    // The chosen state is applied from LeftPane.Nodes[0] down through
                    // SetNodeChecked. That root must exist whenever StatusBarModel.Count > 0.
                    bool enable = !StatusBarModel.Entries[0].IsEnabled;
                    SetNodeChecked(LeftPane.Nodes[0], enable);
                }
            }
        }

        private void OnGenerateClick(object sender, System.EventArgs e)
        {
            RunSchemaGeneration();
        }

        private void OnTreeDragDrop(object sender, System.Windows.Forms.DragEventArgs e)
        {
            string[] files = null;

            // A drop is ignored unless the tree accepts files. It reads the FileDrop data only
            // when Copy is among the allowed effects, and then loads every dropped path.
            if (!LeftPane.AcceptsFiles)
            {
                return;
            }

            if ((e.AllowedEffect & DragDropEffects.Copy) == DragDropEffects.Copy)
            {
                files = (string[])e.Data.GetData(DataFormats.FileDrop, false);
            }

            if (files != null)
            {
                LoadFiles(files);
            }
        }

        private void OnTreeDragEnter(object sender, System.Windows.Forms.DragEventArgs e)
        {
            // The Copy effect is offered only for exactly one string under the "FileName" format.
            // Otherwise, beyond the None set when the tree refuses files or no tab is active, the
            // effect is left unchanged.
            if (!LeftPane.AcceptsFiles || GetActiveTab() == null)
            {
                e.Effect = DragDropEffects.None;
                return;
            }

            if ((e.AllowedEffect & DragDropEffects.Copy) == DragDropEffects.Copy)
            {
                Array fileNames = e.Data.GetData("FileName") as Array;
                if (fileNames != null && fileNames.Length == 1)
                {
                    if (fileNames.GetValue(0) is string)
                        e.Effect = DragDropEffects.Copy;
                }
            }
        }

        private void OnTreeMouseMove(object sender, MouseEventArgs e)
        {
            TreeNode node = LeftPane.GetNodeAt(e.Location);
            if (node != null)
            {
                string tipText = node.ToolTipText;
                // Work is done only when the node's tip differs from the one already assigned,
                // which avoids flicker while the mouse stays on one node. Toggling Active off and
                // on resets the tooltip before Show places it 20 px right of the pointer and 5 px
                // below the node.
                if (toolTip.GetToolTip(LeftPane) != tipText)
                {
                    if (!string.IsNullOrEmpty(tipText))
                    {
                        toolTip.SetToolTip(LeftPane, null);
                        toolTip.Active = false;
                        toolTip.Active = true;
                        toolTip.SetToolTip(LeftPane, tipText);
                        toolTip.Show(tipText, LeftPane, e.X + 20, node.Bounds.Bottom + 5);
                    }
                    else
                    {
                        toolTip.SetToolTip(LeftPane, null);
                    }
                }
            }
            else
            {
                toolTip.SetToolTip(LeftPane, null);
            }
        }

        private void OnTreeMouseLeave(object sender, System.EventArgs e)
        {
            toolTip.SetToolTip(LeftPane, null);
        }

        private void OnSearchBoxShowTip(object sender, System.EventArgs e)
        {
            // Shows the tooltip text already assigned to SearchBox, on demand.
            string tipText = toolTip.GetToolTip(SearchBox);
            toolTip.Show(tipText, SearchBox);
        }

        private void OnFlatMenuClick(object sender, System.EventArgs e)
        {
            // When the item is disabled, a click only clears its check mark. Otherwise it flips
            // the check and reruns schema generation.
            if (UiHelper.IsItemEnabled(ListContextMenu, flatMenuItem))
            {
                flatMenuItem.Checked = !flatMenuItem.Checked;
                RunSchemaGeneration();
            }
            else
            {
                flatMenuItem.Checked = false;
            }
        }

        #endregion

        /// <summary>
        /// Opens a schema source, or a URI when source is null, and returns the editor or null.
        /// File URIs go straight to OpenDocument under their local path, with no "Copy of" title.
        /// </summary>
        internal XmlGridEditor OpenSource(SchemaSource source, string sourceUri, int openMode)
        {
            XmlGridEditor editor = null;
            if (source != null)
            {
                TabPage page = null;

                string name = source.Name;
                // A source without a name is titled "NoName".
                if (string.IsNullOrEmpty(name))
                {
                    name = "NoName";
                }

                Uri address = new Uri(source.SourceUri);
                // File URIs return at once, with no wait cursor and no tab lookup.
                if (address.IsFile)
                {
                    return OpenDocument(ActiveTabControl, UiHelper.GetLocalPath(address), openMode);
                }

                name = "Copy of " + name;
                // FindTab matches on both the title and the source URI. A matching tab is selected
                // and its editor is focused and returned; that editor may be null.
                page = ActiveTabControl.FindTab(name, source.SourceUri);
                if (page != null)
                {
                    ActiveTabControl.SelectedTab = page;
                    XmlGridEditor existing = GetTabForPage(page);
                    if (existing != null)
                    {
                        existing.FocusEditor();
                    }
                    return existing;
                }

                // The previous cursor is restored after loading.
                Cursor previousCursor = UiHelper.SetCursor(Cursors.WaitCursor);

                // Remote sources try a web download first. A null result, which includes any
                // download failure, falls back to serializing source.Schema.
                if (source.IsRemote)
                {
                    //URI
                    editor = LoadFromWeb(address, name, source.SourceUri);
                }

                if (editor == null)
                {
                    string schemaText;
                    using (StringWriter writer = new StringWriter())
                    {
                        source.Schema.Write(writer);
                        schemaText = writer.ToString();
                    }
                    // The schema text is encoded as UTF-16 and opened with Encoding.Unicode, so
                    // the bytes decode back to the same text.
                    using (MemoryStream stream = new MemoryStream(Encoding.Unicode.GetBytes(schemaText)))
                    {
                        editor = ActiveTabControl.OpenStream(stream, Encoding.Unicode, (string)name, source.SourceUri, false);
                    }
                }

                UiHelper.SetCursor(previousCursor);
            }
            else if (!string.IsNullOrEmpty(sourceUri))
            {
                Uri address = new Uri(sourceUri);
                if (address.IsFile)
                {
                    // A file URI opens only when the local file exists; otherwise editor stays
                    // null.
                    if (File.Exists(UiHelper.GetLocalPath(address)))
                    {
                        editor = OpenDocument(ActiveTabControl, UiHelper.GetLocalPath(address), openMode);
                    }
                }
                else if (UiHelper.IsWebUri(address))
                {
                    string title = "Copy of " +
                        UiHelper.GetFileName(sourceUri);
                    TabPage page = ActiveTabControl.FindTab(title, sourceUri);
                    // When a matching tab already exists, it is selected and focused but editor
                    // stays null, so OpenItem then neither attaches the validator nor navigates.
                    if (page == null)
                    {
                        editor = LoadFromWeb(address, title, address.AbsoluteUri);
                    }
                    else
                    {
                        ActiveTabControl.SelectedTab = page;
                        XmlGridEditor existing = GetTabForPage(page);
                        if (existing != null)
                        {
                            existing.FocusEditor();
                        }
                    }
                }
            }
            return editor;
        }

        /// <summary>
        /// Load http
        /// </summary>
        private XmlGridEditor LoadFromWeb(Uri address, string title, string sourceUri)
        {
            // Any exception during download or opening is caught, and null is returned.
            XmlGridEditor editor = null;
            try
            {
                using (WebClient client = new WebClient())
                {
                    byte[] preamble;
                    int preambleLength;
                    System.Text.Encoding encoding;

                    // The whole response is read into memory. Encoding detection reads its own
                    // stream, so the stream passed to OpenStream starts at position 0, together
                    // with the detected preamble bytes and length.
                    byte[] data = client.DownloadData(address);
                    using (MemoryStream probe = new MemoryStream(data))
                    {
                        encoding = UiHelper.DetectEncoding(probe, out preamble, out preambleLength);
                    }

                    using (MemoryStream stream = new MemoryStream(data))
                    {
                        editor = ActiveTabControl.OpenStream(stream, encoding, preamble, preambleLength, title, sourceUri, false);
                    }
                }
            }
            catch (System.Exception)
            {
            }
            return editor;
        }

        /// <summary>
        /// Go to tree node
        /// </summary>
        internal void GoToErrorLocation(SchemaValidator validator, XmlGridEditor editor, int errorIndex)
        {
            // Grid documents, where IsTableView is true, select the error's cells. Others move the
            // text caret to the reported line and column.
            if (editor != null && errorIndex >= 0)
            {
                // An error without a source string gives no navigation.
                string source = validator.GetErrorSource(errorIndex);
                if (string.IsNullOrEmpty(source))
                {
                    return;
                }


                if (editor.IsTableView)
                {
                    bool rebuild = false;
                    // An error on the editor's root node or on a Document node is redirected to
                    // editor.DragOrigin.
                    XmlTreeNode node = validator.GetNodeAt((int)errorIndex);
                    XmlNode xmlNode = node != null ? node.XmlNode : null;
                    if (node == editor.RootNode ||
                        (xmlNode != null && xmlNode.NodeType == XmlNodeType.Document))
                    {
                        node = editor.DragOrigin;
                    }
                    if (node != null)
                    {
                        // A node belonging to a different document tree than this editor stops
                        // navigation.
                        if (node.RootNode() != editor.RootNode)
                        {
                            return;
                        }

                        if (!node.IsTextNode)
                        {
                            // A grouped node targets itself. A marked node with a SourceIndex that
                            // is not last in the document targets its SourceNode instead, and that
                            // check overrides the first.
                            XmlTreeNode target = null;
                            if (node.GroupIndex >= 0 && node.IsInGroup)
                            {
                                //go to declaration
                                target = node;
                            }
                            if (node.IsMarked && node.SourceIndex >= 0 && !node.IsLastInDocument)
                            {
                                //go to definition
                                target = node.SourceNode;
                            }
                            if (target != null)
                            {
                                // Selects the single-row range from GroupIndex to GroupIndex + 1
                                // in the target's group, for example rows 4 to 5, then rebuilds
                                // the grid and scrolls to the cell.
                                editor.SelectNodeRange(target.Group, target.GroupIndex,
                                    target.GroupIndex + 1);
                                editor.RebuildGrid(false, true);
                                editor.ShowCell(false);
                            }
                            else if (node.IsSameKind(node.SourceNode) ||
                                node.IsSameKind(node.Original))
                            {
                                node.IsCreated = false;
                                rebuild = true;
                            }
                        }

                        editor.GoToNode(node, rebuild);
                        // Focus goes back to the error list when AutoExtent is set, otherwise to
                        // the editor. The early return ends grid navigation; a null node falls
                        // through and does nothing.
                        if (ItemsTertiary.AutoExtent)
                        {
                            ItemsTertiary.Focus();
                        }
                        else
                        {
                            editor.FocusEditor();
                        }
                        return;
                    }
                }
                else
                {
                    int line, column;
                    string errorPath = validator.GetErrorPath(errorIndex, out line, out column);
                    // A negative line means the error has no text position, and nothing is moved.
                    if (line >= 0)
                    {
                        TextEditor.EditorBox buffer = editor.Buffer;
                        buffer.SelectPosition(line, column, false);

                        // When TryReplaceText returns false, the method instead sets a caret
                        // selection on the error line, built from CaretLine plus CaretCharWidth,
                        // and clears selection 1. In both cases the buffer is repainted.
                        bool replaced = editor.TryReplaceText(errorPath, line, column);
                        if (!replaced)
                        {
                            int selectionEnd = buffer.CaretLine + buffer.CaretCharWidth;
                            buffer.SetCaretSelection(line, selectionEnd, 1);
                            buffer.ClearSelectionAt(1);
                        }
                        buffer.Refresh();

                        if (ItemsTertiary.AutoExtent)
                        {
                            ItemsTertiary.Focus();
                        }
                        else
                        {
                            buffer.Focus();
                        }
                    }
                }
            }
        }

        #endregion
    }
}

/*
 * Builds and drives the table view of an XML tree editor. RebuildGrid lays the tree out into a new
 * grid model and text layout, swaps them in as selection and textLayout, and releases the old pair
 * on a separate thread. The navigation, ShowCell and ScrollTo methods move that selection,
 * scrolling rows through RowOffset and columns through the grid's first displayed column.
 * CloseEditor finishes an edit step and can start schema validation on a worker thread, which
 * reports its start and end through ApplyValidationResult on the host control's thread. In a
 * compare, FindErrorCell maps a node to its linked counterpart, and RevealNode and
 * UpdateButtonStates use that to select the matching cell and set the compare toolbar. Node
 * positions such as Row are only valid for the current selection, so code that changes the tree
 * rebuilds before reading them.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using System.Xml;

namespace XmlEditor
{
    public partial class XmlGridEditor : IDisposable
    {
        /// <summary>
        /// Regenerates the grid from rootNode and returns at once without one. preserveLayout
        /// applies Scheme to the grid and fills it keeping its state, instead of a plain fill.
        /// suspendDrawing wraps the refill in a drawing suspension.
        /// </summary>
        public void RebuildGrid(bool preserveLayout, bool suspendDrawing)
        {
            if (rootNode == null) { return; }
            // The root's XmlNode must be an XmlDocument, or the cast throws. The manager and
            // declaredNodes are rebuilt from scratch on each call, so declarations removed since
            // the last rebuild do not remain.
            namespaceManager = new XmlNamespaceManager(((XmlDocument)rootNode.XmlNode).NameTable);
            declaredNodes.Clear();
            CollectXmlnsAttributes(rootNode, namespaceManager);
            // The row and text caches are purged against the outgoing model, then given the new
            // model as their PendingValue. nodeCache gets the same treatment against the outgoing
            // layout a few lines below.
            rowCache.PurgeReferences(selection);
            textCache.PurgeReferences(selection);
            pendingModel = new GridModel(rowCache, textCache);
            rowCache.PendingValue = pendingModel;
            textCache.PendingValue = pendingModel;
            // The old layout and model are held in locals so the cleanup thread can release them
            // after selection and textLayout point at the new ones.
            TextLayout oldLayout = textLayout;
            GridModel oldModel = selection;
            nodeCache.PurgeReferences(oldLayout);
            textLayout = new TextLayout(rootNode, nodeCache);
            nodeCache.PendingValue = textLayout;
            // Prepare runs before Build, which lays the tree out into pendingModel starting at row
            // 0, column 0.
            textLayout.Prepare();
            textLayout.Build(0, 0, pendingModel);
            if (suspendDrawing) { UiHelper.SuspendDrawing(Grid); }
            // State is copied from the outgoing model before selection is replaced. After the next
            // line the old model is reachable only through oldModel.
            pendingModel.CopyStateFrom(selection, this);
            selection = pendingModel;
            SyncSelectionWithRow();
            // RowOffset is restored from this value at the end, because the layout and ColumnLimit
            // steps below may move it.
            int savedOffset = RowOffset;
            // Releasing the old layout and model runs on its own thread, concurrently with the
            // grid fill below. Nothing in this method uses oldLayout or oldModel after the start.
            Thread cleanupThread = new Thread(delegate () {
                if (oldLayout != null) { oldLayout.Release(); }
                if (oldModel != null) { oldModel.Release(); }
            });
            cleanupThread.Start();
            if (preserveLayout)
            {
                Grid.ApplyOptions(Scheme);
                selection.FillGridKeepingState(Grid, Scheme, cellStyles);
            }
            else
            { selection.FillGrid(Grid, Scheme, cellStyles); }
            // Columns are applied after the rows are filled, in both branches.
            selection.ApplyColumns(Grid);
            // Mono makes the first cell current when rows are added to a grid without one; the
            // grid's own keys would move it (Ctrl+Down to the empty rows past the document).
            Grid.CurrentCell = null;
            // Synced a second time because the fill and the cleared current cell change what the
            // grid reports as the current row.
            SyncSelectionWithRow();
            ResizeGridToParent(Grid, preserveLayout);
            // Rows are laid out for the visible height plus one, so a partly shown last row is
            // included. For example, a 230 pixel area with 22 pixel rows gives 230 / 22 + 1 = 11
            // rows.
            int visibleRows = GetVisibleHeight(Grid) / Grid.RowTemplate.Height + 1;
            LayoutRows(Grid, RowOffset, visibleRows);
            ColumnLimit = GetTopRowIndex(Grid, selection);
            RowOffset = savedOffset;
            selection.EndRebuild();
            if (suspendDrawing) { UiHelper.ResumeDrawing(Grid); }
        }

        /// <summary>
        /// Rebuilds the grid and restores the focus and range around the rebuild. With
        /// selectAtCell, the node at (row, column) first becomes the whole selection when allowed,
        /// and grouped members or nested range ends are lifted to headers or ancestors.
        /// </summary>
        public void NavigateToCell(int row, int column, bool selectAtCell)
        {
            UiHelper.SuspendDrawing(Grid);
            XmlTreeNode target;
            // The selection is captured before RebuildGrid replaces the model. Captured nodes that
            // are not laid out afterwards have Row below 0 and are swapped for the new model's
            // values.
            XmlTreeNode focus = selection.CurrentNode;
            XmlTreeNode rangeStart = selection.RangeStart;
            XmlTreeNode rangeEnd = selection.RangeEnd;
            bool includesParent = selection.IncludesParent;
            if (selectAtCell)
            {
                target = selection.GetNode(row, column);
                if (target != null) {
                    // The target is taken only if it lies under every non-null one of focus,
                    // rangeStart and rangeEnd, and only while CanEditCurrent is false. For
                    // example, with rangeStart A and rangeEnd B, a child of A that is not under B
                    // is refused.
                    bool canSelect = true;
                    if (focus != null) { canSelect &= target.IsDescendantOf(focus, false); }
                    if (rangeStart != null) { canSelect &= target.IsDescendantOf(rangeStart, false); }
                    if (rangeEnd != null) { canSelect &= target.IsDescendantOf(rangeEnd, false); }
                    if (CanEditCurrent()) { canSelect = false; }
                    if (canSelect) {
                        includesParent = false;
                        focus = target;
                        rangeStart = target;
                        rangeEnd = target;
                        selection.CurrentNode = target;
                        selection.RangeStart = target;
                        selection.RangeEnd = target;
                    }
                }
                // A grouped member with SourceIndex >= 0 stands for its group, so the focus moves
                // to the group's header.
                if (focus != null && focus.IsInGroup && focus.SourceIndex >= 0)
                {
                    focus = focus.Group.Header;
                    selection.CurrentNode = focus;
                }
                // A range start that is not grouped and not IsLastInDocument is replaced by its
                // nearest ancestor that is. If no ancestor qualifies, the loop ends with null and
                // rangeStart is left as it was.
                if (rangeStart != null)
                {
                    if (rangeStart.IsInGroup && rangeStart.SourceIndex >= 0)
                    {
                        rangeStart = rangeStart.Group.Header;
                        selection.RangeStart = rangeStart;
                    }
                    else if (!rangeStart.IsLastInDocument)
                    {
                        XmlTreeNode ancestor = rangeStart;
                        do {
                            ancestor = ancestor.Parent;
                            if (ancestor != null && ancestor.IsLastInDocument) { break; }
                        } while (ancestor != null);
                        if (ancestor != null) {
                            selection.RangeStart = ancestor;
                            rangeStart = ancestor;
                        }
                    }
                }
                // The range end follows the same rules as the range start above.
                if (rangeEnd != null)
                {
                    if (rangeEnd.IsInGroup && rangeEnd.SourceIndex >= 0)
                    {
                        rangeEnd = rangeEnd.Group.Header;
                        selection.RangeEnd = rangeEnd;
                    }
                    else if (!rangeEnd.IsLastInDocument)
                    {
                        XmlTreeNode endAncestor = rangeEnd;
                        do {
                            endAncestor = endAncestor.Parent;
                            if (endAncestor != null && endAncestor.IsLastInDocument) { break; }
                        } while (endAncestor != null);
                        if (endAncestor != null) {
                            selection.RangeEnd = endAncestor;
                            rangeEnd = endAncestor;
                        }
                    }
                }
            }
            // No preserved layout and no suspension here: drawing has been suspended since the
            // start of this method.
            RebuildGrid(false, false);
            // When the captured focus has no row, both it and includesParent are taken from the
            // rebuilt model.
            if (focus != null && focus.Row < 0) { focus = selection.CurrentNode; includesParent = selection.IncludesParent; }
            if (rangeStart != null && rangeStart.Row < 0) { rangeStart = selection.RangeStart; }
            if (rangeEnd != null && rangeEnd.Row < 0) { rangeEnd = selection.RangeEnd; }
            // With no current row, the node at (row, column) in the rebuilt model is selected only
            // when Scheme.SelectOnRebuild is set. The current cell is cleared either way.
            if (selection.CurrentRow < 0)
            {
                if (Scheme.SelectOnRebuild)
                {
                    target = selection.GetNode(row, column);
                    if (target != null) { ApplyCell(target, true, false, false, false); }
                }
                Grid.CurrentCell = null;
            }
            else if (focus != null)
            {
                if (rangeStart != null || rangeEnd != null) {
                    // With includesParent, the shown range starts one column to the left and is
                    // one column wider. For example, focus at column 3 with span 2 is shown from
                    // column 2 with span 3.
                    int offset = includesParent ? 1 : 0;
                    ShowCell(selection.ActiveGroup, focus.Row, focus.Column - offset, focus.RowSpan, focus.ColumnSpan + offset, false);
                    if (rangeStart != null) { selection.SelectNode(rangeStart, true); }
                    if (rangeEnd != null) { selection.SelectNode(rangeEnd, true); }
                }
            }
            // The column scroll is forced only when a cell was chosen.
            ScrollToColumn(column, selectAtCell);
            UiHelper.ResumeDrawing(Grid);
        }

        internal void ReloadWithWaitCursor()
        {
            // Reloads only in table view with a root loaded. It also requires TrimWhitespace to
            // differ from Options.DisplayElementsAsTable and IsLocked2 to equal it. The previous
            // cursor is restored afterwards.
            if (IsTableView && rootNode != null && TrimWhitespace != Options.DisplayElementsAsTable &&
                IsLocked2 == Options.DisplayElementsAsTable)
            {
                Cursor previousCursor = UiHelper.SetCursor(Cursors.WaitCursor);
                ReloadAll();
                UiHelper.SetCursor(previousCursor);
            }
        }

        internal void ReloadAll()
        {
            // A pending change is recorded before the current root goes through ReplaceRootNode.
            // The rebuild then runs with drawing suspended.
            TryRecordChange(false, false);
            ReplaceRootNode(rootNode, false);
            RebuildGrid(false, true);
        }

        internal void BeginCellEdit(Rectangle bounds)
        {
            // A negative bounds.X opens no editor.
            if (Grid != null && bounds.X >= 0)
            {
                XmlTreeNode node = selection.GetNode(selection.CurrentRow, selection.CurrentColumn);
                if (node != null)
                {
                    Grid.Refresh();
                    // The grid holds rows only from RowOffset onward, so the grid row index is
                    // node.Row - RowOffset. For example, Row 40 with RowOffset 35 is grid row 5.
                    CurrentCell = Grid.Rows[node.Row - RowOffset].Cells[node.Column];
                    AutoSizeColumn(node.Row, node.Column);
                    // The false argument starts the edit without selecting all of the cell's text.
                    // The bounds and Show then place the editor over the cell.
                    Grid.BeginEdit(false);
                    Editor.Bounds = bounds;
                    Editor.Show();
                }
            }
        }

        public void SaveEditPosition()
        {
            // -1 marks that no write section was entered. CloseEditor passes savedPosition to
            // ExitWrite under the same bottom-panel and not-embedded condition, then resets it to
            // -1.
            savedPosition = -1;
            if (IsBottomPanelOpen && !IsEmbedded)
            { savedPosition = HostForm.RenderCache.EnterWrite(this); }
        }

        internal void ApplyValidationResult(bool starting, bool skipMarkers, bool keepList,
                                   XmlGridEditor activeEditor, XmlGridEditor originEditor)
        {
            // Called from the validation worker, so off the UI thread the call re-posts itself
            // with the same arguments. BeginInvoke is asynchronous, so the worker does not wait
            // for the UI.
            if (hostControl.InvokeRequired)
            {
                NodePairAction action = new NodePairAction(ApplyValidationResult);
                hostControl.BeginInvoke(action, new object[] {starting, skipMarkers, keepList,
                activeEditor, originEditor});
            }
            else
            {
                // Nothing is shown once the editor has no TabHost or Model.
                if (TabHost == null || Model == null) { return; }
                if (starting)
                {
                    hostControl.SearchButton.Text = "Validating...";
                    // The error list is cleared only when this editor is not the left pane's
                    // active editor and keepList is false. It is then marked busy.
                    if (hostControl.LeftPane.ActiveEditor != this && !keepList) {
                        hostControl.ItemsTertiary.Items.Clear(); }
                    hostControl.ItemsTertiary.IsBusy = true;
                    if (!IsEditing) { hostControl.LeftPane.BeginValidation(this); }
                }
                else
                {
                    // With keepList, the list is neither closed out nor refiltered; only the view,
                    // markers and buttons are updated.
                    if (!keepList)
                    {
                        hostControl.LeftPane.EndValidation(this, HostForm);
                        // The filter is applied with the search box's current text before the
                        // error list is refilled from the model.
                        Model.ApplyTextFilter(hostControl.IsInferenceEnabled, hostControl.SearchBox.Text);
                        Model.RefreshErrorList(hostControl.ItemsTertiary);
                    }
                    if (IsTableView) { ShowCell(false); }
                    if (IsTextView) { Buffer.Refresh(); }
                    if (!skipMarkers) { UpdateErrorMarkers(); }
                    // CloseEditor passes both editors only when merging results: the origin
                    // editor's model then attaches activeEditor.
                    if (originEditor != null)
                    { originEditor.Model.AttachDocument(activeEditor); }
                    hostControl.SearchButton.Text = "Validate";
                    hostControl.ItemsTertiary.IsBusy = false;
                    hostControl.ItemsTertiary.Refresh();
                    if (activeEditor != null) { activeEditor.ShowCell(false, false); }
                    // A visible tab collection whose refresh was suppressed gets the focus back
                    // and has the suppression cleared.
                    if (hostControl.tabCollection != null && hostControl.tabCollection.Visible &&
                        hostControl.tabCollection.SuppressRefresh)
                    {
                        hostControl.tabCollection.Focus();
                        hostControl.tabCollection.SuppressRefresh = false;
                    }
                }
            }
        }

        public void CloseEditor(bool skipValidation = false)
        {
            // The node the last step changed reaches the shown search results, unless the editor
            // is closing: they are hidden when the node is gone or the results are unavailable.
            if (IsSearchFormVisible && !isClosing && nodeDirty)
            {
                if (activeNode == null || IsEditorUnavailable) { HideEditor(); }
                else { NotifyNodeSelected(activeNode); }
            }
            // Cleared on every call, including early ones, so the next step starts with no changed
            // node.
            activeNode = null;
            nodeDirty = false;
            // The renderer's update is ended only when there are changes.
            if (Buffer != null && Buffer.Renderer != null && IsDirty)
            { Buffer.Renderer.EndUpdate(); }
            // The undo history is trimmed to Options.UndoSteps on every call, before the
            // skipValidation check.
            Host.Trim(Options.UndoSteps);
            // With skipValidation, no validation and no compare runs, and the button states are
            // not updated.
            if (skipValidation) { return; }
            if (IsBottomPanelOpen && !IsEmbedded)
            {
                if (hostControl.tabCollection != null && hostControl.tabCollection.Visible)
                { hostControl.tabCollection.RefreshNodeTexts(); }
                HostForm.RenderCache.ExitWrite(savedPosition);
                savedPosition = -1;
                if (IsTableView)
                {
                    // A running validation is stopped first, under a wait cursor, so only one
                    // worker runs at a time.
                    if (workerThread != null && IsWorkerRunning)
                    {
                        Cursor previousCursor = UiHelper.SetCursor(Cursors.WaitCursor);
                        StopWorker();
                        UiHelper.SetCursor(previousCursor);
                    }
                    Model.CancelRequested = false;
                    if (Host.IsWorking)
                    {
                        Cursor waitCursor = UiHelper.SetCursor(Cursors.WaitCursor);
                        // Polls every 5 ms on the calling thread until Host.IsWorking turns false.
                        // The UI is blocked meanwhile.
                        while (Host.IsWorking) { Thread.Sleep(5); }
                        UiHelper.SetCursor(waitCursor);
                    }
                    // The active tab, the warnings flag from the menu item and the previous
                    // ActiveEditor are read here on the UI thread. The worker only uses these
                    // snapshots.
                    MainForm xForm1 = HostForm;
                    XmlGridEditor xmlFormActive = xForm1.GetActiveTab();
                    bool bShowWarnings = xForm1.flatMenuItem.Checked;
                    XmlGridEditor xProtectOrigForm = hostControl.ActiveEditor;
                    // This editor becomes the host's ActiveEditor before the worker starts. The
                    // previous value is kept in xProtectOrigForm.
                    hostControl.ActiveEditor = this;
                    XmlGridEditor xCurrForm = this;
                    workerThread = new Thread(delegate ()
                    {
                        // When the previous editor differs and lists this editor in its
                        // SchemaEntries, keepList is sent as true so the previous editor's error
                        // list stays.
                        bool clearList = true;
                        if (xProtectOrigForm != null && xCurrForm != xProtectOrigForm &&
                            xProtectOrigForm.Model.SchemaEntries.Contains(xCurrForm))
                        { clearList = false; }
                        ApplyValidationResult(true, false, !clearList, null, null);
                        xCurrForm.Model.ValidateSchema(false, xCurrForm.IsLocked, bShowWarnings);
                        bool mergeResults = false;
                        bool keepOrigin = true;
                        // Model is this editor's model, the same one xCurrForm validated. A
                        // cancelled run skips both decisions below and the end report.
                        if (!Model.CancelRequested && xProtectOrigForm != null && xProtectOrigForm.Model != null)
                        {
                            // A clean validation of one of the previous editor's schema entries
                            // hands the main form's ActiveEditor back to that editor. The end
                            // report then keeps the list, since keepOrigin is false.
                            if (Model.ErrorCount == 0 && xCurrForm != xProtectOrigForm &&
                               xProtectOrigForm.Model.SchemaEntries.Contains(xCurrForm))
                            {
                                xForm1.ActiveEditor = xProtectOrigForm;
                                keepOrigin = false;
                            }
                            // Results are merged when the active tab is not the previous editor
                            // but is one of its schema entries.
                            if (xmlFormActive != xProtectOrigForm &&
                                xProtectOrigForm.Model.SchemaEntries.Contains(xmlFormActive)) { mergeResults = true; }
                        }
                        if (!Model.CancelRequested)
                        {
                            ApplyValidationResult(false, false, !keepOrigin, mergeResults ? xmlFormActive : null, mergeResults ? xProtectOrigForm : null);
                        }
                    });
                    workerThread.Start();
                }
            }
            // With a CellWriter, both sides record their change and are marked dirty when that
            // succeeds. Both grids are then compared with drawing suspended and resumed in reverse
            // order. Without one, a compare runs only when Options.CompareAutomatically is set.
            if (IsTableCompare && !IsEmbedded)
            {
                if (CellWriter != null)
                {
                    XmlGridEditor counterpart = CellWriter.GetOtherEnd(this);
                    if (TryRecordChange(true, true)) { ChangeTracker.IsDirty = true; }
                    if (counterpart.TryRecordChange(true, true)) { counterpart.ChangeTracker.IsDirty = true; }
                    UiHelper.SuspendDrawing(Grid);
                    UiHelper.SuspendDrawing(counterpart.Grid);
                    compareView.Compare(true);
                    UiHelper.ResumeDrawing(counterpart.Grid);
                    UiHelper.ResumeDrawing(Grid);
                }
                else if (Options.CompareAutomatically)
                {
                    compareView.Compare(true);
                }
            }
            UpdateButtonStates();
        }

        public void HandleKeyDown(KeyEventArgs keyArgs)
        {
            // In a compare, the node revealed is the current node. With IncludesParent, it is the
            // parent instead, or the grandparent when the parent has SourceIndex >= 0. A parent
            // found this way also makes RevealNode expand.
            if (IsTableCompare && CanCompare)
            {
                bool usedParent = false;
                XmlTreeNode node = selection.CurrentNode;
                if (selection.IncludesParent && node != null)
                {
                    XmlTreeNode parent = node.Parent;
                    if (parent != null && parent.SourceIndex >= 0) { parent = parent.Parent; }
                    if (parent != null) { node = parent; usedParent = true; }
                }
                Grid.Refresh();
                CellWriter.GetOtherEnd(this);
                RevealNode(node, usedParent);
                UpdateButtonStates();
            }
            // Error markers and the key dispatch run in every case, compare or not.
            UpdateErrorMarkers();
            Context.Dispatcher.HandleKeyEvent(this, keyArgs);
        }

        public void RefreshView(bool updateAll = false)
        {
            // updateAll adds the button and marker updates. The dispatcher is then called with no
            // key arguments.
            if (updateAll)
            {
                UpdateButtonStates();
                UpdateErrorMarkers();
            }
            Context.Dispatcher.HandleKeyEvent(this, null);
        }

        public void ResetState()
        {
        }

        public void UpdateErrorMarkers()
        {
            // Without the bottom panel, nothing is selected. Otherwise, the first listed error for
            // the current node is selected in the error list.
            if (IsBottomPanelOpen)
            {
                XmlTreeNode focus = selection.CurrentNode;
                List<int> errorRows = Model.GetErrorIndexes(focus);
                hostControl.ItemsTertiary.SelectFirstOf(errorRows);
            }
        }

        /// <summary>
        /// The node at the cursor; in a table the member whose line holds the cursor, as
        /// ShowCompare takes it.
        /// </summary>
        private XmlTreeNode NodeAtCursor(XmlTreeNode node)
        {
            // Returns node itself when it is not grouped, has no LayoutSource, or that source has
            // no node for selection.CurrentRow.
            if (node != null && node.IsInGroup && node.LayoutSource != null && node.LayoutSource.GetRowNode(selection.CurrentRow) != null)
            {
                return node.LayoutSource.GetRowNode(selection.CurrentRow);
            }
            return node;
        }

        public void UpdateButtonStates()
        {
            // Without a compare view there is nothing to update. A collapsed panel updates only
            // the run buttons.
            if (compareView == null) { return; }
            if (IsPanelCollapsed) { compareView.UpdateRunButtons(); return; }
            if (CanCompare)
            {
                // Only the editor that the compare view reports as active sets the difference and
                // navigation buttons.
                if (compareView.GetActiveEditor() == this)
                {
                    // CanMovePrevious is true while the last difference lies after the selection,
                    // CanMoveNext while the first one lies before it.
                    XmlGridEditor other = CellWriter.GetOtherEnd(this);
                    bool hasNextDiff = CellWriter.CanMovePrevious(this, NodeAtCursor(selection.CurrentNode),
                        other.NodeAtCursor(other.selection.CurrentNode));
                    bool hasPreviousDiff = CellWriter.CanMoveNext(this, NodeAtCursor(selection.CurrentNode),
                        other.NodeAtCursor(other.selection.CurrentNode));
                    compareView.SetHelpButtonState(true, hasNextDiff);
                    compareView.SetHelpButtonState(false, hasPreviousDiff);
                    bool leftAvailable;
                    bool rightAvailable;
                    bool canPrevious;
                    bool canNext;
                    bool canLast;
                    // The availability flags differ per side, while the three navigation flags are
                    // shared. The left set is passed true and the right set false.
                    CellWriter.ComputeDrawFlags(out leftAvailable, out rightAvailable, out canPrevious, out canNext, out canLast);
                    compareView.SetMainButtonsState(true, leftAvailable, canPrevious, canNext, canLast);
                    compareView.SetMainButtonsState(false, rightAvailable, canPrevious, canNext, canLast);
                }
            }
            else if (IsSplit)
            {
                // In a split view that cannot compare, all difference and navigation buttons are
                // off except the last flag.
                compareView.SetHelpButtonState(true, false);
                compareView.SetHelpButtonState(false, false);
                compareView.SetMainButtonsState(true, false, false, false, true);
                compareView.SetMainButtonsState(false, false, false, false, true);
            }
            // A table compare shows the compare, find and bar buttons and hides align and link.
            // Otherwise, align, link and toolbar buttons follow IsTextCompare.
            if (IsSplit && compareView.IsTableCompare)
            {
                compareView.SetCompareButtonState(true);
                compareView.SetAlignButtonVisible(false);
                compareView.HideToolbarButtons(true);
                compareView.SetLinkButtonVisible(false);
                compareView.ShowToolbarButtons(false);
                compareView.SetFindButtonState(CanShowCompare());
                compareView.SetBarButtonState(true);
                compareView.SetBarIcon(CompareStyle.IgnoreOrder);
            }
            else
            {
                compareView.SetCompareButtonState(false);
                bool hasDocument = compareView.IsTextCompare;
                compareView.SetAlignButtonVisible(hasDocument);
                compareView.HideToolbarButtons(false);
                compareView.SetLinkButtonVisible(hasDocument);
                compareView.ShowToolbarButtons(hasDocument);
            }
            // Undo and redo follow each side's own active editor. A side without an editor keeps
            // its button states.
            XmlGridEditor leftEditor = compareView.LeftTabs.ActiveEditor;
            XmlGridEditor rightEditor = compareView.RightTabs.ActiveEditor;
            if (leftEditor != null) {
                compareView.SetUndoButtonState(true, leftEditor.CanUndo);
                compareView.SetRedoButtonState(true, leftEditor.CanRedo);
            }
            if (rightEditor != null) {
                compareView.SetUndoButtonState(false, rightEditor.CanUndo);
                compareView.SetRedoButtonState(false, rightEditor.CanRedo);
            }
        }

        public void ApplyCellBounds(int row, int column, int rowSpan, int columnSpan,
                               bool extend, bool setAnchor, bool scroll, bool force)
        {
            // Order matters: extend mode, then the range, then optionally the anchor cursor, then
            // the scroll, then a repaint. The scroll never keeps the left column.
            selection.SetExtend(extend);
            selection.SetRange(row, column, rowSpan, columnSpan);
            if (setAnchor)
            { selection.SetCursor(row, column, rowSpan, columnSpan); }
            if (scroll) { ScrollToCell(row, column, rowSpan, columnSpan, false, force); }
            RefreshCell();
        }

        public void ApplyCell(XmlTreeNode node, bool extend, bool setAnchor,
            bool scroll, bool force, bool reveal, bool expandParents)
        {
            // A null node is ignored. reveal shows the match in the other editor, expanding groups
            // when expandParents is set, and RefreshView(true) then updates the buttons and
            // markers.
            if (node != null)
            {
                ApplyCellBounds(node.Row, node.Column, node.RowSpan, node.ColumnSpan,
                           extend, setAnchor, scroll, force);
                if (reveal) { RevealNode(node, expandParents); }
                RefreshView(true);
            }
        }

        public void ApplyCell(XmlTreeNode node, bool extend, bool setAnchor,
            bool scroll, bool force)
        {
            // Reveals the match without expanding groups on the other side.
            ApplyCell(node, extend, setAnchor, scroll, force, true, false);
        }

        /// <summary>
        /// Repaints the grid, after the selection or the display settings changed.
        /// </summary>
        public void RefreshCell()
        {
            Grid.Invalidate();
        }

        /// <summary>
        /// Brings the current selection into view. With force its first row is moved to the top
        /// even when it is visible already.
        /// </summary>
        public void ShowCell(bool force)
        {
            ShowCell(force, false);
        }

        /// <summary>
        /// Brings the current selection into view; with keepLeft the first column of a selection
        /// wider than the grid stays in view.
        /// </summary>
        public void ShowCell(bool force, bool keepLeft)
        {
            // Without a selection (start row or column below 0), nothing scrolls. Spans are end
            // minus start, so a single cell has span 0.
            if (selection.StartRow >= 0 && selection.StartColumn >= 0)
            {
                ScrollToCell(selection.StartRow, selection.StartColumn,
                    selection.EndRow - selection.StartRow, selection.EndColumn - selection.StartColumn, keepLeft, force);
            }
            RefreshCell();
        }

        /// <summary>
        /// Selects rowSpan rows and columnSpan columns from (row, column) inside group, which
        /// becomes the active group; the caller scrolls.
        /// </summary>
        public void ShowCell(NodeGroup group, int row, int column, int rowSpan, int columnSpan, bool extend)
        {
            selection.ActiveGroup = group;
            // The anchor is set as well, and no scroll happens here.
            ApplyCellBounds(row, column, rowSpan, columnSpan, extend, true, false, false);
        }

        /// <summary>
        /// Scrolls the grid so that the rows row..row + rowSpan and the columns column..column +
        /// columnSpan are in view. The rows scroll through RowOffset, the columns through the
        /// grid's first displayed column; a column below 0 leaves the columns as they are. With
        /// force the first row goes to the top and the first column to the left even when they
        /// are visible; with keepLeft a range wider than the grid shows its first column.
        /// </summary>
        public void ScrollToCell(int row, int column, int rowSpan, int columnSpan, bool keepLeft = false, bool force = false)
        {
            if (row >= 0)
            {
                // Whole rows fit below the column headers, at least 1. For example, 250 pixels
                // with 30 pixel headers and 22 pixel rows gives 220 / 22 = 10.
                int visibleRows = Math.Max(1, (GetVisibleHeight(Grid) - Grid.ColumnHeadersHeight) / Grid.RowTemplate.Height);
                int lastRow = row + Math.Max(rowSpan, 0);
                int offset = RowOffset;
                if (force || row < offset)
                {
                    offset = row;
                }
                else if (lastRow >= offset + visibleRows)
                {
                    // Puts the last row at the bottom but never pushes the first row above the
                    // top. With offset 20, 10 visible, row 30 and span 4, this gives min(30, 25) =
                    // 25. With span 15, it gives min(30, 36) = 30.
                    offset = Math.Min(row, lastRow - visibleRows + 1);
                }
                // RowOffset is written only when it changes.
                if (offset != RowOffset)
                {
                    RowOffset = offset;
                }
            }
            if (column >= 0)
            {
                // The last column is clamped to the grid's last column.
                int lastColumn = Math.Min(Grid.ColumnCount - 1, column + Math.Max(columnSpan, 0));
                int firstShown = Grid.FirstDisplayedScrollingColumnIndex;
                int shownColumns = Math.Max(1, Grid.DisplayedColumnCount(false));
                // A range that starts inside the shown columns but ends past them is shifted so
                // its last column ends the view, stopping at its first. For example, first shown
                // 2, 4 shown, column 4 with span 3 gives last column 7 and a forced scroll to
                // min(4, 4) = 4.
                if (!force && firstShown >= 0 && column >= firstShown && lastColumn >= firstShown + shownColumns && !keepLeft)
                {
                    ScrollToColumn(Math.Min(column, lastColumn - shownColumns + 1), true);
                }
                else
                {
                    ScrollToColumn(column, force);
                }
            }
            RefreshCell();
        }

        /// <summary>
        /// Makes column the first displayed column when it lies outside the displayed columns,
        /// or always with force.
        /// </summary>
        public void ScrollToColumn(int column, bool force)
        {
            // Columns outside the grid are ignored.
            if (column < 0 || column >= Grid.ColumnCount)
            {
                return;
            }
            int firstShown = Grid.FirstDisplayedScrollingColumnIndex;
            int shownColumns = Grid.DisplayedColumnCount(false);
            if (force || firstShown < 0 || column < firstShown || column >= firstShown + shownColumns)
            {
                Grid.FirstDisplayedScrollingColumnIndex = column;
                // Under Mono that index is only kept, and the grid scrolls only to show its current
                // cell, a column coming from the right standing last, by whole columns. So the
                // current cell goes to the last column (the grid scrolls to its end), the bar to the
                // left edge of the column then shown first (Mono leaves it past its end, and counts
                // back from it), then the cell to column, the grid scrolling back until column
                // stands first; a column whose left edge lies past the bar's range gives way to the
                // one before it, as the grid would stand past its end, its first columns hidden.
                // The bar is put back into its range and the cell cleared again.
                if (Grid.RowCount > 0)
                {
                    // The grid's horizontal bar is taken from its child controls.
                    HScrollBar bar = System.Linq.Enumerable.First(System.Linq.Enumerable.OfType<HScrollBar>(Grid.Controls));
                    Grid.CurrentCell = Grid[Grid.ColumnCount - 1, 0];
                    // end is the largest Value the bar can reach, Maximum - LargeChange + 1. For
                    // example, Maximum 999 and LargeChange 300 give 700.
                    int end = bar.Maximum - bar.LargeChange + 1;
                    int left = 0;
                    // Columns with zero displayed width are scrolled out on the left, so their
                    // summed width is the pixel offset of the column shown first.
                    for (int i = 0; i < Grid.ColumnCount - 1 && Grid.GetColumnDisplayRectangle(i, false).Width == 0; i++)
                    {
                        left += Grid.Columns[i].Width;
                    }
                    bar.Value = Math.Min(left, bar.Maximum);
                    left = 0;
                    for (int i = 0; i < column; i++)
                    {
                        left += Grid.Columns[i].Width;
                    }
                    // Steps back while the target's left edge lies past end. For example, with end
                    // 700, 100 pixel columns and column 9: 900 goes to column 8 at 800, then
                    // column 7 at 700, where the loop stops.
                    while (column > 0 && left > end)
                    {
                        column--;
                        left -= Grid.Columns[column].Width;
                    }
                    Grid.CurrentCell = Grid[column, 0];
                    bar.Value = Math.Max(0, Math.Min(bar.Value, end));
                    Grid.CurrentCell = null;
                }
            }
        }

        /// <summary>
        /// Keeps the open cell editor on its cell and repaints the grid when a column is resized.
        /// </summary>
        private void OnColumnWidthChanged(object sender, DataGridViewColumnEventArgs e)
        {
            // With a selection, the editor's Tag holds its node, and the editor is placed on that
            // node's cell again.
            if (HasSelection)
            {
                XmlTreeNode node = Editor.Tag as XmlTreeNode;
                ShowCellEditor(node.Row, node.Column, Grid, false);
            }
            RefreshCell();
        }

        /// <summary>
        /// Same as the full overload without the group lookup or expansion, with its flags
        /// discarded.
        /// </summary>
        XmlTreeNode FindErrorCell(XmlTreeNode node)
        {
            bool isUnmatched;
            bool usedParent;
            bool groupUnmatched;
            return FindErrorCell(node, false, false, out isUnmatched, out usedParent, out groupUnmatched);
        }

        /// <summary>
        /// Returns the node linked in the other tree to node, or null outside a compare.
        /// isUnmatched is set when node itself is unlinked, and usedParent when the result stands
        /// for an owner or group. groupUnmatched is set when node's group has no link.
        /// </summary>
        XmlTreeNode FindErrorCell(XmlTreeNode node, bool useGroup, bool expand,
                       out bool isUnmatched, out bool usedParent, out bool groupUnmatched)
        {
            isUnmatched = false;
            usedParent = false;
            groupUnmatched = false;
            if (node == null || !CanCompare) { return null; }
            if (node.IsInGroup)
            {
                // With useGroup, a grouped node first tries its group's link. If the group has
                // none, the search restarts from the node before the header, or that node's header
                // if it is grouped. Without a node before the header, the rules below apply.
                if (useGroup)
                {
                    XmlTreeNode groupMatch = Analyzer.GetLink<NodeGroup>(node.Group);
                    if (groupMatch == null)
                    {
                        XmlTreeNode previous = node.Group.Header.PreviousNode;
                        if (previous != null)
                        {
                            bool previousInGroup = false;
                            if (previous.IsInGroup)
                            {
                                previous = previous.Group.Header;
                                previousInGroup = true;
                            }
                            // The recursion's flags go to fresh locals, so this call's three flags
                            // stay false.
                            return FindErrorCell(previous, previousInGroup, expand, out bool previousUnmatched,
                                                out bool previousUsedParent, out bool previousGroupUnmatched);
                        }
                    }
                    else { return groupMatch; }
                }
            }
            XmlTreeNode current = node;
            // Nodes that are not used skip these rules and go straight to their own link at the
            // end.
            if (Analyzer.IsUsed<XmlTreeNode>(node))
            {
                if (node.IsTextNode)
                {
                    XmlTreeNode grandParent = null;
                    XmlTreeNode parent = node.Parent;
                    if (parent != null)
                    {
                        // A text node under a parent with SourceIndex below 0 is resolved as that
                        // parent instead, with the same arguments.
                        if (parent.SourceIndex >= 0) { grandParent = parent.Parent; }
                        else
                        {
                            return FindErrorCell(parent, useGroup, expand, out isUnmatched, out usedParent, out groupUnmatched);
                        }
                    }
                    // When the grandparent is a linked group member, the text is matched inside
                    // the grandparent's match. The parent's name, as element or attribute, is
                    // looked up in the matched group, and the child found by that index supplies
                    // its first unwrapped child.
                    if (grandParent != null && grandParent.IsInGroup && grandParent.GroupIndex >= 0 &&
                        !Analyzer.IsUnlinked<XmlTreeNode>(grandParent))
                    {
                        XmlTreeNode found = FindErrorCell(grandParent, false, expand, out isUnmatched, out usedParent,
                            out groupUnmatched);
                        if (found != null && !isUnmatched && found.IsInGroup && found.Group != null)
                        {
                            int childIndex = found.Group.IndexOf(parent.Name, parent.IsAttribute);
                            if (childIndex >= 0)
                            {
                                if (expand)
                                {
                                    bool headerFolded;

                                    if (found.Group.Header != null) { headerFolded = found.Group.Header.HasOnlyTextChild; }
                                    else { headerFolded = false; }
                                    // Expanding is needed only when the match is not
                                    // IsLastInDocument or its header holds only a text child. The
                                    // rebuild gives the expanded rows positions before the scroll
                                    // to the header's column.
                                    if (!found.IsLastInDocument || headerFolded)
                                    {
                                        UiHelper.SuspendDrawing(Grid);
                                        found.ExpandAncestors();
                                        RebuildGrid(false, false);
                                        ScrollToColumn(found.Group.Header.Column, false);
                                        UiHelper.ResumeDrawing(Grid);
                                    }
                                }
                                XmlTreeNode child = found.FindChildByValue(childIndex);
                                if (child != null) {
                                    found = child.FirstChildUnwrapped;
                                    return found;
                                }
                            }
                            else
                            {
                                // A name missing from the matched group falls back to the parent's
                                // own link, or to the rules below when the parent has none.
                                XmlTreeNode parentMatch = Analyzer.GetLink<XmlTreeNode>(parent);
                                if (parentMatch != null) { return parentMatch; }
                            }
                        }
                    }
                }
                if (Analyzer.IsUnlinked<XmlTreeNode>(node))
                {
                    isUnmatched = true;
                    // Climbs while ancestors are unlinked, so current becomes the highest unlinked
                    // one. For example, C unlinked under B unlinked under A linked gives current B
                    // and owner A.
                    XmlTreeNode ancestor = current;
                    while (ancestor.Parent != null)
                    {
                        ancestor = ancestor.Parent;
                        if (!Analyzer.IsUnlinked<XmlTreeNode>(ancestor)) { break; }
                        current = ancestor;
                    }
                    bool useGroupMatch = true;
                    XmlTreeNode owner = current.Parent;
                    XmlTreeNode sibling = null;
                    // For a group member, earlier siblings with the same GroupId are scanned. The
                    // first linked one becomes the sibling and the group's link is skipped. A
                    // group without a link only sets groupUnmatched.
                    if (current.IsInGroup && current.GroupIndex >= 0 && owner != null)
                    {
                        if (!Analyzer.IsUnlinked<NodeGroup>(current.Group))
                        {
                            int groupId = current.GroupId;
                            for (int index = current.IndexInParent - 1; index >= 0; index--)
                            {
                                XmlTreeNode candidate = owner.Children[index];
                                if (candidate.GroupId != groupId) { break; }
                                if (!Analyzer.IsUnlinked<XmlTreeNode>(candidate))
                                {
                                    useGroupMatch = false;
                                    sibling = candidate;
                                    break;
                                }
                            }
                        }
                        else { groupUnmatched = true; }
                    }
                    if (current.IsInGroup)
                    {
                        if (useGroupMatch)
                        {
                            ancestor = Analyzer.GetLink<NodeGroup>(current.Group);
                            if (ancestor != null)
                            {
                                // The group's link counts as a parent match unless the group
                                // itself was unmatched.
                                usedParent = !groupUnmatched;
                                return ancestor;
                            }
                        }
                    }
                    if (!current.IsInGroup && owner != null)
                    {
                        // Outside a group, the nearest earlier linked sibling is taken, or its
                        // header when it is grouped. A placeholder stops the search with no
                        // sibling.
                        for (int index = current.IndexInParent - 1; index >= 0; index--)
                        {
                            XmlTreeNode candidate = owner.Children[index];
                            if (!Analyzer.IsUnlinked<XmlTreeNode>(candidate))
                            {
                                if (candidate.IsInGroup && candidate.Group != null)
                                { candidate = candidate.Group.Header; }
                                if (candidate.IsPlaceholder) { break; }
                                sibling = candidate;
                                break;
                            }
                        }
                        // When no sibling is found, an unused first child of the owner is taken.
                        if (sibling == null && owner.ChildCount > 0 &&
                            !Analyzer.IsUsed<XmlTreeNode>(owner.Children[0]))
                        { sibling = owner.Children[0]; }
                    }
                    if (owner != null)
                    {
                        // With no sibling, the owner is used and usedParent is set. The link of
                        // whatever current ends as is returned, so a root with no owner returns
                        // its own link.
                        if (sibling == null) { sibling = owner; usedParent = true; }
                        current = sibling;
                    }
                }
            }
            return Analyzer.GetLink<XmlTreeNode>(current);
        }

        /// <summary>
        /// In a compare, shows in the other editor the cell that matches node and draws the link
        /// between the two. With expand a collapsed group on the other side is opened to reach the
        /// matching member.
        /// </summary>
        internal void RevealNode(XmlTreeNode node, bool expand)
        {
            if (node == null || !CanCompare) { return; }
            bool isUnmatched, usedParent, groupUnmatched;
            // A node with no match leaves both editors unchanged.
            XmlTreeNode match = FindErrorCell(node, false, expand, out isUnmatched, out usedParent, out groupUnmatched);
            if (match == null) { return; }
            XmlGridEditor other = CellWriter.GetOtherEnd(this);
            // The pair is marked as approximate when the node is unmatched or the match stands for
            // a parent or an unmatched group.
            CellWriter.SetSelected(this, node, match, isUnmatched || usedParent || groupUnmatched);
            other.ShowCompareResult(match, node, false, false, false);
            CellWriter.Redraw();
        }

        /// <summary>
        /// Gathers the namespace declarations of the tree below node: each xmlns attribute goes
        /// into declaredNodes, and its prefix with its namespace into manager.
        /// </summary>
        private void CollectXmlnsAttributes(XmlTreeNode node, XmlNamespaceManager manager)
        {
            // Recurses into every child, attributes included, so nested declarations reach the
            // same manager in document order.
            foreach (XmlTreeNode child in node.ChildrenOrEmpty)
            {
                if (child.IsAttribute && !child.IsTextNode &&
                    (child.Name == "xmlns" || child.Name.StartsWith("xmlns:", StringComparison.Ordinal)))
                {
                    declaredNodes.Add(child);
                    // The default declaration "xmlns" gets the empty prefix, and "xmlns:p" gets
                    // "p". The namespace is the name of the attribute's first child, or empty when
                    // it has none.
                    string prefix = child.Name == "xmlns" ? "" : child.Name.Substring("xmlns:".Length);
                    string namespaceUri = child.ChildCount > 0 ? child.Children[0].Name : "";
                    // A prefix cannot be bound to no namespace, and xml and xmlns are bound
                    // already.
                    if ((prefix.Length == 0 || namespaceUri.Length > 0) && prefix != "xml" && prefix != "xmlns")
                    { manager.AddNamespace(prefix, namespaceUri); }
                }
                CollectXmlnsAttributes(child, manager);
            }
        }

    }
}

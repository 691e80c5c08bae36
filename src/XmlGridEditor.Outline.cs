/*
 * Handles folding of grid cells, column width fitting and scaling, mouse input on the grid, and
 * turning pasted lines into new group rows. GetNodeOrder decides whether a node can fold at all,
 * and the folding methods act through ToggleNodeChecked or SetFolded before rebuilding the grid
 * with NavigateToCell. Column widths are set from MeasureCellWidth, which samples rows around
 * RowOffset. A column resize is shared across three handlers: HandleCellMouseDown records
 * pendingRowHold, resizeStartX and resizeStartWidth, HandleGridMouseMove applies the drag, and
 * HandleGridMouseUp ends it. InsertParsedRows keeps the parent's IndexInParent and the group's
 * GroupIndex numbering consistent after an insert.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace XmlEditor
{
  public partial class XmlGridEditor : IDisposable
  {
    #region private methods

    /// <summary>
    /// Classifies a node for folding: 0 when it cannot fold, +1 when it is folded and -1 when it is
    /// open. Every folding method below skips nodes that give 0, and the checkbox click passes the
    /// negated value on.
    /// </summary>
    internal int GetNodeOrder(XmlTreeNode node)
    {
      if (node != null)
      {
        // Text and special rows fold only when text editing is on and the text has several lines;
        // any other text row gives 0.
        if (node.IsTextNode || node.IsSpecialNode) // special row?
        {
          if (!Scheme.EditTextNodes || !node.IsMultilineText)
          {
            return 0;
          }
        }

        // A grouped node reports the state of its group's first member, so all members read as one
        // fold state. A group with no members falls back to the node's own state.
        if (node.IsInGroup && node.Group != null && node.Group.Members.Count > 0)
        {
          if (node.Group.Members[0].IsCollapsed)
            return +1;
          else
            return -1;
        }
        else
        {
          return node.IsCollapsed ? +1 : -1;
        }
      }
      else
      {
        // With no node given, the focused cell stands in. With no focus, or a focused node that
        // cannot fold, the result is 0.
        if (selection.CurrentRow >= 0 && selection.CurrentColumn >= 0)
        {
          var focusedNode = selection.GetNode(selection.CurrentRow, selection.CurrentColumn);
          if (focusedNode != null)
          if (!focusedNode.IsTextNode && !focusedNode.IsSpecialNode || Scheme.EditTextNodes && focusedNode.IsMultilineText)
            return GetNodeOrder(focusedNode);
        }

        return 0;
      }
    }

    /// <summary>
    /// Sets the fold state of node, or of every member of its group, and returns the new folded
    /// state of the node or first member, which callers hand to NavigateToCell. State -1 flips, 0
    /// unfolds and any other value folds.
    /// </summary>
    private bool ToggleNodeChecked(XmlTreeNode node, int state)
    {
      bool isChecked = true;
      var newValue = state != 0;
      if (state == -1)
      {
        // Each member is flipped on its own, so members that disagreed still disagree afterwards.
        // The result follows the first member, e.g. an open first member returns true. An empty
        // group changes nothing and returns true.
        if (node.IsInGroup)
        {
          if (node.Group.Members.Count > 0)
          {
            isChecked = !node.Group.Members[0].IsCollapsed;
          }
          foreach (var row in node.Group.Members)
          {
            row.IsCollapsed = !row.IsCollapsed;
          }
        }
        else
        {
          // Read before the flip and negated, so this is the state after it.
          isChecked = !node.IsCollapsed;
          node.IsCollapsed = !node.IsCollapsed;
        }
      }
      else
      {
        isChecked = newValue;
        if (node.IsInGroup)
        {
          foreach (var row in node.Group.Members)
          {
            row.IsCollapsed = newValue;
          }
        }
        else
        {
          node.IsCollapsed = newValue;
        }
      }

      return isChecked;
    }

    /// <summary>
    /// Folds (state 1) or unfolds (state 0) node, or the focused cell when node is null; -1 turns
    /// it over. A cell that cannot fold is left alone. The grid is rebuilt around the cell.
    /// </summary>
    internal void MarkNodeOrder(int state, XmlTreeNode node)
    {
      if (node == null && selection.CurrentRow >= 0 && selection.CurrentColumn >= 0)
        node = selection.GetNode(selection.CurrentRow, selection.CurrentColumn);

      // GetNodeOrder gives 0 for a node that cannot fold; such a node is not changed and the grid
      // is not rebuilt.
      if (node == null || GetNodeOrder(node) == 0)
        return;

      var isChecked = ToggleNodeChecked(node, state);
      NavigateToCell(node.Row, node.Column, isChecked);
    }

    /// <summary>
    /// Folds (collapse) or unfolds every foldable cell of the selection.
    /// </summary>
    internal void ChangeOutlineLevel(bool collapse)
    {
      if (selection.StartRow < 0 || selection.StartColumn < 0)
        return;

      // Walks the bounding rectangle of the selection but acts only on the cells that
      // IsCellSelected reports.
      for (var row = selection.StartRow; row <= selection.EndRow; row++)
      {
        for (var column = selection.StartColumn; column <= selection.EndColumn; column++)
        {
          if (selection.IsCellSelected(row, column))
          {
            var node = selection.GetNode(row, column);
            // A node spanning several cells is toggled only from its top-left cell, so it is set
            // once. Each group member reached sets the whole group again to the same value.
            if (node != null && node.Row == row && node.Column == column && GetNodeOrder(node) != 0)
              ToggleNodeChecked(node, collapse ? 1 : 0);
          }
        }
      }

      NavigateToCell(selection.CurrentRow, selection.CurrentColumn, false);
    }

    /// <summary>
    /// Unfolds (expand) or folds every foldable node of the document.
    /// </summary>
    internal void ExpandAll(bool expand)
    {
      if (rootNode == null)
        return;

      // SetFolded changes only the descendants, so the root node keeps its own fold state.
      SetFolded(rootNode, !expand);
      NavigateToCell(selection.CurrentRow, selection.CurrentColumn, false);
    }

    /// <summary>
    /// Folds (fold) or unfolds node and every foldable node below it, or below the focused cell
    /// when node is null.
    /// </summary>
    internal void IndentNode(bool fold, XmlTreeNode node)
    {
      if (node == null && selection.CurrentRow >= 0 && selection.CurrentColumn >= 0)
        node = selection.GetNode(selection.CurrentRow, selection.CurrentColumn);

      if (node == null)
        return;

      // The node itself goes through ToggleNodeChecked so its whole group follows; its descendants
      // are then set one by one.
      if (GetNodeOrder(node) != 0)
        ToggleNodeChecked(node, fold ? 1 : 0);
      SetFolded(node, fold);
      NavigateToCell(selection.CurrentRow, selection.CurrentColumn, false);
    }

    /// <summary>
    /// Recursively sets IsCollapsed on every foldable descendant in depth-first order, directly on
    /// each node rather than per group. The recursion is as deep as the tree below parent.
    /// </summary>
    private void SetFolded(XmlTreeNode parent, bool fold)
    {
      foreach (var child in parent.ChildrenOrEmpty)
      {
        if (GetNodeOrder(child) != 0)
          child.IsCollapsed = fold;
        SetFolded(child, fold);
      }
    }

    /// <summary>
    /// The depth of node in the document tree: 0 for the root.
    /// </summary>
    private int GetNodeLevel(XmlTreeNode node)
    {
      var level = 0;
      // Counts the ancestors, e.g. a grandchild of the root gives 2.
      for (var parent = node.Parent; parent != null; parent = parent.Parent)
        level++;
      return level;
    }

    /// <summary>
    /// Refits every column to the content around the visible rows, re-applies the selection when
    /// widths are synced, and can scroll the selection start into view.
    /// </summary>
    private void RefreshAllColumns(bool scrollToCurrent)
    {
      var columnCount = Grid.ColumnCount;
      for (var column = 0; column < columnCount; column++)
      {
        FitColumnToContent(column);
      }

      if (Scheme.SyncColumnWidths)
      {
        RefreshSelection();
      }

      if (scrollToCurrent)
      {
        AutoSizeCurrentColumn();
      }
    }

    /// <summary>
    /// Works like RefreshAllColumns, but scales each column by factor within bounds set by its
    /// content instead of fitting it.
    /// </summary>
    private void ScaleAllColumns(bool scrollToCurrent, double factor)
    {
      var columnCount = Grid.ColumnCount;
      for (var column = 0; column < columnCount; column++)
      {
        ScaleColumn(column, factor);
      }

      if (Scheme.SyncColumnWidths)
      {
        RefreshSelection();
      }

      if (scrollToCurrent)
      {
        AutoSizeCurrentColumn();
      }
    }

    /// <summary>
    /// Scrolls to the cell at the selection start. An editable cell scrolls to the column just
    /// right of it with no span; any other cell scrolls to the node's full row and column span.
    /// </summary>
    private void AutoSizeCurrentColumn()
    {
      var node = selection.GetNode(selection.StartRow,
        selection.StartColumn);
      if (node != null)
      {
        if (CanEditCurrent())
        {
          ScrollToCell(selection.StartRow, selection.StartColumn + 1, 0, 0);
        }
        else
        {
          ScrollToCell(node.Row, node.Column, 
            node.RowSpan, node.ColumnSpan);
        }
      }
    }

    #region Column width approximation

    /// <summary>
    /// Widens column so the cell at row fits, capped at 80% of the grid's client width. It never
    /// narrows a column.
    /// </summary>
    private void AutoSizeColumn(int row, int column)
    {
      var maxWidth = (int)(0.8  * Grid.ClientSize.Width);
      var width = MeasureCellWidth(row, column, maxWidth);

      if (width > maxWidth)
        width = maxWidth;

      if (width > Grid.Columns[column].Width)
        UiHelper.SetColumnWidth(Grid, column, width, Scheme.SyncColumnWidths);
    }

    /// <summary>
    /// Returns how many pixels column needs so the node's text fits across the columns the node
    /// spans plus this one. Returns -1 when the cell's node does not end just before column.
    /// Example: a 120 px text plus 2 px, on a node spanning columns of 50 and 40 px, gives 32. A
    /// negative result means the text already fits.
    /// </summary>
    private int MeasureCellWidth(int row, int column, 
      int maxWidth)
    {
      const TextFormatFlags flags = TextFormatFlags.NoPrefix;

      var node = selection.GetNode(row, column);
      if (node != null && node.Column + node.ColumnSpan == column)
      {
        // A line already at least maxWidth wide is not measured; callers cap the result at
        // maxWidth anyway.
        if (node.MaxLineWidth >= maxWidth)
          return maxWidth;

        var font = node.ResolveFont(Scheme);
        var text = node.FormattedText;
        // A folded multi-line text shows only its first line, so only the part up to the first CR
        // or LF is measured.
        if (Scheme.EditTextNodes && node.IsCollapsed && node.IsMultilineText)
        {
          var lineEnd = text.IndexOfAny(new char[] { '\r', '\n' });
          if (lineEnd >= 0)
            text = text.Substring(0, lineEnd);
        }

        if (node.IsAttribute)
          text = "@ " + text;

        if (node.IsInGroup)
          text += " [" + node.Group.Count + "]";

        // When the border point's X is positive, the cell shows that number in the index font
        // instead of its text, so the number is what gets measured.
        var p = ComputeBorderPoint(node, row, column);
        var number = p.X;
        if (number > 0)
        {
          font = Scheme.IndexFont;
          text = number.ToString();
        }

        text = UiHelper.ExpandTabs(text, Options.TabWidth);
        var size = TextRenderer.MeasureText(text, font, new Size(0, 0),
          flags);

        size.Width += 2;

        // Foldable nodes draw an expander on their first row only. That row gets the expander
        // width, padding on both sides and 4 more pixels.
        if (!node.IsTextNode && !node.IsSpecialNode || 
          Scheme.EditTextNodes && node.IsMultilineText)
        {
          if (node.Row == row)
            size.Width += 2 * Scheme.ExpanderPadding + 
              Scheme.ExpanderWidth + 4;
        }
        // In JSON mode, a literal name on a text node that is not a node value gets 5 extra
        // pixels.
        if (IsJsonMode)
        {
          if (node.IsTextNode &&
            !node.IsNodeValue &&
            FragmentParser.IsJsonLiteral(node.Name))
          {
            size.Width += 5;
          }
        }

        var firstColumn = node.Column;
        var lastColumn = firstColumn + node.ColumnSpan - 1;
        // The widths of all spanned columns are subtracted, leaving the overflow that column
        // itself must hold.
        for (var spanned = firstColumn; spanned <= lastColumn; spanned++)
        {
          size.Width -= Grid.Columns[spanned].Width;
        }

        return size.Width;
      }
      
      return -1;
    }

    /// <summary>
    /// Sets column to the widest need among the rows within about four screens above and below the
    /// top row. The result is clamped between MinColumnWidth and 80% of the client width. Example:
    /// a visible height of 400 with 20 px rows gives 21 rows, so at top row 100 it measures rows 15
    /// through 185, bounded by RowCount.
    /// </summary>
    private void FitColumnToContent(int column)
    {
      var targetColumn = column;

      var topRow = RowOffset;
      var rowHeight = Grid.RowTemplate.Height;
      var visibleHeight = GetVisibleHeight(Grid);

      // At least 16 rows count as one screen, so short grids still sample a wide band of rows.
      var visibleRows = Math.Max(16, visibleHeight / rowHeight + 1);
      var firstRow = Math.Max(0, topRow - 4 * visibleRows - 1);
      var lastRow = Math.Min(selection.RowCount, 
        topRow + 4 * visibleRows + 1);

      
      var maxWidth = (int)(0.8 * Grid.ClientSize.Width);
      var width = -1;
      for (var row = firstRow; row <= lastRow; row++)
      {
        var cellWidth = MeasureCellWidth(row, targetColumn, maxWidth);
        if (width < cellWidth)
          width = cellWidth;
      }
      
      if (width > maxWidth)
        width = maxWidth;

      // A width of -1 means no row in range had a measurable cell for this column.
      if (width < 0)
        width = Scheme.MinColumnWidth;
      else if (width < Scheme.MinColumnWidth)
        width = Scheme.MinColumnWidth;

      UiHelper.SetColumnWidth(Grid, targetColumn, width, Scheme.SyncColumnWidths);
    }
    #endregion

    /// <summary>
    /// Scales column by factor, but only as far as the content of the visible rows asks. Growing
    /// moves between the current width and width × factor; shrinking moves between width × factor
    /// and the current width. Example: 100 px at factor 1.5 ends between 100 and 150. Cells of 80
    /// and 120 give 120, and any cell of 150 or more gives 150.
    /// </summary>
    private void ScaleColumn(int column, double factor)
    {
      var targetColumn = column;

      var topRow = RowOffset;
      var rowHeight = Grid.RowTemplate.Height;
      var visibleHeight = GetVisibleHeight(Grid);

      var visibleRows = Math.Max(16, visibleHeight / rowHeight + 1);
      // Samples only one screen starting just above the top row, a narrower band than
      // FitColumnToContent uses.
      var firstRow = Math.Max(0, topRow - 1);
      var lastRow = Math.Min(selection.RowCount,
        topRow + visibleRows + 1);

      var maxWidth = (int)(0.8 * Grid.ClientSize.Width);

      int width, row, lowerWidth, upperWidth;

      var growing = (factor >= 1);
      if (growing)
      {
        lowerWidth = Grid.Columns[targetColumn].Width;
        upperWidth = (int)(lowerWidth * factor);
      }
      else
      {
        upperWidth = Grid.Columns[targetColumn].Width;
        lowerWidth = (int)(upperWidth * factor);
      }

      // Width starts at the lower bound and rises to the widest cell. The first cell reaching the
      // upper bound ends the scan at that bound. Example: shrinking 100 px at 0.5 with cells of 30
      // and 70 gives 70.
      width = lowerWidth;
      for (row = firstRow; row <= lastRow; row++)
      {
        var cellWidth = MeasureCellWidth(row, targetColumn, maxWidth);

        if (cellWidth >= upperWidth)
        {
          width = upperWidth;
          break;
        }

        if (width < cellWidth)
          width = cellWidth;
      }

      if (width > maxWidth)
        width = maxWidth;

      if (width < Scheme.MinColumnWidth)
        width = Scheme.MinColumnWidth;

      UiHelper.SetColumnWidth(Grid, targetColumn, width, Scheme.SyncColumnWidths);
    }

    /// <summary>
    /// Handles a press on a grid cell. The press modes (corner drag, column edge, checkbox, group
    /// line, group body, group column) come from hover flags, and handled records whether any of
    /// them acted. An unhandled press falls through to plain cell selection.
    /// </summary>
    private void HandleCellMouseDown(DataGridViewCellMouseEventArgs args)
    {
      // The grid shows a window of the document starting at RowOffset, so grid row indexes are
      // shifted to document rows. Header presses and rows past the document end are ignored.
      var row = args.RowIndex + RowOffset;
      var col = args.ColumnIndex;
      var handled = false; // user handled this mouse double click
      if (args.RowIndex < 0 || row >= selection.RowCount)
        return;

      // A left press on the hovered corner starts drag and drop, and nothing else runs for this
      // press.
      if (args.Button == MouseButtons.Left && Drag.IsCornerHover &&
        Scheme.AllowDragDrop)
      {
        Drag.IsCornerHover = false;
        Drag.IsDragging = true;
        Grid.AllowDrop = true;
        Drag.Begin(this);

        Grid.DoDragDrop("", DragDropEffects.All);

        return;
      }

      if (isColumnResizeHit)
      {
        if (args.Button == MouseButtons.Left && args.Clicks >= 2)
        {
          var column = col;
          // A press within the first pixel of a cell lands on its left border, which belongs to
          // the previous column.
          if (args.Location.X <= 1)
            --column;

          FitColumnToContent(column);
          Grid.CurrentCell = null;
          isEditPending = true;

          handled = true;
        }
        else
        {

          // A single press starts a manual resize: the column, clamped to 0, is kept in
          // pendingRowHold together with the cursor X and the starting width.
          pendingRowHold = args.ColumnIndex;
          if (args.Location.X <= 1)
            pendingRowHold--;

          if (pendingRowHold < 0)
            pendingRowHold = 0;

          resizeStartX = Grid.PointToClient(Cursor.Position).X;
          resizeStartWidth = Grid.Columns[pendingRowHold].Width;

          Grid.CurrentCell = null;
          handled = true; // user handled this mouse double click
        }
      }
      else
        pendingRowHold = -1;

      if (isCheckBoxHit && Scheme.AllowCheckBoxes)
      {
        var oldCursor = UiHelper.SwapCursor(Cursors.WaitCursor);
        var checkNode = selection.GetNode(row, col);
        // The order is taken before the toggle, so the recorded action carries the negated state
        // the node had before the click, along with the node.
        var order = GetNodeOrder(checkNode);

        Context.Dispatcher.RecordAction(this, EditCommand.AddCallLine,
          new object[] { -order, checkNode });

        var isChecked = ToggleNodeChecked(checkNode, -1);
        NavigateToCell(row, col, isChecked);

        ResetState();
        hoverChanged = true;
        ResetScrollPending = true;
        
        handled = true;

        UiHelper.SwapCursor(oldCursor);
      }

      if (Scheme.AllowMouseSelection)
      {
        if (isCellExpanding)
        {
          var headerNode = selection.GetNode(row, col);
          if (headerNode.IsInGroup)
          {
            // Group members start two rows below the group header, so lineIndex is the clicked
            // line within the group's layout. Its bounds give the item's first row and height, and
            // the item is selected across all layout columns. Shift on the active group extends
            // the selection instead of replacing it.
            var lineIndex = row -
              headerNode.Group.Header.Row - 2;

            var layout = headerNode.LayoutSource;
            var lineBounds = layout.GetBounds(lineIndex, -1, -1, -1);

            var top = lineBounds.Top;
            var height = lineBounds.Height;

            var startRow = headerNode.Group.Header.Row + 2 + top;

            selection.SelectRange(Control.ModifierKeys == Keys.Shift &&
              selection.ActiveGroup == headerNode.Group, true, startRow, 
              col, height - 1, layout.ColumnCount);

            selection.SetCursor(startRow, col, height - 1,
              layout.ColumnCount - 1);

            selection.ActiveGroup = headerNode.Group;

            RefreshCell();
            anchorRow = col;

            hoverChanged = true;

            // The layout line is mapped to its member index so the item can be revealed and, with
            // the bottom panel open, its first error selected.
            var itemIndex = layout.IndexOfLine(lineIndex);
            var item = headerNode.Group.Members[itemIndex];

            RevealNode(item, true);

            UpdateButtonStates();

            if (IsBottomPanelOpen)
            {
              var errorIndexes = Model.GetErrorIndexes(item);
              hostControl.ItemsTertiary.SelectFirstOf(errorIndexes);
            }

            Cursor.Current = Scheme.GroupSelectCursor;
            handled = true;
          }
        }

        if (isNodeMoving)
        {
          var groupNode = selection.GetNode(row, col);
          if (groupNode.IsInGroup)
          {
            var layout = groupNode.LayoutSource;
            selection.ActiveGroup = groupNode.Group;

            // Selects the whole group body: from two rows below the header, over RowSpan - 2 rows
            // and every layout column.
            ApplyCellBounds(groupNode.Group.Header.Row + 2,
              col, layout.RowSpan - 2, layout.ColumnCount,
              true, false, false, false);

            hoverChanged = true;

            handled = true;
          }
        }

        if (isCollapsing)
        {
          var firstNode = selection.GetNode(row, col);
          if (firstNode.IsFirstChildOfGroup)
          {
            var layout = firstNode.Group.Header.LayoutSource;

            // With Shift on the active group, a selection that reaches past the clicked column on
            // both sides is cut back to end at it; otherwise it grows to cover it. Example: start
            // 2, end 9 and a node at 4 spanning 2 give nodeEnd 6, so the range starts at 2 with
            // width 4.
            if (Control.ModifierKeys == Keys.Shift &&
              selection.ActiveGroup == firstNode.Group)
            {
              var startColumn = selection.StartColumn;
              var endColumn = selection.EndColumn;
              var nodeStart = firstNode.Column;
              var nodeEnd = nodeStart + firstNode.ColumnSpan;

              if (startColumn < nodeStart && nodeEnd < endColumn)
              {
                endColumn = nodeEnd;
                selection.ClearSelection(true);
              }
              else
              {
                startColumn = Math.Min(startColumn, nodeStart);
                endColumn = Math.Max(endColumn, nodeEnd);
              }

              selection.SelectRange(firstNode.Row, startColumn,
                layout.RowSpan - 1, endColumn - startColumn);
            }
            else
            {
              selection.ClearSelection(true);
              selection.SelectRange(firstNode.Row, firstNode.Column,
                layout.RowSpan - 1, firstNode.ColumnSpan);
            }

            selection.ActiveGroup = firstNode.Group;
            selection.CurrentNode = firstNode;

            RefreshCell();

            expanderRow = row;
            hoverChanged = true;

            Cursor.Current = Scheme.ColumnSelectCursor;
            handled = true;
          }
        }

        // When no mode acted, a plain press selects the cell's node, and Shift extends the
        // selection to it instead. Range selection stays on until mouse up.
        if (!handled)
        {
          IsRangeSelecting = true;

          if (row >= 0 && col >= 0)
          {
            var clickedNode = selection.GetNode(row, col);
            if (clickedNode != null)
            {
              if (Control.ModifierKeys == Keys.Shift)
              {
                selection.ExtendTo(clickedNode, true);
                RefreshCell();
                hoverChanged = true;
              }
              else
                ApplyCell(clickedNode, true, true, false, false);
            }

            Grid.CurrentCell = null;

            handled = true;
          }      
        }

        // The grid's own current cell is dropped after every handled click, or the grid's own
        // Ctrl+Down moves it to the empty rows below the document and shows only those.
        if (handled)
          Grid.CurrentCell = null;

        // A second current cell other than the pressed one is dropped and the cell redrawn.
        if (handled && CurrentCell2 != null)
        {
          if (CurrentCell2.Row != row ||
            CurrentCell2.Column != col)
          {
            CurrentCell2 = null;
            RefreshCell();
          }
        }

        RefreshView(true);
      }
    }

    /// <summary>
    /// Routes mouse presses. A single right click shows the context menu at the cursor, selecting
    /// the cell first when needed; a left click goes to HandleCellMouseDown.
    /// </summary>
    private void HandleCellContextClick(object sender,
      DataGridViewCellMouseEventArgs args)
    {
      // Only body rows are shifted by RowOffset; header rows keep their negative index.
      var row = args.RowIndex < 0 ? args.RowIndex : args.RowIndex + RowOffset;
      var col = args.ColumnIndex;

      // The compare view's active tabs become the tab host's grandparent when that is a
      // TabContainer, and null otherwise.
      var tabParent = TabHost.Parent;
      if (tabParent != null)
      {
        compareView.ActiveTabs = tabParent.Parent as TabContainer;
      }

      OnCellMouseMove(args);

      if (args.Button == MouseButtons.Right && args.Clicks <= 1 &&
        Scheme.EnableContextMenu)
      {
        var node = selection.GetNode(row,
          col);
        if (node != null)
        {
          // A click on an unselected cell is handled as a press first. So is a click on a selected
          // first group member when the selection is one row no wider than that member.
          if (!selection.IsCellSelected(row, col))
          {
            HandleCellMouseDown(args);
          }
          else if (node.IsFirstChildOfGroup && 
            selection.StartRow == selection.EndRow && 
            selection.EndColumn - selection.StartColumn <=
            node.ColumnSpan)
            {
            HandleCellMouseDown(args);
          }
        }

        if (!Grid.Focused)
          FocusEditor();

        // node is null when the click hits no node, and the menu is still prepared and shown.
        Context.tabNotifierExtra.PrepareContextMenu(this, node);
        Grid.Cursor = System.Windows.Forms.Cursors.Default;
        Context.tabNotifierExtra.ShowContextMenu(System.Windows.Forms.Cursor.Position);

        return;
      }

      if (args.Button == MouseButtons.Left)
      {
        HandleCellMouseDown(args);
      }
    }

    /// <summary>
    /// Ends any column resize, re-applying the selection when widths are synced, and clears the
    /// anchor, expander and range-selection state. A pending resize becomes complete here, for the
    /// next mouse move to act on.
    /// </summary>
    private void HandleGridMouseUp(object sender, MouseEventArgs args)
    {
      if (pendingRowHold >= 0)
      {
        if (Scheme.SyncColumnWidths)
        {
          RefreshSelection();
        }
      }
      pendingRowHold = -1;
      anchorRow = -1;
      expanderRow = -1;
      IsRangeSelecting = false;

      if (Drag.IsDragging)
      {
        ResetDragState();
      }

      if (isResizePending)
      {
        isResizePending = false;
        isResizeComplete = true;
      }

      if (isCheckBoxHit && Scheme.AllowCheckBoxes)
      {
        RefreshCell();
      }
    }

    private void HandleGridMouseMove(object sender, MouseEventArgs args)
    {
      if (args.X >= 0 && args.X < Grid.Width &&
        args.Y >= 0 && args.Y <= Grid.Height)
      {
        // After a completed resize, a native scroll of the grid is folded into RowOffset. The grid
        // goes back to row 0 and RowOffset grows by the old first row, e.g. 100 and 3 give 103.
        // Drawing is suspended meanwhile, and isScrollSyncing is true only while the scroll bar
        // value is assigned.
        if (isResizeComplete)
          if (Grid.FirstDisplayedScrollingRowIndex > 0)
          {
            isResizeComplete = false;
            UiHelper.SuspendDrawing(Grid);
            var oldFirstRow = Grid.FirstDisplayedScrollingRowIndex;
            Grid.FirstDisplayedScrollingRowIndex = 0;
            isScrollSyncing = true;
            RowOffset += oldFirstRow - 0;

            rowScrollBar.Value = RowOffset;
            isScrollSyncing = false;

            UiHelper.ResumeDrawing(Grid);
            Grid.Refresh();
          }
      }

      // Past the right edge of the last displayed column, the cursor is reset to the default.
      var lastColumn = Grid.Columns.GetLastColumn(
        DataGridViewElementStates.Displayed, DataGridViewElementStates.None);
      if (lastColumn != null && Grid.RowCount > 0)
      {
        var columnBounds = Grid.GetColumnDisplayRectangle(
          lastColumn.DisplayIndex, true);
        if (args.X > columnBounds.X + columnBounds.Width)
        {
          Grid.Cursor = Cursors.Default;
        }
      }

      // While resizing, the width follows the cursor from where the press happened, e.g. a start
      // of 80 px and a drag of -30 gives 50.
      if (pendingRowHold >= 0) // column width resizing
      {
        var delta = args.X - resizeStartX;
        UiHelper.SetColumnWidth(Grid, pendingRowHold, 
          resizeStartWidth + delta, Scheme.SyncColumnWidths);
      }
    }

    /// <summary>
    /// Turns each line of text into a new member of group, inserted after member afterIndex (-1
    /// inserts before the first). Each row's cells are built from the reference row's column
    /// templates. Returns the number of rows the parent accepted. A null group, or an afterIndex
    /// outside -1 to Count - 1, inserts nothing and returns 0.
    /// </summary>
    private int InsertParsedRows(NodeGroup group, int afterIndex, string text)
    {
      var templates = new List<XmlTreeNode>();
      XmlTreeNode newRow = null;
      var inserted = 0;
      var lineCount = 0;

      if (group != null && afterIndex >= -1 && afterIndex < group.Count)
      {
        var startIndex = afterIndex;
        XmlTreeNode reference;
        int childIndex;
        // childIndex is the position in the parent after which rows go: the reference's own index,
        // or one less than the first member's index.
        if (afterIndex >= 0)
        {
          reference = group.Members[afterIndex];
          childIndex = reference.IndexInParent;
        }
        else
        {
          reference = group.Members[0];
          childIndex = reference.IndexInParent - 1;
        }

        // Splitting on Environment.NewLine leaves an empty last piece when the text ends with a
        // newline, e.g. "a\r\nb\r\n" on Windows gives three pieces. That empty last piece is
        // skipped, so two rows are made.
        var lines = text.Split(new string[] { Environment.NewLine }, StringSplitOptions.None);
        var parent = reference.Parent;
        if (lines.Length > 0 && parent.Children == null)
        {
          parent.Children = new List<XmlTreeNode>();
        }

        var siblings = parent.Children;
        var rows = group.Members;
        var columnCount = group.ColumnCount;
        // One template per column comes from the reference row and shapes the cells of every new
        // row.
        for (var column = 0; column < columnCount; column++)
        {
          templates.Add(reference.FindChildByValue(column));
        }

        foreach (var line in lines)
        {
          if (line.Length == 0 && lineCount + 1 == lines.Length)
            continue;

          lineCount++;
          inserted++;

          // Each new row copies name, type, group id and source index from the reference, and is
          // put into the parent's child list before the XML insert is tried.
          newRow = new XmlTreeNode();
          newRow.Group = group;
          newRow.OwnSourceIndex = reference.SourceIndex;
          newRow.GroupId = reference.GroupId;
          newRow.Parent = parent;
          newRow.GroupId = reference.GroupId;
          newRow.Name = reference.Name;
          newRow.NodeType = reference.NodeType;
          newRow.IndexInParent = childIndex + 1;
          newRow.GroupIndex = afterIndex + 1;
          siblings.Insert(childIndex + 1, newRow);

          var accepted = newRow.Parent.InsertChildXmlNode(newRow, IsJsonMode);
          newRow.IsModified = true;
          // A row the parent refuses is taken out of siblings again, and it is not added to
          // group.Rows or counted. childIndex and afterIndex also stay unchanged, so the next line
          // is inserted at the same position.
          if (!accepted)
          {
            siblings.RemoveAt(childIndex + 1);
            inserted--;
            continue;
          }

          rows.Insert(afterIndex + 1, newRow);

          string[] values;
          // Values are split on the configured separator when separator paste is on and the
          // separator is non-empty, otherwise on tabs. Missing values become empty strings, and
          // values beyond the column count are ignored.
          if (Options.UseSeparatorPaste && Options.SeparatorPasteText.Length > 0)
            values = line.Split(new string[] { Options.SeparatorPasteText }, StringSplitOptions.None);
          else
            values = line.Split(new char[] { '\t' }, StringSplitOptions.None);

          var valueIndex = 0;
          for (var column = 0; column < columnCount; column++)
          {
            var template = templates[column];
            string value;
            if (valueIndex < values.Length)
              value = UiHelper.DecodeCellText(values[valueIndex], Options.UseSeparatorCopy);
            else
              value = "";

            // A text template gives a text cell holding the value; any other template gives an
            // element or attribute cell named like the template, outside any group.
            if (template.IsTextNode)
            {
              var textNode = new XmlTreeNode(template, newRow, valueIndex, value);
              textNode.SetMarkedState(Scheme.RemoveEmptyElements);
            }
            else
            {
              var cell = new XmlTreeNode(template, newRow, valueIndex, template.Name);
              cell.GroupId = -1;
              cell.GroupIndex = -1;
              if (!cell.IsAttribute)
              {
                // The element goes into the XML unless it is named "<Text>" or RemoveEmptyElements
                // is set.
                if (cell.Name != "<Text>" && !Scheme.RemoveEmptyElements)
                {
                  cell.Parent.InsertChildXmlNode(cell, IsJsonMode);
                }

                if (template.ChildCount > 0)
                {
                  var textNode = new XmlTreeNode(null, cell, 0, value);
                  textNode.IsTextNode = true;
                  var firstChild = template.Children[0];
                  // The text child takes the value, and its inner value comes from the template's
                  // first child, or from that child's own first child when it is a text marker.
                  if (firstChild.IsTextMarker)
                  {
                    if (firstChild.ChildCount > 0)
                      textNode.InnerValue = firstChild.Children[0].InnerValue;
                  }
                  else
                  {
                    textNode.InnerValue = template.Children[0].InnerValue;
                  }
                  textNode.SetMarkedState(Scheme.RemoveEmptyElements);
                }
              }
              else if (template.ChildCount > 0)
              {
                // An attribute cell gets one text child, built from the template's first child and
                // holding the value.
                var textNode = new XmlTreeNode(template.Children[0], cell, 0, value);
                textNode.IsTextNode = true;
                textNode.SetMarkedState(Scheme.RemoveEmptyElements);
              }
            }

            valueIndex++;
          }

          // Both indexes advance only for accepted rows, so the next row lands right after this
          // one.
          childIndex++;
          afterIndex++;
        }

        // Renumbers everything after the inserted block. childIndex becomes the first inserted
        // row's parent index; later siblings shift IndexInParent and later members shift
        // GroupIndex by the count. Example: afterIndex 2 with three rows puts them at members 3 to
        // 5, and members from 6 on gain 3.
        if (inserted > 0)
        {
          var owner = newRow.Parent;
          var childTotal = owner.ChildCount;
          childIndex = group.Members[startIndex + 1].IndexInParent;
          for (var index = childIndex + inserted; index < childTotal; index++)
          {
            owner.Children[index].IndexInParent += inserted;
          }

          var rowTotal = group.Members.Count;
          for (var index = startIndex + inserted + 1; index < rowTotal; index++)
          {
            group.Members[index].GroupIndex += inserted;
          }
        }
      }

      return inserted;
    }
    #endregion
  }
}

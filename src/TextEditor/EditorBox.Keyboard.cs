/*
 * Turns key presses into caret movement, scrolling, editing and application commands for this
 * editor control, and converts between caret position, pixels and tab-expanded columns. The
 * viewport is shared state: AnchorIndex is the first buffer line shown, CurrentLineIndex is the
 * caret's row relative to it, so AnchorIndex + CurrentLineIndex is the caret's buffer line, and
 * RowHeight is the number of visible rows. ProcessKeyCommand, reached through HandleKeyDown, tests
 * the key against a series of independent blocks. The navigation blocks share one order: sync
 * scroll, invalidate, ApplyMarkedRange, move, RefreshRange, then Refresh or Invalidate.
 * TransferSelectionToPane copies a diff hunk between the two paired editors, and the remaining
 * helpers move the caret or read the selection.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Drawing;
using System.Windows.Forms;
using System.IO;

namespace TextEditor
{
  public partial class EditorBox : System.Windows.Forms.RichTextBox
  {
    #region Public Methods
    /// <summary>
    /// Copies the lines of the diff hunk under the caret from one paired editor into the other,
    /// replacing that side's lines. The hunk's X/Y are always this editor's start/end lines and
    /// Width/Height the other editor's. Without reverse, text flows out of this editor when it is
    /// Engine.VisibleEditor and into it otherwise; reverse flips the direction. Nothing happens
    /// during an engine refresh or when DiffColors forbids transfers.
    /// </summary>
    public void TransferSelectionToPane(bool reverse)
    {
      if ((Engine.Refreshing) || (!DiffColors.AllowTransfer))
      {
        return;
      }
      int lineNumber = AnchorIndex + CurrentLineIndex;
      System.Drawing.Rectangle hunk = Engine.GetHunkRectangle(this, lineNumber + 1);
      // Work only proceeds when all four hunk values are non-negative; any negative value skips
      // the transfer.
      if ((hunk.X >= 0) && (hunk.Y >= 0) && (hunk.Width >= 0) && (hunk.Height >= 0))
      {
        EditorBox source;
        EditorBox target;
        int sourceStart, sourceEnd, targetStart, targetEnd;
        int lineAdjust = 0;
        bool fromThis = (this == Engine.VisibleEditor) ^ reverse;
        if (fromThis)
        {
          source = this;
          target = Engine.GetOtherEditor(source);
          sourceStart = hunk.X; sourceEnd = hunk.Y; targetStart = hunk.Width; targetEnd = hunk.Height;
        }
        else
        {
          source = Engine.GetOtherEditor(this);
          target = this;
          sourceStart = hunk.Width; sourceEnd = hunk.Height; targetStart = hunk.X; targetEnd = hunk.Y;
        }
        // Clamps the target's caret row into 0..RowHeight-1 before CaptureLocation records it.
        if (target.CurrentLineIndex < 0)
        {
          target.CurrentLineIndex = 0;
        }
        if (target.CurrentLineIndex >= target.RowHeight)
        {
          target.CurrentLineIndex = target.RowHeight - 1;
        }
        System.Windows.Forms.Cursor previousCursor = XmlEditor.UiHelper.SetCursor(System.Windows.Forms.Cursors.WaitCursor);
        target.CaptureLocation();
        using (System.IO.MemoryStream stream = new System.IO.MemoryStream())
        {
          sourceStart--;
          targetStart--;
          if (sourceEnd > 0)
          {
            source.WriteRangeToStream(stream, sourceStart, 0, sourceEnd, 0);
          }
          if (targetEnd > 0)
          {
            // When targetEnd equals target.ByteLength, the range reaches the target's last line,
            // so no (targetEnd, 0) position exists. Deletion then starts at the end of the
            // preceding line, taking its line break, and runs to the end of line targetEnd-1.
            if (targetEnd == target.ByteLength)
            {
              // For a pure deletion with nothing to insert, the caret is later placed one line
              // higher, because the deleted block's lines are gone.
              if (sourceEnd <= 0)
              {
                lineAdjust = 1;
              }
              int deleteLine = targetStart - 1;
              int deleteColumn = 0;
              if (deleteLine < 0)
              {
                deleteLine = 0;
              }
              else
              {
                deleteColumn = (int)target.Buffer.GetLineLength(deleteLine, false);
              }
              target.Buffer.DeleteRange(deleteLine, deleteColumn, targetEnd - 1, (int)target.Buffer.GetLineLength(targetEnd - 1, true), true, false, true);
            }
            else
            {
              target.Buffer.DeleteRange(targetStart, 0, targetEnd, 0, true, false, true);
            }
          }
          if (sourceEnd > 0)
          {
            // Inserting at targetStart == target.ByteLength means appending after the last line,
            // so a line break is first added to the end of line targetStart-1 and the copied text
            // starts on a fresh line.
            if (targetStart == target.ByteLength)
            {
              target.Buffer.Insert(targetStart - 1, (int)target.Buffer.GetLineLength(targetStart - 1, true), System.Environment.NewLine);
            }
            byte[] data = stream.ToArray();
            string text = source.FileEncoding.GetString(data);
            // The string is always decoded with the source encoding. The raw bytes are passed
            // through unchanged when the encoding names match, and otherwise re-encoded with
            // Encoding.Convert into the target's encoding.
            if (source.FileEncoding.EncodingName == target.FileEncoding.EncodingName)
            {
              target.Buffer.InsertText((long)targetStart, 0, ref text, data, true);
            }
            else
            {
              target.Buffer.InsertText((long)targetStart, 0, ref text, System.Text.Encoding.Convert(source.FileEncoding, target.FileEncoding, data), true);
            }
          }
        }
        // The caret, scroll and redraw updates run between BeginUpdate and EndUpdate, then
        // validation is started and the cursor saved before the edit is restored.
        XmlEditor.UiHelper.BeginUpdate(target);
        target.SelectPosition(targetStart - lineAdjust, 0, false);
        target.SetCaretSelection(targetStart - lineAdjust, 0, 0);
        target.UpdateScrollPosition();
        target.RedrawEditor();
        target.Renderer.EndUpdate();
        target.ValidateDocumentAsync();
        XmlEditor.UiHelper.EndUpdate(target);
        XmlEditor.UiHelper.SetCursor(previousCursor);
      }
    }
    #endregion

    #region Private Events
    /// <summary>
    /// Discards ProcessKeyCommand's result; callers that need to know whether the key was consumed
    /// call ProcessKeyCommand directly.
    /// </summary>
    internal void HandleKeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
    {
      ProcessKeyCommand(sender, e);
    }

    /// <summary>
    /// The key blocks are not chained with else, so every block below is still tested after one
    /// sets e.Handled. Only Shift+Tab and the Alt arrow shortcuts return early. The return value is
    /// whatever e.Handled holds at the end.
    /// </summary>
    internal bool ProcessKeyCommand(object sender, System.Windows.Forms.KeyEventArgs e)
    {
      bool shift = e.Shift;
      bool alt = e.Alt;
      if (alt)
      {
        // Alt with any arrow, Home, End, PageUp or PageDown sets altNavigation; it is never
        // cleared in this method.
        if (e.KeyCode == System.Windows.Forms.Keys.Left || e.KeyCode == System.Windows.Forms.Keys.Right || e.KeyCode == System.Windows.Forms.Keys.Down || e.KeyCode == System.Windows.Forms.Keys.Up || e.KeyCode == System.Windows.Forms.Keys.Home || e.KeyCode == System.Windows.Forms.Keys.End || e.KeyCode == System.Windows.Forms.Keys.Next || e.KeyCode == System.Windows.Forms.Keys.Prior)
        {
          altNavigation = true;
        }
      }
      // Shift+Tab, when HasRedo is set, moves focus to the editor shown in the opposite tab
      // container. SuppressKeyPress keeps the base RichTextBox from also inserting a tab
      // character.
      if (HasRedo && (e.KeyCode == System.Windows.Forms.Keys.Tab))
      {
        if (shift)
        {
          e.SuppressKeyPress = true;
          e.Handled = true;
          try
          {
            XmlEditor.XmlGridEditor otherEditor = null;
            XmlEditor.SplitEditorPanel panel = Context.SplitPanel;
            XmlEditor.TabContainer leftTabs = panel.LeftTabs;
            XmlEditor.TabContainer rightTabs = panel.RightTabs;
            // Which container holds this editor is found by comparing the host control's third
            // ancestor with each container.
            if (hostControl.Parent.Parent.Parent == leftTabs)
            {
              otherEditor = leftTabs.GetEditorForPage(rightTabs.SelectedTab);
            }
            if (hostControl.Parent.Parent.Parent == rightTabs)
            {
              otherEditor = rightTabs.GetEditorForPage(leftTabs.SelectedTab);
            }
            if ((otherEditor != null) && (otherEditor.Buffer != null) && otherEditor.Buffer.CanFocus)
            {
              EditorBox otherBox = otherEditor.Buffer;
              otherBox.Focus();
              otherBox.Invalidate();
            }
          }
          catch { }
          // The key counts as handled even when the other editor cannot be focused or an exception
          // is caught.
          return e.Handled;
        }
      }
      // These Alt shortcuts need an Engine and HasRedo. Alt+Shift+Down/Up select the next or
      // previous occurrence, and Alt+Down/Up go to the next or previous marker.
      // Alt+Shift+Left/Right call TransferSelection and Alt+Left/Right call
      // TransferSelectionToPane, with Left passing true as the reverse flag.
      if (Engine != null && HasRedo)
      {
        if (e.KeyCode == System.Windows.Forms.Keys.Down || e.KeyCode == System.Windows.Forms.Keys.Up)
        {
          if (alt)
          {
            if (shift)
            {
              if (e.KeyCode == System.Windows.Forms.Keys.Down)
              {
                SelectNextOccurrence();
                UpdateToolbarState();
                this.Focus();
                this.Refresh();
              }
              if (e.KeyCode == System.Windows.Forms.Keys.Up)
              {
                SelectPreviousOccurrence();
                UpdateToolbarState();
                this.Focus();
                this.Refresh();
              }
            }
            else if (e.KeyCode == System.Windows.Forms.Keys.Down)
            {
              GoToNextMarker();
              UpdateToolbarState();
            }
            else
            {
              GoToPreviousMarker();
              UpdateToolbarState();
            }
            e.Handled = true;
            return e.Handled;
          }
        }
        if (e.KeyCode == System.Windows.Forms.Keys.Left || e.KeyCode == System.Windows.Forms.Keys.Right)
        {
          if (alt)
          {
            if (shift)
            {
              TransferSelection(e.KeyCode == System.Windows.Forms.Keys.Left);
            }
            else
            {
              TransferSelectionToPane(e.KeyCode == System.Windows.Forms.Keys.Left);
            }
            e.Handled = true;
            return e.Handled;
          }
        }
      }
      // Page Down. lastAnchor is the largest anchor that still fills the view. With 100 lines and
      // 30 rows, lastAnchor is 70: an anchor of 50 becomes 80 and is clamped to 70, and an anchor
      // already at 70 leaves the view in place and moves the caret to the bottom row 29.
      if (e.KeyCode == System.Windows.Forms.Keys.Next && !alt)
      {
        UpdateScrollPosition();
        InvalidateEditor();
        bool refreshAll = ApplyMarkedRange(shift);
        int lastAnchor = (int)Buffer.LineCount - RowHeight;
        // A document shorter than the view (lastAnchor < 0) cannot scroll, so the caret goes to
        // the last buffer line instead.
        if (lastAnchor < 0)
        {
          AnchorIndex = 0;
          CurrentLineIndex = (int)Buffer.LineCount - 1;
        }
        else if (AnchorIndex >= lastAnchor)
        {
          CurrentLineIndex = RowHeight - 1;
        }
        else
        {
          AnchorIndex += RowHeight;
          if (AnchorIndex > lastAnchor)
          {
            AnchorIndex = lastAnchor;
          }
        }
        SyncScrollAsync(true);
        RebuildLineStarts();
        // Keeps the caret's pixel x across the page move; if the new line is narrower than CaretX,
        // the column is pulled back to that line's end.
        MoveCursorToWrapRow(CaretX);
        RedrawEditor();
        RefreshRange(shift);
        UpdateLineLayout();
        // ApplyMarkedRange's result chooses between an immediate synchronous repaint and a
        // deferred invalidation.
        if (refreshAll)
        {
          this.Refresh();
        }
        else
        {
          this.Invalidate();
        }
        e.Handled = true;
      }
      // Page Up mirrors Page Down. The anchor drops by RowHeight and is clamped at 0, for example
      // from 20 with 30 rows to 0. When the anchor is already 0, the caret moves to the top row
      // instead.
      if (e.KeyCode == System.Windows.Forms.Keys.Prior && !alt)
      {
        UpdateScrollPosition();
        InvalidateEditor();
        bool refreshAll = ApplyMarkedRange(shift);
        if (AnchorIndex == 0)
        {
          CurrentLineIndex = 0;
        }
        else
        {
          AnchorIndex -= RowHeight;
          if (AnchorIndex < 0)
          {
            AnchorIndex = 0;
          }
        }
        SyncScrollAsync(true);
        RebuildLineStarts();
        MoveCursorToWrapRow(CaretX);
        RedrawEditor();
        RefreshRange(shift);
        UpdateLineLayout();
        if (refreshAll)
        {
          this.Refresh();
        }
        else
        {
          this.Invalidate();
        }
        e.Handled = true;
      }
      if (e.KeyCode == System.Windows.Forms.Keys.Down && !alt)
      {
        UpdateScrollPosition();
        InvalidateEditor();
        bool refreshAll = ApplyMarkedRange(shift);
        // Ctrl+Down scrolls the view one line and decrements the row, so the caret keeps the same
        // buffer line unless it was already on row 0. Scrolling stops once the last page is full.
        if (e.Control)
        {
          if (AnchorIndex < Buffer.LineCount - RowHeight)
          {
            AnchorIndex += 1;
            if (CurrentLineIndex > 0)
            {
              CurrentLineIndex -= 1;
            }
            RedrawEditor();
            UpdateLineLayout();
          }
        }
        else if (AnchorIndex + CurrentLineIndex + 1 < Buffer.LineCount)
        {
          // On the bottom visible row the view scrolls by one line instead of moving the row, and
          // only while the anchor is below LineCount - RowHeight.
          if (CurrentLineIndex >= RowHeight - 1)
          {
            if (AnchorIndex < Buffer.LineCount - RowHeight)
            {
              AnchorIndex += 1;
              RebuildLineStarts();
              MoveCursorToWrapRow(CaretX);
              RedrawEditor();
              UpdateLineLayout();
            }
          }
          else
          {
            CurrentLineIndex += 1;
            RebuildLineStarts();
            // MoveCursorToWrapRow returns true when it had to clamp the column, which needs a full
            // redraw; otherwise only the line layout is refreshed.
            if (MoveCursorToWrapRow(CaretX))
            {
              RedrawEditor();
              UpdateLineLayout();
            }
            else
            {
              UpdateLineLayout();
            }
          }
        }
        RefreshRange(shift);
        if (refreshAll)
        {
          this.Refresh();
        }
        else
        {
          this.Invalidate();
        }
        e.Handled = true;
      }
      if (e.KeyCode == System.Windows.Forms.Keys.Up && !alt)
      {
        UpdateScrollPosition();
        InvalidateEditor();
        bool refreshAll = ApplyMarkedRange(shift);
        // Ctrl+Up scrolls the view up one line and increments the row when room remains, so the
        // caret keeps its buffer line.
        if (e.Control)
        {
          if (AnchorIndex > 0)
          {
            AnchorIndex -= 1;
            if (CurrentLineIndex + 1 < RowHeight)
            {
              CurrentLineIndex += 1;
            }
            RedrawEditor();
            UpdateLineLayout();
          }
        }
        else
        {
          // On the top row, Up scrolls the view instead, and does nothing at the document's first
          // line.
          if (CurrentLineIndex == 0)
          {
            if (AnchorIndex > 0)
            {
              AnchorIndex -= 1;
              RedrawEditor();
              UpdateLineLayout();
            }
          }
          else
          {
            CurrentLineIndex -= 1;
            RebuildLineStarts();
            if (MoveCursorToWrapRow(CaretX))
            {
              RedrawEditor();
              UpdateLineLayout();
            }
            else
            {
              UpdateLineLayout();
            }
          }
        }
        RefreshRange(shift);
        if (refreshAll)
        {
          this.Refresh();
        }
        else
        {
          this.Invalidate();
        }
        e.Handled = true;
      }
      // Right arrow; a full redraw happens only when MoveRightOneCharacter reports that it changed
      // line or scrolled.
      if (e.KeyCode == System.Windows.Forms.Keys.Right && !alt)
      {
        UpdateScrollPosition();
        InvalidateEditor();
        bool refreshAll = ApplyMarkedRange(shift);
        if (MoveRightOneCharacter(true))
        {
          RedrawEditor();
        }
        RefreshRange(shift);
        UpdateLineLayout();
        if (refreshAll)
        {
          this.Refresh();
        }
        else
        {
          this.Invalidate();
        }
        e.Handled = true;
      }
      // Left arrow, with the same redraw rule through MoveLeftOneCharacter.
      if (e.KeyCode == System.Windows.Forms.Keys.Left && !alt)
      {
        UpdateScrollPosition();
        InvalidateEditor();
        bool refreshAll = ApplyMarkedRange(shift);
        if (MoveLeftOneCharacter(true))
        {
          RedrawEditor();
        }
        RefreshRange(shift);
        UpdateLineLayout();
        if (refreshAll)
        {
          this.Refresh();
        }
        else
        {
          this.Invalidate();
        }
        e.Handled = true;
      }
      // End key. With Ctrl it first jumps to the last buffer line using the same lastAnchor clamp
      // as Page Down. UpdateCaretColumn then places the caret at the end of whichever line it is
      // on.
      if (e.KeyCode == System.Windows.Forms.Keys.End || e.KeyCode == (System.Windows.Forms.Keys.LButton | System.Windows.Forms.Keys.RButton | System.Windows.Forms.Keys.Space | System.Windows.Forms.Keys.Control))
      {
        if (!alt)
        {
          UpdateScrollPosition();
          InvalidateEditor();
          bool refreshAll = ApplyMarkedRange(shift);
          if (e.Control)
          {
            int lastAnchor = (int)Buffer.LineCount - RowHeight;
            if (lastAnchor < 0)
            {
              AnchorIndex = 0;
              CurrentLineIndex = (int)Buffer.LineCount - 1;
              SyncScrollAsync(true);
            }
            else
            {
              AnchorIndex = lastAnchor;
              CurrentLineIndex = RowHeight - 1;
              SyncScrollAsync(true);
            }
            RebuildLineStarts();
          }
          UpdateCaretColumn();
          RedrawEditor();
          RefreshRange(shift);
          UpdateLineLayout();
          if (refreshAll)
          {
            this.Refresh();
          }
          else
          {
            this.Invalidate();
          }
          e.Handled = true;
        }
      }
      // Home key resets CaretLine, CharIndex and BaseLineHeight, putting the caret at column 0 of
      // the current line. Ctrl additionally jumps to the first buffer line.
      if (e.KeyCode == System.Windows.Forms.Keys.Home || e.KeyCode == (System.Windows.Forms.Keys.MButton | System.Windows.Forms.Keys.Space | System.Windows.Forms.Keys.Control))
      {
        if (!alt)
        {
          UpdateScrollPosition();
          InvalidateEditor();
          bool refreshAll = ApplyMarkedRange(shift);
          if (e.Control)
          {
            AnchorIndex = 0;
            CurrentLineIndex = 0;
          }
          CaretLine = 0;
          CharIndex = 0;
          BaseLineHeight = 0;
          RedrawEditor();
          RefreshRange(shift);
          UpdateLineLayout();
          if (refreshAll)
          {
            this.Refresh();
          }
          else
          {
            this.Invalidate();
          }
          e.Handled = true;
        }
      }
      // Enter inserts Environment.NewLine, except in embedded editors. SuppressKeyPress stops the
      // base control from inserting its own break. The edit is bracketed by CaptureLocation and
      // ReleaseLocation, and the render timer is restarted.
      if (e.KeyCode == System.Windows.Forms.Keys.Return && !alt && !IsEmbedded)
      {
        CaptureLocation();
        XmlEditor.UiHelper.BeginUpdate(this);
        InsertText(System.Environment.NewLine);
        XmlEditor.UiHelper.EndUpdate(this);
        e.SuppressKeyPress = true;
        e.Handled = true;
        ReleaseLocation();
        RestartRenderTimer();
      }
      // Delete passes the Ctrl state to DeleteAtCaret, under the same capture, release and
      // render-timer sequence as the other edits.
      if (e.KeyCode == System.Windows.Forms.Keys.Delete)
      {
        CaptureLocation();
        DeleteAtCaret(e.Control);
        e.Handled = true;
        ReleaseLocation();
        RestartRenderTimer();
      }
      if (e.KeyCode == System.Windows.Forms.Keys.Back)
      {
        CaptureLocation();
        BackspaceCharacter();
        e.Handled = true;
        ReleaseLocation();
        RestartRenderTimer();
      }
      if (e.KeyCode == System.Windows.Forms.Keys.C && e.Control)
      {
        CopyText();
        e.Handled = true;
      }
      if (e.KeyCode == System.Windows.Forms.Keys.X && e.Control)
      {
        IndentSelection();
        e.Handled = true;
      }
      if (e.KeyCode == System.Windows.Forms.Keys.V && e.Control)
      {
        InsertDateTime();
        e.Handled = true;
      }
      // Ctrl+A selects from (0,0) to the end of the last buffer line, redraws, and records the
      // action with the dispatcher.
      if (e.KeyCode == System.Windows.Forms.Keys.A && e.Control)
      {
        int lastLine = (int)Buffer.LineCount - 1;
        SetSelection(0, 0, lastLine, (int)Buffer.GetLineLength(lastLine, true));
        ClearSelectionAt(1);
        RedrawEditor();
        Context.Context.Dispatcher.RecordAction(Context, XmlEditor.EditCommand.AddSwitchLine, new object[] { "A", 1, 0, 0 });
        e.Handled = true;
      }
      if (e.KeyCode == System.Windows.Forms.Keys.Z && e.Control)
      {
        Undo();
        e.Handled = true;
      }
      if (e.KeyCode == System.Windows.Forms.Keys.Y && e.Control)
      {
        Redo();
        e.Handled = true;
      }
      // Plain F8 toggles the status panel; embedded editors ignore it.
      if (e.KeyCode == System.Windows.Forms.Keys.F8 && !e.Control && !alt && !shift && !IsEmbedded)
      {
        Context.Context.ToggleStatusPanel();
        e.Handled = true;
      }
      // Plain F5 with HasRedo moves the selected tab to the other side, then refocuses the editor
      // that was active before the move.
      if (HasRedo && !e.Control && !shift && !alt && (e.KeyCode == System.Windows.Forms.Keys.F5))
      {
        XmlEditor.SplitEditorPanel panel = Context.SplitPanel;
        XmlEditor.XmlGridEditor activeEditor = panel.GetActiveEditor();
        panel.MoveSelectedTab();
        if (activeEditor != null)
        {
          activeEditor.Buffer.Focus();
        }
        e.Handled = true;
      }
      // F5 with CanRun runs the current page if the active editor is in text view, passing the
      // Ctrl state. This block is tested independently of the one above, so both can act on one
      // key press.
      if (CanRun && !shift && !alt && (e.KeyCode == System.Windows.Forms.Keys.F5))
      {
        XmlEditor.SplitEditorPanel panel = Context.SplitPanel;
        XmlEditor.XmlGridEditor activeEditor = panel.GetActiveEditor();
        if ((activeEditor != null) && activeEditor.IsTextView)
        {
          XmlEditor.MainForm mainForm = activeEditor.Context;
          // The run is queued with BeginInvoke, so it executes later on the form's message loop.
          // The IsDisposed check covers this control being disposed before then, and TrackInvoke
          // registers the pending call with the server controller.
          System.IAsyncResult ar = mainForm.BeginInvoke((Delegate)new Action(() =>
          {
            if (!IsDisposed)
            {
              mainForm.RunCurrentPage(e.Control);
            }
          }));
          mainForm.ServerController.TrackInvoke(ar, mainForm, mainForm);
        }
        e.Handled = true;
      }
      // Plain F3 turns highlighting off and plain F4 turns it on; embedded editors ignore both
      // keys.
      if (!IsEmbedded && !e.Control && !shift && !alt && (e.KeyCode == System.Windows.Forms.Keys.F3))
      {
        Context.SetHighlight(false);
        e.Handled = true;
      }
      if (!IsEmbedded && !e.Control && !shift && !alt && (e.KeyCode == System.Windows.Forms.Keys.F4))
      {
        Context.SetHighlight(true);
        e.Handled = true;
      }
      // Shift+F6 through Shift+F10 are forwarded unchanged to the main form.
      if (!IsEmbedded && !e.Control && e.Shift && !e.Alt && (e.KeyCode == System.Windows.Forms.Keys.F6 || e.KeyCode == System.Windows.Forms.Keys.F7 || e.KeyCode == System.Windows.Forms.Keys.F8 || e.KeyCode == System.Windows.Forms.Keys.F9 || e.KeyCode == System.Windows.Forms.Keys.F10))
      {
        Context.Context.HandleFunctionKey(e.KeyCode);
        e.Handled = true;
      }
      // Ctrl+F and Ctrl+H both switch the split panel's view, and Ctrl+G opens the go-to-line
      // prompt; embedded editors ignore these keys.
      if (!IsEmbedded && e.Control && (e.KeyCode == System.Windows.Forms.Keys.F || e.KeyCode == System.Windows.Forms.Keys.H))
      {
        Context.SplitPanel.SwitchView();
        e.Handled = true;
      }
      if (!IsEmbedded && e.Control && (e.KeyCode == System.Windows.Forms.Keys.G))
      {
        Context.SplitPanel.ShowGoToLine();
        e.Handled = true;
      }
      // The context-menu key shows the tray menu at the caret, converted to screen coordinates.
      // The menu tags are bound to the split panel normally, or to this editor when it is
      // embedded.
      if (e.KeyCode == Keys.Apps)
      {
        e.Handled = true;
        XmlEditor.MainForm mainForm = Context.Context;
        if (mainForm != null)
        {
          mainForm.BindMenuTags(!IsEmbedded ? (object)Context.SplitPanel : (object)this);
          Point loc = PointToScreen(new Point(CaretX, CaretY));
          mainForm.TrayContextMenu.Show(loc);
        }
      }
      return e.Handled;
    }
    #endregion

    /// <summary>
    /// Maps a pixel point to a caret row and a tab-expanded column. The row is y / CharWidth, and
    /// points outside the LineOffsets rows are ignored. A row past the buffer's end puts the caret
    /// on the last line. A row below the visible rows scrolls one line while the last page is not
    /// yet full, and clamps the row to the bottom.
    /// </summary>
    private void SetCaretFromPoint(int x, int y)
    {
      int row = y / CharWidth;
      if (row < 0 || row >= LineOffsets.Length)
      {
        return;
      }
      // The horizontal offset is measured from that row's start offset and the left margin, where
      // a negative margin counts as zero. The result is clamped at 0.
      int offset = x - LineOffsets[row] - Math.Max(0, leftMargin);
      if (offset < 0)
      {
        offset = 0;
      }
      if (AnchorIndex + row >= Buffer.LineCount)
      {
        CurrentLineIndex = (int)Buffer.LineCount - 1 - AnchorIndex;
      }
      else
      {
        if (row >= RowHeight)
        {
          if (AnchorIndex < Buffer.LineCount - RowHeight)
          {
            AnchorIndex += 1;
          }
          row = Math.Max(0, RowHeight - 1);
        }
        CurrentLineIndex = row;
      }
      int[] positions;
      Size textSize = default(Size);
      // Tabs are expanded to spaces so the measured positions match the drawn text. The expanded
      // buffer maps measurement indexes to code points, and the original buffer maps the result
      // back to real characters for tab snapping.
      string tabSpaces = new string(' ', EffectiveTabWidth);
      string lineText = LineTexts[row];
      string expandedText = lineText.Replace("\t", tabSpaces);
      TextBuffer expandedLine = new TextBuffer(ref expandedText, null, FileEncoding);
      TextBuffer originalLine = new TextBuffer(ref lineText, null, FileEncoding);
      positions = MeasureCharacterPositions(ref expandedText, ref textSize);
      if (positions != null)
      {
        // A negative BinarySearch result is the complement of the insertion index. With positions
        // [0,8,16,24] and offset 13, ~2 gives index 2; |13-8|=5 is greater than |13-16|=3, so step
        // becomes 1 and the index becomes 3.
        int index = Array.BinarySearch<int>(positions, offset);
        if (index < 0)
        {
          index = ~index;
          // Past the last measured position, a trailing '\n' is stepped back over, so the caret
          // does not land after the line break.
          if (index >= positions.Length)
          {
            if (expandedText[index - 1] == '\n')
            {
              index--;
            }
          }
          else if (index > 0)
          {
            int step = 0;
            if (Math.Abs(offset - positions[index - 1]) > Math.Abs(offset - positions[index]))
            {
              step = 1;
            }
            // When the expanded characters at index+1 and index+2 share one code point, the step
            // instead compares positions[index] with positions[index+1].
            if (index + 2 < positions.Length && expandedLine.CharToCodePointIndex(index + 1) == expandedLine.CharToCodePointIndex(index + 2))
            {
              if (Math.Abs(offset - positions[index]) > Math.Abs(offset - positions[index + 1]))
              {
                step = 1;
              }
              else
              {
                step = 0;
              }
            }
            index += step;
          }
          else if (offset > Math.Abs(offset - positions[0]))
          {
            index++;
          }
        }
        else
        {
          if (index + 2 < positions.Length && expandedLine.CharToCodePointIndex(index + 1) == expandedLine.CharToCodePointIndex(index + 2) && Math.Abs(offset - positions[index]) <= Math.Abs(offset - positions[index + 1]))
          {
            index = index + 0;
          }
          else
          {
            index++;
          }
        }
        // If the resolved character is a tab after the first character, the column snaps to the
        // nearer edge of the tab's expanded span. With width 4 and tabStart 8, tabEnd is 11, so
        // column 10 snaps to 11 and column 9 snaps to 8.
        int column = expandedLine.CharToCodePointIndex(index),
          charIndex = originalLine.FindTabColumn(column, EffectiveTabWidth);
        if (originalLine.GetCharAt(charIndex) == '\t' && charIndex > 0)
        {
          int tabStart = originalLine.TabExpandedIndex(charIndex - 1, EffectiveTabWidth), tabEnd = tabStart + EffectiveTabWidth - 1;
          if (Math.Abs(column - tabStart) <= Math.Abs(column - tabEnd))
          {
            column = tabStart;
          }
          else
          {
            column = tabEnd;
          }
        }
        CharIndex = column;
      }
      else
      {
        // Without measurements, the caret falls back to the end of the line.
        UpdateCaretColumn();
        RebuildLineStarts();
      }
    }

    /// <summary>
    /// Moves the caret one step right and returns true when the line changed or the view scrolled,
    /// which tells the caller to redraw. Ctrl is read from Control.ModifierKeys at call time, not
    /// from the key event. At the end of a line the caret wraps to column 0 of the next line,
    /// scrolling when it is on the bottom row. On the last line it stays put and returns false.
    /// </summary>
    private bool MoveRightOneCharacter(bool allowWordJump)
    {
      bool wordJump = !((System.Windows.Forms.Control.ModifierKeys & System.Windows.Forms.Keys.Control) == 0) && allowWordJump, scrolled = false;
      long lineLength = Buffer.GetLineLength(AnchorIndex + CurrentLineIndex, false);
      if (CaretLine + CaretCharWidth >= lineLength)
      {
        if (AnchorIndex + CurrentLineIndex < Buffer.LineCount - 1)
        {
          if (CurrentLineIndex >= RowHeight - 1)
          {
            AnchorIndex += 1;
          }
          else
          {
            CurrentLineIndex += 1;
          }
          CaretLine = 0;
          CharIndex = 0;
          BaseLineHeight = 0;
          scrolled = true;
        }
      }
      else if (wordJump)
      {
        char currentChar = GetCharAtCaret(false);
        string lineText = LineTexts[CurrentLineIndex];
        TextBuffer line = new TextBuffer(ref lineText, null, FileEncoding);
        int position = line.FindTabColumn(CharIndex, EffectiveTabWidth) + 1, tokenStart, tokenEnd;
        FindTokenBounds(position, currentChar, true, out tokenStart, out tokenEnd);
        EnsureVisible(AnchorIndex + CurrentLineIndex, tokenEnd, 0, false, true);
        scrolled = true;
      }
      else
      {
        string character = GetCharAtCaret(false).ToString();
        // A tab advances CharIndex by the full EffectiveTabWidth, since CharIndex counts
        // tab-expanded columns; the tab's pixel width is then measured from the equivalent spaces.
        if (character == "\t")
        {
          character = new string(' ', EffectiveTabWidth);
          CharIndex += EffectiveTabWidth - 1;
          CharIndex += 1;
        }
        else
        {
          CharIndex += 1;
        }
        int characterWidth = GetTextWidth(ref character, null);
        // The view scrolls horizontally once the caret plus the new character's width and
        // ReservedColumns reaches ContentWidth.
        if (CaretX + characterWidth + ReservedColumns >= ContentWidth)
        {
          EnsureVisible(false, true);
          scrolled = true;
        }
      }
      return scrolled;
    }

    /// <summary>
    /// Mirrors MoveRightOneCharacter. At column 0 with CaretLine 0, the caret goes to the end of
    /// the previous line, scrolling up when it is on the top row. A Ctrl word jump lands on the
    /// start of the token before the caret, and a tab steps back by EffectiveTabWidth.
    /// </summary>
    private bool MoveLeftOneCharacter(bool allowWordJump)
    {
      bool wordJump = !((System.Windows.Forms.Control.ModifierKeys & System.Windows.Forms.Keys.Control) == 0) && allowWordJump, scrolled = false;
      if ((CaretLine == 0) && (CharIndex == 0))
      {
        if (AnchorIndex + CurrentLineIndex > 0)
        {
          if (CurrentLineIndex == 0)
          {
            AnchorIndex -= 1;
          }
          else
          {
            CurrentLineIndex -= 1;
          }
          UpdateCaretColumn();
          scrolled = true;
        }
      }
      else if (wordJump)
      {
        char currentChar = GetCharAtCaret(true);
        string lineText = LineTexts[CurrentLineIndex];
        TextBuffer line = new TextBuffer(ref lineText, null, FileEncoding);
        int position = line.FindTabColumn(CharIndex, EffectiveTabWidth) - 1, tokenStart, tokenEnd;
        FindTokenBounds(position, currentChar, true, out tokenStart, out tokenEnd);
        EnsureVisible(AnchorIndex + CurrentLineIndex, tokenStart, 0, true, false);
        scrolled = true;
      }
      else
      {
        if (GetCharAtCaret(true) == '\t')
        {
          CharIndex -= EffectiveTabWidth - 1;
          CharIndex -= 1;
        }
        else
        {
          CharIndex -= 1;
        }
        // When the step takes CharIndex to zero or below, that remainder is folded into CaretLine
        // before EnsureVisible. The view also scrolls when the caret x minus ReservedColumns falls
        // left of leftMargin.
        if (CharIndex <= 0)
        {
          CaretLine += CharIndex;
          EnsureVisible(true, false);
          scrolled = true;
        }
        else if (CaretX - ReservedColumns < leftMargin)
        {
          EnsureVisible(true, false);
          scrolled = true;
        }
      }
      return scrolled;
    }

    /// <summary>
    /// Places the caret at the end of its current buffer line, using the line length reported with
    /// the false flag, and lets EnsureVisible scroll to it.
    /// </summary>
    public void UpdateCaretColumn()
    {
      EnsureVisible(AnchorIndex + CurrentLineIndex, (int)Buffer.GetLineLength(AnchorIndex + CurrentLineIndex, false));
    }

    /// <summary>
    /// Compares the pixel width of the caret's row with targetX. That width is measured with line
    /// breaks removed and tabs expanded, plus the row's LineOffsets entry. When the row is
    /// narrower, the caret moves to the tab-expanded index of the row's end and the method returns
    /// true. Otherwise the column is left alone and it returns false.
    /// </summary>
    private bool MoveCursorToWrapRow(int targetX)
    {
      string trimmedText = LineTexts[CurrentLineIndex].Replace("\r", "").Replace("\n", "");
      int lineWidth = GetTabbedWidth(ref trimmedText, EffectiveTabWidth);
      lineWidth += LineOffsets[CurrentLineIndex];
      if (lineWidth < targetX)
      {
        string lineText = LineTexts[CurrentLineIndex];
        if (lineText.EndsWith("\n", StringComparison.Ordinal))
        {
          lineText = lineText.Remove(lineText.Length - 1, 1);
        }
        TextBuffer line = new TextBuffer(ref lineText, null, FileEncoding);
        int codePoints = line.CodePointCount;
        if (codePoints > 0)
        {
          CharIndex = line.TabExpandedIndex(codePoints, EffectiveTabWidth);
        }
        else
        {
          // A row with no code points falls back to UpdateCaretColumn.
          UpdateCaretColumn();
        }
        return true;
      }
      return false;
    }

    /// <summary>
    /// Deletes the selected range, then moves the first anchor to the deletion start and clears the
    /// selection. In non-embedded editors the DeleteSelection action is recorded before the
    /// editing-allowed and selection checks run. EnsureVisible is called before the deletion and
    /// again after it, so the caret's position is valid against the shortened buffer.
    /// </summary>
    private void ReplaceSelectedText(bool undoable)
    {
      if (!IsEmbedded)
      {
        Context.Context.Dispatcher.RecordAction(Context, XmlEditor.EditCommand.DeleteSelection, new object[] { 0 });
      }
      if (!Context.Scheme.AllowEditing)
      {
        return;
      }
      if (!FirstRangeChanged)
      {
        return;
      }
      int startLine;
      int endLine;
      int startColumn;
      int endColumn;
      GetSelectionBounds(out startLine, out endLine, out startColumn, out endColumn);
      EnsureVisible(startLine, startColumn);
      Buffer.DeleteRange(startLine, startColumn, endLine, endColumn, keepSelection, undoable, true);
      EnsureVisible(startLine, startColumn);
      AnchorLines[0] = startLine;
      AnchorColumns[0] = startColumn;
      ClearSelection();
    }

    public string GetTextRange(int maxLines, int maxLength)
    {
      string text = "";
      if (!FirstRangeChanged)
      {
        return text;
      }
      int startLine, endLine, startColumn, endColumn;
      GetSelectionBounds(out startLine, out endLine, out startColumn, out endColumn);
      if ((maxLines >= 1) && (endLine - startLine > maxLines))
      {
        endLine = startLine + maxLines;
        endColumn = 0;
      }
      ReadTextRange(ref text, startLine, startColumn, endLine, endColumn);
      if ((maxLength > 0) && (text.Length > maxLength))
      {
        text = text.Substring(0, maxLength);
      }
      int lineBreak = text.IndexOfAny(new char[] { '\r', '\n' });
      if (lineBreak >= 0)
      {
        text = text.Substring(0, lineBreak);
      }
      return text;
    }

    /// <summary>
    /// Records CopySelection for non-embedded editors, then reads the selected text and places it
    /// on the clipboard together with the abort and syntax-highlighting flags. An empty selection
    /// never reaches the clipboard.
    /// </summary>
    private void CopySelection()
    {
      string selectedText = "";
      if (!IsEmbedded)
      {
        Context.Context.Dispatcher.RecordAction(Context, XmlEditor.EditCommand.CopySelection, new object[] { 0 });
      }
      if (!FirstRangeChanged)
      {
        return;
      }
      int startLine, endLine, startColumn, endColumn;
      GetSelectionBounds(out startLine, out endLine, out startColumn, out endColumn);
      ReadTextRange(ref selectedText, startLine, startColumn, endLine, endColumn);
      if (selectedText.Length > 0)
      {
        bool aborted = !IsEmbedded && Context.Context.IsAborted;
        XmlEditor.UiHelper.CopyToClipboard(selectedText, aborted, Context.Context.IsSyntaxHighlighted);
      }
      int textLength = selectedText.Length;
      selectedText = "";
      XmlEditor.UiHelper.ReleaseMemory(textLength);
    }
  }
}

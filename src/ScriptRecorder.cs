/*
 * Records editing activity as text script lines, which GetScript returns as one string before
 * wiping all recorder state. RecordAction is the entry point. It maps each EditCommand to lines,
 * and most commands first write an editor switch line and flush keys buffered for that editor.
 * Keys from table-view or stacked editors are buffered in a pool of ShortcutCommands keyed by
 * GetPoolKey, filled by HandleKeyEvent and by EndEdit. Search-frame commands are compared with the
 * last recorded ControlFrame, so only changed settings are written into pendingLines before being
 * appended. Mark and Rollback let a caller discard lines added after a remembered point.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Text;

namespace XmlEditor
{
    internal class ScriptRecorder
    {
        /// <summary>
        /// Last ControlFrame state written to the script. Null means the next tracked command
        /// writes every setting in full; Reset, and so GetScript, sets it back to null.
        /// </summary>
        private ControlFrame lastFrame;
        /// <summary>
        /// Document text of the editor named in the last switch line, compared case-insensitively
        /// in SelectEditor. An empty value makes the next selected editor produce a switch line.
        /// </summary>
        private string currentEditor;
        private bool currentIsTableView;
        /// <summary>
        /// Buffered key commands per editor, keyed by GetPoolKey. RenameEditor is the exception: it
        /// re-keys an entry under the bare new name.
        /// </summary>
        private Dictionary<string, ShortcutCommands> commandPool;
        /// <summary>
        /// Scratch buffer emptied at the start of each RecordAction call. The Write* helpers and
        /// the tracked commands fill it, and it is appended to scriptLines after the editor has
        /// been selected.
        /// </summary>
        private List<string> pendingLines;
        private List<string> scriptLines;
        /// <summary>
        /// Index into scriptLines set by Mark. -1 means no mark, and Rollback then removes nothing.
        /// </summary>
        private int markPosition;
        private bool isSuppressed;
        /// <summary>
        /// Set by AddTrackedLine so that the next EndEdit records an Enter or Escape key. Any other
        /// command clears it, so EndEdit only records when it comes straight after AddTrackedLine.
        /// </summary>
        private bool editPending;

        #region PUBLIC IMPLEMENTATION
        /// <summary>
        /// The lists and the pool are allocated before Reset runs, because Reset calls Clear on
        /// each of them.
        /// </summary>
        public ScriptRecorder()
        {
            this.commandPool = new Dictionary<string, ShortcutCommands>();
            this.scriptLines = new List<string>();
            this.pendingLines = new List<string>();
            this.markPosition = -1;
            this.isSuppressed = false;
            this.editPending = false;
            this.Reset();
        }
        /// <summary>
        /// Empties the pool and both line lists and drops the references when the object is
        /// finalized.
        /// </summary>
        ~ScriptRecorder()
        {
            commandPool.Clear();
            this.commandPool = null;
            pendingLines.Clear();
            this.pendingLines = null;
            scriptLines.Clear();
            this.scriptLines = null;
        }
        /// <summary>
        /// Forgets the script, pending lines, pool, mark, current editor and last frame. The next
        /// recording then starts with a fresh switch line and a full frame dump. editPending,
        /// isSuppressed and currentIsTableView are left unchanged.
        /// </summary>
        private void Reset()
        {
            markPosition = -1;
            currentEditor = "";
            lastFrame = null;
            pendingLines.Clear();
            scriptLines.Clear();
            commandPool.Clear();
        }
        /// <summary>
        /// Will delete an element from the pool
        /// </summary>
        /// <param name="editor"></param>
        public void Forget(XmlGridEditor editor)
        {
            // The key is computed from the back stack as it is now. An entry added while the stack
            // had a different depth is stored under a different key and is not found here.
            string key = this.GetPoolKey(editor);
            if (commandPool.ContainsKey(key))
            {
                commandPool.Remove(key);
            }
        }
        /// <summary>
        /// Remembers the position in the save string
        /// </summary>
        public void Mark()
        {
            // Lines added after this call have indices at or above the mark, and those are the
            // lines Rollback removes.
            markPosition = scriptLines.Count;
        }
        /// <summary>
        /// Forgets the remembered position
        /// </summary>
        public void ClearMark()
        {
            markPosition = -1;
        }
        /// <summary>
        /// Removes all states after the remembered position
        /// </summary>
        public void Rollback()
        {
            // Example: mark at 5 with 8 lines gives RemoveRange(5, 3), leaving 5 lines. A mark
            // equal to or beyond the count, for example after GetScript has emptied the list,
            // removes nothing.
            if (markPosition >= 0 && markPosition < scriptLines.Count)
            {
                scriptLines.RemoveRange(markPosition, scriptLines.Count - markPosition);
            }
            // The mark is cleared whether or not anything was removed, so a second Rollback
            // without a new Mark does nothing.
            this.markPosition = -1;
        }
        /// <summary>
        /// Returns the save script
        /// </summary>
        public string GetScript()
        {
            StringBuilder builder = new StringBuilder();
            // Every line, including the last, is followed by Environment.NewLine. An empty script
            // yields an empty string.
            for (int i = 0; i < scriptLines.Count; i++)
            {
                builder.Append(this.scriptLines[i] + System.Environment.NewLine);
            }
            // The script can be taken once only. Reset also empties the pool, the mark and the
            // last frame, so a second call returns an empty string.
            Reset();
            return builder.ToString();
        }
        /// <summary>
        /// This function will store the state for this element
        /// </summary>
        public void HandleKeyEvent(XmlGridEditor editor, KeyEventArgs e)
        {
            // Keys are only buffered when the editor's MainForm is in text mode and not aborted.
            if (!editor.Context.IsTextMode || editor.Context.IsAborted)
            {
                return;
            }
            // A null KeyEventArgs means clear the editor's buffered keys. ClearCommands also
            // creates an empty entry if none exists.
            if (e != null)
            {
                this.AddKey(editor, e.KeyCode, e.Control, e.Shift, e.Alt);
            }
            else
            {
                this.ClearCommands(editor);
            }
        }
        public bool IsSuppressed
        {
            get { return this.isSuppressed; }
            set { this.isSuppressed = value; }
        }
        /// <summary>
        /// True only when the editor's pool entry exists and reports queued commands. AddTextLine
        /// uses this to choose its line form.
        /// </summary>
        public bool IsRecorded(XmlGridEditor editor)
        {
            string key = this.GetPoolKey(editor);
            if (commandPool.ContainsKey(key))
            {
                ShortcutCommands commands = commandPool[key];
                return commands.HasCommands;
            }
            return false;
        }
        /// <summary>
        /// Records the script lines for the given command.
        /// For tracked frames only the properties changed since the last recorded state are written.
        /// </summary>
        /// <param name="editor"></param>
        /// <param name="command"></param>
        /// <param name="args"></param>
        public void RecordAction(XmlGridEditor editor, EditCommand command, params object[] args)
        {
            // While suppressed, every command is dropped, including EndEdit, so editPending keeps
            // whatever value it had.
            if (this.IsSuppressed)
            {
                return;
            }

            MainForm form;
            // Without an editor, the MainForm is read from args[0]. A null args array records
            // nothing.
            if (editor == null)
            {
                if (args == null)
                {
                    // Nothing gets added
                    return;
                }
                form = args[0] as MainForm;
            }
            else
            {
                form = editor.Context;
            }
            if (!form.IsTextMode || form.IsAborted)
            {
                return;
            }

            // Cleared here so that lines buffered by an earlier call are never appended again.
            this.pendingLines.Clear();
            // This first switch only pairs EndEdit with a preceding AddTrackedLine; for every
            // other command it cancels the pending edit.
            switch (command)
            {
            case EditCommand.EndEdit:
                if (this.editPending)
                {
                    // args[0] is an int acceptance flag and args[1] the edited node. Example:
                    // accepted = 1 queues Enter with the last flag, passed as alt, set true.
                    // accepted = 0 queues Escape with it false.
                    int accepted = (int)args[0];
                    XmlTreeNode editedNode = args[1] as XmlTreeNode;
                    this.AddKeyForNode(editor, editedNode,
                        ((accepted != 0) ? System.Windows.Forms.Keys.Enter : Keys.Escape),
                        false, false, (accepted != 0));
                    // The queued key is flushed directly into scriptLines, without a switch line.
                    this.FlushCommands(editor);
                    this.editPending = false;
                }
                return;
            default:
                this.editPending = false;
                break;
            }

            switch (command)
            {
            // These lines go straight into scriptLines, with no editor selection and no key flush.
            // args[0] is not read by the size, load and type lines, but it is read by the move and
            // switch lines.
            case EditCommand.AddSetSizeLine:
            case EditCommand.AddLoadLine:
            case EditCommand.AddMoveLine:
            case EditCommand.AddTypeLine:
            case EditCommand.AddClearLine:
            case EditCommand.AddReturnLine:
            case EditCommand.AddSwitchLine:
                switch (command)
                {
                case EditCommand.AddSetSizeLine:
                    // The float is formatted with "F1", one decimal place; for example 12.345f
                    // gives "12.3". The decimal separator follows the current culture. The string
                    // arguments are inserted without escaping.
                    this.scriptLines.Add(
                        UiHelper.Decode
                        (new byte[] { 156, 191, 163, 166, 187, 231, 143, 237 }, 207) +
                        (args[1] as string) + "\", 0, " +
                        ((float)args[2]).ToString("F1") + ", @\"" +
                        (args[3] as string) + "\")");
                    break;
                case EditCommand.AddLoadLine:
                    this.scriptLines.Add(
                        UiHelper.Decode
                        (new byte[] { 14, 43, 45, 42, 108, 4, 102 }, 68) +
                        (args[1] as string) + "\", 0, @\"" +
                        (args[2] as string) + "\")");
                    break;
                case EditCommand.AddTypeLine:
                    this.scriptLines.Add(
                        UiHelper.Decode
                        (new byte[] { 154, 184, 179, 178, 255 }, 215) +
                        ((int)args[1]).ToString() + ")");
                    break;
                case EditCommand.AddMoveLine:
                    this.scriptLines.Add(
                        UiHelper.Decode
                        (new byte[] { 14, 47, 50, 45, 33, 44, 41, 58, 37, 19, 48, 33, 35, 37, 51, 104 }, 64) +
                        ((int)args[0]).ToString() + ", " +
                        ((int)args[1]).ToString() + ", " +
                        ((int)args[2]).ToString() + ")");
                    break;
                case EditCommand.AddClearLine:
                    this.scriptLines.Add(
                        UiHelper.Decode
                        (new byte[] { 209, 250, 214, 250, 248, 229, 244, 231, 240, 189, 188 }, 149));
                    break;
                case EditCommand.AddReturnLine:
                    this.scriptLines.Add(
                        UiHelper.Decode
                        (new byte[] { 56, 19, 42, 29, 16, 21, 24, 29, 8, 25, 84, 85 }, 124));
                    break;
                case EditCommand.AddSwitchLine:
                    this.scriptLines.Add(
                        UiHelper.Decode
                        (new byte[] { 77, 123, 112, 122, 85, 123, 103, 54, 60 }, 30) +
                        (args[0] as string) + "\", " +
                        ((int)args[1]).ToString() + ", " +
                        ((int)args[2]).ToString() + ", " +
                        ((int)args[3]).ToString() + ")");
                    break;
                }
                return;
            // The editor is selected and its keys flushed first, so the call lines follow any keys
            // typed before the call.
            case EditCommand.AddCallLine:
                this.SelectEditor(editor);
                this.FlushCommands(editor);
                // args[0] is the call index. Optional args[1] and args[2] are tree nodes, and
                // missing or non-node entries are treated as null.
                int callIndex = (int)args[0];
                XmlTreeNode firstNode = null;
                XmlTreeNode secondNode = null;
                if (args.Length > 1)
                {
                    firstNode = args[1] as XmlTreeNode;
                }
                if (args.Length > 2)
                {
                    secondNode = args[2] as XmlTreeNode;
                }
                // When a second node is given, its path line and a follow-up line are written
                // before anything about the first node.
                if (secondNode != null)
                {
                    string secondPath = editor.GetNodePath(secondNode, false);
                    this.scriptLines.Add(
                        UiHelper.Decode
                        (new byte[] { 209, 162, 178, 175, 178, 202, 226, 243, 230, 250, 195, 231, 247, 224, 235, 186, 176 }, 146) +
                        secondPath + "\")");
                    this.scriptLines.Add(
                        UiHelper.Decode(new byte[] { 54, 69, 91, 38, 16, 25, 16, 22, 1 }, 117));
                }
                // Example: callIndex 3 with a first node writes the first node's path line, then
                // the call line ending in "3, C0)". Without a first node the call line ends "3)".
                string callLine = UiHelper.Decode(new byte[] { 37, 9, 10, 10, 7, 22, 21, 3, 78 }, 102) + callIndex.ToString();
                if (firstNode != null)
                {
                    string firstPath = editor.GetNodePath(firstNode, false);
                    this.scriptLines.Add(
                        UiHelper.Decode(new byte[] { 154, 233, 249, 228, 249, 129, 169, 184, 173, 177, 136, 172, 188, 171, 160, 241, 251 }, 217) +
                        firstPath + "\")");
                    callLine += ", C0";
                }
                callLine += ")";
                this.scriptLines.Add(callLine);
                return;
            // pendingLines was emptied at the start of this call, so the effect here is the switch
            // line and the flushed keys.
            case EditCommand.AddPendingLines:
                this.SelectEditor(editor);
                this.FlushCommands(editor);
                this.scriptLines.AddRange(this.pendingLines);
                return;
            case EditCommand.AddTextLine:
                XmlTreeNode textNode = args[0] as XmlTreeNode;
                string text = args[1] as string;
                // Escaping protects already-doubled backslashes with a \x01 marker, doubles lone
                // backslashes, escapes quotes and control characters, then restores the marker.
                // Example: a\\b\c" becomes a\\b\\c\": the existing pair stays a pair and the lone
                // backslash is doubled.
                text = text.Replace("\\\\", "\x01");
                text = text.Replace("\\", "\\\\");
                text = text.Replace("\"", "\\\"");
                text = text.Replace("\t", "\\t");
                text = text.Replace("\n", "\\n");
                text = text.Replace("\r", "\\r");
                text = text.Replace("\x01", "\\\\");
                // With a null node nothing is written at all, not even a switch line.
                if (textNode != null)
                {
                    this.SelectEditor(editor);
                    // IsRecorded is checked before the flush, so the choice reflects keys queued
                    // before this call.
                    bool recorded = this.IsRecorded(editor);
                    this.FlushCommands(editor);
                    // Choice of line form: queued keys first, then the first child of a group
                    // (name included, "@" for an attribute), then a value node that has a value,
                    // then the general form.
                    if (recorded)
                    {
                        this.scriptLines.Add(
                            UiHelper.Decode(new byte[] { 224, 214, 199, 224, 214, 223, 240, 214, 223, 223, 229, 210, 223, 198, 214, 155, 145 }, 179) +
                            text + "\")");
                    }
                    else if (textNode.IsFirstChildOfGroup)
                    {
                        // Written as the group form prefix, then "@" for an attribute, the node
                        // name, and the escaped text as the second quoted argument.
                        this.scriptLines.Add(
                            UiHelper.Decode(new byte[] { 8, 123, 101, 31, 42, 41, 39, 46, 8, 36, 39, 25, 46, 37, 42, 38, 46, 99, 105 }, 75) +
                            (textNode.IsAttribute ? "@" : "") +
                            textNode.Name + "\", \"" +
                            text + "\")");
                    }
                    else if (textNode.IsNodeValue && textNode.Name != null)
                    {
                        this.scriptLines.Add(
                            UiHelper.Decode(new byte[] { 46, 93, 67, 57, 12, 15, 1, 8, 63, 8, 3, 12, 0, 8, 69, 79 }, 109) +
                            text + "\")");
                    }
                    else
                    {
                        this.scriptLines.Add(
                            UiHelper.Decode(new byte[] { 171, 216, 198, 187, 141, 156, 190, 137, 132, 157, 141, 192, 202 }, 232) +
                            text + "\")");
                    }
                }
                return;
            // Each command in this group writes a switch line, flushes keys and appends
            // pendingLines (empty at this point) before its own line. Every int argument is
            // unboxed with a cast, so a boxed value of another type throws.
            case EditCommand.AddRowLine:
            case EditCommand.MoveNode:
            case EditCommand.AddRangeLine:
            case EditCommand.AddColumnLine:
            case EditCommand.AddLevelLine:
            case EditCommand.AddModeLine:
            case EditCommand.AddEndLine:
            case EditCommand.AddSortLine:
            case EditCommand.AddNestedLine:
                this.SelectEditor(editor);
                this.FlushCommands(editor);
                this.scriptLines.AddRange(this.pendingLines);
                switch (command)
                {
                case EditCommand.AddRowLine:
                    this.scriptLines.Add(
                        UiHelper.Decode(new byte[] { 117, 87, 78, 93, 107, 93, 84, 106, 87, 79, 123, 87, 84, 16 }, 56) +
                        ((int)args[0]).ToString() + ")");
                    break;
                case EditCommand.MoveNode:
                    this.scriptLines.Add(
                        UiHelper.Decode(new byte[] { 246, 209, 204, 218, 205, 203, 151 }, 191) +
                        ((int)args[0]).ToString() + ", " +
                        ((int)args[1]).ToString() + ")");
                    break;
                case EditCommand.AddRangeLine:
                    // args[3] is joined with its ToString form; a null value adds nothing between
                    // the quotes.
                    this.scriptLines.Add(
                        UiHelper.Decode(new byte[] { 188, 155, 134, 144, 135, 129, 161, 148, 151, 153, 144, 221 }, 245) +
                        ((int)args[0]).ToString() + ", " +
                        ((int)args[1]).ToString() + ", " +
                        ((int)args[2]).ToString() + ", \"" +
                        args[3] + "\")");
                    break;
                case EditCommand.AddColumnLine:
                    this.scriptLines.Add(
                        UiHelper.Decode(new byte[] { 246, 215, 222, 215, 198, 215, 154 }, 178) +
                        ((int)args[0]).ToString() + ")");
                    break;
                case EditCommand.AddLevelLine:
                    this.scriptLines.Add(
                        UiHelper.Decode(new byte[] { 69, 105, 118, 127, 46 }, 6) +
                        ((int)args[0]).ToString() + ")");
                    break;
                case EditCommand.AddModeLine:
                    this.scriptLines.Add(
                        UiHelper.Decode(new byte[] { 42, 28, 29, 65 }, 105) +
                        ((int)args[0]).ToString() + ")");
                    break;
                case EditCommand.AddEndLine:
                    this.scriptLines.Add(
                        UiHelper.Decode(new byte[] { 72, 121, 107, 108, 125, 48, 40, 49 }, 24));
                    break;
                case EditCommand.AddSortLine:
                    // args[0] is the sort name and args[1] and args[2] are ints. The trailing ",
                    // 0" is fixed.
                    this.scriptLines.Add(
                        UiHelper.Decode(new byte[] { 244, 197, 215, 208, 193, 233, 193, 214, 195, 193, 140, 134 }, 164) +
                        (args[0] as string) + "\", " +
                        ((int)args[1]).ToString() + ", " +
                        ((int)args[2]).ToString() + ", 0)");
                    break;
                // Two lines are written: a path line built from args[0], then a line carrying the
                // three ints args[1] to args[3].
                case EditCommand.AddNestedLine:
                    string nestedName = args[0] as string;

                    this.scriptLines.Add(
                        UiHelper.Decode(new byte[] { 45, 95, 78, 83, 78, 54, 30, 15, 26, 6, 63, 27, 11, 28, 23, 70, 76 }, 110) +
                        nestedName + "\")");
                    this.scriptLines.Add(
                        UiHelper.Decode(new byte[] { 24, 46, 61, 59, 24, 46, 51, 44, 116, 31, 109, 112, 124 }, 92) +
                        ((int)args[1]).ToString() + ", " +
                        ((int)args[2]).ToString() + ", " +
                        ((int)args[3]).ToString() + ")");
                    break;
                }
                return;
            // Same pattern as the previous group: select the editor, flush keys, append the empty
            // pendingLines, then write one command-specific line.
            case EditCommand.AddIdLine:
            case EditCommand.AddPairLine:
            case EditCommand.AddKeyLine:
            case EditCommand.AddPointLine:
            case EditCommand.AddRefreshLine:
            case EditCommand.AddResetLine:
            case EditCommand.AddHandleLine:
                this.SelectEditor(editor);
                this.FlushCommands(editor);
                this.scriptLines.AddRange(this.pendingLines);
                switch (command)
                {
                case EditCommand.AddIdLine:
                    this.scriptLines.Add(
                        UiHelper.Decode(new byte[] { 147, 191, 190, 166, 181, 162, 164, 134, 177, 188, 165, 181, 163, 248 }, 208) +
                        ((int)args[0]).ToString() + ")");
                    break;
                case EditCommand.AddPairLine:
                    this.scriptLines.Add(
                        UiHelper.Decode(new byte[] { 118, 71, 66, 94, 91, 81, 83, 70, 87, 65, 26 }, 50) +
                        ((int)args[0]).ToString() + ", " +
                        ((int)args[1]).ToString() + ")");
                    break;
                case EditCommand.AddKeyLine:
                    this.scriptLines.Add(
                        UiHelper.Decode(new byte[] { 141, 177, 172, 170, 157, 177, 178, 171, 179, 176, 246 }, 222) +
                        ((int)args[0]).ToString() + ")");
                    break;
                case EditCommand.AddPointLine:
                    // The doubles are formatted with the current culture, so the decimal separator
                    // can vary between machines.
                    this.scriptLines.Add(
                        UiHelper.Decode(new byte[] { 134, 169, 172, 172, 131, 175, 172, 181, 173, 174, 232 }, 192) +
                        ((double)args[0]).ToString() + ", " +
                        ((double)args[1]).ToString() + ")");
                    break;
                case EditCommand.AddRefreshLine:
                    this.scriptLines.Add(
                        UiHelper.Decode(new byte[] { 245, 211, 196, 210, 199, 196, 202, 195, 233, 214, 195, 200, 142, 143 }, 166));
                    break;
                case EditCommand.AddResetLine:
                    this.scriptLines.Add(
                        UiHelper.Decode(new byte[] { 231, 193, 214, 192, 213, 214, 216, 209, 247, 216, 219, 199, 209, 156, 157 }, 180));
                    // After the reset line, the editor's pool entry is dropped. Later keys from
                    // AddKey are ignored until Track, ClearCommands or AddKeyForNode creates a new
                    // entry.
                    this.RemoveFromPool(editor);
                    break;
                case EditCommand.AddHandleLine:
                    this.scriptLines.Add(
                        UiHelper.Decode(new byte[] { 65, 109, 111, 111, 103, 108, 118, 42 }, 2) +
                        ((int)args[0]).ToString() + ")");
                    break;
                }
                return;
            // A click writes at most a switch line and makes sure a pool entry exists, so later
            // keys for this editor are buffered.
            case EditCommand.ClickAction:
                this.SelectEditor(editor);
                this.Track(editor);
                return;
            // The editor is selected under its old name before the rename line is written.
            case EditCommand.RenameAction:
                string newName = args[0] as string;
                this.SelectEditor(editor);
                this.RenameEditor(editor, newName);
                return;
            // Removal writes its line without selecting the editor first.
            case EditCommand.RemoveAction:
                this.RemoveEditor(editor);
                return;
            // AddCountLine and None2 go straight to scriptLines without selecting an editor or
            // flushing keys.
            case EditCommand.AddCountLine:
                this.scriptLines.Add(
                    UiHelper.Decode(new byte[] { 101, 78, 92, 109, 66, 71, 78, 3 }, 43) +
                    ((int)args[0]).ToString() + ")");
                return;
            case EditCommand.None2:
                this.scriptLines.Add(
                    UiHelper.Decode(new byte[] { 170, 133, 128, 137, 191, 133, 136, 137, 196, 172, 206 }, 236) +
                    args[0].ToString() + "\", " +
                    ((int)args[1]).ToString() + ")");
                return;
            // For these commands args[0] is the current ControlFrame. Changed settings go into
            // pendingLines, followed by one command-specific line, and all of them are appended at
            // the end of the method.
            case EditCommand.AddTrackedLine:
            case EditCommand.AddTrackedDataLine:
            case EditCommand.AddTrackedSelectLine:
            case EditCommand.AddNamedLine:
            case EditCommand.AddSkippedLine:
            case EditCommand.AddIndexedLine:
                bool changed = false;
                ControlFrame frame = args[0] as ControlFrame;
                // The first tracked command writes the full state. The F lines cover flags,
                // values, options and slots 1 to 4 (a slot is skipped if its fldNum flag is off).
                // The T lines cover the replace pattern's bounds, flags, values and options.
                if (this.lastFrame == null)
                {
                    // No previous data exist, store it all
                    changed = true;
                    this.lastFrame = new ControlFrame(frame);
                    // The replace baseline starts as a copy of the frame itself. The T writes
                    // below then overwrite its bounds, flags, values and options from
                    // frame.ReplacePattern.
                    this.lastFrame.ReplacePattern = new ControlFrame(frame);
                    this.WriteFlags(frame, "F", ref this.lastFrame);
                    this.WriteValues(frame, "F", ref this.lastFrame);
                    this.WriteOptions(frame, "F", ref this.lastFrame);
                    this.WriteSlot(frame, 1, ref this.lastFrame);
                    this.WriteSlot(frame, 2, ref this.lastFrame);
                    this.WriteSlot(frame, 3, ref this.lastFrame);
                    this.WriteSlot(frame, 4, ref this.lastFrame);
                    this.WriteBounds(frame.ReplacePattern, ref this.lastFrame.ReplacePattern);
                    this.WriteFlags(frame.ReplacePattern, "T", ref this.lastFrame.ReplacePattern);
                    this.WriteValues(frame.ReplacePattern, "T", ref this.lastFrame.ReplacePattern);
                    this.WriteOptions(frame.ReplacePattern, "T", ref this.lastFrame.ReplacePattern);
                }
                else
                {
                    // Calculate what changed from last time
                    int changes = lastFrame.GetChanges(frame);
                    if (changes != 0)
                    {
                        changed = true;
                        if ((changes & 1) != 0)
                        {
                            this.WriteFlags(frame, "F", ref this.lastFrame);
                        }
                        if ((changes & 2) != 0)
                        {
                            this.WriteValues(frame, "F", ref this.lastFrame);
                        }
                        if ((changes & 4) != 0)
                        {
                            this.WriteOptions(frame, "F", ref this.lastFrame);
                        }
                    }
                    // Slot changes use bit (1 << slot) for slots 1 to 4, that is 2, 4, 8 and 16;
                    // bit 0 is not read. Example: 10 writes slots 1 and 3. WriteSlot still skips a
                    // slot whose fldNum flag is off.
                    changes = this.lastFrame.GetSlotChanges(frame);
                    if (changes != 0)
                    {
                        changed = true;
                        for (int slot = 1; slot <= 4; slot++)
                        {
                            if ((changes & (1 << slot)) != 0)
                            {
                                this.WriteSlot(frame, slot, ref this.lastFrame);
                            }
                        }
                    }
                    // The same mask layout is applied to the replace pattern, with the T prefix.
                    changes = this.lastFrame.ReplacePattern.GetChanges(frame.ReplacePattern);
                    if (changes != 0)
                    {
                        changed = true;
                        if ((changes & 1) != 0)
                        {
                            this.WriteFlags(frame.ReplacePattern, "T", ref this.lastFrame.ReplacePattern);
                        }
                        if ((changes & 2) != 0)
                        {
                            this.WriteValues(frame.ReplacePattern, "T", ref this.lastFrame.ReplacePattern);
                        }
                        if ((changes & 4) != 0)
                        {
                            this.WriteOptions(frame.ReplacePattern, "T", ref this.lastFrame.ReplacePattern);
                        }
                    }
                    // Bounds are compared separately through HasSameBounds and rewritten as a
                    // whole when any of them differs.
                    if (!lastFrame.ReplacePattern.HasSameBounds(frame.ReplacePattern))
                    {
                        changed = true;
                        this.WriteBounds(frame.ReplacePattern, ref this.lastFrame.ReplacePattern);
                    }
                }

                // This escaping writes control characters as two backslashes plus a letter, and
                // protected backslash pairs as four backslashes. Example: a\\b becomes a\\\\b, and
                // a newline becomes \\n. Backslashes are doubled before quotes are escaped, so the
                // backslash added before a quote is not doubled.
                string frameText = frame.FindText;
                string frameCaption = frame.ReplaceText;
                string frameFormat = frame.ValueText;
                frameText = frameText.Replace("\\\\", "\x01");
                frameCaption = frameCaption.Replace("\\\\", "\x01");
                frameFormat = frameFormat.Replace("\\\\", "\x01");
                frameText = frameText.Replace("\\", "\\\\");
                frameText = frameText.Replace("\"", "\\\"");
                frameText = frameText.Replace("\r", "\\\\r");
                frameText = frameText.Replace("\n", "\\\\n");
                frameText = frameText.Replace("\t", "\\\\t");
                frameCaption = frameCaption.Replace("\\", "\\\\");
                frameCaption = frameCaption.Replace("\"", "\\\"");
                frameCaption = frameCaption.Replace("\r", "\\\\r");
                frameCaption = frameCaption.Replace("\n", "\\\\n");
                frameCaption = frameCaption.Replace("\t", "\\\\t");
                frameFormat = frameFormat.Replace("\\", "\\\\");
                frameFormat = frameFormat.Replace("\"", "\\\"");
                frameFormat = frameFormat.Replace("\r", "\\\\r");
                frameFormat = frameFormat.Replace("\n", "\\\\n");
                frameFormat = frameFormat.Replace("\t", "\\\\t");
                frameText = frameText.Replace("\x01", "\\\\\\\\");
                frameCaption = frameCaption.Replace("\x01", "\\\\\\\\");
                frameFormat = frameFormat.Replace("\x01", "\\\\\\\\");
                switch (command)
                {
                case EditCommand.AddNamedLine:
                    this.pendingLines.Add(
                        UiHelper.Decode(new byte[] { 103, 104, 27, 11, 22, 11, 109, 5, 109, 66, 69, 79, 106, 71, 71, 3, 9 }, 43) +
                        frameText + "\")");
                    break;
                case EditCommand.AddTrackedDataLine:
                    pendingLines.Add(
                        UiHelper.Decode(new byte[] { 109, 5, 121, 78, 91, 71, 74, 72, 78, 106, 71, 71, 3, 9 }, 43) +
                        frameText + "\", \"" + frameCaption + "\")");
                    break;
                case EditCommand.AddIndexedLine:
                    // Mode and NameText are inserted as they are, without the escaping applied to
                    // the three strings above.
                    this.pendingLines.Add(
                        UiHelper.Decode(new byte[] { 131, 235, 136, 170, 161, 172, 163, 188, 132, 169, 169, 237, 231 }, 197) +
                        frameText + "\", " +
                        frame.Mode + ", \"" +
                        frame.NameText + "\", \"" +
                        frameFormat + "\")");
                    break;
                // Setting editPending lets the following EndEdit record Enter or Escape for this
                // edit.
                case EditCommand.AddTrackedLine:
                    this.editPending = true;
                    // The one-argument form is used when the find text differs from lastFrame's,
                    // when any setting line was written in this call, or when the frame is not in
                    // replace mode. Otherwise the replacement caption is added as a second
                    // argument.
                    if (this.lastFrame.FindText != frame.FindText || changed || !frame.IsReplace)
                    {
                        this.pendingLines.Add(
                            UiHelper.Decode(new byte[] { 202, 162, 202, 229, 226, 232, 222, 233, 252, 224, 237, 239, 233, 164, 174 }, 140) +
                            frameText + "\")");
                        break;
                    }
                    pendingLines.Add(
                        UiHelper.Decode(new byte[] { 146, 250, 146, 189, 186, 176, 134, 177, 164, 184, 181, 183, 177, 252, 246 }, 212) +
                        frameText + "\", \"" +
                        frameCaption + "\")");
                    break;
                case EditCommand.AddTrackedSelectLine:
                    // The same rule as AddTrackedLine picks between the one-argument and
                    // two-argument select forms, but editPending is not set.
                    if (this.lastFrame.FindText != frame.FindText || changed || !frame.IsReplace)
                    {
                        pendingLines.Add(
                            UiHelper.Decode(new byte[] { 145, 249, 145, 190, 185, 179, 133, 178, 167, 187, 182, 180, 178, 158, 185, 131, 178, 175, 163, 255, 245 }, 215) +
                            frameText + "\")");
                        break;
                    }
                    pendingLines.Add(
                        UiHelper.Decode(new byte[] { 150, 254, 150, 185, 190, 180, 130, 181, 160, 188, 177, 179, 181, 153, 190, 132, 181, 168, 164, 248, 242 }, 208) +
                        frameText + "\", \"" +
                        frameCaption + "\")");
                    break;
                case EditCommand.AddSkippedLine:
                    // Without replace mode only the find text is written. In replace mode Mode,
                    // NameText and the escaped value text are added.
                    if (!frame.IsReplace)
                    {
                        this.pendingLines.Add(
                            UiHelper.Decode(new byte[] { 78, 38, 78, 97, 102, 108, 69, 103, 108, 97, 110, 113, 32, 42 }, 8) +
                            frameText + "\")");
                        break;
                    }
                    this.pendingLines.Add(
                         UiHelper.Decode(new byte[] { 148, 252, 148, 187, 188, 182, 159, 189, 182, 187, 180, 171, 250, 240 }, 210) +
                         frameText + "\", " +
                         frame.Mode + ", \"" +
                         frame.NameText + "\", \"" +
                         frameFormat + "\")");
                    break;
                }
                break;
            default:
                break;
            }

            // The switch line and flushed keys are written before the buffered settings lines, so
            // each tracked command follows the editor it applies to.
            if (this.pendingLines.Count > 0)
            {
                this.SelectEditor(editor);
                this.FlushCommands(editor);
                this.scriptLines.AddRange(this.pendingLines);
            }
        }

        #endregion

        #region PRIVATE IMPLEMENTATION
        /// <summary>
        /// True when the MainForm's BackStack is non-empty and its top entry is not null.
        /// </summary>
        private bool HasBackEntry(XmlGridEditor editor)
        {
            XmlGridEditor top = (editor.Context.BackStack.Count > 0 ? editor.Context.BackStack.Peek() : null);
            return top != null;
        }
        /// <summary>
        /// Example: an empty back stack gives the editor's DocumentText; a depth of 2 gives the top
        /// entry owner's DocumentText followed by "*2". If the top entry or its owner is null, the
        /// key is the empty string, shared by every such editor.
        /// </summary>
        private string GetPoolKey(XmlGridEditor editor)
        {
            string result = "";
            MainForm context = editor.Context;
            int c = context.BackStack.Count;
            if (c > 0)
            {
                XmlGridEditor top = context.BackStack.Peek();
                if (top != null && top.OwnerEditor != null)
                {
                    result = top.OwnerEditor.DocumentText + "*" + c.ToString();
                }
            }
            else
            {
                result = editor.DocumentText;
            }
            return result;
        }
        /// <summary>
        /// Keys are only moved into the script when the editor is stacked or its active split view
        /// is a table view. Without a pool entry nothing is written.
        /// </summary>
        private void FlushCommands(XmlGridEditor editor)
        {
            if (this.HasBackEntry(editor) || editor.SplitPanel.ActiveIsTableView())
            {
                string key = this.GetPoolKey(editor);
                if (commandPool.ContainsKey(key))
                {
                    ShortcutCommands commands = commandPool[key];
                    this.scriptLines.AddRange(commands.TakeCommands());
                }
            }
        }
        /// <summary>
        /// Adds an initial state for this editor
        /// </summary>
        public void Track(XmlGridEditor editor)
        {
            // An existing entry is kept with its queued commands; only a missing one is created. A
            // null editor is ignored.
            if (editor != null)
            {
                string key = this.GetPoolKey(editor);
                if (!commandPool.ContainsKey(key))
                {
                    ShortcutCommands commands = new ShortcutCommands(editor);
                    commandPool.Add(key, commands);
                }
            }
        }

        /// <summary>
        /// Under the same stacked-or-table-view condition, an existing entry is cleared and a
        /// missing one is created empty. In other views nothing happens.
        /// </summary>
        private void ClearCommands(XmlGridEditor editor)
        {
            if (this.HasBackEntry(editor) || editor.SplitPanel.ActiveIsTableView())
            {
                string key = this.GetPoolKey(editor);
                ShortcutCommands l;
                if (commandPool.ContainsKey(key))
                {
                    l = commandPool[key];
                    l.ClearAll();
                    commandPool[key] = l;
                    return;
                }
                ShortcutCommands commands = new ShortcutCommands(editor);
                commandPool.Add(key, commands);
            }
        }
        /// <summary>
        /// Keys are appended only to an existing entry, so keys for an editor never tracked or
        /// cleared are dropped. AddKeyForNode, by contrast, creates the entry.
        /// </summary>
        private void AddKey(XmlGridEditor editor, Keys key, bool control, bool shift, bool alt)
        {
            if (this.HasBackEntry(editor) || editor.SplitPanel.ActiveIsTableView())
            {
                string poolKey = this.GetPoolKey(editor);
                ShortcutCommands l;
                if (commandPool.ContainsKey(poolKey))
                {
                    l = commandPool[poolKey];
                    l.AddKeyCommand(key, control, shift, alt);
                    commandPool[poolKey] = l;
                }
            }
        }
        /// <summary>
        /// Used by EndEdit: under the stacked-or-table-view condition, it creates the pool entry if
        /// missing before adding the key, so the Enter or Escape key is kept.
        /// </summary>
        private void AddKeyForNode(XmlGridEditor editor, XmlTreeNode node, Keys key, bool control, bool shift, bool alt)
        {
            if (this.HasBackEntry(editor) || editor.SplitPanel.ActiveIsTableView())
            {
                string poolKey = this.GetPoolKey(editor);
                ShortcutCommands l;
                if (!commandPool.ContainsKey(poolKey))
                {
                    l = new ShortcutCommands(editor);
                    commandPool.Add(poolKey, l);
                }
                else
                {
                    l = commandPool[poolKey];
                }
                l.AddKeyCommand(key, control, shift, alt);
                commandPool[poolKey] = l;
            }
        }
        /// <summary>
        /// Writes a switch line only when the target differs from the current editor. An editor
        /// with empty DocumentText while the back stack is non-empty never produces one.
        /// </summary>
        private void SelectEditor(XmlGridEditor editor)
        {
            if (editor == null)
            {
                return;
            }
            if (string.IsNullOrEmpty(editor.DocumentText) && this.HasBackEntry(editor))
            {
                return;
            }
            // The name match ignores case. A change in IsTableView alone still forces a new switch
            // line.
            bool same = string.Equals(currentEditor, editor.DocumentText, StringComparison.OrdinalIgnoreCase);
            if (same && editor.IsTableView != currentIsTableView)
            {
                same = false;
            }
            if (!same)
            {
                currentEditor = editor.DocumentText;
                currentIsTableView = editor.IsTableView;
                // IsTableView is written as 1 or 2. ", 1" or ", -1" for selected or unselected is
                // added only in tabbed mode when the page is found.
                string line = UiHelper.Decode(new byte[] { 21, 42, 63, 52, 114, 26, 120 }, 90) + currentEditor + "\", " + (editor.IsTableView ? "1" : "2");
                if (editor.Context.MainPanel.IsSplit)
                {
                    TabPage page = editor.Context.MainPanel.FindTab(editor.DocumentText);
                    if (page != null)
                    {
                        if (editor.Context.MainPanel.IsRightPage(page))
                        {
                            line += ", 1";
                        }
                        else
                        {
                            line += ", -1";
                        }
                    }
                }
                line += ")";
                this.scriptLines.Add(line);
            }
        }
        /// <summary>
        /// Clearing currentEditor when the removed document is the current one makes a later
        /// document with the same name get a fresh switch line.
        /// </summary>
        private void RemoveEditor(XmlGridEditor editor)
        {
            string line = UiHelper.Decode(new byte[] { 228, 203, 200, 212, 194, 143, 231, 133 }, 167) + editor.DocumentText + "\")";
            this.scriptLines.Add(line);
            if (string.Equals(currentEditor, editor.DocumentText, StringComparison.OrdinalIgnoreCase))
            {
                currentEditor = "";
            }
            RemoveFromPool(editor);
        }
        private void RemoveFromPool(XmlGridEditor editor)
        {
            string key = this.GetPoolKey(editor);
            if (commandPool.ContainsKey(key))
            {
                commandPool.Remove(key);
            }
        }
        /// <summary>
        /// A case-insensitive match with the current name writes a fixed line with no name and
        /// leaves the pool alone.
        /// </summary>
        private void RenameEditor(XmlGridEditor editor, string newName)
        {
            string line;
            if (string.Equals(editor.DocumentText, newName, StringComparison.OrdinalIgnoreCase))
            {
                line = UiHelper.Decode(new byte[] { 148, 166, 177, 162, 239, 238 }, 199);
            }
            else
            {
                line = UiHelper.Decode(new byte[] { 111, 93, 74, 89, 20, 124, 30 }, 60) +
                    newName + "\")";
                // Any entry already stored under newName is dropped before the editor's entry is
                // moved there. The new key is the bare name, which GetPoolKey produces only for an
                // editor with an empty back stack whose DocumentText equals newName.
                if (commandPool.ContainsKey(newName))
                {
                    commandPool.Remove(newName);
                }
                string key = this.GetPoolKey(editor);
                if (commandPool.ContainsKey(key))
                {
                    ShortcutCommands commands = commandPool[key];
                    commandPool.Remove(key);
                    commandPool.Add(newName, commands);
                }
            }
            this.scriptLines.Add(line);
        }
        /// <summary>
        /// Writes seven 0/1 values in this order: UseRegex, InSelection, MatchCase, WholeWord,
        /// MatchStart, SkipReadOnly and fldNum[0]. The prefix is joined to the format string before
        /// formatting, then the values are copied into target so that later GetChanges calls
        /// compare against them.
        /// </summary>
        private void WriteFlags(ControlFrame source, string prefix, ref ControlFrame target)
        {
            if (source == null)
            {
                return;
            }
            bool firstSlot = source.fldNum[0];
            string line = string.Format(prefix + UiHelper.Decode(new byte[] { 139, 246, 192, 209, 234, 213, 209, 204, 202, 203, 214, 141, 222, 149, 216, 137, 133, 222, 148, 216, 137, 133, 222, 151, 216, 137, 133, 222, 150, 216, 137, 133, 222, 145, 216, 137, 133, 222, 144, 216, 137, 133, 222, 147, 216, 140 }, 165),
                source.UseRegex ? 1 : 0,
                source.InSelection ? 1 : 0,
                source.MatchCase ? 1 : 0,
                source.WholeWord ? 1 : 0,
                source.MatchStart ? 1 : 0,
                source.SkipReadOnly ? 1 : 0,
                firstSlot ? 1 : 0);
            this.pendingLines.Add(line);
            target.UseRegex = source.UseRegex;
            target.InSelection = source.InSelection;
            target.MatchCase = source.MatchCase;
            target.WholeWord = source.WholeWord;
            target.MatchStart = source.MatchStart;
            target.SkipReadOnly = source.SkipReadOnly;
            target.fldNum[0] = firstSlot;
        }
        /// <summary>
        /// The three conditions are written through their ToString forms and copied into target as
        /// the new baseline.
        /// </summary>
        private void WriteValues(ControlFrame source, string prefix, ref ControlFrame target)
        {
            if (source == null)
            {
                return;
            }
            string line = string.Format(prefix + UiHelper.Decode(new byte[] { 71, 58, 12, 29, 57, 8, 27, 12, 7, 29, 26, 65, 75, 18, 89, 20, 75, 69, 73, 75, 18, 88, 20, 75, 69, 73, 75, 18, 91, 20, 75, 64 }, 105),
                source.Condition1, source.Condition2, source.Condition3);
            this.pendingLines.Add(line);
            target.Condition1 = source.Condition1;
            target.Condition2 = source.Condition2;
            target.Condition3 = source.Condition3;
        }
        /// <summary>
        /// Writes six 0/1 search-scope flags in the order shown, then copies them into target.
        /// </summary>
        private void WriteOptions(ControlFrame source, string prefix, ref ControlFrame target)
        {
            if (source == null)
            {
                return;
            }
            string line = string.Format(prefix + UiHelper.Decode(new byte[] { 250, 135, 177, 160, 134, 177, 167, 160, 166, 189, 183, 160, 189, 187, 186, 167, 252, 175, 228, 169, 248, 244, 175, 229, 169, 248, 244, 175, 230, 169, 248, 244, 175, 231, 169, 248, 244, 175, 224, 169, 248, 244, 175, 225, 169, 253 }, 212),
                source.SearchAttributes ? 1 : 0,
                source.SearchNames ? 1 : 0,
                source.SearchComments ? 1 : 0,
                source.SearchValues ? 1 : 0,
                source.SearchStrings ? 1 : 0,
                source.SearchLiterals ? 1 : 0);
            this.pendingLines.Add(line);
            target.SearchAttributes = source.SearchAttributes;
            target.SearchNames = source.SearchNames;
            target.SearchComments = source.SearchComments;
            target.SearchValues = source.SearchValues;
            target.SearchStrings = source.SearchStrings;
            target.SearchLiterals = source.SearchLiterals;
        }
        /// <summary>
        /// Bounds lines have no F or T prefix. FileName, ElementName, AttributeName and FindText
        /// are inserted unescaped and copied into target, which is the replace baseline in both
        /// callers.
        /// </summary>
        private void WriteBounds(ControlFrame source, ref ControlFrame target)
        {
            if (source == null)
            {
                return;
            }
            string line = string.Format(UiHelper.Decode(new byte[] { 195, 185, 196, 242, 227, 219, 248, 248, 252, 226, 231, 195, 246, 245, 251, 242, 191, 181, 236, 167, 234, 181, 187, 183, 181, 236, 166, 234, 181, 187, 183, 181, 236, 165, 234, 181, 187, 183, 181, 236, 164, 234, 181, 190 }, 151),
                source.FileName, source.ElementName, source.AttributeName, source.FindText);
            this.pendingLines.Add(line);
            target.FileName = source.FileName;
            target.ElementName = source.ElementName;
            target.AttributeName = source.AttributeName;
            target.FindText = source.FindText;
        }
        /// <summary>
        /// slot is 1-based and the arrays are 0-based. Example: slot 3 reads and copies index 2.
        /// Slot 1 depends on fldNum[0], the same flag WriteFlags writes last.
        /// </summary>
        private void WriteSlot(ControlFrame source, int slot, ref ControlFrame target)
        {
            int index = slot - 1;
            if (!source.fldNum[index])
            {
                return;
            }
            string line = string.Format(UiHelper.Decode(new byte[] { 112, 24, 101, 83, 66, 123, 89, 82, 95, 80, 95, 83, 68, 69, 30, 77, 6, 75, 26, 22, 77, 7, 75, 26, 22, 77, 4, 75, 26, 22, 77, 5, 75, 26, 22, 77, 2, 75, 31 }, 54),
                slot, source.numFix[index], source.numInc[index], source.numNum[index], source.numDig[index]);
            this.pendingLines.Add(line);
            target.numFix[index] = source.numFix[index];
            target.numInc[index] = source.numInc[index];
            target.numNum[index] = source.numNum[index];
            target.numDig[index] = source.numDig[index];
        }

        #endregion
    }
}

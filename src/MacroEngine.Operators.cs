/*
 * Built-in functions for the macro interpreter, plus a check that lets the user stop a running
 * script. Most builtins take the call's ExpressionNode list, evaluate the arguments against the
 * shared Context and return a boxed long, double, string, node or null. They often report status
 * as 1 for done, 0 for refused and -1 for nothing found. Arithmetic works on long and double
 * values, and Add2 also joins strings. All six comparison builtins evaluate both sides and pass
 * them to Compare, which always gives 1 or 0. The other builtins read or change state shared
 * through Context, mainForm and ActivePage: search frames, view mode, prompts and the run flags.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Forms;
using System.IO;
using System.Management;

namespace XmlEditor
{
    // ===========================================================================
    // BUILTIN FUNCTIONS
    // ===========================================================================
    internal partial class MacroEngine
    {
        /// <summary>
        /// Pumps pending window messages once while the main panel and menu are disabled. Drawing
        /// of both controls is suspended first and resumed last, and the cursor saved at entry is
        /// put back before drawing resumes. ConfirmAbort calls this after an idle timeout.
        /// </summary>
        internal void RunWithBusyCursor()
        {
            Cursor savedCursor = Cursor.Current;

            UiHelper.SuspendDrawing(mainForm.MainPanel);
            UiHelper.SuspendDrawing(mainForm.MainMenu);

            // Disabling before DoEvents and enabling after it is the order that matters. A
            // disabled control gets no mouse or keyboard input, so messages handled during the
            // pump cannot reach the panel or menu while a script runs.
            mainForm.MainPanel.Enabled = false;
            mainForm.MainMenu.Enabled = false;
            Application.DoEvents();
            mainForm.MainMenu.Enabled = true;
            mainForm.MainPanel.Enabled = true;

            // Restores the cursor captured at entry, in case handling the messages changed it.
            UiHelper.SetCursor(savedCursor);

            UiHelper.ResumeDrawing(mainForm.MainPanel);
            UiHelper.ResumeDrawing(mainForm.MainMenu);
        }

        /// <summary>
        /// Overload without a line number; -1 makes the message show the location alone.
        /// </summary>
        internal bool ConfirmAbort(string location)
        {
            return ConfirmAbort(location, -1);
        }

        //
        // Return true if the user wants to stop script execution
        //
        internal bool ConfirmAbort
            (string location,
             int line)
        {
            // The timeout flag is cleared before pumping, so each timeout leads to a single pump.
            if (mainForm.IdleTimeout)
            {
                mainForm.IdleTimeout = false;

                RunWithBusyCursor();
            }

            // When the form is not ready the method returns false before Escape or CancelRequested
            // is looked at, so a pending cancel request stays set.
            if (!mainForm.IsReady)
            {
                return false;
            }

            // Any nonzero key state counts as Escape.
            int keyState = UiHelper.GetAsyncKeyState((int)Keys.Escape);

            if ((keyState != 0) ||
                (mainForm.CancelRequested == true))
            {
                // The form's cancel request is cleared as soon as it is seen, so one request leads
                // to at most one question.
                mainForm.CancelRequested = false;

                string message =
                         UiHelper.Decode(new byte[] { 3, 40, 103, 62, 40, 50, 103, 48, 38, 41, 51, 103, 51, 40, 103, 52, 51, 40, 55, 103, 51, 47, 34, 103, 52, 36, 53, 46, 55, 51, 120, }, 71) +
                         Environment.NewLine +
                         Environment.NewLine +
                         ((line > 0) ?
                             (UiHelper.Decode(new byte[] { 129, 177, 160, 187, 162, 166, 242, 245, }, 210) + location + UiHelper.Decode(new byte[] { 53, 50, 126, 123, 124, 119, 50, }, 18) + line.ToString()) :
                             (UiHelper.Decode(new byte[] { 140, 171, 176, 176, 183, 176, 185, 254, 249, }, 222) + location + "'")) +
                         Environment.NewLine +
                         Environment.NewLine +
                         UiHelper.Decode(new byte[] { 180, 205, 192, }, 253) + Context.Registers[0].ToString() + UiHelper.Decode(new byte[] { 157, 134, 239, 151, 155, }, 166) + Context.Registers[1].ToString() +
                         Environment.NewLine +
                         UiHelper.Decode(new byte[] { 139, 240, 255, }, 194) + Context.Registers[2].ToString() + UiHelper.Decode(new byte[] { 177, 170, 195, 185, 183, }, 138) + Context.Registers[3].ToString() +
                         Environment.NewLine +
                         UiHelper.Decode(new byte[] { 152, 229, 236, }, 209) + Context.Registers[4].ToString() + UiHelper.Decode(new byte[] { 176, 171, 194, 190, 182, }, 139) + Context.Registers[5].ToString() +
                         Environment.NewLine +
                         UiHelper.Decode(new byte[] { 111, 16, 27, }, 38) + Context.Registers[6].ToString() + UiHelper.Decode(new byte[] { 185, 162, 203, 181, 191, }, 130) + Context.Registers[7].ToString() +
                         Environment.NewLine +
                         UiHelper.Decode(new byte[] { 211, 162, 167, }, 154) + Context.Registers[8].ToString() + UiHelper.Decode(new byte[] { 228, 255, 150, 230, 226, }, 223) + Context.Registers[9].ToString() + mainForm.BuildStatusText();

                // The default cursor is shown while the dialog is open, and the previous cursor is
                // restored right after it closes.
                Cursor previousCursor = UiHelper.SetCursor(Cursors.Default);

                // The buttons are Yes and No, with No (the second) as the default, so confirming
                // with Enter keeps the script running.
                DialogResult answer =
                    UiHelper.ShowMessage(16,
                                          UiHelper.Decode(new byte[] { 154, 172, 188, 190, 175, 186, 255, 175, 173, 186, 172, 172, 186, 187, }, 223),
                                          message,
                                          MessageBoxButtons.YesNo,
                                          MessageBoxDefaultButton.Button2);

                UiHelper.SetCursor(previousCursor);

                // Only an explicit Yes returns true; a No, or no key or request at all, ends in
                // false.
                if (answer == DialogResult.Yes)
                {
                    return true;
                }
            }

            return false;
        }

        // =======================================================================
        // STRINGS
        // =======================================================================
        private object FindText(List<ExpressionNode> arguments,
                                bool reverse)
        {
            // Searches arguments[0] for the text of argument 2 between a start and end position,
            // with ordinal comparison that ignores case when argument 5 is true. Reverse search
            // walks backward from start toward end. Returns the index as a long, 0 for an empty
            // search text, and -1 for too few arguments, an empty text or no match.
            if (HasArguments(arguments, 2))
            {
                string text = EvaluateString(arguments[0]);
                string searchText = GetArgument(arguments, 2, Defaults.String, "") as string;
                // The defaults cover the whole text in the search direction: forward from 0 to
                // Length - 1, reverse from Length - 1 down to 0.
                long start = (long)GetArgument(arguments, 3, Defaults.Integer, (long)(reverse ? text.Length - 1 : 0));
                long end = (long)GetArgument(arguments, 4, Defaults.Integer, (long)(reverse ? 0 : text.Length - 1));
                bool ignoreCase = (bool)GetArgument(arguments, 5, Defaults.Boolean, false);

                // Both bounds are clamped into 0..Length - 1. For an empty text the upper clamp
                // leaves -1, but an empty text is never searched.
                if (start < 0)
                {
                    start = 0;
                }
                if (end < 0)
                {
                    end = 0;
                }
                if (start >= text.Length)
                {
                    start = text.Length - 1;
                }
                if (end >= text.Length)
                {
                    end = text.Length - 1;
                }

                // An empty or null search text gives 0 before the text is checked, even when the
                // text is empty.
                if (string.IsNullOrEmpty(searchText))
                {
                    return 0L;
                }
                if (!string.IsNullOrEmpty(text))
                {
                    if (reverse)
                    {
                        // LastIndexOf walks back from start over start - end + 1 characters. For
                        // "abcabc" with start 5 and end 0 the count is 6, and "bc" is found at 4.
                        // When start is below end, Math.Max makes the count 0.
                        return (long)text.LastIndexOf(searchText,
                                                   (int)start,
                                                   (int)Math.Max(0, (start - end + 1)),
                                                   (ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal));
                    }
                    else
                    {
                        // IndexOf covers end - start + 1 characters from start. For "abcabc" with
                        // start 2 and end 5 the count is 4, so "bc" is found at 4 and the match at
                        // 1 is skipped.
                        return (long)text.IndexOf(searchText,
                                                   (int)start,
                                                   (int)Math.Max(0, (end - start + 1)),
                                                   (ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal));
                    }
                }
            }
            // Reached with too few arguments or an empty text.
            return -1L;
        }

        /// <summary>
        /// Returns the first argument's evaluated value unchanged, or 0 when the argument is
        /// missing or null.
        /// </summary>
        private object EvaluateFirst(List<ExpressionNode> arguments)
        {
            if (HasArguments(arguments, 1))
            {
                ExpressionNode first = arguments[0];
                if (first != null)
                {
                    return first.Evaluate(Context);
                }
            }

            return 0L;
        }

        /// <summary>
        /// Shows the form's text prompt for an existing file and returns what it gives. Returns ""
        /// in a headless run, with too few arguments, or when the file does not exist.
        /// </summary>
        private object LoadFile2(List<ExpressionNode> arguments)
        {
            string result = "";
            if (!IsHeadless && HasArguments(arguments, 1))
            {
                string fileName = GetArgument(arguments, 1, Defaults.String, "") as string;
                // A relative name is joined to the folder part of the active page's DocumentText.
                // With no active page, it is joined to the folder of the document settings file.
                if (!UiHelper.IsAbsolutePath(fileName))
                {
                    XmlGridEditor activePage = ActivePage;
                    if (activePage != null)
                    {
                        fileName = CombinePath(Path.GetDirectoryName(activePage.DocumentText), fileName);
                    }
                    else
                    {
                        fileName = CombinePath(Path.GetDirectoryName(mainForm.DocumentSettingsValue.SettingsFilePath), fileName);
                    }
                }
                if (File.Exists(fileName))
                {
                    // Argument 2 is passed to the prompt as a flag; false when omitted.
                    bool option = (bool)GetArgument(arguments, 2, Defaults.Boolean, false);
                    string folderArgument = GetArgument(arguments, 3, Defaults.String, "") as string;
                    string folder = "";

                    // The folder argument is passed on only when it is an absolute path; otherwise
                    // the prompt gets an empty folder.
                    if (!string.IsNullOrEmpty(folderArgument) && UiHelper.IsAbsolutePath(folderArgument))
                    {
                        folder = folderArgument;
                    }

                    bool cancelled;

                    result = mainForm.PromptForText(fileName, folder, option, out cancelled);

                    // A cancelled prompt is recorded on the shared context. This code only sets
                    // the flag and never clears it.
                    if (cancelled)
                    {
                        Context.PromptCancelled = true;
                    }

                    // The navigation controller is hidden only when some text came back.
                    if (!string.IsNullOrEmpty(result))
                    {
                        mainForm.NavigationController.Hide();
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Returns the node from argument 1, or null. In a table view the node must lie under the
        /// page's root node: it is then highlighted as argument 2 says and returned, otherwise null
        /// is returned. Outside a table view, or with no active page, the node is returned
        /// unchecked and nothing is highlighted.
        /// </summary>
        private object BindObject(List<ExpressionNode> arguments)
        {
            if (HasArguments(arguments, 1))
            {
                XmlTreeNode node = GetArgument(arguments, 1, Defaults.Node, null) as XmlTreeNode;
                bool highlight = (bool)GetArgument(arguments, 2, Defaults.Boolean, false);

                if (node != null)
                {
                    XmlGridEditor activePage = ActivePage;
                    if ((activePage != null) &&
                        activePage.IsTableView)
                    {
                        if (node.IsDescendantOf(activePage.RootNode, false))
                        {
                            activePage.HighlightNode(node, highlight);
                        }
                        else
                        {
                            return null;
                        }
                    }
                    return node;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the active page's host index while the bottom panel is open, else -1.
        /// </summary>
        private object GetPosition(List<ExpressionNode> arguments)
        {
            long result = -1L;
            if (mainForm.MainPanel.IsBottomPanelOpen)
            {
                XmlGridEditor activePage = ActivePage;
                if (activePage != null)
                {
                    result = activePage.GetHostIndex();
                }
            }

            return result;
        }

        /// <summary>
        /// Two longs give a long product. A double on either side makes the product a double, so 3
        /// * 2.5 gives 7.5. Any other type, a null argument node or too few arguments gives null.
        /// </summary>
        internal object Multiply(List<ExpressionNode> arguments)
        {
            object result = null;

            if (HasArguments(arguments, 2))
            {
                ExpressionNode leftNode = arguments[0];
                ExpressionNode rightNode = arguments[1];

                if ((leftNode != null) &&
                    (rightNode != null))
                {
                    object left = leftNode.Evaluate(Context);
                    object right = rightNode.Evaluate(Context);

                    if (left is long || left is double)
                    {
                        if (right is long || right is double)
                        {
                            if ((left is long) && (right is long))
                            {
                                result = (long)left * (long)right;
                            }
                            else
                            {
                                // Each side is widened to double before multiplying, because the
                                // conditional's type is double.
                                result = ((left is long) ? (long)left : (double)left) * ((right is long) ? (long)right : (double)right);
                            }
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Two longs use integer division, so 7 / 2 gives 3. With a double on either side the
        /// result is a double, so 7 / 2.0 gives 3.5. Other types give null.
        /// </summary>
        internal object Divide(List<ExpressionNode> arguments)
        {
            object result = null;

            if (HasArguments(arguments, 2))
            {
                ExpressionNode leftNode = arguments[0];
                ExpressionNode rightNode = arguments[1];

                if ((leftNode != null) &&
                    (rightNode != null))
                {
                    object left = leftNode.Evaluate(Context);
                    object right = rightNode.Evaluate(Context);

                    if (left is long || left is double)
                    {
                        if (right is long || right is double)
                        {
                            // Integer division by zero throws, and the empty catch turns that into
                            // a null result. Double division by zero does not throw; it gives
                            // infinity or NaN.
                            try
                            {
                                if ((left is long) && (right is long))
                                {
                                    result = (long)left / (long)right;
                                }
                                else
                                {
                                    result = ((left is long) ? (long)left : (double)left) / ((right is long) ? (long)right : (double)right);
                                }
                            }
                            catch
                            {
                            }
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Adds numbers the same way Multiply multiplies them. When either side is a string, both
        /// sides are joined as text, with numbers turned into text by ToString: 3 + "x" gives "3x",
        /// while 2 + 1.5 gives 3.5.
        /// </summary>
        internal object Add2(List<ExpressionNode> arguments)
        {
            object result = null;

            if (HasArguments(arguments, 2))
            {
                ExpressionNode leftNode = arguments[0];
                ExpressionNode rightNode = arguments[1];

                if ((leftNode != null) &&
                    (rightNode != null))
                {
                    object left = leftNode.Evaluate(Context);
                    object right = rightNode.Evaluate(Context);

                    // A null side becomes an empty string only when the other side is a string. So
                    // null + "a" gives "a", while null + 1 stays null.
                    if ((left == null) && (right is string))
                    {
                        left = "";
                    }
                    if ((right == null) && (left is string))
                    {
                        right = "";
                    }

                    if (left is long || left is double || left is string)
                    {
                        if (right is long || right is double || right is string)
                        {
                            // Strings are checked first, so a string on either side always means
                            // joining, never adding.
                            if ((left is string) || (right is string))
                            {
                                string leftText = ((left is string) ? (string)left : ((left is long) ? ((long)left).ToString() : ((double)left).ToString()));
                                string rightText = ((right is string) ? (string)right : ((right is long) ? ((long)right).ToString() : ((double)right).ToString()));

                                result = leftText + rightText;
                            }
                            else if ((left is long) && (right is long))
                            {
                                result = (long)left + (long)right;
                            }
                            else
                            {
                                result = ((left is long) ? (long)left : (double)left) + ((right is long) ? (long)right : (double)right);
                            }
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Same type rules as Multiply: long minus long stays long, a double on either side gives a
        /// double, and other types give null.
        /// </summary>
        internal object Subtract(List<ExpressionNode> arguments)
        {
            object result = null;

            if (HasArguments(arguments, 2))
            {
                ExpressionNode leftNode = arguments[0];
                ExpressionNode rightNode = arguments[1];

                if ((leftNode != null) &&
                    (rightNode != null))
                {
                    object left = leftNode.Evaluate(Context);
                    object right = rightNode.Evaluate(Context);

                    if (left is long || left is double)
                    {
                        if (right is long || right is double)
                        {
                            if ((left is long) && (right is long))
                            {
                                result = (long)left - (long)right;
                            }
                            else
                            {
                                result = ((left is long) ? (long)left : (double)left) - ((right is long) ? (long)right : (double)right);
                            }
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Sets the lookup document, element name and attribute name on the global frame from
        /// arguments 1 to 3. A null or omitted argument leaves that name unchanged. The find text
        /// from argument 4 is always assigned and falls back to "%", the matched text, when
        /// absent. Returns 1, or 0 when there are too few arguments.
        /// </summary>
        private object SetFormat2(List<ExpressionNode> arguments)
        {
            int count = arguments.Count;
            object value;
            string[] values = new string[4];

            if (HasArguments(arguments, 4))
            {
                for (int i = 0; i < 4; i++)
                {
                    values[i] = null;
                }

                // Argument i + 1 fills values[i], so argument 0 is never read here. The count
                // check stops at the end of the list when fewer than five elements were passed.
                for (int i = 0; (i < 4) && (i + 1 < count); i++)
                {
                    if (arguments[i + 1] != null)
                    {
                        value = arguments[i + 1].Evaluate(Context);
                        if (value != null)
                        {
                            // Each value is converted to text. A null argument node or null value
                            // leaves the slot null, and the matching name is then left alone.
                            values[i] = ConvertTo(Defaults.String, value) as string;
                        }
                    }
                }

                if (values[0] != null)
                {
                    Context.GlobalFrame.FileName = values[0];
                }
                if (values[1] != null)
                {
                    Context.GlobalFrame.ElementName = values[1];
                }
                if (values[2] != null)
                {
                    Context.GlobalFrame.AttributeName = values[2];
                }
                if (values[3] == null)
                {
                    values[3] = "%";
                }

                // FindText is written on every accepted call, unlike the three names above.
                Context.GlobalFrame.FindText = values[3];

                return 1L;
            }

            return 0L;
        }

        /// <summary>
        /// Returns the path of the current Frame; the arguments are not read.
        /// </summary>
        private object GetFrameStatus(List<ExpressionNode> arguments)
        {
            return Frame.Path;
        }

        /// <summary>
        /// Argument 1 picks a tab: 0 or omitted for the active tab, -1 for the secondary one, 1 for
        /// the third. Any other number, or no tab of that kind, returns "".
        /// </summary>
        private object GetSessionText(List<ExpressionNode> arguments)
        {
            long which = (long)GetArgument(arguments, 1, Defaults.Integer, 0L);
            XmlGridEditor page = null;

            if (which == 0)
            {
                page = mainForm.GetActiveTab();
            }
            else
            {
                if (which == -1)
                {
                    page = mainForm.GetSecondaryTab();
                }

                if (which == 1)
                {
                    page = mainForm.GetThirdTab();
                }
            }

            if (page != null)
            {
                return page.DocumentText;
            }

            return "";
        }

        /// <summary>
        /// Modes 1 to 4 switch the main panel to normal, compact, split or wide. Mode 0 changes
        /// nothing and only reports. Values outside 0..4 return 0 without touching the panel.
        /// </summary>
        private object SetViewMode(List<ExpressionNode> arguments)
        {
            long mode = (long)GetArgument(arguments, 1, Defaults.Integer, 0L);

            if ((mode >= 0) &&
                (mode <= 4))
            {
                if (mode == 1)
                {
                    mainForm.HandleViewChange(mainForm.MainPanel,
                                              MainForm.ControlKind.Normal);
                }
                if (mode == 2)
                {
                    mainForm.HandleViewChange(mainForm.MainPanel,
                                              MainForm.ControlKind.Compact);
                }
                if (mode == 3)
                {
                    mainForm.HandleViewChange(mainForm.MainPanel,
                                              MainForm.ControlKind.Split);
                }
                if (mode == 4)
                {
                    mainForm.HandleViewChange(mainForm.MainPanel,
                                              MainForm.ControlKind.Wide);
                }

                // The code returned reflects the panel's state after the change, checked in order:
                // split gives 2, an open bottom panel 3, collapsed 4, otherwise 1. A panel that is
                // split and also has its bottom panel open reports 2, so the code need not match
                // the requested mode.
                if (mainForm.MainPanel.IsSplit)
                {
                    return 2L;
                }
                if (mainForm.MainPanel.IsBottomPanelOpen)
                {
                    return 3L;
                }
                if (mainForm.MainPanel.IsCollapsed)
                {
                    return 4L;
                }

                return 1L;
            }

            return 0L;
        }

        /// <summary>
        /// Loads another script file, compiled against the current Frame, and runs it. Returns 1
        /// after a run or when no arguments were given, and 0 after a failed parse.
        /// </summary>
        private object OpenFrame(List<ExpressionNode> arguments)
        {
            if (HasArguments(arguments, 1))
            {
                string scriptPath = GetArgument(arguments, 1, Defaults.String, "") as string;

                // A relative script path is taken against the context's base directory, not the
                // working folder.
                if (!UiHelper.IsAbsolutePath(scriptPath))
                {
                    scriptPath = CombinePath(Context.BaseDirectory, scriptPath);
                }

                NodeBuilder parseResult;

                ScriptFile scriptFile =
                    mainForm.Compiler.LoadFile(scriptPath,
                                                 Frame,
                                                 out parseResult);

                if (parseResult.Success == true)
                {
                    // The loaded file's scope is released only after Execute returns.
                    scriptFile.Execute();
                    scriptFile.scope.Release();
                }
                else
                {
                    // On a failed parse, the parse result becomes the context's Result and Exited
                    // is set on the shared context. The script file is neither run nor released.
                    Context.Result = parseResult;
                    Context.Exited = true;

                    return 0L;
                }
            }

            return 1L;
        }

        /// <summary>
        /// Argument 0 only chooses the target: when it is omitted, the global frame is set
        /// instead of the current one. Arguments 1 to 7 are regex, in selection, match case, whole
        /// word, match start, skip read-only and the first number slot. A negative or absent value
        /// leaves that option alone, 0 clears it and a positive value sets it.
        /// </summary>
        private object ApplyStyle(List<ExpressionNode> arguments)
        {
            int count = arguments.Count;
            object[] values = new object[7];
            long[] flags = new long[7];

            bool isGlobal = false;

            // Starts with the current search frame; an omitted argument 0 switches to the global
            // frame below.
            ControlFrame frame = Context.FindSettings;

            // arguments[0] is read without a count check, so the list must hold at least one
            // element.
            ExpressionNode firstArgument = arguments[0];

            if (firstArgument.Kind == Defaults.Omitted)
            {
                isGlobal = true;
                frame = Context.GlobalFrame;
            }

            // Every flag starts at -1, meaning leave alone; a null argument node or null value
            // keeps it there. On the current frame, flags 1, -1, 0 turn regex on, leave in
            // selection alone and clear match case.
            for (int i = 0; i < 7; i++)
            {
                flags[i] = -1L;
            }
            for (int i = 0; (i < 7) && (i + 1 < count); i++)
            {
                if (arguments[i + 1] != null)
                {
                    values[i] = arguments[i + 1].Evaluate(Context);
                    if (values[i] != null)
                    {
                        // Values of other types go through ConvertTo, so each option is decided on
                        // the converted integer.
                        flags[i] = (long)ConvertTo(Defaults.Integer, values[i]);
                    }
                }
            }

            // On the global frame regex is always forced off, whatever was passed.
            if (isGlobal)
            {
                flags[0] = 0;
            }

            if (flags[0] >= 0)
            {
                // One flag drives both regex search and regex replace.
                frame.UseRegex = (flags[0] > 0);
                frame.RegexReplace = (flags[0] > 0);
            }
            if (flags[1] >= 0)
            {
                frame.InSelection = (flags[1] > 0);
                // In selection implies skip read-only and overrides an explicit skip argument,
                // because flags[5] is written here before skip read-only is applied.
                if (frame.InSelection == true)
                {
                    flags[5] = 1L;
                }
            }
            if (flags[2] >= 0)
            {
                frame.MatchCase = (flags[2] > 0);
            }
            if (flags[3] >= 0)
            {
                frame.WholeWord = (flags[3] > 0);
            }
            if (flags[4] >= 0)
            {
                frame.MatchStart = (flags[4] > 0);
            }
            if (flags[5] >= 0)
            {
                frame.SkipReadOnly = (flags[5] > 0);
            }
            if (flags[6] >= 0)
            {
                frame.fldNum[0] = (flags[6] > 0);
            }

            // Changing the current frame clears its modified flag and resets the active editor's
            // match and search range to the whole buffer, so the next search starts afresh.
            if (isGlobal == false)
            {
                frame.Modified = false;
                XmlGridEditor editor = ActivePage;
                if (editor != null)
                {
                    editor.CurrentMatch.Length = 0;
                    editor.CurrentMatch.Node = editor.SelectedNode;
                    if (editor.Buffer != null)
                    {
                        editor.Buffer.SetSelectionIndexed(1, 0, 0, (int)editor.Buffer.ByteLength);
                    }
                }
            }

            return 1L;
        }

        /// <summary>
        /// Returns the main panel's caret offset while it is split, else -1.
        /// </summary>
        private object GetLength(List<ExpressionNode> arguments)
        {
            long result = -1L;

            if (mainForm.MainPanel.IsSplit)
            {
                result = mainForm.MainPanel.GetCaretOffset();
            }

            return result;
        }

        // =======================================================================
        // VARIANT MANIPULATION BUILTINS
        // =======================================================================
        private object Compare(object left,
                               CompareOp op,
                               object right)
        {
            // Always returns 1 or 0 as a long. The branches run in order: a null side first, then
            // nodes compared by reference, then strings as text, then numbers. Any case no branch
            // handles, such as Less with a null side or Greater between strings, returns 0.
            object result = 0L;

            if ((left == null) || (right == null))
            {
                // Let object "null" be proven equal to "null" -- but considered not equal
                // to anything else
                if ((left == null) && (right == null))
                {
                    return (op == CompareOp.Equal) ? 1L : 0L;
                }

                if ((left is XmlTreeNode) || (right is XmlTreeNode))
                {
                    return (op == CompareOp.NotEqual) ? 1L : 0L;
                }

                // With one side null and a long on the other, null counts as zero for Equal and
                // NotEqual only. So null == 0 gives 1 and null != 5 gives 1.
                if ((left is long) || (right is long))
                {
                    long number = (left is long) ? (long)left : (long)right;
                    if (op == CompareOp.Equal)
                    {
                        return (number == 0L) ? 1L : 0L;
                    }
                    if (op == CompareOp.NotEqual)
                    {
                        return (number == 0L) ? 0L : 1L;
                    }
                }
            }
            else if ((left is XmlTreeNode) || (right is XmlTreeNode))
            {
                // The other side is cast with as, so a non-node becomes null. Equal then gives 1
                // only when both sides are the same node object.
                XmlTreeNode leftNode = left as XmlTreeNode;
                XmlTreeNode rightNode = right as XmlTreeNode;

                if (op == CompareOp.Equal)
                {
                    return object.ReferenceEquals(leftNode, rightNode) ? 1L : 0L;
                }
                if (op == CompareOp.NotEqual)
                {
                    return !object.ReferenceEquals(leftNode, rightNode) ? 1L : 0L;
                }
            }
            else if ((left is string) || (right is string))
            {
                // A number on the other side becomes text before an ordinal, case-sensitive
                // comparison: 5 == "5" gives 1, 5 == "5.0" gives 0.
                string leftText = (left is string) ? (string)left : ((left is long) ? ((long)left).ToString() : ((double)left).ToString());
                string rightText = (right is string) ? (string)right : ((right is long) ? ((long)right).ToString() : ((double)right).ToString());

                if (op == CompareOp.Equal)
                {
                    return (leftText == rightText) ? 1L : 0L;
                }
                if (op == CompareOp.NotEqual)
                {
                    return (leftText != rightText) ? 1L : 0L;
                }
            }
            else
            {
                bool isDouble = ((left is double) || (right is double));

                bool areEqual = false;

                if (isDouble)
                {
                    // Both sides are widened to double before boxing, since the conditional's type
                    // is double, so Equals compares values: 2 == 2.0 gives 1. Equals also treats
                    // NaN as equal to NaN.
                    areEqual =
                        object.Equals((left is long) ? (long)left : (double)left,
                                      (right is long) ? (long)right : (double)right);
                }

                bool matches = false;

                switch (op)
                {
                    case CompareOp.Equal:
                        // Without a double, both sides must be longs for these casts to succeed.
                        matches = ((isDouble) ? (areEqual) : ((long)left == (long)right));
                        break;

                    case CompareOp.NotEqual:
                        matches = ((isDouble) ? (!areEqual) : ((long)left != (long)right));
                        break;

                    case CompareOp.GreaterOrEqual:
                        matches = ((isDouble) ? (areEqual || ((left is long) ? (long)left : (double)left) >= ((right is long) ? (long)right : (double)right)) : ((long)left >= (long)right));
                        break;

                    case CompareOp.LessOrEqual:
                        matches = ((isDouble) ? (areEqual || ((left is long) ? (long)left : (double)left) <= ((right is long) ? (long)right : (double)right)) : ((long)left <= (long)right));
                        break;

                    // Greater and Less always compare through double, even for two longs.
                    case CompareOp.Greater:
                        matches = (((left is long) ? (long)left : (double)left) > ((right is long) ? (long)right : (double)right));
                        break;

                    case CompareOp.Less:
                        matches = (((left is long) ? (long)left : (double)left) < ((right is long) ? (long)right : (double)right));
                        break;
                }

                if (matches)
                {
                    result = 1L;
                }
            }

            return result;
        }

        /// <summary>
        /// Evaluates both argument nodes and hands them to Compare with Equal. Too few or null
        /// argument nodes give 0. The five builtins below follow the same pattern with their own
        /// operator.
        /// </summary>
        internal object EvaluateEqual(List<ExpressionNode> arguments)
        {
            if (HasArguments(arguments, 2))
            {
                ExpressionNode leftNode = arguments[0];
                ExpressionNode rightNode = arguments[1];

                if ((leftNode != null) &&
                    (rightNode != null))
                {
                    object left = leftNode.Evaluate(Context);
                    object right = rightNode.Evaluate(Context);

                    return Compare(left,
                                   CompareOp.Equal,
                                   right);
                }
            }

            return 0L;
        }

        /// <summary>
        /// Two null values give 0 here, since Compare treats null as equal only to null.
        /// </summary>
        internal object EvaluateNotEqual(List<ExpressionNode> arguments)
        {
            if (HasArguments(arguments, 2))
            {
                ExpressionNode leftNode = arguments[0];
                ExpressionNode rightNode = arguments[1];

                if ((leftNode != null) &&
                    (rightNode != null))
                {
                    object left = leftNode.Evaluate(Context);
                    object right = rightNode.Evaluate(Context);

                    return Compare(left,
                                   CompareOp.NotEqual,
                                   right);
                }
            }

            return 0L;
        }

        /// <summary>
        /// With a double side, Equals is tried before &lt;=, so equal values match even when only
        /// Equals reports them equal.
        /// </summary>
        internal object EvaluateLessOrEqual(List<ExpressionNode> arguments)
        {
            if (HasArguments(arguments, 2))
            {
                ExpressionNode leftNode = arguments[0];
                ExpressionNode rightNode = arguments[1];

                if ((leftNode != null) &&
                    (rightNode != null))
                {
                    object left = leftNode.Evaluate(Context);
                    object right = rightNode.Evaluate(Context);

                    return Compare(left,
                                   CompareOp.LessOrEqual,
                                   right);
                }
            }

            return 0L;
        }

        /// <summary>
        /// Mirrors EvaluateLessOrEqual with &gt;=.
        /// </summary>
        internal object EvaluateGreaterOrEqual(List<ExpressionNode> arguments)
        {
            if (HasArguments(arguments, 2))
            {
                ExpressionNode leftNode = arguments[0];
                ExpressionNode rightNode = arguments[1];

                if ((leftNode != null) &&
                    (rightNode != null))
                {
                    object left = leftNode.Evaluate(Context);
                    object right = rightNode.Evaluate(Context);

                    return Compare(left,
                                   CompareOp.GreaterOrEqual,
                                   right);
                }
            }

            return 0L;
        }

        /// <summary>
        /// Strings or a null side always give 0, because Compare handles only Equal and NotEqual in
        /// those branches.
        /// </summary>
        internal object EvaluateLess(List<ExpressionNode> arguments)
        {
            if (HasArguments(arguments, 2))
            {
                ExpressionNode leftNode = arguments[0];
                ExpressionNode rightNode = arguments[1];

                if ((leftNode != null) &&
                    (rightNode != null))
                {
                    object left = leftNode.Evaluate(Context);
                    object right = rightNode.Evaluate(Context);

                    return Compare(left,
                                   CompareOp.Less,
                                   right);
                }
            }

            return 0L;
        }

        /// <summary>
        /// Same limits as EvaluateLess, with &gt;.
        /// </summary>
        internal object EvaluateGreater(List<ExpressionNode> arguments)
        {
            if (HasArguments(arguments, 2))
            {
                ExpressionNode leftNode = arguments[0];
                ExpressionNode rightNode = arguments[1];

                if ((leftNode != null) &&
                    (rightNode != null))
                {
                    object left = leftNode.Evaluate(Context);
                    object right = rightNode.Evaluate(Context);

                    return Compare(left,
                                   CompareOp.Greater,
                                   right);
                }
            }

            return 0L;
        }

        private object RequestBreak(List<ExpressionNode> arguments)
        {
            // Sets Stopped on the shared context; the call itself yields no value.
            Context.Stopped = true;

            return null;        // Always null
        }

        private object RequestExit(List<ExpressionNode> arguments)
        {
            // Sets Exited on the shared context; the call itself yields no value.
            Context.Exited = true;

            return null;        // Always null
        }

        /// <summary>
        /// Arguments 1 to 3 set the parent, ancestor and outer ancestor conditions. A null or
        /// omitted argument keeps the current value. Argument 0 being omitted selects the global
        /// frame.
        /// </summary>
        private object SetTextStyle(List<ExpressionNode> arguments)
        {
            int count = arguments.Count;
            object value;
            string[] values = new string[3];

            bool isGlobal = false;

            ControlFrame frame = Context.FindSettings;

            // As in ApplyStyle, element 0 must exist, and an omitted argument 0 picks the global
            // frame.
            ExpressionNode firstArgument = arguments[0];

            if (firstArgument.Kind == Defaults.Omitted)
            {
                isGlobal = true;
                frame = Context.GlobalFrame;
            }

            int i;
            for (i = 0; i < 3; i++)
            {
                values[i] = null;
            }
            // Argument i + 1 fills values[i]. Each value is converted to text, and a null leaves
            // that condition alone.
            for (i = 0; (i < 3) && (i + 1 < count); i++)
            {
                if (arguments[i + 1] != null)
                {
                    value = arguments[i + 1].Evaluate(Context);
                    if (value != null)
                    {
                        values[i] = ConvertTo(Defaults.String, value) as string;
                    }
                }
            }

            bool changed = false;

            // The change flag is raised only for real differences, so repeating the same
            // conditions does not reset the editor's search state.
            if ((values[0] != null) && (frame.Condition1 != values[0]))
            {
                changed = true;

                frame.Condition1 = values[0];
            }
            if ((values[1] != null) && (frame.Condition2 != values[1]))
            {
                changed = true;

                frame.Condition2 = values[1];
            }
            if ((values[2] != null) && (frame.Condition3 != values[2]))
            {
                changed = true;

                frame.Condition3 = values[2];
            }

            // The global frame never touches the editor. The current frame resets the editor only
            // when a condition really changed.
            if (isGlobal == false)
            {
                if (changed == true)
                {
                    frame.Modified = false;
                    XmlGridEditor editor = ActivePage;
                    if (editor != null)
                    {
                        editor.CurrentMatch.Length = 0;
                        editor.CurrentMatch.Node = editor.SelectedNode;
                        if (editor.Buffer != null)
                        {
                            editor.Buffer.SetSelectionIndexed(1, 0, 0, (int)editor.Buffer.ByteLength);
                        }
                    }
                }
            }

            // Returns 1 whether or not anything changed.
            return 1L;
        }
    }
}

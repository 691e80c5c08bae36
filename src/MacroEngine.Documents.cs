/*
 * These are built-in macro functions. Each one receives its arguments as a list of ExpressionNode
 * and returns an object, usually a long status where 1 means done and 0 means nothing was done, or
 * else a list, a string or an XmlTreeNode. Arguments are read in one of two ways: through
 * GetArgument, using a 1-based position with a type tag and a default, or by evaluating args[i]
 * directly against Context. Most editor functions work on ActivePage and branch on IsTableView,
 * choosing between grid operations and operations on the text Buffer. File and folder functions
 * resolve relative paths against Context.WorkingFolder, and functions that need the main window do
 * nothing when IsHeadless is set.
 */
using System.Linq;

namespace XmlEditor
{
   internal partial class MacroEngine
   {
      /// <summary>
      /// Argument 1 is a space count (default 2), argument 2 a tab count (default 0), and argument
      /// 3 a line-ending selector from 0 to 2. A tab count above zero wins, and the space count is
      /// then dropped. Returns 1 after indenting, or 0 when there is no table-view editor.
      /// </summary>
      private object InsertIndentation(System.Collections.Generic.List<ExpressionNode> args)
      {
         XmlGridEditor editor = ActivePage;
         if (editor != null && editor.IsTableView)
         {
            long num = (long)GetArgument(args, 1, Defaults.LongArg, 2L);
            long num2 = (long)GetArgument(args, 2, Defaults.LongArg, 0L);
            long num3 = (long)GetArgument(args, 3, Defaults.LongArg, 0L);
            // Negative space counts are clamped to 0 before the tab count is checked.
            if (num < 0L)
            {
               num = 0L;
            }

            // Example: arguments (4, 3) give num=0 and num2=3, so the indent is three tabs.
            // Arguments (0, 0) take the else branch, where num2 stays 0 and num becomes 1, so the
            // indent is one space.
            if (num2 > 0L)
            {
               num = 0L;
            }
            else
            {
               num2 = 0L;
               if (num == 0L)
               {
                  num = 1L;
               }
            }

            // Any selector outside 0..2 falls back to 0, which keeps the CRLF ending set just
            // below.
            if (num3 < 0L || num3 > 2L)
            {
               num3 = 0L;
            }

            // After the normalisation above, one of num or num2 is always at least 1, so this
            // branch runs whenever a table-view editor is active.
            if ((num + num2) > 0L)
            {
               string esol = "\r\n";
               if (num3 == 1L)
               {
                  esol = "\n";
               }
               if (num3 == 2L)
               {
                  esol = "\r";
               }
               // The fill character is a space when a space count survives and a tab otherwise,
               // and rowcount carries the matching count narrowed to int.
               char ct = num > 0L ? ' ' : '\t';
               int rowcount = num > 0L ? (int)num : (int)num2;
               // The previous cursor is kept here and restored at the end, and
               // BeginUpdate/EndUpdate bracket ApplyIndent so the grid is updated in a single
               // pass.
               System.Windows.Forms.Cursor cursor = UiHelper.SetCursor(System.Windows.Forms.Cursors.WaitCursor);
               UiHelper.BeginUpdate(editor.Grid);
               editor.ApplyIndent(ct, rowcount, esol);
               UiHelper.EndUpdate(editor.Grid);
               UiHelper.SetCursor(cursor);
               return 1L;
            }
         }

         return 0L;
      }

      /// <summary>
      /// Shows the editor's tool window using Context.ShowModal. If that call returns true, the
      /// method polls every 10 ms until PeerDocument refers to a different object than before. It
      /// then returns the first child of the new peer's root node. It returns null on timeout, on a
      /// false return, or when there is no table-view editor.
      /// </summary>
      private object WaitForResult(System.Collections.Generic.List<ExpressionNode> args)
      {
         XmlGridEditor editor = ActivePage;
         if (editor != null && editor.IsTableView)
         {
            // The peer is captured before the window opens, so the loop can detect a replacement
            // by comparing references rather than contents.
            XmlGridEditor previousPeer = PeerDocument;

            if (editor.ShowToolWindow(Context.ShowModal))
            {
               int num = 0;
               while (previousPeer == PeerDocument)
               {
                  System.Threading.Thread.Sleep(10);
                  num++;
                  // num passes 100 on the 101st poll, so the wait gives up after roughly 1010 ms
                  // of sleeping.
                  if (num > 100)
                  {
                     return null;
                  }
               }
               return PeerDocument.RootNode.ChildrenOrEmpty[0];
            }
         }

         return null;
      }

      /// <summary>
      /// Argument 3 (default true) limits the search to the top folder, and false searches every
      /// subfolder.
      /// </summary>
      private object GetFiles(System.Collections.Generic.List<ExpressionNode> args)
      {
         // Return list containing matching file names in the folder named in argument 1 using pattern in argument 2
         // List is empty if no matches are found
         System.Collections.Generic.List<string> list = new System.Collections.Generic.List<string>();
         if (HasArguments(args, 1))
         {
            System.IO.SearchOption searchOption = System.IO.SearchOption.TopDirectoryOnly;

            string folder = GetArgument(args, 1, Defaults.StringArg, "") as string;
            string pattern = GetArgument(args, 2, Defaults.StringArg, @"*") as string;
            bool topDirOnly = (bool)GetArgument(args, 3, Defaults.BoolArg, true);

            // A null or empty pattern becomes "*", so every file matches.
            if (string.IsNullOrEmpty(pattern)) { pattern = @"*"; }
            // A relative folder is joined to Context.WorkingFolder through CombinePath before
            // searching.
            if (!UiHelper.IsAbsolutePath(folder))
            {
               folder = CombinePath(Context.WorkingFolder, folder);
            }

            if (!topDirOnly)
            {
               searchOption = System.IO.SearchOption.AllDirectories;
            }

            try
            {
               // EnumerateFiles is lazy, so ToList forces the whole walk inside the try. Errors
               // hit partway through, such as an unreadable subfolder, are therefore caught here
               // too.
               list = System.IO.Directory.EnumerateFiles(folder, pattern, searchOption).ToList();
            }
            catch (System.Exception exc)
            {
               // On any exception an error box is shown and the empty list created at the start is
               // returned, because the assignment above never completed.
               UiHelper.ShowMessage(MessageType.Error, "Exception in GetFiles", exc.Message, System.Windows.Forms.MessageBoxButtons.OK);
            }
         }
         return list;
      }

      /// <summary>
      /// Works the same way as GetFiles for argument handling, path resolution and error reporting,
      /// but returns folder paths instead of file paths.
      /// </summary>
      private object GetDirectories(System.Collections.Generic.List<ExpressionNode> args)
      {
         // Return list containing matching folders in the folder named in argument 1 using optional pattern in argument 2 and searching whole tree depending on argument 3
         // List is empty if no matches are found
         System.Collections.Generic.List<string> list = new System.Collections.Generic.List<string>();

         if (HasArguments(args, 1))
         {
            System.IO.SearchOption searchOption = System.IO.SearchOption.TopDirectoryOnly;

            string folder = GetArgument(args, 1, Defaults.StringArg, "") as string;
            string pattern = GetArgument(args, 2, Defaults.StringArg, @"*") as string;
            bool topDirOnly = (bool)GetArgument(args, 3, Defaults.BoolArg, true);

            if (string.IsNullOrEmpty(pattern)) { pattern = @"*"; }
            if (!UiHelper.IsAbsolutePath(folder))
            {
               folder = CombinePath(Context.WorkingFolder, folder);
            }

            if (!topDirOnly)
            {
               searchOption = System.IO.SearchOption.AllDirectories;
            }

            try
            {
               // Directory.GetDirectories returns an array, which ToList copies into the
               // List<string> type this function returns.
               list = System.IO.Directory.GetDirectories(folder, pattern, searchOption).ToList();
            }
            catch (System.Exception exc)
            {
               UiHelper.ShowMessage(MessageType.Error, "Exception in GetDirectories", exc.Message, System.Windows.Forms.MessageBoxButtons.OK);
            }
         }

         return list;
      }

      /// <summary>
      /// Finds a tab by path and closes it through TryCloseTab. An empty argument 1 targets the
      /// active editor's document. Returns 1 after the close call, 2 when the user answers No to
      /// the warning, and 0 when no tab matches or the engine is headless.
      /// </summary>
      private object ActivateTab(System.Collections.Generic.List<ExpressionNode> args)
      {
         object result = 0L;
         if (!IsHeadless)
         {
            string text = GetArgument(args, 1, Defaults.StringArg, "") as string;
            // Appending "" turns a null argument into an empty string. The text as typed is kept
            // so it can be tried as a tab key when the resolved full path matches no tab.
            string textinput = text + "";

            if (string.IsNullOrEmpty(text))
            {
               XmlGridEditor editor = ActivePage;
               if (editor != null)
               {
                  text = editor.DocumentText;
               }
            }
            else
            {
               if (!UiHelper.IsAbsolutePath(text))
               {
                  text = CombinePath(Context.WorkingFolder, text);
               }
            }
            if (!string.IsNullOrEmpty(text))
            {
               System.Windows.Forms.TabPage tabPage = mainForm.MainPanel.FindTab(text);
               // The raw text is tried only when an argument was actually given, not when text
               // came from the active editor.
               if (tabPage == null && !string.IsNullOrEmpty(textinput))
               {
                  tabPage = mainForm.MainPanel.FindTab(textinput);
               }
               if (tabPage != null)
               {
                  // The tab for Frame.Path is looked up. When its editor is modified and shows the
                  // same document as the target, a Yes/No warning is raised with No as the default
                  // button.
                  System.Windows.Forms.TabPage tabPage2 = mainForm.MainPanel.FindTab(Frame.Path);
                  if (tabPage2 != null)
                  {
                     XmlGridEditor targetEditor = mainForm.MainPanel.GetEditorForPage(tabPage);
                     XmlGridEditor optionsEditor = mainForm.MainPanel.GetEditorForPage(tabPage2);

                     // The third argument true makes string.Compare ignore case, so paths that
                     // differ only in letter case count as the same document.
                     if (optionsEditor != null && optionsEditor.IsModified && string.Compare(optionsEditor.DocumentText, targetEditor.DocumentText, true) == 0)
                     {
                        System.Windows.Forms.DialogResult dialogResult = UiHelper.ShowMessage(MessageType.Warning, UiHelper.Decode(new byte[] { 148, 181, 166, 181, 188, 191, 160, 181, 162, 247, 163, 240, 179, 184, 181, 179, 187 }, 208), UiHelper.Decode(new byte[] { 201, 226, 173, 244, 226, 248, 173, 255, 232, 236, 225, 225, 244, 173, 250, 236, 227, 249, 173, 249, 226, 173, 238, 225, 226, 254, 232, 173, 249, 229, 232, 173, 248, 227, 254, 236, 251, 232, 233, 173, 254, 238, 255, 228, 253, 249, 173, 235, 228, 225, 232, 173, 170 }, 141) + System.IO.Path.GetFileName(optionsEditor.DocumentText) + UiHelper.Decode(new byte[] { 29, 26, 91, 84, 94, 26, 86, 85, 73, 95, 26, 91, 86, 86, 26, 89, 82, 91, 84, 93, 95, 73, 5 }, 58), System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxDefaultButton.Button2);
                        if (dialogResult == System.Windows.Forms.DialogResult.No)
                        {
                           return 2L;
                        }
                     }
                  }

                  // The value returned by TryCloseTab is not checked, so this path returns 1
                  // whatever the close outcome.
                  mainForm.TryCloseTab(tabPage, true);
                  return 1L;
               }
            }
         }

         return result;
      }

      /// <summary>
      /// Returns 1 when argument 2 occurs in argument 1 and 0 otherwise. An empty or missing search
      /// text returns 1 straight away, even against empty text. Argument 3 (default false) turns on
      /// case-insensitive matching.
      /// </summary>
      private object StringContains(System.Collections.Generic.List<ExpressionNode> args)
      {
         object result = 0L;

         // Must have 2 arguments
         if (HasArguments(args, 2))
         {
            // The first argument is evaluated directly with EvaluateString rather than through
            // GetArgument.
            string primaryText = EvaluateString(args[0]);
            string textToFind = GetArgument(args, 2, Defaults.StringArg, "") as string;
            bool ignoreCase = (bool)GetArgument(args, 3, Defaults.BoolArg, false);

            if (string.IsNullOrEmpty(textToFind))
            {
               return 1L;
            }
            // A null or empty primary text with a non-empty search text gives 0.
            if (!string.IsNullOrEmpty(primaryText))
            {
               if (ignoreCase)
               {
                  // Both sides are lowered with the current culture. For example, "Hello" and "LL"
                  // give 1 with the flag set and 0 without it.
                  primaryText = primaryText.ToLower();
                  textToFind = textToFind.ToLower();
               }
               if (primaryText.Contains(textToFind))
               {
                  return 1L;
               }
            }
         }

         return result;
      }

      /// <summary>
      /// Ignores its arguments and reports Context.FindSettings.Modified as 1 or 0. ApplyOptions
      /// clears this flag whenever it changes the local frame.
      /// </summary>
      private object IsDocumentModified(System.Collections.Generic.List<ExpressionNode> args)
      {
         return Context.FindSettings.Modified ? 1L : 0L;
      }

      /// <summary>
      /// Passes the arguments to FindText with true as its second argument.
      /// </summary>
      private object FindLastIndex(System.Collections.Generic.List<ExpressionNode> args)
      {
         return FindText(args, true);
      }

      /// <summary>
      /// Argument 1 (default false) is passed as the second argument to FormatWithWaitCursor in
      /// table view, and that call's result becomes 1 or 0. In text view it calls
      /// Buffer.InsertDateTime and always reports 1. Returns 0 when there is no active editor.
      /// </summary>
      private object StopRecording(System.Collections.Generic.List<ExpressionNode> args)
      {
         XmlGridEditor editor = ActivePage;
         if (editor != null)
         {
            bool matchCase = (bool)GetArgument(args, 1, Defaults.BoolArg, false);

            bool result = true;
            if (editor.IsTableView)
            {
               result = editor.FormatWithWaitCursor(false, matchCase);
            }
            else
            {
               editor.Buffer.InsertDateTime();
            }
            return result ? 1L : 0L;
         }
         return 0L;
      }

      /// <summary>
      /// Argument 3 is a start index and argument 4 an inclusive end index, so despite its name,
      /// count holds a position. A forward search runs from the start up to the end, and a reverse
      /// search from the start down to the end. Out-of-range or negative bounds are clamped, and
      /// negative ones default to the whole list in the search direction. Example: for a 5-item
      /// list searched forward from start 1 with no end, count becomes 4, rangeCt is 4, and IndexOf
      /// covers indexes 1 to 4.
      /// </summary>
      private object FindIndex(System.Collections.Generic.List<ExpressionNode> args, bool reverse)
      {
         // Index of an item in a list, or -1 for error or not found
         // Argument 1 is a list
         // Argument 2 is the item

         if (HasArguments(args, 2))
         {
            ExpressionNode fromList = args[0];
            ExpressionNode fromItem = args[1];
            if (fromList != null && fromItem != null)
            {
               object item = fromItem.Evaluate(Context);
               // -1 means the bound was not given. If argument 3 or 4 evaluates to something other
               // than a long, the method skips the search and returns -1.
               object fromStart = (long)-1L;
               object fromCt = (long)-1L;
               if (args.Count > 2)
               {
                  fromStart = args[2].Evaluate(Context);
               }
               if (args.Count > 3)
               {
                  fromCt = args[3].Evaluate(Context);
               }
               if ((fromStart is long) && (fromCt is long))
               {
                  int index1 = (int)((long)fromStart);
                  int count = (int)((long)fromCt);

                  // GetStorage yields the list object the variable holds. A storage type other
                  // than the three list types leaves listCt at 0.
                  object obj = fromList.GetStorage(Context);

                  int listCt = 0;
                  if (obj is System.Collections.Generic.List<long>)
                  {
                     listCt = (obj as System.Collections.Generic.List<long>).Count();
                  }
                  if (obj is System.Collections.Generic.List<XmlTreeNode>)
                  {
                     listCt = (obj as System.Collections.Generic.List<XmlTreeNode>).Count();
                  }
                  if (obj is System.Collections.Generic.List<string>)
                  {
                     listCt = (obj as System.Collections.Generic.List<string>).Count();
                  }

                  // For an empty list both bounds end up at -1 and 0 in some order, so rangeCt is
                  // 0 and the method returns -1.
                  if (index1 >= listCt)
                  {
                     index1 = listCt - 1;
                  }
                  if (index1 < 0)
                  {
                     index1 = reverse == true ? listCt - 1 : 0;
                  }

                  if (count >= listCt)
                  {
                     count = listCt - 1;
                  }
                  if (count < 0)
                  {
                     count = reverse == true ? 0 : listCt - 1;
                  }

                  // When the start lies past the end in the search direction, rangeCt is 0 or less
                  // and -1 is returned. For example, a forward search with start 3 and end 1 gives
                  // -1. A reverse search with default bounds on 5 items gives index1=4, count=0
                  // and rangeCt=5, which covers 4 down to 0.
                  int rangeCt = reverse == true ? (index1 - count) + 1 : (count - index1) + 1;

                  if (rangeCt > 0)
                  {
                     if (obj is System.Collections.Generic.List<long>)
                     {
                        System.Collections.Generic.List<long> intList = obj as System.Collections.Generic.List<long>;

                        // The sought value is converted to long, so a numeric string can match a
                        // number list, depending on ConvertTo.
                        long intitem = (long)ConvertTo(Defaults.LongArg, item);

                        return reverse == true ? (long)intList.LastIndexOf(intitem, index1, rangeCt) : (long)intList.IndexOf(intitem, index1, rangeCt);
                     }

                     if (obj is System.Collections.Generic.List<XmlTreeNode>)
                     {
                        System.Collections.Generic.List<XmlTreeNode> itemList = obj as System.Collections.Generic.List<XmlTreeNode>;
                        // Node lists are searched only when the item itself is an XmlTreeNode,
                        // matched by the list's default equality. Any other item falls through to
                        // -1.
                        if (item is XmlTreeNode)
                        {
                           return reverse == true ? (long)itemList.LastIndexOf(item as XmlTreeNode, index1, rangeCt) : (long)itemList.IndexOf(item as XmlTreeNode, index1, rangeCt);
                        }
                     }

                     if (obj is System.Collections.Generic.List<string>)
                     {
                        System.Collections.Generic.List<string> txtList = obj as System.Collections.Generic.List<string>;
                        // The item is converted to string and matched as an exact, case-sensitive
                        // equality.
                        string txtItem = (string)ConvertTo(Defaults.StringArg, item);

                        return reverse == true ? (long)txtList.LastIndexOf(txtItem, index1, rangeCt) : (long)txtList.IndexOf(txtItem, index1, rangeCt);
                     }
                  }
               }
            }
         }

         return -1L;
      }

      /// <summary>
      /// Renames the node given as argument 1 to the text of argument 2, converted with
      /// KeyValidator.ToInvariantString. The node must lie under the active editor's root and be
      /// editable, and CanRenameNode must accept the new name. Returns the node when the rename is
      /// accepted and null otherwise.
      /// </summary>
      private object FindMatch(System.Collections.Generic.List<ExpressionNode> args)
      {
         XmlGridEditor editor = ActivePage;

         if (HasArguments(args, 2))
         {
            ExpressionNode fromVariable = args[0];
            ExpressionNode fromText = args[1];

            object obj1 = fromVariable.Evaluate(Context);
            XmlTreeNode listResult = obj1 as XmlTreeNode;
            if (listResult != null && editor != null)
            {
               if (!listResult.IsDescendantOf(editor.RootNode, false) || !listResult.IsEditable())
               {
                  return null;
               }

               object obj2 = fromText.Evaluate(Context);
               string searchString = KeyValidator.ToInvariantString(obj2);
               if (editor.CanRenameNode(listResult, searchString))
               {
                  // IsModified is set before RenameNode runs, so it stays true even when
                  // RenameNode returns false.
                  editor.IsModified = true;
                  // The root is replaced, the grid rebuilt and the cell shown when the rename
                  // reports true or the node has a SourceIndex of 0 or more. The node is returned
                  // in either case.
                  if (editor.RenameNode(listResult, searchString) || listResult.SourceIndex >= 0)
                  {
                     editor.ReplaceRootNode(editor.RootNode, false);
                     editor.RebuildGrid(false, true);
                     editor.ShowCell(false);
                  }

                  return listResult;
               }
               return null;
            }
         }
         return null;
      }

      /// <summary>
      /// Argument 1 maps 1 to bold and 2 to italic, and any other value sets neither; these flags
      /// go to SyncView in table view. Text view ignores the argument and calls Buffer.CopyText.
      /// Returns 1 whenever an editor exists.
      /// </summary>
      private object SetSelectionMode(System.Collections.Generic.List<ExpressionNode> args)
      {
         XmlGridEditor editor = ActivePage;
         if (editor != null)
         {
            bool bold = false;
            bool italic = false;

            long buttonSetting = (long)GetArgument(args, 1, Defaults.LongArg, 0L);
            if (buttonSetting == 1L)
            {
               bold = true;
            }
            if (buttonSetting == 2L)
            {
               italic = true;
            }

            if (editor.IsTableView)
            {
               editor.SyncView(bold, italic);
            }
            else
            {
               editor.Buffer.CopyText();
            }
            return 1L;
         }
         return 0L;
      }

      /// <summary>
      /// Closes HostWindow only when the active editor is in table view and a host window exists,
      /// and returns 1 after Close. It returns 0 in every other case.
      /// </summary>
      private object CloseHostWindow(System.Collections.Generic.List<ExpressionNode> args)
      {
         XmlGridEditor editor = ActivePage;
         if (editor != null)
         {
            System.Windows.Forms.Form hostWindow = HostWindow;

            if (editor.IsTableView && hostWindow != null)
            {
               hostWindow.Close();
               return 1L;
            }
         }

         return 0L;
      }

      /// <summary>
      /// Argument 1 (default 1) chooses ReplaceWithComments when it equals 1 and FormatCommentNodes
      /// for any other value. The long returned by that call is the result, and 0 is returned
      /// without a table-view editor.
      /// </summary>
      private object GetCaretLine(System.Collections.Generic.List<ExpressionNode> args)
      {
         long result = 0L;
         XmlGridEditor editor = ActivePage;
         if (editor != null && editor.IsTableView)
         {
            long listArg = (long)GetArgument(args, 1, Defaults.LongArg, (long)1L);
            if (listArg == 1L)
            {
               result = editor.ReplaceWithComments();
            }
            else
            {
               result = editor.FormatCommentNodes();
            }
         }

         return result;
      }

      /// <summary>
      /// The sign of argument 1 gives the enable flag and its size picks the operation: 1 is
      /// MarkNodeOrder, 2 is IndentNode, 3 is ChangeOutlineLevel and 4 is ExpandAll. For example,
      /// -2 calls IndentNode(false, node). Argument 2 is used only by modes 1 and 2. Any other
      /// mode, including 0, does nothing yet still returns 1 in table view.
      /// </summary>
      private object ApplyFormatting(System.Collections.Generic.List<ExpressionNode> args)
      {
         XmlGridEditor editor = ActivePage;
         if (editor != null)
         {
            long mode = (long)GetArgument(args, 1, Defaults.LongArg, 0L);
            XmlTreeNode node = GetArgument(args, 2, Defaults.NodeArg, null) as XmlTreeNode;
            bool enable = mode > 0L;

            if (editor.IsTableView)
            {
               switch (mode)
               {
                  case -1L:
                  case 1L:
                     editor.MarkNodeOrder(enable ? 1 : 0, node);
                     break;
                  case -2L:
                  case 2L:
                     editor.IndentNode(enable, node);
                     break;
                  case -3L:
                  case 3L:
                     editor.ChangeOutlineLevel(enable);
                     break;
                  case -4L:
                  case 4L:
                     editor.ExpandAll(enable);
                     break;
                  default:
                     break;
               }
               return 1L;
            }
         }
         return 0L;
      }

      /// <summary>
      /// Returns the clipboard text from UiHelper, passing true and the main form's
      /// IsSyntaxHighlighted flag.
      /// </summary>
      private object GetClipboardText(System.Collections.Generic.List<ExpressionNode> args)
      {
         string cl = UiHelper.GetClipboardText(true, mainForm.IsSyntaxHighlighted);
         return cl;
      }

      /// <summary>
      /// Appends argument 2 to the list variable named by argument 1. A single value is converted
      /// to the list's element type and added, giving a result of 1. When the value expression is a
      /// list of the same element type, all its items are added and the result is its count. The
      /// result stays 0 when the target is not one of the three list types or the value list's type
      /// differs.
      /// </summary>
      private object AppendToList(System.Collections.Generic.List<ExpressionNode> args)
      {
         long result = 0L;

         if (HasArguments(args, 2))
         {
            ExpressionNode fromList = args[0];
            ExpressionNode fromValue = args[1];

            if (fromList != null && fromValue != null)
            {
               object obj2 = fromValue.Evaluate(Context);

               object obj3 = fromList.GetStorage(Context);
               if (obj3 is System.Collections.Generic.List<long>)
               {
                  // IsList on the value expression, not the runtime type of obj2, decides whether
                  // to add one item or a range.
                  if (!fromValue.IsList)
                  {
                     long numberValue = (long)ConvertTo(Defaults.LongArg, obj2);
                     (obj3 as System.Collections.Generic.List<long>).Add(numberValue);
                     result = 1L;
                  }
                  else
                  {
                     System.Collections.Generic.List<long> numberList = obj2 as System.Collections.Generic.List<long>;
                     // A list whose element type differs from the target fails the as cast, so
                     // nothing is added and no item-by-item conversion is tried.
                     if (numberList != null)
                     {
                        (obj3 as System.Collections.Generic.List<long>).AddRange(numberList);
                        result = numberList.Count();
                     }
                  }
               }

               if (obj3 is System.Collections.Generic.List<string>)
               {
                  if (!fromValue.IsList)
                  {
                     string textValue = KeyValidator.ToInvariantString(obj2);
                     (obj3 as System.Collections.Generic.List<string>).Add(textValue);
                     result = 1L;
                  }
                  else
                  {
                     System.Collections.Generic.List<string> textList = obj2 as System.Collections.Generic.List<string>;
                     if (textList != null)
                     {
                        (obj3 as System.Collections.Generic.List<string>).AddRange(textList);
                        result = textList.Count();
                     }
                  }
               }

               if (obj3 is System.Collections.Generic.List<XmlTreeNode>)
               {
                  if (!fromValue.IsList)
                  {
                     // If ConvertTo yields something other than an XmlTreeNode, the as cast gives
                     // null and that null is added as an item.
                     XmlTreeNode codeValue = ConvertTo(Defaults.NodeArg, obj2) as XmlTreeNode;
                     (obj3 as System.Collections.Generic.List<XmlTreeNode>).Add(codeValue);
                     result = 1L;
                  }
                  else
                  {
                     System.Collections.Generic.List<XmlTreeNode> codeList = obj2 as System.Collections.Generic.List<XmlTreeNode>;
                     if (codeList != null)
                     {
                        (obj3 as System.Collections.Generic.List<XmlTreeNode>).AddRange(codeList);
                        result = codeList.Count();
                     }
                  }
               }
            }
         }
         return result;
      }

      /// <summary>
      /// Relative paths are joined to Context.WorkingFolder. A missing file or any read exception
      /// silently returns an empty list, with no message box, unlike GetFiles.
      /// </summary>
      private object ReadFileLines(System.Collections.Generic.List<ExpressionNode> args)
      {
         // load a list with contents of a file
         System.Collections.Generic.List<string> result = new System.Collections.Generic.List<string>();

         if (HasArguments(args, 1))
         {
            string hfilePath = GetArgument(args, 1, Defaults.StringArg, "") as string;

            if (!UiHelper.IsAbsolutePath(hfilePath))
            {
               hfilePath = CombinePath(Context.WorkingFolder, hfilePath);
            }

            System.Text.Encoding chenc = null;

            // checking encoding
            if (args.Count >= 2)
            {
               // The optional second argument is evaluated directly, converted to long and mapped
               // through ToEncoding.
               ExpressionNode t2 = args[1];
               object obj = t2.Evaluate(Context);

               chenc = ToEncoding((long)ConvertTo(Defaults.LongArg, obj));
            }

            if (System.IO.File.Exists(hfilePath))
            {
               try
               {
                  // When no encoding was chosen, or ToEncoding returned null, ReadAllLines uses
                  // its default UTF-8 reading with byte-order-mark detection.
                  result = chenc != null ? System.IO.File.ReadAllLines(hfilePath, chenc).ToList() : System.IO.File.ReadAllLines(hfilePath).ToList();
               }
               catch
               {
               }
            }
         }
         return result;
      }

      /// <summary>
      /// In table view, argument 1 (default false) goes to ExecuteWithCursor. In text view the
      /// method calls Buffer.ClearSelection2. Returns 1 whenever an editor exists.
      /// </summary>
      private object SetAutoIndent(System.Collections.Generic.List<ExpressionNode> args)
      {
         XmlGridEditor editor = ActivePage;
         if (editor != null)
         {
            bool onlyCurrentTab = (bool)GetArgument(args, 1, Defaults.BoolArg, false);

            if (editor.IsTableView)
            {
               editor.ExecuteWithCursor(onlyCurrentTab);
            }
            else
            {
               editor.Buffer.ClearSelection2();
            }
            return 1L;
         }

         return 0L;
      }

      /// <summary>
      /// Returns the first child of the node given as argument 1. When that child is a text marker,
      /// it returns the marker's own first child instead, going down one level only. Returns null
      /// for a missing argument, a non-node value or a childless node.
      /// </summary>
      private object GetFirstItem(System.Collections.Generic.List<ExpressionNode> args)
      {
         if (HasArguments(args, 1))
         {
            ExpressionNode t2 = args[0];
            object obj = t2.Evaluate(Context);
            if (obj is XmlTreeNode)
            {
               XmlTreeNode list = obj as XmlTreeNode;
               if (list.ChildCount > 0)
               {
                  if (list.ChildrenOrEmpty[0].IsTextMarker == true)
                  {
                     return list.ChildrenOrEmpty[0].ChildrenOrEmpty[0];
                  }
                  else
                  {
                     return list.ChildrenOrEmpty[0];
                  }
               }
            }
         }
         return null;
      }

      /// <summary>
      /// Opens the document named by argument 1 through mainForm.OpenDocument, with argument 2
      /// (default -1) as the position. Returns 1 for a table-view editor, 2 for a text editor, and
      /// 0 when nothing opens or the engine is headless.
      /// </summary>
      private object OpenFile(System.Collections.Generic.List<ExpressionNode> args)
      {
         // flow command to activate a tab by label or name
         if (!IsHeadless && HasArguments(args, 1))
         {
            string text = GetArgument(args, 1, Defaults.StringArg, "") as string;
            string textinput = "";
            long lposn = (long)GetArgument(args, 2, Defaults.LongArg, -1L);
            long lactivate = (long)GetArgument(args, 3, Defaults.LongArg, 0L);

            if (!UiHelper.IsAbsolutePath(text))
            {
               // make text a relative path
               text = text.TrimStart('\\', '/');
               // Only relative input is kept in textinput, so absolute paths skip the tab-key
               // lookup and always open by full path.
               textinput = text;
               text = CombinePath(Context.WorkingFolder, text);
            }
            XmlGridEditor editor = null;
            // An existing tab keyed by the relative text is opened by that key, and otherwise the
            // combined full path is used.
            if (!string.IsNullOrEmpty(textinput) && mainForm.MainPanel.FindTab(textinput) != null)
            {
               editor = mainForm.OpenDocument(textinput, (int)lposn, false);
            }
            else
            {
               editor = mainForm.OpenDocument(text, (int)lposn, false);
            }
            if (editor != null)
            {
               if (mainForm.MainPanel.IsSplit)
               {
                  // With a split panel, argument 3 set to -1 calls MoveTab when the tab is on the
                  // right page, and set to 1 calls it when the tab is not. The default 0 leaves
                  // the tab where it is.
                  if (lactivate == -1L || lactivate == 1L)
                  {
                     System.Windows.Forms.TabPage tabPage = mainForm.MainPanel.FindTab(editor.DocumentText);
                     if (tabPage != null)
                     {
                        bool isOpen = mainForm.MainPanel.IsRightPage(tabPage);
                        if ((isOpen && lactivate == -1L) || (!isOpen && lactivate == 1L))
                        {
                           mainForm.MainPanel.MoveTab(tabPage);
                        }
                     }
                  }
               }
               return editor.IsTableView ? 1L : 2L;
            }
         }

         return 0L;
      }

      /// <summary>
      /// Copies argument 1 to the clipboard as text and returns 1. Strings are copied as they are,
      /// and longs and doubles through ToString, with doubles formatted by the current culture. Any
      /// other type or a null value copies an empty string.
      /// </summary>
      private object ShowMessage2(System.Collections.Generic.List<ExpressionNode> args)
      {
         if (HasArguments(args, 1))
         {
            ExpressionNode t2 = args[0];
            if (t2 != null)
            {
               object obj = t2.Evaluate(Context);
               string str = "";

               if (obj is string || obj is long || obj is double)
               {
                  if (obj is string)
                  {
                     str = (string)obj;
                  }
                  else if (obj is long)
                  {
                     str = ((long)obj).ToString();
                  }
                  else if (obj is double)
                  {
                     str = ((double)obj).ToString();
                  }
               }

               UiHelper.CopyToClipboard(str, true, mainForm.IsSyntaxHighlighted);
               return 1L;
            }
         }

         return 0L;
      }

      /// <summary>
      /// Returns a new list holding the node's children, or the children of its first child when
      /// the node is a text marker. Because it is a copy, changing the returned list leaves the
      /// node's own child collection unchanged. Returns an empty list for a missing argument or a
      /// non-node value.
      /// </summary>
      private object GetChildren(System.Collections.Generic.List<ExpressionNode> args)
      {
         System.Collections.Generic.List<XmlTreeNode> list = new System.Collections.Generic.List<XmlTreeNode>();
         if (HasArguments(args, 1))
         {
            ExpressionNode args1 = args[0];
            if (args1 != null)
            {
               object obj = args1.Evaluate(Context);
               XmlTreeNode codeInfo = obj as XmlTreeNode;
               if (codeInfo != null)
               {
                  if (codeInfo.IsTextMarker == true)
                  {
                     list = new System.Collections.Generic.List<XmlTreeNode>(codeInfo.ChildrenOrEmpty[0].ChildrenOrEmpty);
                  }
                  else
                  {
                     list = new System.Collections.Generic.List<XmlTreeNode>(codeInfo.ChildrenOrEmpty);
                  }
               }
            }
         }

         return list;
      }

      /// <summary>
      /// Argument 1 is a tab label searched in the right and left tab sets. The result is -1 when
      /// the tab ends up on the right, 1 when it ends up on the left, and 0 when it is not found,
      /// argument 2 is out of range, or the engine is headless.
      /// </summary>
      private object ToggleTabVisibility(System.Collections.Generic.List<ExpressionNode> args)
      {
         object result = 0L;
         if (!IsHeadless)
         {
            if (HasArguments(args, 1))
            {
               string lfile = GetArgument(args, 1, Defaults.StringArg, "") as string;
               long lclose = (long)GetArgument(args, 2, Defaults.LongArg, 0L);

               System.Windows.Forms.TabPage openTabPage = mainForm.MainPanel.RightTabs.FindTab(lfile, "");
               System.Windows.Forms.TabPage execTabPage = mainForm.MainPanel.LeftTabs.FindTab(lfile, "");
               if (openTabPage == null && execTabPage == null)
               {
                  return 0L;
               }
               bool isOpen = openTabPage != null;
               // Argument 2 set to 0 only reports the side. Set to 1 with the tab on the left, or
               // to -1 with the tab on the right, it also returns the current side without moving
               // the tab.
               if (lclose == 0L || (lclose == 1L && !isOpen) || (lclose == -1L && isOpen == true))
               {
                  return isOpen ? -1L : 1L;
               }
               if (lclose == 1L || lclose == -1L)
               {
                  // A tab on the right with argument 2 set to 1 moves only when the panel is
                  // split, and otherwise the method reports -1. A tab on the left with -1 moves
                  // without a split check.
                  if (lclose == 1 && !mainForm.MainPanel.IsSplit)
                  {
                     return -1L;
                  }
                  mainForm.MainPanel.MoveTab(isOpen ? openTabPage : execTabPage);
                  // The right set is searched again after the move, so the returned side reflects
                  // where the tab actually ended up.
                  openTabPage = mainForm.MainPanel.RightTabs.FindTab(lfile, "");
                  // The moved tab's editor gets focus: the grid through FocusEditor in table view,
                  // or the text Buffer otherwise.
                  XmlGridEditor editor = mainForm.GetTabForPage(mainForm.MainPanel.FindTab(lfile));
                  if (editor != null)
                  {
                     if (editor.IsTableView)
                     {
                        editor.FocusEditor();
                     }
                     else
                     {
                        editor.Buffer.Focus();
                     }
                  }

                  isOpen = openTabPage != null;
                  return isOpen ? -1L : 1L;
               }
            }

            return 0L;
         }
         return result;
      }

      /// <summary>
      /// The first argument selects the frame: Context.GlobalFrame when its Kind is GlobalArg, and
      /// Context.FindSettings otherwise. Always returns 1.
      /// </summary>
      private object ApplyOptions(System.Collections.Generic.List<ExpressionNode> args)
      {
         int argCount = args.Count;
         object obj;
         long[] values = new long[6];
         bool isGlobal = false;
         ControlFrame flags = Context.FindSettings;
         ExpressionNode first = args[0];
         if (first.Kind == Defaults.GlobalArg)
         {
            isGlobal = true;
            flags = Context.GlobalFrame;
         }

         // Every option starts at -1, meaning unchanged. Arguments 2 to 7 map in order to the
         // places searched: attributes, names, comments, values, strings and literals. 0 turns an
         // option off and any positive value turns it on.
         for (int i = 0; i < 6; i++)
         {
            values[i] = -1L;
         }

         // The loop is bounded by both 6 and the argument count, so arguments past the seventh are
         // ignored and missing ones stay at -1. A null expression or a null value also leaves an
         // option unchanged. Example: arguments (x, 1, -1, 0) turn attributes on, leave names
         // unchanged and turn comments off, and leave the rest unchanged.
         for (int i = 0; i < 6 && i + 1 < argCount; i++)
         {
            if (args[i + 1] != null)
            {
               obj = args[i + 1].Evaluate(Context);
               if (obj != null)
               {
                  values[i] = (long)ConvertTo(Defaults.LongArg, obj);
               }
            }
         }

         // Only values of 0 or more are applied, so any negative number leaves its option
         // unchanged.
         if (values[0] >= 0L)
         {
            flags.SearchAttributes = values[0] > 0L;
         }
         if (values[1] >= 0L)
         {
            flags.SearchNames = values[1] > 0L;
         }
         if (values[2] >= 0L)
         {
            flags.SearchComments = values[2] > 0L;
         }
         if (values[3] >= 0L)
         {
            flags.SearchValues = values[3] > 0L;
         }
         if (values[4] >= 0L)
         {
            flags.SearchStrings = values[4] > 0L;
         }
         if (values[5] >= 0L)
         {
            flags.SearchLiterals = values[5] > 0L;
         }

         // Only local changes clear Modified and reset the editor's current match to zero length
         // at the selected node. They also call SetSelectionIndexed with indicator 1 over the
         // buffer's full ByteLength.
         if (!isGlobal)
         {
            flags.Modified = false;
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
      /// Argument 1 is the dialog title and argument 2 the starting folder, resolved against
      /// WorkingFolder when relative. Returns the chosen path on OK and an empty string otherwise.
      /// </summary>
      private object BrowseFolder(System.Collections.Generic.List<ExpressionNode> args)
      {
         string hpathcr = "";
         string htitle = GetArgument(args, 1, Defaults.StringArg, "Select a folder") as string;
         string hpath0 = GetArgument(args, 2, Defaults.StringArg, "") as string;

         if (!UiHelper.IsAbsolutePath(hpath0))
         {
            hpath0 = CombinePath(Context.WorkingFolder, hpath0);
         }

         // Browse for a folder using the folder browser dialog
         System.Windows.Forms.FolderBrowserDialog browserDialog = new System.Windows.Forms.FolderBrowserDialog();
         browserDialog.Description = htitle;
         browserDialog.RootFolder = System.Environment.SpecialFolder.MyComputer;
         browserDialog.ShowNewFolderButton = true;

         if (!string.IsNullOrEmpty(hpath0))
         {
            browserDialog.SelectedPath = hpath0;
         }

         // The cursor is set to the default while the dialog is open and restored afterwards. The
         // selection rectangle is captured before the modal dialog and passed to FocusRect once it
         // closes.
         var cursor = UiHelper.SetCursor(System.Windows.Forms.Cursors.Default);
         System.Drawing.Rectangle rect = GetSelectionRect();
         System.Windows.Forms.DialogResult result = browserDialog.ShowDialog();
         if (result == System.Windows.Forms.DialogResult.OK)
         {
            hpathcr = browserDialog.SelectedPath;
         }
         FocusRect(rect);
         UiHelper.SetCursor(cursor);

         mainForm.Refresh();
         return hpathcr;
      }

      /// <summary>
      /// In table view, argument 1 (default false) goes to editor.ApplyFormatting. In text view the
      /// method calls Buffer.IndentSelection. Returns 1 whenever an editor exists.
      /// </summary>
      private object SetReadOnly(System.Collections.Generic.List<ExpressionNode> args)
      {
         XmlGridEditor editor = ActivePage;
         if (editor != null)
         {
            bool onlyCurrentTab = (bool)GetArgument(args, 1, Defaults.BoolArg, false);

            if (editor.IsTableView)
            {
               editor.ApplyFormatting(onlyCurrentTab);
            }
            else
            {
               editor.Buffer.IndentSelection();
            }

            return 1L;
         }
         return 0L;
      }

      /// <summary>
      /// Argument 1 is the target node, and arguments 2 to 4 are the reverse flag (default false),
      /// the increase-range flag (default true) and the close-popups flag (default false). Returns
      /// 1 only when the drop target is accepted and the drop requested.
      /// </summary>
      private object InsertItem(System.Collections.Generic.List<ExpressionNode> args)
      {
         XmlGridEditor editor = ActivePage;
         if (editor != null)
         {
            XmlTreeNode node = (XmlTreeNode)GetArgument(args, 1, Defaults.NodeArg, null);

            bool hReverse = (bool)GetArgument(args, 2, Defaults.BoolArg, false);
            bool hIncreaseRange = (bool)GetArgument(args, 3, Defaults.BoolArg, true);
            bool hclosePopups = (bool)GetArgument(args, 4, Defaults.BoolArg, false);

            if (editor.IsTableView && node != null)
            {
               // The editor is registered as its own drag source before TrySetDropTarget and
               // RequestDrop run, so the drop acts within the same document.
               editor.Drag.SetSource(editor);
               if (editor.TrySetDropTarget(node, hReverse, hIncreaseRange, hclosePopups) == true)
               {
                  editor.RequestDrop(hReverse);
                  return 1L;
               }
            }
         }

         return 0L;
      }
   }
}

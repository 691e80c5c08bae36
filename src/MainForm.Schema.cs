/*
 * Infers XSD schemas from the active document and saves them, runs validation of the active editor
 * and shows its errors, and manages the schema files listed in a tree. Generated schemas are
 * written one file per schema, and file names are numbered when there are several. Schema files
 * are loaded into StatusBarModel and then copied into the active editor's model, which revalidates
 * it. The error list (ItemsTertiary), the filter toggle whose state lives in AddressPanel.Tag as
 * "0" or "1", and the search text together decide which validation errors are listed. Tree nodes
 * whose Tag is a custom SchemaSource can be enabled, disabled or removed, and each change is
 * mirrored to the matching StatusBarModel entry.
 */
using System.Linq;
using System;
using System.IO;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Schema;

using TextEditor;

using System.Xml.Serialization;

namespace XmlEditor
{
  public partial class MainForm : Form
  {
        /// <summary>
        /// Works only for a table or text view of an active editor. Every exit after the wait
        /// cursor is set first restores the previous cursor.
        /// </summary>
        private void GenerateSchema(object sender, EventArgs e)
        {
            bool hasDocument;
            bool isText;
            XmlGridEditor editor;

            hasDocument = MainPanel.ActiveIsTableView();
            isText = MainPanel.ActiveIsTextView();
            editor = MainPanel.GetActiveEditor();
            if (editor != null)
            {
                if (hasDocument || isText)
                {
                    string xml = "";
                    Cursor previousCursor = UiHelper.SetCursor(Cursors.WaitCursor);
                    Exception exception;

                    if (isText)
                    {
                        // A text view reads the buffer text as it is. A table view serializes the
                        // document instead, and a serialization failure ends the command with an
                        // error message.
                        editor.Buffer.ReadAllText(ref xml);
                    }
                    else
                    {
                        editor.SaveStripped(out exception, ref xml, true);
                        if (exception != null)
                        {
                            UiHelper.SetCursor(previousCursor);
                            UiHelper.ShowError(exception.Message);
                            return;
                        }
                    }

                    // The System.Xml.Schema.XmlSchemaInference.InferSchema fails with some XML characters.
                    XmlReaderSettings xmlSettings = new XmlReaderSettings();
                    xmlSettings.CheckCharacters = false;
                    // With no resolver, external resources such as DTDs are not fetched while
                    // reading the document.
                    xmlSettings.XmlResolver = null;
                    XmlReader reader = XmlReader.Create(new StringReader(xml), xmlSettings);
                    XmlSchemaSet schemaSet = new XmlSchemaSet();
                    XmlSchemaInference inference = new XmlSchemaInference();

                    try
                    {
                        // The inferred set can hold more than one schema, for example one for each
                        // target namespace in the document, and each one is saved to its own file
                        // below.
                        schemaSet = inference.InferSchema(reader);
                    }
                    catch (Exception e_)
                    {
                        UiHelper.SetCursor(previousCursor);
                        int lineNumber = -1;
                        int linePosition = -1;
                        XmlException xmlException = e_ as XmlException;
                        XmlSchemaInferenceException xmlSchemaException = e_ as XmlSchemaInferenceException;
                        if (isText)
                        {
                            if (xmlException != null)
                            {
                                lineNumber = Math.Max(xmlException.LineNumber - 1, 0);
                                linePosition = Math.Max(xmlException.LinePosition - 1, 0);
                            }
                            else if (xmlSchemaException != null)
                            {
                                lineNumber = Math.Max(xmlSchemaException.LineNumber - 1, 0);
                                linePosition = Math.Max(xmlSchemaException.LinePosition - 1, 0);
                            }
                            EditorBox lineEdit;

                            lineEdit = editor.Buffer;
                            if (lineEdit != null && lineNumber >= 0)
                            {
                                // After moving to the error position, a one-character selection is
                                // placed using the buffer's caret values, so the failing spot is
                                // highlighted.
                                lineEdit.SelectPosition(lineNumber, linePosition, true);
                                int leftPos = lineEdit.CaretLine + lineEdit.CaretCharWidth;
                                lineEdit.SetCaretSelection(lineNumber, leftPos, 1);
                                lineEdit.ClearSelectionAt(1);
                                lineEdit.Refresh();
                            }
                        }
                        else if (xmlSchemaException != null)
                        {
                            // The table view keeps the 1-based positions and lets ComputePath map
                            // them to a path in the grid. Matches are counted only when a path was
                            // found.
                            lineNumber = Math.Max(xmlSchemaException.LineNumber, 0);
                            linePosition = Math.Max(xmlSchemaException.LinePosition, 0);
                            string markup = editor.ComputePath(xml, lineNumber, linePosition);
                            if (markup != null)
                            {
                                editor.CountMatches(markup, true);
                            }
                        }
                        UiHelper.ShowMessage(8, "Schema generation", e_.Message, MessageBoxButtons.OK);

                        return;
                    }
                    
                    UiHelper.SetCursor(previousCursor);

                    int schemaCount = schemaSet.Schemas().Count;
                    if (schemaCount > 0)
                    {
                        string schemaContent;

                        // The dialog title is changed only while the dialog is shown and is
                        // restored even when the user cancels.
                        string saveTitle = SaveFileDialog.Title;
                        if (schemaCount > 1)
                        {
                            SaveFileDialog.Title = "Save XSD schema (" + schemaCount.ToString() + " schemas will be saved)";
                        }
                        else
                        {
                            SaveFileDialog.Title = "Save XSD schema";
                        }
                        // The suggested name is the document's file name with an .xsd extension.
                        SaveFileDialog.FileName = Path.GetFileNameWithoutExtension(editor.DocumentText) + ".xsd";
                        DialogResult result = SaveFileDialog.ShowDialog();
                        SaveFileDialog.Title = saveTitle;
                        if (result != DialogResult.OK)
                        {
                            return;
                        }
                        schemaContent = SaveFileDialog.FileName;

                        previousCursor = UiHelper.SetCursor(Cursors.WaitCursor);
                        List<string> outputPathList = new List<string>();
                        string outputFolderName = Path.GetDirectoryName(schemaContent);
                        string outputNamePart = Path.GetFileNameWithoutExtension(schemaContent);
                        string outputExtension = Path.GetExtension(schemaContent);
                        string outputNameAndPath = Path.Combine(outputFolderName, outputNamePart);
                        bool outputFileExists = File.Exists(schemaContent);

                        // If the chosen file already exists, the extra files are named base(2).ext
                        // to base(n).ext and overwritten without any check. Otherwise an
                        // underscore infix is lengthened until none of those numbered names exist.
                        // Example: "a.xsd" is new, there are three schemas and "a(2).xsd" exists,
                        // so the infix becomes "_" and, if those are free, the files are
                        // "a_(2).xsd" and "a_(3).xsd".
                        bool mustOverwrite = outputFileExists;

                        outputPathList.Add(schemaContent);
                        if (mustOverwrite)
                        {
                            for (int i = 2; i <= schemaCount; i++)
                            {
                                outputPathList.Add(outputNameAndPath + "(" + i.ToString() + ")" + outputExtension);
                            }
                        }
                        else
                        {
                            string infix = "";
                            while (SchemaFileExists(2, schemaCount, outputNameAndPath, infix, outputExtension))
                            {
                                infix += "_";
                            }
                            for (int i = 2; i <= schemaCount; i++)
                            {
                                outputPathList.Add(outputNameAndPath + infix + "(" + i.ToString() + ")" + outputExtension);
                            }
                        }

                        // xr pairs each schema, in enumeration order, with outputPathList, so the
                        // first schema always goes to the path chosen in the dialog.
                        int xr = 0;
                        foreach (XmlSchema schema in schemaSet.Schemas())
                        {
                            using(StringWriter stringWriter = new StringWriter())
                            {
                              XmlWriterSettings settings = new XmlWriterSettings();
                              settings.CheckCharacters = false;
                              settings.Indent = true;
                              Indenter settings_ = editor.FormatSettings;
                              // The indent string repeats the editor's indent character IndentSize
                              // times, so a space with size 2 gives two spaces.
                              settings.IndentChars = new String(settings_.IndentChar, settings_.IndentSize);
                              settings.NewLineChars = editor.FormatSettings.NewLine;

                              using(XmlWriter xw = XmlWriter.Create(stringWriter, settings))
                              {
                                schema.Write(xw);
                              }

                              string result_ = stringWriter.ToString();

                              // Only the file picked in the dialog has its read-only flag cleared,
                              // and only when it existed before saving and the option is on. The
                              // numbered files are not touched.
                              if (DocumentModel.OverwriteReadOnly)
                              {
                                  if(outputFileExists && File.Exists(schemaContent))
                                  {
                                      // Remove writing protection
                                      FileAttributes attributes = File.GetAttributes(schemaContent);
                                      if ((attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
                                      {
                                          attributes = attributes & ~FileAttributes.ReadOnly;
                                          File.SetAttributes(schemaContent, attributes);
                                      }
                                  }
                              }

                              try
                              {
                                  // Files are written as UTF-16 (Encoding.Unicode). This matches
                                  // the encoding that the StringWriter-based XmlWriter declares in
                                  // the XML header.
                                  File.WriteAllText(outputPathList[xr], result_, System.Text.Encoding.Unicode);
                              }
                              catch (Exception e_)
                              {
                                  // A failed write stops the loop, so files written earlier stay
                                  // on disk and later schemas are not saved.
                                  UiHelper.SetCursor(previousCursor);
                                  UiHelper.ShowMessage(8, "Schema saving", e_.Message, MessageBoxButtons.OK);
                                  return;
                              }
                            }
                            xr++;
                        }
                        UiHelper.SetCursor(previousCursor);

                        // Only a multi-schema save reports the file list. A single save shows no
                        // message.
                        if (schemaCount > 1)
                        {
                            string message = "Saved " + schemaCount.ToString() + " schemas:" + Environment.NewLine + Environment.NewLine;

                            for (int i = 0; i < schemaCount; i++)
                            {
                                message += UiHelper.CompactPath(outputPathList[i]) + Environment.NewLine;
                            }
                            UiHelper.ShowMessage(2, "Schema generation", message, MessageBoxButtons.OK);
                        }
                    }
                    else
                    {
                        UiHelper.ShowMessage(2, "Schema generation", "No schema was generated.", MessageBoxButtons.OK);
                    }
                }
            }
        }

    /// <summary>
    /// Returns true if any numbered candidate basePath + infix + "(i)" + extension for i from first
    /// to last exists. When first is greater than last, as with one schema (2 to 1), no name is
    /// checked and the result is false.
    /// </summary>
    private bool SchemaFileExists(int first, int last, string basePath, string infix, string extension)
    {
      for (int i = first; i <= last; i++)
      {
        string candidate = basePath + infix + "(" + i.ToString() + ")" + extension;
        
        if (File.Exists(candidate))
        {
          return true;
        }
      }
      return false;
    }

    /// <summary>
    /// Thin wrapper over CurrentEntry. Reads and writes go straight to that field.
    /// </summary>
    internal XmlGridEditor ActiveEditor
    {
      get
      {
        return CurrentEntry;
      }
      set
      {
        CurrentEntry = value;
      }
    }

    /// <summary>
    /// The status code from RunSchemaGeneration is ignored here.
    /// </summary>
    private void OnSchemaRequested(object sender, EventArgs e)
    {
      RunSchemaGeneration();
    }

    /// <summary>
    /// Returns an integer value indicating the action taken.
    /// 0 is success, 1 is success but only partially, 2 is failure,
    /// -1 is not applicable.
    /// </summary>
    internal int RunSchemaGeneration()
    {
      // The result stays -1 unless split mode is on and the active editor shows a table or text
      // view. Errors take priority over warnings, so a run with both returns 2.
      int ret;

      ret = -1;
      if (IsSplitMode)
      {
        // The action is recorded before the editor is checked, so it is recorded even when nothing
        // gets validated.
        Dispatcher.RecordAction(null, EditCommand.AddReturnLine, new object[] { this });

        XmlGridEditor editor;

        editor = MainPanel.GetActiveEditor();
        if (editor != null)
        {
          bool flag1 = MainPanel.ActiveIsTableView();
          bool flag2 = MainPanel.ActiveIsTextView();
          if (flag1 || flag2)
          {
            SchemaValidator validator = editor.Model;
            Cursor previousCursor = UiHelper.SetCursor(Cursors.WaitCursor);

            // The tree is emptied before validation and refilled afterwards from the editor's new
            // state.
            LeftPane.ClearTree(editor);
            LeftPane.Refresh();
            if (flag1)
            {
              // The first argument is false for a table view and true for a text view. The other
              // two pass the editor's lock state and the flat menu item's check state.
              validator.ValidateSchema(false, editor.IsLocked, flatMenuItem.Checked);
            }
            else
            {
              validator.ValidateSchema(true, editor.IsLocked, flatMenuItem.Checked);
            }
            LeftPane.FillTree(editor, this);
            // Results are filtered with the toggle state and search text and then pushed into the
            // error list, in the same order SyncSessionSettings uses.
            validator.ApplyTextFilter(IsInferenceEnabled, SearchBox.Text);
            validator.RefreshErrorList(ItemsTertiary);
            if (flag1)
            {
              editor.ShowCell(false);
            }
            UiHelper.SetCursor(previousCursor);

            ret = 0;

            if (validator.HasWarnings)
            {
              ret = 1;
            }
            if (validator.HasErrors)
            {
              ret = 2;
            }
          }
        }
      }
      return ret;
    }

    private void OpenSelectedFile(object sender, EventArgs e)
    {
      // Ignored outside split mode or while the error list is busy or has suppressed selection.
      if (IsSplitMode && !ItemsTertiary.IsBusy && !ItemsTertiary.SuppressSelection)
      {
        XmlGridEditor editor = ActiveEditor;
        if (editor == null)
        {
          return;
        }
        int num = ItemsTertiary.SelectedIndex;
        // The selected row must be a valid error index of the active editor's model.
        if (num < 0 || num >= editor.Model.ErrorCount)
        {
          return;
        }
        string path = editor.Model.GetErrorSource(num);

        LeftPane.SelectPath(path);

        if (!String.IsNullOrEmpty(path))
        {
          // A file URI is opened by its local path with an empty path argument. Any other URI gets
          // a "Copy of" name and keeps the URI as the path.
          Uri uri = new Uri(path);
          string text = "";
          if (uri.IsFile)
          {
            text = UiHelper.GetLocalPath(uri);
            path = "";
          }
          else
          {
            text = "Copy of " + UiHelper.GetFileName(path);
          }

          if (!String.IsNullOrEmpty(text))
          {
            XmlGridEditor stats = null;
            System.Windows.Forms.TabPage currentTabPage = MainPanel.FindTab(text, path);
            
            // The document is opened and the error located only when FindTab returns a tab for
            // that name and path.
            if (currentTabPage != null)
            {
              stats = OpenDocument(ActiveTabControl, text, path, 0);
              GoToErrorLocation(editor.Model, stats, num);
              // With AutoExtent set, focus goes back to the error list. Otherwise it goes to the
              // grid or text buffer of the active editor, depending on the opened document's view.
              if (ItemsTertiary.AutoExtent)
              {
                ItemsTertiary.Focus();
              }
              else if (stats.IsTableView)
              {
                editor.FocusEditor();
              }
              else
              {
                editor.Buffer.Focus();
              }
            }
          }
        }
      }
    }

    private void ShowItemToolTip(object sender, MouseEventArgs e)
    {
      // A tooltip is kept only for an item whose measured text is at least as wide as the list,
      // that is an item likely to be cut off. Hovering over no item clears it.
      if (!contextMenu.IsAccessible && !ItemsTertiary.SuppressSelection)
      {
        Point p = ItemsTertiary.PointToClient(MousePosition);
        int num = ItemsTertiary.IndexFromPoint(p);
        
        if (num >= 0)
        {
          string text = ItemsTertiary.Items[num].ToString();
          // The tooltip is changed only when the item text differs from the current tooltip.
          if (toolTip.GetToolTip(ItemsTertiary) != text)
          {
            Graphics graphics = ItemsTertiary.CreateGraphics();
            int itemLeftPos = (int)graphics.MeasureString(text, ItemsTertiary.Font).Width;
            graphics.Dispose();
            if (itemLeftPos >= ItemsTertiary.Width)
            {
              toolTip.SetToolTip(ItemsTertiary, null);
              // Setting Active off and on after clearing resets the tooltip's display state before
              // the new text is assigned.
              toolTip.Active = false;
              toolTip.Active = true;
              toolTip.SetToolTip(ItemsTertiary, text);
            }
            else
            {
              toolTip.SetToolTip(ItemsTertiary, null);
            }
          }
        }
        else
        {
          toolTip.SetToolTip(ItemsTertiary, null);
        }
      }
    }

    private void HandleEscapeKey(object sender, PreviewKeyDownEventArgs e)
    {
      if (IsSplitMode)
      {
        // In split mode, Escape returns focus to the grid when the active view is a table.
        if (e.KeyData == Keys.Escape)
        {
          XmlGridEditor editor;

          editor = MainPanel.GetActiveEditor();
          if (editor != null)
          {
            if (MainPanel.ActiveIsTableView())
            {
              editor.FocusEditor();
            }
          }
          // Marking Escape as an input key lets it reach the control's key handling instead of
          // being treated as a dialog key.
          e.IsInputKey = true;
        }
      }
    }

    internal bool IsInferenceEnabled
    {
      get
      {
        // The filter counts as on for any Tag value other than "0". UpdateToggleState stores "1"
        // or "0" there.
        return !AddressPanel.Tag.ToString().Equals("0");
      }
    }

    private void UpdateToggleState(bool isEnabled)
    {
      AddressPanel.Tag = (isEnabled ? "1" : "0");
      // The tooltip is built from three decoded parts, and the middle part is included only when
      // the filter is off.
      toolTip.SetToolTip(AddressPanel, 
        UiHelper.Decode(new byte[] { 202, 229, 224, 248, 233, 254, 172, 229, 255, 172 }, 140) + (isEnabled ? "" : UiHelper.Decode(new byte[] { 98, 99, 120 }, 12)) + 
        UiHelper.Decode(new byte[] { 233, 168, 170, 189, 160, 191, 172 }, 201));
      // Two different icons show the two states.
      AddressPanel.Image = isEnabled ? MainPanel.FilterIcon : MainPanel.FilterPlusIcon;
    }

    private void OnToggleClick(object sender, EventArgs e)
    {
      // Flips the stored state, then reapplies the filter and refreshes the error list.
      bool flag = !IsInferenceEnabled;
      UpdateToggleState(flag);
      SyncSessionSettings(AddressPanel, EventArgs.Empty);
    }

    private void SyncSessionSettings(object sender, EventArgs e)
    {
      if (IsSplitMode)
      {
        // Prefers CurrentEntry and falls back to the panel's active editor. Nothing happens when
        // neither exists.
        XmlGridEditor editor = CurrentEntry;
        if (editor == null)
        {
          editor = MainPanel.GetActiveEditor();
        }
        SchemaValidator validator;
        if (editor != null)
        {
          validator = editor.Model;
        }
        else
        {
          validator = null;
        }
        if (validator != null)
        {
          validator.ApplyTextFilter(IsInferenceEnabled, SearchBox.Text);
          validator.RefreshErrorList(ItemsTertiary);
        }
      }
    }

    private void LayoutControls(object sender, EventArgs e)
    {
      // The toggle starts at half the width of ItemsPrimary, and the search box fills the rest
      // with 5-pixel gaps. Example: width 200 and a toggle 20 wide give Right 120, search Left 125
      // and Width 200 - 5 - 125 = 70.
      AddressPanel.Left = ItemsPrimary.Width / 2;
      SearchBox.Left = AddressPanel.Right + 5;
      SearchBox.Width = ItemsPrimary.Width - 5 - SearchBox.Left;
    }

    /// <summary>
    /// Each file is loaded into a SchemaEntry and added to StatusBarModel. Loading stops at the
    /// first error or when Escape is held down, checked with GetAsyncKeyState after each file. path
    /// keeps the last file tried, which is the one named in any error report.
    /// </summary>
    internal void LoadFiles(string[] fileNames)
    {
      string path = "";
      Exception e = null;
      bool mustAddToRecentFiles = false;

      Cursor previousCursor = UiHelper.SetCursor(Cursors.WaitCursor);
      foreach (string text2 in fileNames)
      {
        bool success = false;
        path = text2;
        SchemaEntry file = SchemaEntry.Load(path, out e);
        if (file != null)
        {
          file.IsAutoDetected = true;
          StatusBarModel.Add(file, false, true, true, out success);
        }
        // Stays true once any Add has succeeded, even if a later file fails.
        mustAddToRecentFiles = mustAddToRecentFiles || success;

        if (e != null)
        {
          break;
        }

        // Abort mechanism.
        int esc = UiHelper.GetAsyncKeyState((int)Keys.Escape);
        if (esc != 0)
        {
          break;
        }
      }
      if (mustAddToRecentFiles)
      {
        bool flag;
        // At least one file was loaded by the previous code.

        flag = false;
        // The loaded entries are pushed into the active tab's model when that tab is ActiveEditor,
        // or when it is another tab that is not being edited and no error occurred. In any other
        // case only the tree is refilled.
        XmlGridEditor editor = GetActiveTab();
        if (ActiveEditor != editor && editor != null && !editor.IsEditing)
        {
          if (e == null)
          {
            flag = true;
          }
        }
        else if (ActiveEditor == editor && editor != null)
        {
          flag = true;
        }
        else
        {
          LeftPane.FillTree(ActiveEditor, this);
        }

        if (flag)
        {
          // Every entry now in StatusBarModel is added, not only the files loaded in this call.
          // flag is reused here as the out result of Add.
          foreach (SchemaEntry file in StatusBarModel.Entries)
          {
            editor.Model.SchemaEntries.Add(file, true, file.IsEnabled, true, out flag);
          }

          // A table view has its editor closed without saving. A text view is revalidated
          // asynchronously.
          if (editor.IsTableView)
          {
            editor.CloseEditor(false);
          }
          else
          {
            EditorBox buffer = editor.Buffer;
            buffer.ValidateDocumentAsync();
          }
        }
      }
      
      if (e != null)
      {
        XmlSchemaException xmlSchemaException = e as XmlSchemaException;
        XmlException xmlException = e as XmlException;

        // The failing schema file is opened with mode 1. In a table view the 1-based error
        // position is mapped to a grid path, and the editor text is set only when that path
        // matches something.
        if (xmlSchemaException != null)
        {
          XmlGridEditor tabInfo;

          OpenDocument(ActiveTabControl, path, 1);
          tabInfo = MainPanel.GetActiveEditor();
          if (tabInfo != null)
          {
            EditorBox lineEdit;

            lineEdit = tabInfo.Buffer;
            if (tabInfo.IsTableView)
            {
              string xml;
              string markup;

              xml = File.ReadAllText(tabInfo.DocumentText, tabInfo.TextEncoding);
              markup = tabInfo.ComputePath(xml, xmlSchemaException.LineNumber, xmlSchemaException.LinePosition);
              if (markup != null && tabInfo.CountMatches(markup, true) != 0)
              {
                tabInfo.SetEditorText(markup, null);
              }
            }
            else
            {
              int lineNum2;
              int leftPos2;

              // The text view needs 0-based positions, so one is subtracted from the line and
              // column before selecting one character there.
              lineNum2 = xmlSchemaException.LineNumber - 1;
              leftPos2 = lineEdit.SelectPosition(lineNum2, xmlSchemaException.LinePosition - 1, 1, true);
              lineEdit.SetCaretSelection(lineNum2, leftPos2, 1);
              lineEdit.UpdateStatusText();
              lineEdit.Invalidate();
            }
          }
          UiHelper.SetCursor(previousCursor);
          UiHelper.ShowMessage(8, UiHelper.CompactPath(path), xmlSchemaException.Message, MessageBoxButtons.OK);
        }
        else if (xmlException != null)
        {
          XmlGridEditor activeTab;

          // A plain XML error opens the file with mode 2, and the message is shown only when it
          // opened as a table view.
          OpenDocument(ActiveTabControl, path, 2);
          activeTab = MainPanel.GetActiveEditor();
          if (activeTab != null && activeTab.IsTableView)
          {
            UiHelper.SetCursor(previousCursor);
            UiHelper.ShowMessage(8, UiHelper.CompactPath(path), xmlException.Message, MessageBoxButtons.OK);
          }
        }
        else
        {
          UiHelper.SetCursor(previousCursor);
          UiHelper.ShowMessage(8, UiHelper.CompactPath(path), e.Message, MessageBoxButtons.OK);
        }
      }
      // The cursor is restored once more here, so every path through the method ends with the
      // previous cursor.
      UiHelper.SetCursor(previousCursor);
    }

    private void BrowseSchemaFiles(object sender, EventArgs e)
    {
      string filter = OpenFileDialog.Filter;
      int filterIndex = OpenFileDialog.FilterIndex;
      // The dialog's filter is swapped for XSD files and restored afterwards. ZoomLevel holds the
      // filter index last picked in this dialog.
      OpenFileDialog.Filter = "XSD Files|*.xsd|All Files|*.*";
      OpenFileDialog.FilterIndex = ZoomLevel;
      DialogResult result = OpenFileDialog.ShowDialog();
      if (result == DialogResult.OK)
      {
        ZoomLevel = OpenFileDialog.FilterIndex;
        LoadFiles(OpenFileDialog.FileNames);
      }
      OpenFileDialog.Filter = filter;
      OpenFileDialog.FilterIndex = filterIndex;
    }

    /// <summary>
    /// Finds the sibling to select after removing node. An immediate next or previous sibling with
    /// a Tag wins, then the rest of the siblings are scanned forward and then backward, and null is
    /// returned if none has a Tag. Example: the next sibling is untagged but the previous one is
    /// tagged, so the previous one is chosen even when a later next sibling is tagged.
    /// </summary>
    private TreeNode FindAdjacentNode(TreeNode node)
    {
      TreeNode sibling;
      if (node.NextNode != null && node.NextNode.Tag != null)
      {
        return node.NextNode;
      }
      if (node.PrevNode != null && node.PrevNode.Tag != null)
      {
        return node.PrevNode;
      }
      sibling = node.NextNode;
      while (sibling != null)
      {
        if (sibling.Tag != null)
        {
          return sibling;
        }
        sibling = sibling.NextNode;
      }
      sibling = node.PrevNode;
      while (sibling != null)
      {
        if (sibling.Tag != null)
        {
          return sibling;
        }
        sibling = sibling.PrevNode;
      }
      return null;
    }

    private void ActivateTreeNode(TreeNode node)
    {
      if(node != null)
      {
        if (node.Tag is SchemaSource)
        {
          SchemaSource xe;

          // Only custom sources can be removed. The adjacent node is found before removal, while
          // node is still in the tree.
          xe = node.Tag as SchemaSource;
          if (xe != null && xe.IsCustom)
          {
            TreeNode newSelectedNode;
            XmlGridEditor editor;

            newSelectedNode = FindAdjacentNode(node);
            StatusBarModel.RemoveSource(xe);
            editor = GetActiveTab();
            // When the active tab is not ActiveEditor and is not being edited, its editor is
            // closed. Otherwise the neighbour is selected and the tree rebuilt from ActiveEditor.
            if (ActiveEditor != editor && editor != null && !editor.IsEditing)
            {
              editor.CloseEditor(false);
            }
            else
            {
              if (newSelectedNode != null)
              {
                LeftPane.SelectedNode = newSelectedNode;
              }
              LeftPane.FillTree(ActiveEditor, this);
            }
          }
        }
      }
    }

    private void OnTreeMenuClick(object sender, EventArgs e)
    {
      // Acts only when the menu item is enabled and carries a tag. The item's tag is only tested,
      // and the selected tree node is the one acted on.
      if (UiHelper.IsItemEnabled(contextMenu, tabMenuItem))
      {
        object obj;

        obj = UiHelper.GetItemTag(tabMenuItem);
        if(obj != null)
        {
          ActivateTreeNode(LeftPane.SelectedNode);
        }
      }
    }

    private void MarkNodeBusy(object sender, TreeViewEventArgs e)
    {
      SchemaSource element;

      // Nodes whose Tag is not a SchemaSource are ignored, both here and when the flag is cleared
      // below.
      element = e.Node.Tag as SchemaSource;
      if(element != null)
      {
        element.IsBusy = true;
      }
    }

    private void ClearNodeBusy(object sender, TreeViewEventArgs e)
    {
      SchemaSource element;

      element = e.Node.Tag as SchemaSource;
      if(element != null)
      {
        element.IsBusy = false;
      }
    }

    /// <summary>
    /// Applies isChecked to node and all its descendants. Only custom sources change, but the
    /// recursion still passes through other nodes. The matching StatusBarModel entry is updated
    /// too, so both copies agree, and the node text and tooltip are refreshed from the source.
    /// </summary>
    internal void SetNodeChecked(TreeNode node, bool isChecked)
    {
      if (node != null)
      {
        SchemaSource xe;

        xe = node.Tag as SchemaSource;
        if (xe != null && xe.IsCustom)
        {
          SchemaSource xu;

          xu = StatusBarModel.FindMatch(xe);
          xe.IsEnabled = isChecked;
          if (xu != null)
          {
            xu.IsEnabled = isChecked;
          }
          node.Text = xe.DisplayText;
          node.ToolTipText = xe.ToolTip;
        }
        foreach (TreeNode subElement in node.Nodes)
        {
          SetNodeChecked(subElement, isChecked);
        }
      }
    }

    /// <summary>
    /// Flips the enabled state of this node only, with no recursion, and keeps the StatusBarModel
    /// entry and node text in sync just as SetNodeChecked does.
    /// </summary>
    internal void ToggleNodeChecked(TreeNode node)
    {
      if(node != null)
      {
        SchemaSource xe;

        xe = node.Tag as SchemaSource;
        if(xe != null && xe.IsCustom)
        {
          SchemaSource xu;
          bool isChecked;

          xu = StatusBarModel.FindMatch(xe);
          isChecked = !xe.IsEnabled;
          xe.IsEnabled = isChecked;
          if (xu != null)
          {
            xu.IsEnabled = isChecked;
          }
          node.Text = xe.DisplayText;
          node.ToolTipText = xe.ToolTip;
        }
      }
    }

    private void OnTreeNodeMouseClick(object sender, TreeNodeMouseClickEventArgs e)
    {
      if (e.Button == MouseButtons.Right)
      {
        // A right click selects the node first, so context-menu commands act on the clicked node.
        LeftPane.SelectedNode = e.Node;
      }

      if (e.Button == MouseButtons.Left)
      {
        if(e.Node != null)
        {
          SchemaSource xe = e.Node.Tag as SchemaSource;
          if (xe != null && xe.IsCustom)
          {
            int boxLeft;
            int boxTop;
            int boxSize;

            // A left click toggles only inside a square at the node's top-left corner whose side
            // is the tree font height. Example: bounds at (40, 60) with a 15-pixel font accept X
            // from 40 to 55 and Y from 60 to 75.
            boxLeft = e.Node.Bounds.Left;
            boxTop = e.Node.Bounds.Top;
            boxSize = LeftPane.Font.Height;
            if (e.X >= boxLeft && e.X <= boxLeft + boxSize &&
              e.Y >= boxTop && e.Y <= boxTop + boxSize)
            {
              ToggleNodeChecked(e.Node);
            }
          }
        }
      }
    }
  }
}

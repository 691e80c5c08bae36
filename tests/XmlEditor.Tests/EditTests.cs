/*
 * Drives the XML grid editor through its key, edit and message entry points against small
 * documents written to disk, then checks the XmlDocument, the tree nodes behind the grid and what
 * the grid shows on screen. Each test starts a MainForm on a file, takes its active XmlGridEditor
 * and puts the cursor on a node with CountMatches before sending keys. The form is disposed when
 * its using block ends. TypeIntoValueOfA opens, fills and closes the cell editor in one step.
 * Press feeds raw window messages, so shortcut handling and typed characters run as they would
 * from the message loop.
 */
using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using XmlEditor;
using Xunit;

public class EditTests
{
	/// <summary>
	/// a and b each hold one text value, so a test that edits a can check that b is left as it was.
	/// </summary>
	const string Xml = "<r>\n\t<a>old</a>\n\t<b>x</b>\n</r>";

	/// <summary>
	/// The order of the steps matters: the cursor must be on a's text before F2 opens the editor on
	/// the current cell, and PlainText must be set while that editor is open. The finish key
	/// decides the outcome: Return commits the text and Escape drops it.
	/// </summary>
	static void TypeIntoValueOfA(XmlGridEditor editor, string text, Keys finish)
	{
		// The assertion requires exactly one match, and the cursor is left on it, so F2 edits a's
		// value and not some other cell.
		Assert.Equal(1, editor.CountMatches("/r/a/text()", false));
		Assert.True(editor.HandleKeyDown(editor.Grid, new KeyEventArgs(Keys.F2)));
		editor.Editor.PlainText = text;
		// The edit box's key handler is called directly with the finish key, as if the box had
		// received it.
		editor.OnEditBoxKeyDown(editor.Editor, new KeyEventArgs(finish));
	}

	[Fact]
	public void ValueTypedIntoACellGoesIntoTheDocument()
	{
		using (MainForm form = MainWindow.Start(MainWindow.Write("a.xml", Xml)))
		{
			XmlGridEditor editor = form.GetActiveTab();
			TypeIntoValueOfA(editor, "new", Keys.Return);
			Assert.Equal("new", editor.Document.SelectSingleNode("/r/a").InnerText);
			Assert.Equal("x", editor.Document.SelectSingleNode("/r/b").InnerText);
			// A committed change marks the document modified, while Escape in
			// EscapeLeavesTheValueAsItWas leaves it unmodified.
			Assert.True(editor.IsModified);
		}
	}

	[Fact]
	public void TheCellEditorStandsOnTheCellItEdits()
	{
		using (MainForm form = MainWindow.Start(MainWindow.Write("a.xml", Xml)))
		{
			XmlGridEditor editor = form.GetActiveTab();
			Assert.Equal(1, editor.CountMatches("/r/a/text()", false));
			Assert.True(editor.HandleKeyDown(editor.Grid, new KeyEventArgs(Keys.F2)));
			DataGridViewCell cell = editor.Grid.CurrentCell;
			// The cell's rectangle is converted to screen coordinates so it can be compared with
			// the editor's centre, which is converted from the editor's own client coordinates.
			Rectangle onScreen = editor.Grid.RectangleToScreen(editor.Grid.GetCellDisplayRectangle(cell.ColumnIndex, cell.RowIndex, false));
			Assert.True(editor.Editor.Visible);
			// Only the centre point is tested, so the check still holds if the editor is a few
			// pixels larger than the cell.
			Assert.True(onScreen.Contains(editor.Editor.PointToScreen(new Point(editor.Editor.Width / 2, editor.Editor.Height / 2))));
		}
	}

	[Fact]
	public void EscapeLeavesTheValueAsItWas()
	{
		using (MainForm form = MainWindow.Start(MainWindow.Write("a.xml", Xml)))
		{
			XmlGridEditor editor = form.GetActiveTab();
			TypeIntoValueOfA(editor, "new", Keys.Escape);
			Assert.Equal("old", editor.Document.SelectSingleNode("/r/a").InnerText);
			// Escape keeps the value and also leaves IsModified false, so cancelling records no
			// change.
			Assert.False(editor.IsModified);
		}
	}

	[Fact]
	public void RenamingAFoldedTableRenamesEveryRowInTheGrid()
	{
		// Three siblings with the same name, which the grid folds into one table of rows.
		const string stock = "<stock>\n\t<item>a</item>\n\t<item>b</item>\n\t<item>c</item>\n</stock>";
		using (MainForm form = MainWindow.Start(MainWindow.Write("stock.xml", stock)))
		{
			XmlGridEditor editor = form.GetActiveTab();
			// Row 0, column 1 is the name cell of the table's first item, as the assertion
			// confirms.
			XmlTreeNode table = editor.Info.GetNode(0, 1);
			Assert.Equal("item", table.Name);
			// ApplyCell makes the table's head the current cell, so the F2 that follows edits the
			// name shared by the table's rows.
			editor.ApplyCell(table, true, true, true, false);
			Assert.True(editor.HandleKeyDown(editor.Grid, new KeyEventArgs(Keys.F2)));
			editor.Editor.PlainText = "gr";
			editor.OnEditBoxKeyDown(editor.Editor, new KeyEventArgs(Keys.Return));
			// All three elements are renamed, not only the first.
			Assert.Equal(3, editor.Document.SelectNodes("/stock/gr").Count);
			// The node is fetched again from the grid info, so the checks are made on what the
			// grid shows after the rename.
			table = editor.Info.GetNode(0, 1);
			Assert.Equal("gr", table.Name);
			Assert.True(table.IsInGroup);
			// The renamed rows still form one group of three.
			Assert.Equal(3, table.Group.Count);
		}
	}

	[Fact]
	public void CommentedOutElementIsSavedInTheCommentAndUncommentingBringsItBack()
	{
		string path = MainWindow.Write("a.xml", "<root><title>t</title><note>n1</note></root>");
		// The saves go to b.xml, so a.xml keeps the text it was written with.
		string copy = Path.Combine(MainWindow.Folder(), "b.xml");
		using (MainForm form = MainWindow.Start(path))
		{
			XmlGridEditor editor = form.GetActiveTab();
			Assert.Equal(1, editor.CountMatches("/root/note", false));
			// Ctrl+K comments out the current element, note.
			editor.HandleKeyDown(editor.Grid, new KeyEventArgs(Keys.Control | Keys.K));
			Assert.True(form.ReplaceDocumentFile(editor, copy));
			// The element's markup sits inside the comment exactly as it stood, with no whitespace
			// added.
			Assert.Equal("<root><title>t</title><!--<note>n1</note>--></root>", File.ReadAllText(copy));
			// Ctrl+Shift+K uncomments it, and the document must count as modified again even
			// though it was saved just before.
			editor.HandleKeyDown(editor.Grid, new KeyEventArgs(Keys.Control | Keys.Shift | Keys.K));
			Assert.True(editor.IsModified);
			Assert.True(form.ReplaceDocumentFile(editor, copy));
		}
		// This is read after the form is disposed, and the second save must have restored the
		// original text exactly.
		Assert.Equal("<root><title>t</title><note>n1</note></root>", File.ReadAllText(copy));
	}

	[Fact]
	public void InsertOnARowOfTextRunsThatCannotBeAnElementLeavesTheRowsAsTheyWere()
	{
		// Mixed content: each i holds a text run, a b element and a second text run.
		const string mixed = "<r><i>a<b>1</b>c</i><i>d<b>2</b>e</i></r>";
		using (MainForm form = MainWindow.Start(MainWindow.Write("a.xml", mixed)))
		{
			XmlGridEditor editor = form.GetActiveTab();
			Assert.Equal(1, editor.CountMatches("/r/i[1]/text()[1]", false));
			// the text runs a and c of the first i form a table of <Text> rows; row 1's number is pressed
			XmlTreeNode run = editor.FindTreeNode(editor.Document.SelectSingleNode("/r/i[1]/text()[1]"), editor.RootNode);
			Assert.True(run.IsInGroup);
			// run.Row is converted to a grid row through RowOffset. The click lands 6 pixels
			// inside the right end of the cell, halfway down its height.
			Rectangle number = editor.Grid.GetCellDisplayRectangle(run.Column, run.Row + 2 - editor.RowOffset, false);
			MainWindow.Click(editor.Grid, number.Right - 6, number.Top + number.Height / 2);
			editor.HandleKeyDown(editor.Grid, new KeyEventArgs(Keys.Insert));
			// Insert must leave the document exactly as loaded, which is compared through
			// OuterXml.
			Assert.Equal(mixed, editor.Document.OuterXml);
			XmlTreeNode row = run.Parent;
			// The row keeps its three children: text a, element b and text c.
			Assert.Equal(3, row.ChildCount);
			for (int i = 0; i < row.ChildCount; i++)
			{
				// Each child must keep its own position as its index and still be bound to an XML
				// node.
				Assert.Equal(i, row.Children[i].IndexInParent);
				Assert.NotNull(row.Children[i].XmlNode);
			}
			// The table of text runs still holds its two rows.
			Assert.Equal(2, run.Group.Count);
		}
	}

	// A key as the message loop under Mono hands it to the grid: the key down (unless a shortcut
	// takes it, as Save takes Ctrl+S), the character the key types, if any, and the key up.
	static void Press(Control grid, Keys key, char typed)
	{
		// Key down is sent first so a shortcut can take the key before any character arrives, and
		// key up is sent last.
		foreach (int kind in new int[] { 0x100, 0x102, 0x101 })
		{
			// Keys that type nothing, such as Ctrl+S or Escape, are passed with '\0' and get no
			// character message.
			if (kind == 0x102 && typed == '\0')
			{
				continue;
			}
			// The character message carries the typed char. Key down and key up carry the Keys
			// value, modifier bits included, cast to int.
			Message message = Message.Create(grid.Handle, kind, kind == 0x102 ? (IntPtr)typed : (IntPtr)(int)key, IntPtr.Zero);
			// PreProcessControlMessage lets shortcuts and dialog keys take the message first. The
			// message reaches the control's window procedure only if it was not reported as
			// processed.
			if (grid.PreProcessControlMessage(ref message) != PreProcessControlState.MessageProcessed)
			{
				grid.WindowTarget.OnMessage(ref message);
			}
		}
	}

	[Fact]
	public void CtrlSOnAColumnHeadKeepsItsNameWhileALetterStartsANewOne()
	{
		// Two i rows with the columns v and n, so n has a column head above its values.
		const string table = "<r>\n\t<i><v>b</v><n>1</n></i>\n\t<i><v>c</v><n>2</n></i>\n</r>";
		using (MainForm form = MainWindow.Start(MainWindow.Write("a.xml", table)))
		{
			XmlGridEditor editor = form.GetActiveTab();
			Assert.Equal(1, editor.CountMatches("/r/i[1]/n", false));
			// The cell one row above the current one, in the same column, is the head of column n.
			XmlTreeNode head = editor.Info.GetNode(editor.Info.CurrentRow - 1, editor.Info.CurrentColumn);
			Assert.True(head.IsFirstChildOfGroup);
			editor.ApplyCell(head, true, true, true, false);
			// the grid's own click on the head makes it the current cell
			editor.Grid.CurrentCell = editor.Grid.Rows[head.Row - editor.RowOffset].Cells[head.Column];
			// Ctrl+S types no character, so it must not start a new name in the head.
			Press(editor.Grid, Keys.Control | Keys.S, '\0');
			// Any editor that Ctrl+S opened is closed first, and the head must still be named n
			// afterwards.
			editor.CloseEditor();
			Assert.Equal("n", head.Name);
			Press(editor.Grid, Keys.G, 'g');
			// A typed letter opens the editor holding just that letter: "g", not the old name with
			// g added.
			Assert.Equal("g", editor.Editor.PlainText);
		}
	}

	[Fact]
	public void PastedTextMarksTheDocumentModified()
	{
		using (MainForm form = MainWindow.Start(MainWindow.Write("a.xml", Xml)))
		{
			XmlGridEditor editor = form.GetActiveTab();
			Assert.Equal(1, editor.CountMatches("/r/a/text()", false));
			// The clipboard holds "new", and Ctrl+V on a's value writes it into the document.
			UiHelper.CopyToClipboard("new", form.IsAborted, form.IsSyntaxHighlighted);
			editor.HandleKeyDown(editor.Grid, new KeyEventArgs(Keys.Control | Keys.V));
			Assert.Equal("new", editor.Document.SelectSingleNode("/r/a").InnerText);
			Assert.True(editor.IsModified);
		}
	}

	[Fact]
	public void ATableRowCommentedOutLeavesItsTable()
	{
		const string table = "<r>\n\t<i><v>a</v></i>\n\t<i><v>b</v></i>\n\t<i><v>c</v></i>\n</r>";
		using (MainForm form = MainWindow.Start(MainWindow.Write("a.xml", table)))
		{
			XmlGridEditor editor = form.GetActiveTab();
			// The middle i is highlighted, so Ctrl+K comments out that row.
			editor.HighlightNode(editor.FindTreeNode(editor.Document.SelectNodes("/r/i")[1], editor.RootNode), true);
			editor.HandleKeyDown(editor.Grid, new KeyEventArgs(Keys.Control | Keys.K));
			// Only the two i elements still in the document match, and the test requires neither
			// to remain in a group.
			foreach (XmlNode row in editor.Document.SelectNodes("/r/i"))
				Assert.Null(editor.FindTreeNode(row, editor.RootNode).Group);
		}
	}

	[Fact]
	public void UndoAfterUncommentingBringsTheCommentBackAndRedoTakesItAway()
	{
		using (MainForm form = MainWindow.Start(MainWindow.Write("a.xml", "<root><title>t</title><note>n1</note></root>")))
		{
			XmlGridEditor editor = form.GetActiveTab();
			Assert.Equal(1, editor.CountMatches("/root/note", false));
			editor.HandleKeyDown(editor.Grid, new KeyEventArgs(Keys.Control | Keys.K));
			editor.HandleKeyDown(editor.Grid, new KeyEventArgs(Keys.Control | Keys.Shift | Keys.K));
			// RunHostAction undoes the uncommenting, as the assertion after it shows.
			// RunHostAlternateAction then redoes it.
			form.RunHostAction(form.MainPanel);
			Assert.Equal("<root><title>t</title><!--<note>n1</note>--></root>", editor.Document.OuterXml);
			form.RunHostAlternateAction(form.MainPanel);
			Assert.Equal("<root><title>t</title><note>n1</note></root>", editor.Document.OuterXml);
		}
	}

	[Fact]
	public void UndoAfterARenameTypedOnTheNameCellBringsTheOldNameBack()
	{
		using (MainForm form = MainWindow.Start(MainWindow.Write("a.xml", Xml)))
		{
			XmlGridEditor editor = form.GetActiveTab();
			Assert.Equal(1, editor.CountMatches("/r/a", false));
			// The cursor is on element a itself, not on its text, so F2 edits the element's name.
			Assert.True(editor.HandleKeyDown(editor.Grid, new KeyEventArgs(Keys.F2)));
			editor.Editor.PlainText = "head";
			editor.OnEditBoxKeyDown(editor.Editor, new KeyEventArgs(Keys.Return));
			Assert.Equal("old", editor.Document.SelectSingleNode("/r/head").InnerText);
			form.RunHostAction(form.MainPanel);
			Assert.Equal("old", editor.Document.SelectSingleNode("/r/a").InnerText);
			// Undoing back to the loaded state clears IsModified.
			Assert.False(editor.IsModified);
		}
	}

	[Fact]
	public void TheSuggestionListShowsEverySchemaValueAndFollowsTheTypedText()
	{
		string folder = MainWindow.Folder();
		// The schema limits c to a string with five enumerated values. Assertions below use the
		// count of five and the common start of Trondheim and Tromso.
		File.WriteAllText(Path.Combine(folder, "s.xsd"), "<xs:schema xmlns:xs=\"http://www.w3.org/2001/XMLSchema\"><xs:element name=\"c\"><xs:simpleType>" +
			"<xs:restriction base=\"xs:string\"><xs:enumeration value=\"Oslo\"/><xs:enumeration value=\"Bergen\"/><xs:enumeration value=\"Trondheim\"/>" +
			"<xs:enumeration value=\"Tromso\"/><xs:enumeration value=\"Bodo\"/></xs:restriction></xs:simpleType></xs:element></xs:schema>");
		string path = Path.Combine(folder, "a.xml");
		// The schema location is relative, so it resolves to s.xsd in the same folder.
		File.WriteAllText(path, "<c xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xsi:noNamespaceSchemaLocation=\"s.xsd\">Oslo</c>");
		using (MainForm form = MainWindow.Start(path))
		{
			XmlGridEditor editor = form.GetActiveTab();
			// Ctrl+3: the schema pane, with completions
			((ToolStripMenuItem)typeof(MainForm).GetField("ZoomOutMenuItem", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form)).PerformClick();
			Assert.Equal(1, editor.CountMatches("/c/text()", false));
			Assert.True(editor.HandleKeyDown(editor.Grid, new KeyEventArgs(Keys.F2)));
			Assert.True(editor.AutoComplete.IsListShown);
			Assert.True(form.ItemsSecondary.Visible);
			// The list is tall enough to show all five values at once.
			Assert.True(form.ItemsSecondary.ClientSize.Height >= 5 * form.ItemsSecondary.ItemHeight);
			// The list's bounds must lie inside the AutoComplete client area.
			Assert.True(editor.AutoComplete.ClientRectangle.Contains(form.ItemsSecondary.Bounds));
			foreach (char typed in "Tron")
			{
				Press(editor.Editor, (Keys)char.ToUpper(typed), typed);
			}
			// "Tro" still matches both Trondheim and Tromso, and the "n" leaves only Trondheim.
			Assert.Equal("Trondheim", editor.AutoComplete.SelectedText);
			// A letter the list receives goes to the editor; the list does not jump to an item by it.
			Press(form.ItemsSecondary, Keys.B, 'b');
			Assert.Equal("Trondheim", editor.AutoComplete.SelectedText);
			// Escape closes the list and F2 opens it again; the keys stay with the editor.
			Press(editor.Editor, Keys.Escape, '\0');
			Press(editor.Editor, Keys.F2, '\0');
			Assert.True(editor.AutoComplete.IsListShown);
			// Application's private static keyboard_capture must be null, so no control keeps
			// holding the keyboard after the list closed and reopened.
			Assert.Null(typeof(Application).GetField("keyboard_capture", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null));
		}
	}

	// <r> with thirty elements f1 to f30, more rows than the grid shows.
	static string ThirtyElements()
	{
		// Thirty pieces, so plain string concatenation is enough.
		string xml = "<r>";
		for (int i = 1; i <= 30; i++)
		{
			xml += "<f" + i + ">v</f" + i + ">";
		}
		return xml + "</r>";
	}

	[Fact]
	public void DownKeepsTheCursorRowInView()
	{
		using (MainForm form = MainWindow.Start(MainWindow.Write("a.xml", ThirtyElements())))
		{
			XmlGridEditor editor = form.GetActiveTab();
			Assert.Equal(1, editor.CountMatches("/r/f1/text()", false));
			for (int i = 1; i < 30; i++)
			{
				editor.HandleKeyDown(editor.Grid, new KeyEventArgs(Keys.Down));
				// After each step, the current row minus RowOffset must be one of the grid's fully
				// displayed rows.
				Assert.InRange(editor.Info.CurrentRow - editor.RowOffset, 0, editor.Grid.DisplayedRowCount(false) - 1);
			}
			// The 29 steps from f1 end on f30.
			Assert.Equal("f30", editor.Info.GetNode(editor.Info.CurrentRow, 1).Name);
		}
	}

	[Fact]
	public void CtrlDownStopsAtTheNextElementWithElementsInIt()
	{
		const string xml = "<r><a><x>1</x><y>2</y><z>3</z></a><b>t</b><d><p>q</p><s>w</s></d><c>u</c><e>v</e></r>";
		using (MainForm form = MainWindow.Start(MainWindow.Write("a.xml", xml)))
		{
			XmlGridEditor editor = form.GetActiveTab();
			// These two searches move the cursor through d and a before it is placed on a itself.
			// Their counts are not checked.
			editor.CountMatches("/r/d/s/text()", false);
			editor.CountMatches("/r/a/z/text()", false);
			Assert.Equal(1, editor.CountMatches("/r/a", false));
			// a spans three rows; b below it holds only text and is passed over
			editor.HandleKeyDown(editor.Grid, new KeyEventArgs(Keys.Control | Keys.Down));
			// Ctrl+Down passes over b and stops on d, which holds child elements.
			Assert.Equal("d", editor.SelectedNode.Name);
		}
	}

	[Fact]
	public void OneWheelStepScrollsTheRowsOnce()
	{
		using (MainForm form = MainWindow.Start(MainWindow.Write("a.xml", ThirtyElements())))
		{
			XmlGridEditor editor = form.GetActiveTab();
			// one step down, as the message loop under Mono hands the wheel to the grid
			Message message = Message.Create(editor.Grid.Handle, 0x020A, (IntPtr)(-120 << 16), IntPtr.Zero);
			editor.Grid.WindowTarget.OnMessage(ref message);
			// One notch moves the view four rows, so f1 to f4 go above the top.
			Assert.Equal(4, editor.RowOffset);
			// the grid's own rows stay where the editor put them
			Assert.Equal(0, editor.Grid.VerticalScrollingOffset);
			// Row 4 is the first row shown and holds f5, which matches RowOffset 4.
			Assert.Equal("f5", editor.Info.GetNode(editor.RowOffset, 1).Name);
		}
	}

	[Fact]
	public void AScrolledGridShowsNoRowInItsColumnHeads()
	{
		using (MainForm form = MainWindow.Start(MainWindow.Write("a.xml", ThirtyElements())))
		{
			XmlGridEditor editor = form.GetActiveTab();
			Message message = Message.Create(editor.Grid.Handle, 0x020A, (IntPtr)(-120 << 16), IntPtr.Zero);
			editor.Grid.WindowTarget.OnMessage(ref message);
			Assert.Equal(4, editor.RowOffset);
			// the head of the names' column stays plain; it does not show f4, the row above the view
			Rectangle head = editor.Grid.GetCellDisplayRectangle(1, -1, false);
			using (Bitmap shown = new Bitmap(editor.Grid.Width, editor.Grid.Height))
			{
				editor.Grid.DrawToBitmap(shown, new Rectangle(Point.Empty, shown.Size));
				// The pixel 3 pixels inside the head's corner is the reference colour. Every pixel
				// of the area inset by 3 must match it, so any text drawn in the head makes marked
				// non-zero.
				Color plain = shown.GetPixel(head.X + 3, head.Y + 3);
				int marked = 0;
				for (int x = head.X + 3; x < head.Right - 3; x++)
					for (int y = head.Y + 3; y < head.Bottom - 3; y++)
						if (shown.GetPixel(x, y) != plain)
							marked++;
				Assert.Equal(0, marked);
			}
		}
	}

	[Fact]
	public void AKeyTheEditorHandledDoesNothingMoreInTheGrid()
	{
		using (MainForm form = MainWindow.Start(MainWindow.Write("a.xml", ThirtyElements())))
		{
			XmlGridEditor editor = form.GetActiveTab();
			// Keys are sent as messages, so the grid's own processing runs after the editor's
			// handler.
			Press(editor.Grid, Keys.Control | Keys.Home, '\0');
			Press(editor.Grid, Keys.Control | Keys.Down, '\0');
			// the editor shows its rows through RowOffset; the grid neither takes a cell nor scrolls
			Assert.Null(editor.Grid.CurrentCell);
			Assert.Equal(0, editor.Grid.VerticalScrollingOffset);
		}
	}

	[Fact]
	public void EveryF2PutsTheCaretAtTheStartOfTheValue()
	{
		// A value of 200 letters is long enough that End scrolls the edit box sideways.
		string longValue = new string('w', 200);
		using (MainForm form = MainWindow.Start(MainWindow.Write("a.xml", "<r><a>" + longValue + "</a><b>x</b></r>")))
		{
			XmlGridEditor editor = form.GetActiveTab();
			Assert.Equal(1, editor.CountMatches("/r/a/text()", false));
			Assert.True(editor.HandleKeyDown(editor.Grid, new KeyEventArgs(Keys.F2)));
			// End puts the caret after the last letter and scrolls the long value sideways
			Press(editor.Editor, Keys.End, '\0');
			Press(editor.Editor, Keys.Q, 'Q');
			// The Q typed after End is appended, giving longValue plus Q.
			editor.OnEditBoxKeyDown(editor.Editor, new KeyEventArgs(Keys.Return));
			// The cursor moves to b's value.
			Assert.Equal(1, editor.CountMatches("/r/b/text()", false));
			Assert.True(editor.HandleKeyDown(editor.Grid, new KeyEventArgs(Keys.F2)));
			// The second F2 puts the caret at the start again, so Q goes before x: "Qx".
			Press(editor.Editor, Keys.Q, 'Q');
			editor.OnEditBoxKeyDown(editor.Editor, new KeyEventArgs(Keys.Return));
			Assert.Equal(longValue + "Q", editor.Document.SelectSingleNode("/r/a").InnerText);
			Assert.Equal("Qx", editor.Document.SelectSingleNode("/r/b").InnerText);
		}
	}

	[Fact]
	public void TabAndShiftTabInTheGridReachTheEditor()
	{
		const string stock = "<stock><place>North</place><item><code>B7</code></item><item><code>A2</code></item></stock>";
		// Two files opened at once appear as the left and right sides of a comparison.
		using (MainForm form = MainWindow.Start(MainWindow.Write("a.xml", stock), MainWindow.Write("b.xml", stock.Replace("North", "South"))))
		{
			XmlGridEditor left = form.MainPanel.LeftTabs.ActiveEditor;
			Assert.Equal(1, left.CountMatches("/stock", false));
			// Tab steps into the content, one row down and one column right
			Press(left.Grid, Keys.Tab, '\t');
			Assert.Equal("item", left.SelectedNode.Name);
			// Shift+Tab switches to the other side of the comparison
			left.FocusEditor();
			Assert.True(left.Grid.Focused);
			Press(left.Grid, Keys.Shift | Keys.Tab, '\t');
			// Focus passes to the grid of the right side's active editor.
			Assert.True(form.MainPanel.RightTabs.ActiveEditor.Grid.Focused);
		}
	}

	[Fact]
	public void AnEditInTheDisplaySchemeSampleShowsThere()
	{
		using (MainForm form = MainWindow.Start(MainWindow.Write("a.xml", Xml)))
		using (SchemaEditorForm schemes = new SchemaEditorForm(form, form.DocumentSettingsValue, form.SchemaList, form.SchemaEntries))
		{
			// The sample editor is a private field of the schema form, so it is read through
			// reflection.
			XmlGridEditor sample = (XmlGridEditor)typeof(SchemaEditorForm).GetField("gridEditor", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(schemes);
			// The sample document is not a.xml, and its third Table row has a Col1 value to edit.
			Assert.Equal(1, sample.CountMatches("/Root/Table[3]/Col1/text()", false));
			Assert.True(sample.HandleKeyDown(sample.Grid, new KeyEventArgs(Keys.F2)));
			sample.Editor.PlainText = "xy";
			sample.OnEditBoxKeyDown(sample.Editor, new KeyEventArgs(Keys.Return));
			Assert.Equal("xy", sample.Document.SelectSingleNode("/Root/Table[3]/Col1").InnerText);
		}
	}
}

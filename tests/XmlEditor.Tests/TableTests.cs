/*
 * Drives the grid editor's table view on small documents. Most tests open a file and select a
 * column head, a row or a range of cells. They then call an editor method or send a key, and check
 * the resulting XML through XPath. SelectColumn finds a column head by scanning the grid cells,
 * and Values joins a column's texts in document order so that a whole column compares as one
 * string. Xml holds three rows whose v texts read b, c, a and whose n texts are all 0.
 */
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using XmlEditor;
using Xunit;

public class TableTests
{
	const string Xml = "<r>\n\t<i><v>b</v><n>0</n></i>\n\t<i><v>c</v><n>0</n></i>\n\t<i><v>a</v><n>0</n></i>\n</r>";

	// Opens the table of the repeated elements and selects the header cell of one of its columns.
	static XmlTreeNode SelectColumn(XmlGridEditor editor, string name)
	{
		// Selecting a node of the first row is the step this helper relies on to bring up the
		// table before its cells are scanned.
		editor.CountMatches("/r/i[1]/v", false);
		for (int row = 0; row < editor.Info.RowCount; row++)
		{
			for (int column = 0; column < editor.Info.ColumnCount; column++)
			{
				XmlTreeNode cell = editor.Info.GetNode(row, column);
				// A column head is the first child of its group that carries the column's name.
				// The first such cell found is used, and null is returned when there is none.
				if (cell != null && cell.IsFirstChildOfGroup && cell.Name == name)
				{
					editor.ApplyCell(cell, true, true, true, false);
					return cell;
				}
			}
		}
		return null;
	}

	static string Values(XmlGridEditor editor, string name)
	{
		string values = "";
		foreach (XmlNode node in editor.Document.SelectNodes("/r/i/" + name))
		{
			// For the three rows of Xml, "v" gives "bca" and "n" gives "000".
			values += node.InnerText;
		}
		return values;
	}

	[Fact]
	public void SortingAColumnReordersTheRows()
	{
		using (MainForm form = MainWindow.Start(MainWindow.Write("a.xml", Xml)))
		{
			XmlGridEditor editor = form.GetActiveTab();
			Assert.NotNull(SelectColumn(editor, "v"));
			// Sorting on v turns the row order b, c, a into a, b, c without losing a row.
			Assert.True(editor.SortLines(1));
			Assert.Equal("abc", Values(editor, "v"));
			Assert.Equal(3, editor.Document.SelectNodes("/r/i").Count);
			Assert.True(editor.IsModified);
		}
	}

	[Fact]
	public void UndoingASortBringsBackEveryRow()
	{
		using (MainForm form = MainWindow.Start(MainWindow.Write("a.xml", Xml)))
		{
			XmlGridEditor editor = form.GetActiveTab();
			Assert.NotNull(SelectColumn(editor, "v"));
			Assert.True(editor.SortLines(1));
			// RunHostAction on the main panel acts as undo here, and the rows are back to b, c, a.
			form.RunHostAction(form.MainPanel);
			Assert.Equal("bca", Values(editor, "v"));
		}
	}

	[Fact]
	public void NumberingFillsAColumnWithARunOfNumbers()
	{
		using (MainForm form = MainWindow.Start(MainWindow.Write("a.xml", Xml)))
		{
			XmlGridEditor editor = form.GetActiveTab();
			Assert.NotNull(SelectColumn(editor, "n"));
			// Starting at 0.5 and stepping by 0.25 over three rows gives 0.50, 0.75 and 1.00,
			// written with two decimals. The Replace evens out a comma decimal separator.
			Assert.Equal(3, editor.NumberCells(0.5, 0.25, false));
			Assert.Equal("0.500.751.00", Values(editor, "n").Replace(',', '.'));
		}
	}

	[Fact]
	public void SortingNeedsAWholeColumnSelected()
	{
		using (MainForm form = MainWindow.Start(MainWindow.Write("a.xml", Xml)))
		{
			XmlGridEditor editor = form.GetActiveTab();
			editor.CountMatches("/r/i[2]/v/text()", false);
			// A single text cell is selected rather than a column head, so sorting is refused and
			// the order stays b, c, a.
			Assert.False(editor.SortLines(1));
			Assert.Equal("bca", Values(editor, "v"));
		}
	}

	[Fact]
	public void CtrlTOpensAColumnInItsOwnWindowAndMergesItBack()
	{
		using (MainForm form = MainWindow.Start(MainWindow.Write("a.xml", Xml)))
		{
			XmlGridEditor editor = form.GetActiveTab();
			Assert.NotNull(SelectColumn(editor, "v"));
			editor.HandleKeyDown(editor, new KeyEventArgs(Keys.Control | Keys.T));
			// The window opened for the column is the top of ForwardStack, and its Tag holds the
			// editor of the column's own table.
			Form window = form.ForwardStack.Peek();
			XmlGridEditor table = (XmlGridEditor)window.Tag;
			Assert.Equal(3, table.RootNode.ChildCount);
			table.ExecuteButton.PerformClick();
			table.ApplyCell(table.Info.GetNode(1, 1), true, true, true, false);
			// Writes 1, 2, 3 into the three rows of the separate table; closing the window carries
			// them back into v.
			Assert.Equal(3, table.NumberCells(1, 1, true));
			window.Close();
			Assert.Equal("123", Values(editor, "v"));
		}
	}

	[Fact]
	public void MergingRowsUpdatesMatchingRowsAndAddsTheOthers()
	{
		using (MainForm form = MainWindow.Start(MainWindow.Write("a.xml", Xml)))
		{
			XmlGridEditor editor = form.GetActiveTab();
			// The head of the column's group is the table's own head cell, and it is selected as
			// the target of the merge.
			XmlTreeNode table = SelectColumn(editor, "v").Group.Header;
			editor.ApplyCell(table, true, true, true, false);
			// Two tab-separated rows. A matches the row holding a once case is ignored, so that
			// row's v becomes A and its n 1. d matches nothing and is added as a new row with n 2,
			// which gives bcAd and 0012.
			UiHelper.CopyToClipboard("A\t1\nd\t2", form.IsAborted, form.IsSyntaxHighlighted);
			MergeOptions options = new MergeOptions();
			options.TargetColumn = "v";
			options.CaseSensitive = false;
			Assert.Equal(2, editor.EditValueInPopup(options, true));
			Assert.Equal("bcAd", Values(editor, "v"));
			Assert.Equal("0012", Values(editor, "n"));
		}
	}

	[Fact]
	public void MergingRowsOnAnAttributeColumnMatchesThatColumn()
	{
		using (MainForm form = MainWindow.Start(MainWindow.Write("a.xml", "<r>\n\t<i a=\"1\" k=\"b\"><v>x</v></i>\n\t<i a=\"2\" k=\"c\"><v>y</v></i>\n</r>")))
		{
			XmlGridEditor editor = form.GetActiveTab();
			XmlTreeNode table = SelectColumn(editor, "v").Group.Header;
			editor.ApplyCell(table, true, true, true, false);
			// Only k is matched: the k value c matches the second row, whose v becomes z, while
			// the first row keeps x.
			UiHelper.CopyToClipboard("9\tc\tz", form.IsAborted, form.IsSyntaxHighlighted);
			MergeOptions options = new MergeOptions();
			options.TargetColumn = "k";
			options.IsAttribute = true;
			Assert.Equal(1, editor.EditValueInPopup(options, true));
			Assert.Equal("xz", Values(editor, "v"));
		}
	}

	[Fact]
	public void ExtendingToARowSelectsTheRowsBetween()
	{
		using (MainForm form = MainWindow.Start(MainWindow.Write("a.xml", Xml)))
		{
			XmlGridEditor editor = form.GetActiveTab();
			XmlNodeList rows = editor.Document.SelectNodes("/r/i");
			editor.HighlightNode(editor.FindTreeNode(rows[0], editor.RootNode), true);
			// The second call extends the selection from the first row to the third, so the row
			// between them is included.
			editor.HighlightNode(editor.FindTreeNode(rows[2], editor.RootNode), true);
			Assert.Equal(3, editor.GetSelectedNodes().Count);
		}
	}

	[Fact]
	public void CtrlEOnATableRowLeavesTheCursorOnTheRow()
	{
		using (MainForm form = MainWindow.Start(MainWindow.Write("a.xml", Xml)))
		{
			XmlGridEditor editor = form.GetActiveTab();
			editor.HighlightNode(editor.FindTreeNode(editor.Document.SelectNodes("/r/i")[1], editor.RootNode), true);
			// Ctrl+E must leave the current row where it was and keep its cell selected.
			int line = editor.Info.CurrentRow;
			editor.HandleKeyDown(editor, new KeyEventArgs(Keys.Control | Keys.E));
			Assert.Equal(line, editor.Info.CurrentRow);
			Assert.True(editor.Info.IsCellSelected(line, editor.Info.CurrentColumn));
		}
	}

	[Fact]
	public void InsertingATableOnTheLastRowLeavesThatRowShown()
	{
		using (MainForm form = MainWindow.Start(MainWindow.Write("a.xml", Xml)))
		{
			XmlGridEditor editor = form.GetActiveTab();
			XmlNode row = editor.Document.SelectNodes("/r/i")[2];
			editor.HighlightNode(editor.FindTreeNode(row, editor.RootNode), true);
			// Inserts a Table on the selected last row. The node is looked up again afterwards,
			// and the grid cell at its position must hold that very node, so the row is still
			// shown.
			editor.CreateNodeFromTemplate(false, new InsertRequest("Table", 0, 2));
			XmlTreeNode last = editor.FindTreeNode(row, editor.RootNode);
			Assert.Same(last, editor.Info.GetNode(last.Row, last.Column));
		}
	}

	[Fact]
	public void ATableTheDocumentsNamespaceCannotHoldLeavesTheDocumentAsItWas()
	{
		string text = "<r xmlns=\"urn:a?b=1&amp;c=2\">\n\t<i>1</i>\n</r>";
		using (MainForm form = MainWindow.Start(MainWindow.Write("a.xml", text)))
		{
			XmlGridEditor editor = form.GetActiveTab();
			// With whitespace kept, the document element's children are text, i and text, so
			// LastChild.PreviousSibling is the i element.
			editor.HighlightNode(editor.FindTreeNode(editor.Document.DocumentElement.LastChild.PreviousSibling, editor.RootNode), true);
			using (MainWindow.CloseDialogs())
			{
				// The dialog that appears is closed, and the insert returns null without touching
				// the document or its modified flag.
				Assert.Null(editor.CreateNodeFromTemplate(false, new InsertRequest("Table", 0, 2)));
			}
			Assert.Equal(text, editor.Document.OuterXml);
			Assert.False(editor.IsModified);
		}
	}

	[Fact]
	public void AltLeftOnAColumnHeadMovesTheColumnBeforeItsLeftNeighbourInTheFile()
	{
		using (MainForm form = MainWindow.Start(MainWindow.Write("a.xml", "<r>\n\t<i><a>1</a><b>2</b><c>3</c></i>\n\t<i><a>4</a><c>6</c></i>\n</r>")))
		{
			XmlGridEditor editor = form.GetActiveTab();
			editor.CountMatches("/r/i[1]/a", false);
			Assert.NotNull(SelectColumn(editor, "c"));
			editor.HandleKeyDown(editor.Grid, new KeyEventArgs(Keys.Alt | Keys.Left));
			// In the first row c moves before its left neighbour b, while the second row, which
			// has no b, is left as it was.
			Assert.Equal("<i><a>1</a><c>3</c><b>2</b></i>", editor.Document.SelectNodes("/r/i")[0].OuterXml);
			Assert.Equal("<i><a>4</a><c>6</c></i>", editor.Document.SelectNodes("/r/i")[1].OuterXml);
		}
	}

	[Fact]
	public void AnInsertedTableUndoneComesBackWithRedo()
	{
		using (MainForm form = MainWindow.Start(MainWindow.Write("a.xml", Xml)))
		{
			XmlGridEditor editor = form.GetActiveTab();
			editor.HighlightNode(editor.FindTreeNode(editor.Document.SelectSingleNode("/r/i"), editor.RootNode), true);
			editor.CreateNodeFromTemplate(false, new InsertRequest("Table", 0, 2));
			// Undo removes the two Table elements the request added, and RunHostAlternateAction
			// then redoes the insert.
			form.RunHostAction(form.MainPanel);
			Assert.Equal(0, editor.Document.SelectNodes("/r/Table").Count);
			form.RunHostAlternateAction(form.MainPanel);
			Assert.Equal(2, editor.Document.SelectNodes("/r/Table").Count);
		}
	}

	[Fact]
	public void CtrlDownAfterARowNumberClickKeepsTheRowsShown()
	{
		const string catalog = "<catalog><title>Spring</title><owner code=\"x1\">Ann</owner><item id=\"i1\"><name>pen</name><price>2</price></item><item id=\"i2\"><name>ink</name><price>5</price></item><item id=\"i3\"><name>pad</name><price>3</price></item><note>n1</note></catalog>";
		using (MainForm form = MainWindow.Start(MainWindow.Write("c.xml", catalog)))
		{
			XmlGridEditor editor = form.GetActiveTab();
			editor.CountMatches("/catalog/item[1]/name", false);
			XmlTreeNode table = editor.FindTreeNode(editor.Document.SelectSingleNode("/catalog/item"), editor.RootNode);
			// Row 1's number stands at the right edge of the table's label cell, below the label
			// and the column heads; it is pressed and released there.
			Rectangle number = editor.Grid.GetCellDisplayRectangle(table.Column, table.Row + 2 - editor.RowOffset, false);
			// Six pixels in from the cell's right edge, at half its height, is where the row
			// number is pressed.
			MainWindow.Click(editor.Grid, number.Right - 6, number.Top + number.Height / 2);
			// Ctrl+Alt+Down moves the row down, Ctrl+Down goes to the last row; the grid hears both.
			foreach (Keys key in new Keys[] { Keys.Control | Keys.Alt | Keys.Down, Keys.Control | Keys.Down })
			{
				// OnKeyDown is protected, so it is called through reflection; this sends the keys
				// through the grid's own handling instead of the editor's HandleKeyDown.
				typeof(DataGridView).GetMethod("OnKeyDown", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(editor.Grid, new object[] { new KeyEventArgs(key) });
				editor.Grid.Refresh();
				// The editor shows its rows through RowOffset; the grid itself never scrolls down.
				Assert.Equal(0, editor.Grid.VerticalScrollingOffset);
			}
			// After the move, item i1 is the second item, and Ctrl+Down has left the path on the
			// last item.
			Assert.Equal("/catalog/item[3]", editor.PathTextBox.Text);
			Assert.Equal("i1", editor.Document.SelectSingleNode("/catalog/item[2]/@id").Value);
		}
	}

	[Fact]
	public void AnUnfoldedTableInATableColumnShowsAllItsRows()
	{
		const string nested = "<r><s no=\"1\"><b><t>x</t><y>1</y></b><b><t>y</t><y>2</y></b></s><s no=\"2\"><b><t>z</t><y>3</y></b><b><t>w</t><y>4</y></b></s></r>";
		using (MainForm form = MainWindow.Start(MainWindow.Write("n.xml", nested)))
		{
			XmlGridEditor editor = form.GetActiveTab();
			// The box of "s [2]" and then that of row 1's "b [2]" is pressed and released.
			foreach (string path in new string[] { "/r/s", "/r/s/b" })
			{
				XmlTreeNode table = editor.FindTreeNode(editor.Document.SelectSingleNode(path), editor.RootNode);
				// Subtracting RowOffset turns the editor's row number into the row the grid
				// displays.
				Rectangle cell = editor.Grid.GetCellDisplayRectangle(table.Column, table.Row - editor.RowOffset, false);
				// Each click lands 2 pixels inside the node's check box, whose offsets within the
				// cell come from the editor's scheme.
				MainWindow.Click(editor.Grid, cell.Left + editor.Scheme.CheckBoxLeft + 2, cell.Top + editor.Scheme.CheckBoxTop + 2);
			}
			// The second b of row 1 has a line of its own, below the first, under the column heads.
			XmlTreeNode first = editor.FindTreeNode(editor.Document.SelectSingleNode("/r/s/b[1]/t/text()"), editor.RootNode);
			XmlTreeNode second = editor.FindTreeNode(editor.Document.SelectSingleNode("/r/s/b[2]/t/text()"), editor.RootNode);
			Assert.Same(second, editor.Info.GetNode(second.Row, second.Column));
			Assert.Equal(first.Row + 1, second.Row);
			Assert.Equal(first.Column, second.Column);
			// The cell directly above the first t value is the inner table's head for t.
			Assert.Equal("t", editor.Info.GetNode(first.Row - 1, first.Column).Name);
		}
	}

	[Fact]
	public void CtrlDeleteOnAColumnHeadTakesTheColumnOutOfEveryRow()
	{
		using (MainForm form = MainWindow.Start(MainWindow.Write("a.xml", Xml)))
		{
			XmlGridEditor editor = form.GetActiveTab();
			Assert.NotNull(SelectColumn(editor, "v"));
			editor.HandleKeyDown(editor.Grid, new KeyEventArgs(Keys.Control | Keys.Delete));
			// Ctrl+Delete on the v head removes v from all three rows and leaves the n values
			// untouched.
			Assert.Equal(0, editor.Document.SelectNodes("/r/i/v").Count);
			Assert.Equal("000", Values(editor, "n"));
		}
	}

	[Fact]
	public void ColumnHeadsSelectedOnPastTheTableAreDeleted()
	{
		const string wide = "<r>\n\t<i><v>b</v></i>\n\t<i><v>c</v></i>\n\t<x><y>1</y><w><z>2</z></w></x>\n</r>";
		using (MainForm form = MainWindow.Start(MainWindow.Write("a.xml", wide)))
		{
			XmlGridEditor editor = form.GetActiveTab();
			// Selecting the deep z value makes the grid wide enough to have empty cells to the
			// right of the i table.
			editor.CountMatches("/r/x/w/z/text()", false);
			XmlTreeNode head = SelectColumn(editor, "v");
			// the selection goes on over the empty cells right of the table
			editor.ApplyCellBounds(head.Row, head.Column, 0, editor.Info.ColumnCount - 1 - head.Column, true, true, true, false);
			editor.HandleKeyDown(editor.Grid, new KeyEventArgs(Keys.Control | Keys.Delete));
			Assert.Equal(0, editor.Document.SelectNodes("/r/i/v").Count);
			// Only the v column goes; x keeps its texts 1 and 2.
			Assert.Equal("12", editor.Document.SelectSingleNode("/r/x").InnerText);
		}
	}

	[Fact]
	public void RenamingAColumnToTheNameOfAnotherAsksFirst()
	{
		using (MainForm form = MainWindow.Start(MainWindow.Write("a.xml", Xml)))
		{
			XmlGridEditor editor = form.GetActiveTab();
			Assert.NotNull(SelectColumn(editor, "n"));
			Assert.True(editor.HandleKeyDown(editor.Grid, new KeyEventArgs(Keys.F2)));
			editor.Editor.PlainText = "v";
			// the question whether to merge the columns is closed, as Cancel
			using (MainWindow.CloseDialogs())
			{
				// Return commits the rename to v, which already names a column; with the question
				// cancelled, both columns keep their values.
				editor.OnEditBoxKeyDown(editor.Editor, new KeyEventArgs(Keys.Return));
			}
			Assert.Equal("bca", Values(editor, "v"));
			Assert.Equal("000", Values(editor, "n"));
		}
	}

	[Fact]
	public void CommentingOutFromAnEmptyCellOfAnInnerTableUpwardChangesNothing()
	{
		const string nested = "<r><i><v>1</v></i><i><v>2</v><t><k>a</k></t><t><k>b</k></t></i></r>";
		using (MainForm form = MainWindow.Start(MainWindow.Write("a.xml", nested)))
		{
			XmlGridEditor editor = form.GetActiveTab();
			editor.CountMatches("/r/i[2]/t[1]/k", false);
			// The head of the first t's group is the label cell of the inner table.
			XmlTreeNode inner = editor.FindTreeNode(editor.Document.SelectSingleNode("/r/i[2]/t[1]"), editor.RootNode).Group.Header;
			// the row of the inner table's label, right of the label's first cell, and from there up
			// onto the first row, which has no t
			editor.Info.SelectRange(false, true, inner.Row, inner.Column + 1, 0, 0);
			// Extending one row up reaches the first i row, which has no t, so the start cell
			// holds no node.
			editor.Info.SelectRange(true, true, inner.Row - 1, inner.Column + 1, 0, 0);
			Assert.Null(editor.Info.GetNode(editor.Info.StartRow, editor.Info.StartColumn));
			editor.HandleKeyDown(editor.Grid, new KeyEventArgs(Keys.Control | Keys.K));
			// Ctrl+K, which comments out, must leave the document exactly as it was.
			Assert.Equal(nested, editor.Document.OuterXml);
		}
	}

	[Fact]
	public void CommentingOutARootCommentWithTwoNeighbouringElementsPutsTheElementsInOneComment()
	{
		using (MainForm form = MainWindow.Start(MainWindow.Write("a.xml", "<!--c--><r><a>1</a><b>2</b><x/></r>")))
		{
			XmlGridEditor editor = form.GetActiveTab();
			// from the root comment's text down to the value of b
			XmlTreeNode b = editor.FindTreeNode(editor.Document.SelectSingleNode("/r/b/text()"), editor.RootNode);
			// The range runs from row 0, column 1, where the root comment's text is shown, to the
			// cell just left of b's text.
			editor.Info.SelectRange(false, true, 0, 1, b.Row, b.Column - 1);
			editor.HandleKeyDown(editor.Grid, new KeyEventArgs(Keys.Control | Keys.K));
			// a and b are wrapped together in one comment inside r; x stays outside it, and the
			// root comment is kept.
			Assert.Equal("<!--c--><r><!--<a>1</a><b>2</b>--><x /></r>", editor.Document.OuterXml);
		}
	}

	[Fact]
	public void NumberingFromAStartWithOneDecimalWritesOneDecimal()
	{
		using (MainForm form = MainWindow.Start(MainWindow.Write("a.xml", Xml)))
		{
			XmlGridEditor editor = form.GetActiveTab();
			Assert.NotNull(SelectColumn(editor, "n"));
			Assert.Equal(3, editor.NumberCells(5.1, 1, false));
			// Starting at 5.1 and stepping by 1 gives 5.1, 6.1 and 7.1, keeping the single decimal
			// of the start value.
			Assert.Equal("5.16.17.1", Values(editor, "n").Replace(',', '.'));
		}
	}
}

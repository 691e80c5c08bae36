using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using XmlEditor;
using Xunit;

public class CompareTests
{
	[Fact]
	public void TwoFilesOnTheCommandLineAreComparedNodeByNode()
	{
		string left = MainWindow.Write("a.xml", "<r>\n\t<b>1</b>\n\t<c>2</c>\n</r>");
		string right = MainWindow.Write("b.xml", "<r>\n\t<b>1</b>\n\t<c>3</c>\n</r>");
		using (MainForm form = MainWindow.Start(left, right))
		{
			XmlGridEditor leftEditor = form.MainPanel.LeftTabs.ActiveEditor;
			XmlGridEditor rightEditor = form.MainPanel.RightTabs.ActiveEditor;
			// DocumentText holds the file path that was loaded, not the XML.
			Assert.Equal(left, leftEditor.DocumentText);
			Assert.Equal(right, rightEditor.DocumentText);
			Assert.Equal(1, form.MainPanel.Compare());
			XmlTreeNode changed = leftEditor.FindTreeNode(leftEditor.Document.SelectSingleNode("/r/c"), leftEditor.RootNode);
			XmlTreeNode counterpart = leftEditor.Analyzer.GetLink(changed);
			Assert.Same(rightEditor.Document.SelectSingleNode("/r/c"), counterpart.XmlNode);
			// The first child of c is its text node. Its counterpart is the right's text, and a
			// text node's Name is its value.
			Assert.Equal("3", leftEditor.Analyzer.GetLink(changed.Children[0]).Name);
		}
	}

	[Fact]
	public void EqualDocumentsCompareAsIdentical()
	{
		string text = "<r>\n\t<b>1</b>\n</r>";
		using (MainForm form = MainWindow.Start(MainWindow.Write("a.xml", text), MainWindow.Write("b.xml", text)))
		{
			Assert.Equal(0, form.MainPanel.Compare());
		}
	}

	[Fact]
	public void CopyToLeftAddsARowThatOnlyTheRightHas()
	{
		string books = "<catalog>\n\t<book><title>Alpha</title></book>\n\t<book><title>Beta</title></book>\n";
		string left = MainWindow.Write("a.xml", books + "</catalog>");
		string right = MainWindow.Write("b.xml", books + "\t<book><title>Gamma</title></book>\n</catalog>");
		using (MainForm form = MainWindow.Start(left, right))
		{
			XmlGridEditor rightEditor = form.MainPanel.RightTabs.ActiveEditor;
			rightEditor.CountMatches("/catalog/book[3]", false);
			// Copy acts on the selection of the active side, so the right, which holds the
			// selected book, must be active.
			form.MainPanel.ActiveTabs = form.MainPanel.RightTabs;
			// The handler the copy-to-left button calls.
			typeof(SplitEditorPanel).GetMethod("OnCopyToLeftClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form.MainPanel, new object[] { null, EventArgs.Empty });
			XmlGridEditor leftEditor = form.MainPanel.LeftTabs.ActiveEditor;
			Assert.Equal(3, leftEditor.Document.SelectNodes("/catalog/book").Count);
			Assert.Equal("Gamma", leftEditor.Document.SelectSingleNode("/catalog/book[3]/title").InnerText);
		}
	}

	[Fact]
	public void CopyToLeftAddsAnElementThatOnlyTheRightHasInATableRow()
	{
		string left = MainWindow.Write("a.xml", "<catalog>\n\t<book><title>A</title></book>\n\t<book><title>B</title></book>\n</catalog>");
		string right = MainWindow.Write("b.xml", "<catalog>\n\t<book><title>A</title></book>\n\t<book><title>B</title><note>n</note></book>\n</catalog>");
		using (MainForm form = MainWindow.Start(left, right))
		{
			// Selects the note's table cell.
			form.MainPanel.RightTabs.ActiveEditor.CountMatches("/catalog/book[2]/note", false);
			form.MainPanel.ActiveTabs = form.MainPanel.RightTabs;
			typeof(SplitEditorPanel).GetMethod("OnCopyToLeftClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form.MainPanel, new object[] { null, EventArgs.Empty });
			Assert.Equal("n", form.MainPanel.LeftTabs.ActiveEditor.Document.SelectSingleNode("/catalog/book[2]/note").InnerText);
			// After the copy the documents compare equal, so the note landed in the same place as
			// on the right.
			Assert.Equal(0, form.MainPanel.Compare());
		}
	}

	[Fact]
	public void F2OnACellWiderThanItsColumnOpensTheCellEditorInAComparison()
	{
		string left = MainWindow.Write("a.xml", Books("A 1", "Birdandcatsongwiderthanitscolumn 3"));
		string right = MainWindow.Write("b.xml", Books("A 9", "Birdandcatsongwiderthanitscolumn 3"));
		using (MainForm form = MainWindow.Start(left, right))
		{
			XmlGridEditor leftEditor = form.MainPanel.LeftTabs.ActiveEditor;
			leftEditor.CountMatches("/books/book[2]/title", false);
			leftEditor.HandleKeyDown(leftEditor.Grid, new KeyEventArgs(Keys.F2));
			Assert.True(leftEditor.Editor.Visible);
			// The full title must reach the editor even though it is wider than its column,
			// without the price beside it.
			Assert.Equal("Birdandcatsongwiderthanitscolumn", leftEditor.Editor.PlainText);
		}
	}

	[Fact]
	public void FindNextOntoTheRootKeepsTheComparison()
	{
		string left = MainWindow.Write("a.xml", Books("A 1", "Oaks 3"));
		string right = MainWindow.Write("b.xml", Books("A 9", "Oaks 3"));
		using (MainForm form = MainWindow.Start(left, right))
		{
			XmlGridEditor leftEditor = form.MainPanel.LeftTabs.ActiveEditor;
			leftEditor.CountMatches("/books/book[1]/title", false);
			leftEditor.Grid.Focus();
			leftEditor.ShowPrimaryWindow();
			ControlFrame options = new ControlFrame();
			options.FindText = "ks";
			options.SearchNames = true;
			options.SearchValues = true;
			form.documentTabs.LoadOptions(options);
			// The first hit opens the cell editor on "Oaks", the second goes on to the root "books".
			form.documentTabs.FindNextMatch(false, false, true);
			form.documentTabs.FindNextMatch(false, false, true);
			// Moving the selection to the root must not drop the links between the two sides.
			Assert.Equal("books", leftEditor.SelectedNode.Name);
			XmlTreeNode price = leftEditor.FindTreeNode(leftEditor.Document.SelectSingleNode("/books/book[1]/price"), leftEditor.RootNode);
			XmlTreeNode counterpart = leftEditor.Analyzer.GetLink(price.Children[0]);
			Assert.NotNull(counterpart);
			Assert.Equal("9", counterpart.Name);
		}
	}

	/// <summary>
	/// Each row is "title price" split at its single space, so a title cannot hold a space, and a
	/// row without a space throws. Books("A 1") gives
	/// "&lt;books&gt;\n\t&lt;book&gt;&lt;title&gt;A&lt;/title&gt;&lt;price&gt;1&lt;/price&gt;&lt;/book&gt;\n&lt;/books&gt;".
	/// </summary>
	static string Books(params string[] rows)
	{
		string text = "<books>\n";
		foreach (string row in rows)
		{
			string[] cells = row.Split(' ');
			text += "\t<book><title>" + cells[0] + "</title><price>" + cells[1] + "</price></book>\n";
		}
		return text + "</books>";
	}

	[Fact]
	public void TableRowsWithAChangedAndARemovedRowCompareAtStart()
	{
		string left = MainWindow.Write("a.xml", Books("A 1", "B 2", "C 3", "D 4"));
		string right = MainWindow.Write("b.xml", Books("A 9", "X 2", "C 3"));
		using (MainForm form = MainWindow.Start(left, right))
		{
			XmlGridEditor leftEditor = form.MainPanel.LeftTabs.ActiveEditor;
			XmlTreeNode price = leftEditor.FindTreeNode(leftEditor.Document.SelectSingleNode("/books/book[1]/price"), leftEditor.RootNode);
			Assert.Equal("9", leftEditor.Analyzer.GetLink(price.Children[0]).Name);
			// Compare yields 1 here although a price, a title and a whole row differ, so its
			// result is no count of differences.
			Assert.Equal(1, form.MainPanel.Compare());
		}
	}

	[Fact]
	public void AChangedAttributeBesideARemovedElementCompareAtStart()
	{
		string left = MainWindow.Write("a.xml", "<root>\n  <a x=\"1\">hello</a>\n  <b/>\n</root>");
		string right = MainWindow.Write("b.xml", "<root>\n  <a x=\"2\">hello</a>\n</root>");
		using (MainForm form = MainWindow.Start(left, right))
		{
			XmlGridEditor leftEditor = form.MainPanel.LeftTabs.ActiveEditor;
			XmlTreeNode removed = leftEditor.FindTreeNode(leftEditor.Document.SelectSingleNode("/root/b"), leftEditor.RootNode);
			// A b that only the left has links to the right's root element, the parent it is
			// missing from.
			Assert.Same(form.MainPanel.RightTabs.ActiveEditor.Document.DocumentElement, leftEditor.Analyzer.GetLink(removed).XmlNode);
			XmlTreeNode a = leftEditor.FindTreeNode(leftEditor.Document.SelectSingleNode("/root/a"), leftEditor.RootNode);
			// The value of the attribute x, its first child.
			Assert.Equal("2", leftEditor.Analyzer.GetLink(a.Children[0].Children[0]).Name);
		}
	}

	[Fact]
	public void ElementsDifferingOnlyInPrefixMatchWhenPrefixesAreIgnored()
	{
		string left = MainWindow.Write("a.xml", "<r xmlns:a=\"u\" xmlns:b=\"u\">\n\t<a:x>1</a:x>\n</r>");
		string right = MainWindow.Write("b.xml", "<r xmlns:a=\"u\" xmlns:b=\"u\">\n\t<b:x>1</b:x>\n</r>");
		using (MainForm form = MainWindow.Start(left, right))
		{
			Assert.Equal(1, form.MainPanel.Compare());
			// Both prefixes bind the same namespace "u", so without prefixes the two x elements
			// are equal.
			form.SchemaList.XmlIgnorePrefixes = true;
			Assert.Equal(0, form.MainPanel.Compare());
		}
	}

	[Fact]
	public void NextAndPreviousDifferenceButtonsStepThroughTheDifferences()
	{
		string left = MainWindow.Write("a.xml", Books("A 1", "B 2", "C 3", "D 4"));
		string right = MainWindow.Write("b.xml", Books("A 9", "B 2", "C 3"));
		using (MainForm form = MainWindow.Start(left, right))
		{
			SplitEditorPanel panel = form.MainPanel;
			XmlGridEditor leftEditor = panel.LeftTabs.ActiveEditor;
			ActionButton next = Button(panel, "nextDiffButton");
			ActionButton previous = Button(panel, "prevDiffButton");
			panel.ActiveTabs = panel.LeftTabs;
			leftEditor.CountMatches("/books/book[1]/title", false);
			// Before this call the buttons still reflect the state before the selection.
			leftEditor.UpdateButtonStates();
			Assert.True(next.Active);
			// No difference lies before book 1's title.
			Assert.False(previous.Active);
			next.PerformClick();
			// The first stop is book 1's price text, 1 against 9.
			Assert.Equal("1", leftEditor.Info.CurrentNode.Name);
			next.PerformClick();
			// The removed fourth book is the last difference.
			Assert.False(next.Active);
			Assert.True(previous.Active);
			previous.PerformClick();
			Assert.Equal("1", leftEditor.Info.CurrentNode.Name);
		}
	}

	static ActionButton Button(SplitEditorPanel panel, string name)
	{
		// The private field name must match exactly. A missing field gives null, and the test then
		// fails with a null reference, not a clear message.
		return (ActionButton)typeof(SplitEditorPanel).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(panel);
	}

	// Clicks "copy to right" for the selection of the active side.
	static void CopyToRight(SplitEditorPanel panel)
	{
		typeof(SplitEditorPanel).GetMethod("OnCopyToRightClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(panel, new object[] { null, EventArgs.Empty });
	}

	[Fact]
	public void AChangedTextBesideAnElementOnlyTheRightHasComparesAtStart()
	{
		string left = MainWindow.Write("a.xml", "<root><a><t>text</t></a></root>");
		string right = MainWindow.Write("b.xml", "<root><a><t>txet</t></a><e/></root>");
		using (MainForm form = MainWindow.Start(left, right))
		{
			XmlGridEditor leftEditor = form.MainPanel.LeftTabs.ActiveEditor;
			XmlTreeNode t = leftEditor.FindTreeNode(leftEditor.Document.SelectSingleNode("/root/a/t"), leftEditor.RootNode);
			// The added e on the right must not shift the match of t's changed text.
			Assert.Equal("txet", leftEditor.Analyzer.GetLink(t.Children[0]).Name);
		}
	}

	[Fact]
	public void AClickOnAChangedAttributeCellInATableShowsItsCounterpart()
	{
		string books = "\t<book lang=\"en\"><title>B</title></book>\n</catalog>";
		string left = MainWindow.Write("a.xml", "<catalog>\n\t<book lang=\"en\"><title>A</title></book>\n" + books);
		string right = MainWindow.Write("b.xml", "<catalog>\n\t<book lang=\"de\"><title>A</title></book>\n" + books);
		using (MainForm form = MainWindow.Start(left, right))
		{
			// Selects the value cell of book 1's lang, as a click on it does.
			form.MainPanel.LeftTabs.ActiveEditor.CountMatches("/catalog/book[1]/@lang", false);
			// Selecting a cell on the left moves the right selection to its counterpart, the
			// changed value.
			Assert.Equal("de", form.MainPanel.RightTabs.ActiveEditor.SelectedNode.Name);
		}
	}

	[Fact]
	public void NextDifferenceAfterTheStopAtTheRootReachesTheChangedAttribute()
	{
		string left = MainWindow.Write("a.xml", "<root><d y=\"1\"/></root>");
		string right = MainWindow.Write("b.xml", "<root><d y=\"2\"/><e z=\"3\"/></root>");
		using (MainForm form = MainWindow.Start(left, right))
		{
			SplitEditorPanel panel = form.MainPanel;
			XmlGridEditor leftEditor = panel.LeftTabs.ActiveEditor;
			ActionButton next = Button(panel, "nextDiffButton");
			panel.ActiveTabs = panel.LeftTabs;
			leftEditor.CountMatches("/root", false);
			leftEditor.UpdateButtonStates();
			// The first stop is the root, where the right has e.
			next.PerformClick();
			Assert.Equal("e", panel.RightTabs.ActiveEditor.Info.CurrentNode.Name);
			next.PerformClick();
			// The second stop is y's value on the left, and no difference follows it.
			Assert.Equal("1", leftEditor.Info.CurrentNode.Name);
			Assert.False(next.Active);
		}
	}

	[Fact]
	public void CopyToRightAfterNextDifferenceCopiesTheRowOnlyTheLeftHas()
	{
		string left = MainWindow.Write("a.xml", Books("A 1", "B 2", "C 3", "D 4"));
		string right = MainWindow.Write("b.xml", Books("A 9", "B 2", "C 3"));
		using (MainForm form = MainWindow.Start(left, right))
		{
			SplitEditorPanel panel = form.MainPanel;
			XmlGridEditor leftEditor = panel.LeftTabs.ActiveEditor;
			panel.ActiveTabs = panel.LeftTabs;
			leftEditor.CountMatches("/books/book[1]/title", false);
			leftEditor.UpdateButtonStates();
			// The second stop is the fourth book, which the right lacks.
			Button(panel, "nextDiffButton").PerformClick();
			// The first click stops at book 1's price, the second at book 4.
			Button(panel, "nextDiffButton").PerformClick();
			CopyToRight(panel);
			Assert.Equal(4, panel.RightTabs.ActiveEditor.Document.SelectNodes("/books/book").Count);
		}
	}

	[Fact]
	public void CopyToRightKeepsTheOrderOfSeveralElementsOnlyTheLeftHas()
	{
		string left = MainWindow.Write("a.xml", "<r>\n\t<a/>\n\t<x1/>\n\t<x2/>\n\t<x3/>\n</r>");
		string right = MainWindow.Write("b.xml", "<r>\n\t<a/>\n</r>");
		using (MainForm form = MainWindow.Start(left, right))
		{
			XmlGridEditor leftEditor = form.MainPanel.LeftTabs.ActiveEditor;
			leftEditor.CountMatches("/r/x1", false);
			// Two Shift+Down presses widen the selection from x1 to x1, x2 and x3.
			leftEditor.HandleKeyDown(leftEditor.Grid, new KeyEventArgs(Keys.Shift | Keys.Down));
			leftEditor.HandleKeyDown(leftEditor.Grid, new KeyEventArgs(Keys.Shift | Keys.Down));
			form.MainPanel.ActiveTabs = form.MainPanel.LeftTabs;
			CopyToRight(form.MainPanel);
			// The copies keep their left order and go straight after a, with none of the left's
			// tab and newline whitespace between them. The text around a stays as it was.
			Assert.Equal("\n\t<a /><x1 /><x2 /><x3 />\n", form.MainPanel.RightTabs.ActiveEditor.Document.DocumentElement.InnerXml);
		}
	}

	[Fact]
	public void AClickOnARowNumberNamesThatRowAndShowsItsCounterpart()
	{
		string left = MainWindow.Write("a.xml", Books("A 1", "B 2", "C 3"));
		string right = MainWindow.Write("b.xml", Books("A 1", "B 2", "X 3"));
		using (MainForm form = MainWindow.Start(left, right))
		{
			XmlGridEditor leftEditor = form.MainPanel.LeftTabs.ActiveEditor;
			XmlGridEditor rightEditor = form.MainPanel.RightTabs.ActiveEditor;
			XmlTreeNode table = leftEditor.FindTreeNode(leftEditor.Document.SelectSingleNode("/books/book"), leftEditor.RootNode);
			// Row 2's number stands at the right edge of the table's label cell, below the label,
			// the column heads and row 1; it is pressed and released there.
			Rectangle number = leftEditor.Grid.GetCellDisplayRectangle(table.Column, table.Row + 3 - leftEditor.RowOffset, false);
			// The click goes 6 pixels in from the cell's right edge, halfway down the cell.
			MainWindow.Click(leftEditor.Grid, number.Right - 6, number.Top + number.Height / 2);
			leftEditor.Grid.Refresh();
			rightEditor.Grid.Refresh();
			Assert.Equal("/books/book[2]", leftEditor.PathTextBox.Text);
			// The right path only has to begin with the row's path, so it may also name a node
			// inside that row.
			Assert.StartsWith("/books/book[2]", rightEditor.PathTextBox.Text);
		}
	}

	[Fact]
	public void ComparingWithAFileOpenedBesideGoesToItsFirstDifference()
	{
		string books = Books("A 1", "B 2", "C 3");
		using (MainForm form = MainWindow.Start(MainWindow.Write("a.xml", books), MainWindow.Write("b.xml", books)))
		{
			SplitEditorPanel panel = form.MainPanel;
			XmlGridEditor leftEditor = panel.LeftTabs.ActiveEditor;
			Assert.Equal(0, panel.Compare());
			// The selection stands on book 3, after the change, yet the new comparison still goes
			// to the first difference, book 2's price.
			leftEditor.CountMatches("/books/book[3]/title", false);
			// Loading a different file into the right tabs must replace the earlier, identical
			// comparison.
			panel.RightTabs.Load(MainWindow.Write("c.xml", Books("A 1", "B 9", "C 3")), null, 0);
			Assert.Equal(1, panel.Compare());
			Assert.Equal("2", leftEditor.Info.CurrentNode.Name);
			Assert.Equal("9", panel.RightTabs.ActiveEditor.Info.CurrentNode.Name);
		}
	}

	[Fact]
	public void TwoTablesOfOneNameBesideASingleElementOfThatNameCompare()
	{
		string left = MainWindow.Write("a.xml", "<r>\n\t<a><x/></a>\n\t<a><x/></a>\n\t<b/>\n\t<a><y/></a>\n\t<a><y/></a>\n</r>");
		string right = MainWindow.Write("b.xml", "<r>\n\t<a><z/></a>\n</r>");
		using (MainForm form = MainWindow.Start(left, right))
		{
			// Two runs of a tables split by b, against one a on the right, must compare without
			// failing.
			Assert.Equal(1, form.MainPanel.Compare());
		}
	}
}

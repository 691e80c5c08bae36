/*
 * Exercises find, replace, find all, numbered replace, replace with a lookup from another file,
 * and the search-and-modify operations, each on documents written for the test. Options are set on
 * a ControlFrame and loaded into documentTabs for find and replace, or into tabWatcher for search
 * and modify, before their methods run. The tests then read the changed XmlDocument, the counts
 * returned, the selected node or the results grid. Three helpers prepare setups that several tests
 * share: numbered replace, lookup replace and a Modify All that appends an attribute.
 */
using System.Windows.Forms;
using XmlEditor;
using Xunit;

public class FindReplaceTests
{
	[Fact]
	public void ReplaceAllChangesEveryMatchingValue()
	{
		// cat appears as a's whole value, as a word in b's value and as the name of an element.
		using (MainForm form = MainWindow.Start(MainWindow.Write("a.xml", "<r>\n\t<a>cat</a>\n\t<b>dog cat</b>\n\t<cat>x</cat>\n</r>")))
		{
			XmlGridEditor editor = form.GetActiveTab();
			editor.ShowPrimaryWindow();
			ControlFrame options = new ControlFrame();
			options.FindText = "cat";
			options.ReplaceText = "cow";
			options.SearchValues = true;
			// The options must be loaded before any find or replace call, because the calls read
			// them from documentTabs.
			form.documentTabs.LoadOptions(options);
			// The two values a and b are replaced. The element named cat is not counted or
			// renamed, because only SearchValues is set.
			Assert.Equal(2, form.documentTabs.ReplaceAllMatches(true));
			Assert.Equal("cow", editor.Document.SelectSingleNode("/r/a").InnerText);
			Assert.Equal("dog cow", editor.Document.SelectSingleNode("/r/b").InnerText);
			Assert.NotNull(editor.Document.SelectSingleNode("/r/cat"));
		}
	}

	[Fact]
	public void ReplaceInAComparedFileGivesTheEditedNodeItsFlags()
	{
		string left = MainWindow.Write("a.xml", "<r>\n\t<a>cat</a>\n\t<b>dog cat</b>\n</r>");
		string right = MainWindow.Write("b.xml", "<r>\n\t<a>cat</a>\n\t<b>dog</b>\n</r>");
		using (MainForm form = MainWindow.Start(left, right))
		{
			XmlGridEditor editor = form.MainPanel.LeftTabs.ActiveEditor;
			editor.Grid.Focus();
			editor.ShowPrimaryWindow();
			ControlFrame options = new ControlFrame();
			options.FindText = "cat";
			options.ReplaceText = "cow";
			options.SearchValues = true;
			form.documentTabs.LoadOptions(options);
			form.documentTabs.FindNextMatch(true, false, true);
			form.documentTabs.FindNextMatch(true, false, true);
			Assert.Equal("dog cow", editor.Document.SelectSingleNode("/r/b").InnerText);
			// After the replace, the selected node is checked against the comparison analyzer,
			// which must not report it as used.
			Assert.False(editor.Analyzer.IsUsed(editor.SelectedNode));
		}
	}

	[Fact]
	public void FindAllShowsTheRowOfEachHitInItsPath()
	{
		using (MainForm form = MainWindow.Start(MainWindow.Write("a.xml", "<shop>\n\t<item>cat</item>\n\t<item>dog</item>\n\t<item>cat food</item>\n</shop>")))
		{
			XmlGridEditor editor = form.GetActiveTab();
			editor.ShowPrimaryWindow();
			ControlFrame options = new ControlFrame();
			options.FindText = "cat";
			options.SearchValues = true;
			form.documentTabs.LoadOptions(options);
			form.documentTabs.FindAllMatches(false);
			// The results grid is looked up by control name. Row 2 is the third hit, and column 2
			// holds its path, ending in the item's text value.
			DataGridView results = (DataGridView)form.recentFileList.Controls.Find("dataGridView1", false)[0];
			Assert.Equal("/shop/item[3]/<Text>/<Value>", results.Rows[2].Cells[2].FormattedValue);
		}
	}

	// Find "cat" as a whole value, replace it with "cat#" numbered from 100 in steps of 5, four digits.
	static XmlGridEditor StartNumberedReplace(MainForm form)
	{
		XmlGridEditor editor = form.GetActiveTab();
		editor.Grid.Focus();
		editor.ShowPrimaryWindow();
		ControlFrame options = new ControlFrame();
		// The anchors make only values that are exactly "cat" match.
		options.FindText = "^cat$";
		options.ReplaceText = "cat#";
		options.UseRegex = true;
		options.SearchValues = true;
		options.HasNums = true;
		// Field 0 starts at 100, steps by 5 and is padded to 4 digits, so successive replaces give
		// 0100, 0105 and 0110.
		options.numFix[0] = 100;
		options.numInc[0] = 5;
		options.numDig[0] = 4;
		form.documentTabs.LoadOptions(options);
		// This copies the numbers into the SelectionController's boxes, which the replace then
		// reads from, as NumberedReplaceTakesAValueTypedWithoutEnter shows.
		form.SelectionController.LoadSpinValues(options);
		return editor;
	}

	[Fact]
	public void NumberedReplaceGoesOnFromTheReplaceToReplaceAll()
	{
		using (MainForm form = MainWindow.Start(MainWindow.Write("a.xml", "<r>\n\t<a>cat</a>\n\t<b>cat</b>\n\t<c>cat</c>\n</r>")))
		{
			XmlGridEditor editor = StartNumberedReplace(form);
			form.documentTabs.FindNextMatch(true, false, true);
			form.documentTabs.FindNextMatch(true, false, true);
			// Replace All goes on from the number the earlier replaces reached, instead of
			// starting again at 100.
			form.documentTabs.ReplaceAllMatches(true);
			string[] values = { editor.Document.SelectSingleNode("/r/a").InnerText, editor.Document.SelectSingleNode("/r/b").InnerText, editor.Document.SelectSingleNode("/r/c").InnerText };
			// The values are sorted, so the assertion does not depend on the order in which the
			// nodes were numbered.
			System.Array.Sort(values);
			Assert.Equal(new[] { "cat0100", "cat0105", "cat0110" }, values);
		}
	}

	[Fact]
	public void NumberedReplaceTakesAValueTypedWithoutEnter()
	{
		using (MainForm form = MainWindow.Start(MainWindow.Write("a.xml", "<r>\n\t<a>cat</a>\n</r>")))
		{
			XmlGridEditor editor = StartNumberedReplace(form);
			// Typed into the accumulated value's box, which still holds the 0 it was made with.
			Control accumulated = form.SelectionController.Controls.Find("fld1Num", true)[0];
			// Controls[1] is the text part of the box. Its text is set without Enter being
			// pressed.
			accumulated.Controls[1].Text = "3";
			form.documentTabs.ReplaceAllMatches(true);
			// 0103 is the start 100 plus the typed 3, so the typed text is used even though it was
			// not confirmed.
			Assert.Equal("cat0103", editor.Document.SelectSingleNode("/r/a").InnerText);
		}
	}

	[Fact]
	public void ReplaceWritesTheLastHitAndCountsIt()
	{
		using (MainForm form = MainWindow.Start(MainWindow.Write("a.xml", "<r>\n\t<a>cat</a>\n\t<b>cat</b>\n</r>")))
		{
			XmlGridEditor editor = StartNumberedReplace(form);
			form.documentTabs.FindNextMatch(false, false, true);
			form.documentTabs.FindNextMatch(true, false, true);
			// The call that writes the second hit returns true.
			Assert.True(form.documentTabs.FindNextMatch(true, false, true));
			string[] values = { editor.Document.SelectSingleNode("/r/a").InnerText, editor.Document.SelectSingleNode("/r/b").InnerText };
			System.Array.Sort(values);
			Assert.Equal(new[] { "cat0100", "cat0105" }, values);
			ControlFrame counter = new ControlFrame();
			form.SelectionController.SaveSpinValues(counter);
			// The accumulated value starts at 0 and grows by the step of 5 per replace: two
			// replaces give 10.
			Assert.Equal(10, counter.numNum[0]);
		}
	}

	[Fact]
	public void ReplaceAllInAllFilesWithAnEmptyFindTextEnds()
	{
		string first = MainWindow.Write("a.xml", "<r>\n\t<a>cat</a>\n</r>");
		string second = MainWindow.Write("b.xml", "<r>\n\t<b>dog</b>\n</r>");
		// Filled on the worker thread and read only after Join has returned.
		string texts = null;
		// Runs on its own thread, so a replace that never ends fails the test instead of holding it.
		System.Threading.Thread run = new System.Threading.Thread(() =>
		{
			using (MainForm form = MainWindow.Start(first))
			{
				form.OpenDocument(second, 0).ShowPrimaryWindow();
				// FindText is left unset, so the search runs with no find text.
				ControlFrame options = new ControlFrame();
				options.ReplaceText = "cow";
				options.SearchValues = true;
				form.documentTabs.LoadOptions(options);
				((CheckBox)form.documentTabs.Controls.Find("searchAllFiles", true)[0]).Checked = true;
				using (MainWindow.CloseDialogs())
				{
					((Button)form.documentTabs.Controls.Find("replaceAllButton", true)[0]).PerformClick();
				}
				foreach (TabPage page in form.MainPanel.LeftTabs.TabPages)
				{
					texts += form.GetTabForPage(page).Document.OuterXml;
				}
			}
		});
		// A background thread does not keep the test process alive if the replace never returns.
		run.IsBackground = true;
		// The forms are created on this thread, so it must use the single-threaded apartment.
		run.SetApartmentState(System.Threading.ApartmentState.STA);
		run.Start();
		// Join waits at most 60 seconds, and a false result fails the test.
		Assert.True(run.Join(60000));
		// Both files keep their values, so nothing was replaced.
		Assert.Contains("<a>cat</a>", texts);
		Assert.Contains("<b>dog</b>", texts);
	}

	[Fact]
	public void FindNextRoundAValueWithTwoHitsGivesTheCursorBack()
	{
		using (MainForm form = MainWindow.Start(MainWindow.Write("a.xml", "<r>\n\t<a>cat cat</a>\n\t<b>dog</b>\n</r>")))
		{
			form.GetActiveTab().Grid.Focus();
			form.GetActiveTab().ShowPrimaryWindow();
			ControlFrame options = new ControlFrame();
			options.FindText = "cat";
			options.SearchValues = true;
			form.documentTabs.LoadOptions(options);
			// Each of the six searches goes round the two hits in a and must leave the cursor as
			// Default.
			Cursor.Current = Cursors.Default;
			for (int search = 0; search < 6; search++)
			{
				form.documentTabs.FindNextMatch(false, false, true);
				Assert.Equal(Cursors.Default, Cursor.Current);
			}
		}
	}

	[Fact]
	public void FindNextWithALookupInTheReplaceTextFindsTheHit()
	{
		using (MainForm form = MainWindow.Start(MainWindow.Write("a.xml", "<r>\n\t<a>cat</a>\n</r>")))
		{
			XmlGridEditor editor = form.GetActiveTab();
			editor.Grid.Focus();
			editor.ShowPrimaryWindow();
			ControlFrame options = new ControlFrame();
			options.FindText = "cat";
			// The % in the replace text marks a lookup, as in StartLookupReplace.
			options.ReplaceText = "x%";
			options.UseRegex = true;
			options.SearchValues = true;
			form.documentTabs.LoadOptions(options);
			// The call returns false, yet the hit is selected.
			Assert.False(form.documentTabs.FindNextMatch(false, false, true));
			Assert.Equal("cat", editor.SelectedNode.Name);
		}
	}

	// Search and modify on the names found (with the attributes' names where asked): operation 8
	// appends the attribute name="value" to each; returns the count Modify All reports.
	static int AppendAttributeToAll(MainForm form, string find, string name, string value, bool attributes)
	{
		// The search-and-modify operations run on the grid panel, which is shown first.
		form.GetActiveTab().ShowGridPanel();
		ControlFrame options = new ControlFrame();
		options.Mode = 8;
		options.FindText = find;
		options.NameText = name;
		options.ValueText = value;
		options.SearchNames = true;
		options.SearchAttributes = attributes;
		form.tabWatcher.LoadOptions(options);
		// ApplyModifications returns the count that the helper passes back.
		return form.tabWatcher.ApplyModifications(true);
	}

	// Opens <a>hit</a> (an <a> for each alternative of hit) beside the lookup file prices, which
	// holds the value cow for the key cat, and finds hit to replace it with "%", the value looked
	// up for it there.
	static XmlGridEditor StartLookupReplace(MainForm form, string prices, string hit)
	{
		// Each alternative in hit becomes its own a element: "cat|dog|emu" gives three. The same
		// text as a regex then matches each of them.
		XmlGridEditor editor = form.OpenDocument(MainWindow.Write("a.xml", "<r>\n\t<a>" + hit.Replace("|", "</a>\n\t<a>") + "</a>\n</r>"), 0);
		editor.Grid.Focus();
		editor.ShowPrimaryWindow();
		ControlFrame options = new ControlFrame();
		options.FindText = hit;
		options.ReplaceText = "%";
		options.UseRegex = true;
		options.SearchValues = true;
		form.documentTabs.LoadOptions(options);
		// The lookup frame searches values in prices for the hit put in place of %, and
		// ElementName selects value as the element whose text replaces it.
		ControlFrame lookup = new ControlFrame();
		lookup.FindText = "%";
		lookup.SearchValues = true;
		lookup.FileName = prices;
		lookup.ElementName = "value";
		form.ViewController.LoadSettings(lookup);
		return editor;
	}

	[Fact]
	public void ReplaceAllWithALookupCountsTheCellsChanged()
	{
		string prices = MainWindow.Write("p.xml", "<r>\n\t<item><key>cat</key><value>cow</value></item>\n\t<item><key>dog</key><value>ox</value></item>\n</r>");
		using (MainForm form = MainWindow.Start(prices))
		{
			StartLookupReplace(form, prices, "cat|dog|emu");
			// emu is not a key in prices, so only the cat and dog cells change, which gives 2.
			Assert.Equal(2, form.documentTabs.ReplaceAllMatches(true));
		}
	}

	[Fact]
	public void ReplaceWithALookupShowsTheSearchDialogAndWritesTheValueFound()
	{
		string prices = MainWindow.Write("p.xml", "<r>\n\t<item><key>cat</key><value>cow</value></item>\n</r>");
		using (MainForm form = MainWindow.Start(prices))
		{
			XmlGridEditor editor = StartLookupReplace(form, prices, "cat");
			// Loading the lookup settings makes the search dialog visible.
			Assert.True(form.ViewController.Visible);
			form.documentTabs.FindNextMatch(true, false, true);
			form.documentTabs.FindNextMatch(true, false, true);
			Assert.Equal("cow", editor.Document.SelectSingleNode("/r/a").InnerText);
		}
	}

	[Fact]
	public void SearchAndModifyReachesEveryRowOfATable()
	{
		string books = "<lib>\n\t<book id=\"1\"><title>A</title><price>1</price></book>\n\t<book id=\"2\"><title>B</title><price>2</price></book>\n\t<book id=\"3\"><title>C</title><price>3</price></book>\n</lib>";
		using (MainForm form = MainWindow.Start(MainWindow.Write("a.xml", books)))
		{
			XmlGridEditor editor = form.GetActiveTab();
			// Each of the three book rows gets y="2", and all three are counted.
			Assert.Equal(3, AppendAttributeToAll(form, "book", "y", "2", false));
			Assert.Equal(3, editor.Document.SelectNodes("/lib/book[@y='2']").Count);
		}
	}

	[Fact]
	public void SearchAndModifyCountsTheNodesChangedWithoutTheSkippedOnes()
	{
		// type names three attributes, which Append Child Attribute skips, and three elements.
		string books = "<shelf><book type=\"novel\"><title>Alpha</title><type>paper</type></book><book type=\"poem\"><title>Beta</title><type>cloth</type></book><book type=\"essay\"><title>Gamma</title><type>paper</type></book></shelf>";
		using (MainForm form = MainWindow.Start(MainWindow.Write("a.xml", books)))
		{
			XmlGridEditor editor = form.GetActiveTab();
			// The three type attributes are skipped, and the three type elements are counted.
			Assert.Equal(3, AppendAttributeToAll(form, "type", "q", "1", true));
			// Across the whole document, exactly the three type elements carry q="1".
			Assert.Equal(3, editor.Document.SelectNodes("//*[@q='1']").Count);
		}
	}

	[Fact]
	public void FindNextFromTheHeadOfATableGoesOnToTheNextHit()
	{
		// bookshop contains "book" in its name and follows the two-row table.
		string books = "<lib>\n\t<book id=\"1\"><title>A</title></book>\n\t<book id=\"2\"><title>B</title></book>\n\t<bookshop>x</bookshop>\n</lib>";
		using (MainForm form = MainWindow.Start(MainWindow.Write("a.xml", books)))
		{
			XmlGridEditor editor = form.GetActiveTab();
			editor.Grid.Focus();
			editor.ShowPrimaryWindow();
			ControlFrame options = new ControlFrame();
			options.FindText = "book";
			options.SearchNames = true;
			form.documentTabs.LoadOptions(options);
			form.documentTabs.FindNextMatch(false, false, true);
			Assert.Equal("book", editor.SelectedNode.Name);
			form.documentTabs.FindNextMatch(false, false, true);
			// The second search passes over the table's second book row and lands on bookshop.
			Assert.Equal("bookshop", editor.SelectedNode.Name);
		}
	}

	[Fact]
	public void SearchAndModifyFindNextReachesEveryRowAgainAfterGoingRound()
	{
		string books = "<lib>\n\t<book id=\"1\"><title>A</title></book>\n\t<book id=\"2\"><title>B</title></book>\n</lib>";
		using (MainForm form = MainWindow.Start(MainWindow.Write("a.xml", books)))
		{
			XmlGridEditor editor = form.GetActiveTab();
			editor.ShowGridPanel();
			ControlFrame options = new ControlFrame();
			options.Mode = 1;
			options.FindText = "book";
			options.SearchNames = true;
			form.tabWatcher.LoadOptions(options);
			// book 1, book 2, not found, then book 1 again.
			for (int i = 0; i < 4; i++)
			{
				form.tabWatcher.FindWithDirection(false, false, true);
			}
			// The fifth call lands on book 2 again, and it returns false even though a row is
			// selected.
			Assert.False(form.tabWatcher.FindWithDirection(false, false, true));
			Assert.Equal("2", ((System.Xml.XmlElement)editor.SelectedNode.XmlNode).GetAttribute("id"));
		}
	}

	[Fact]
	public void ReplaceAllWithAnOpenCellEditorKeepsTheReplacedValue()
	{
		using (MainForm form = MainWindow.Start(MainWindow.Write("a.xml", "<r>\n\t<a>cats</a>\n</r>")))
		{
			XmlGridEditor editor = form.GetActiveTab();
			editor.CountMatches("/r/a/text()", false);
			// The cell editor is open on a's value while Replace All runs.
			editor.HandleKeyDown(editor.Grid, new KeyEventArgs(Keys.F2));
			editor.ShowPrimaryWindow();
			ControlFrame options = new ControlFrame();
			options.FindText = "cat";
			options.ReplaceText = "cow";
			options.SearchValues = true;
			form.documentTabs.LoadOptions(options);
			form.documentTabs.ReplaceAllMatches(true);
			editor.OnEditBoxKeyDown(editor.Editor, new KeyEventArgs(Keys.Return));
			// Committing the open editor keeps the replaced text, so it holds "cows" rather than
			// the old "cats".
			Assert.Equal("cows", editor.Document.SelectSingleNode("/r/a").InnerText);
		}
	}

	[Fact]
	public void SearchAndModifyFindNextWithAChangedFindTextFindsItAtOnce()
	{
		using (MainForm form = MainWindow.Start(MainWindow.Write("a.xml", "<r>\n\t<a>Alpha</a>\n\t<b>Beta</b>\n</r>")))
		{
			XmlGridEditor editor = form.GetActiveTab();
			editor.ShowGridPanel();
			ControlFrame options = new ControlFrame();
			options.Mode = 1;
			options.FindText = "Beta";
			options.SearchValues = true;
			form.tabWatcher.LoadOptions(options);
			// The first search, for Beta, returns false.
			Assert.False(form.tabWatcher.FindWithDirection(false, false, true));
			options.FindText = "Alpha";
			form.tabWatcher.LoadOptions(options);
			// After the new FindText is loaded, the very next call selects Alpha, and this call
			// also returns false.
			Assert.False(form.tabWatcher.FindWithDirection(false, false, true));
			Assert.Equal("Alpha", editor.SelectedNode.XmlNode.InnerText);
		}
	}

	[Fact]
	public void ReplaceWithALookupThatFindsNothingLeavesTheHit()
	{
		string prices = MainWindow.Write("p.xml", "<r>\n\t<item><key>cat</key><value>cow</value></item>\n</r>");
		using (MainForm form = MainWindow.Start(prices))
		{
			XmlGridEditor editor = StartLookupReplace(form, prices, "emu");
			form.documentTabs.FindNextMatch(true, false, true);
			form.documentTabs.FindNextMatch(true, false, true);
			// emu has no key in prices, so the hit keeps its value.
			Assert.Equal("emu", editor.Document.SelectSingleNode("/r/a").InnerText);
		}
	}
}

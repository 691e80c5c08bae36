using XmlEditor;
using Xunit;

public class TextFindReplaceTests
{
	[Fact]
	public void ReplaceAfterTheFindTextChangedLeavesTheOldHit()
	{
		string xml = "<r>\n<book>1</book>\n<cat/>\n</r>\n";
		using (MainForm form = MainWindow.Start(MainWindow.Write("a.xml", xml)))
		{
			XmlGridEditor editor = form.GetActiveTab();
			editor.TabHost.SelectedIndex = 0;
			form.MainPanel.SwitchView();
			form.searchForm.LoadSettings(Frame("book", ""));
			form.searchForm.RunSearch(false, false, true);
			form.searchForm.RunSearch(false, false, true);
			form.searchForm.LoadSettings(Frame("cat", "cow"));
			form.searchForm.RunSearch(true, false, true);
			string shown = "";
			editor.Buffer.ReadAllText(ref shown);
			Assert.Equal(xml, shown);
		}
	}

	[Fact]
	public void FindWithAnInvalidRegularExpressionFindsNothing()
	{
		using (MainForm form = MainWindow.Start(MainWindow.Write("a.xml", "<r>\n<book>1</book>\n</r>\n")))
		{
			form.GetActiveTab().TabHost.SelectedIndex = 0;
			form.MainPanel.SwitchView();
			ControlFrame frame = Frame("b[", "");
			frame.UseRegex = true;
			form.searchForm.LoadSettings(frame);
			Assert.True(form.searchForm.RunSearch(false, false, true));
		}
	}

	[Fact]
	public void ReplaceInTheFirstLineOfALaterBlockOfAValueReplacesTheHit()
	{
		// The text view keeps a value in blocks of 1024 lines; the hit is the first line of the second.
		System.Text.StringBuilder value = new System.Text.StringBuilder();
		for (int i = 0; i < 1024; i++)
		{
			value.Append("line\n");
		}
		value.Append("cat\nend");
		using (MainForm form = MainWindow.Start(MainWindow.Write("a.xml", "<r><a>" + value + "</a></r>")))
		{
			XmlGridEditor editor = form.GetActiveTab();
			editor.Grid.Focus();
			editor.ShowPrimaryWindow();
			ControlFrame options = new ControlFrame();
			options.FindText = "cat";
			options.ReplaceText = "cow";
			options.SearchValues = true;
			form.documentTabs.LoadOptions(options);
			form.documentTabs.FindNextMatch(true, false, true);
			form.documentTabs.FindNextMatch(true, false, true);
			Assert.Equal(value.ToString().Replace("cat", "cow"), editor.Document.SelectSingleNode("/r/a").InnerText);
		}
	}

	[Fact]
	public void TheTextViewOpensWithALargeBookmanEditorFont()
	{
		// At 53pt URW Bookman measures a W narrower than the text view's column width, and the
		// sizes tried to fit it step past that width.
		string path = MainWindow.Write("a.xml", "<r>\n<book>1</book>\n</r>\n");
		string shown = null;
		// Runs on its own thread, so a font fitting that never ends fails the test instead of holding it.
		System.Threading.Thread run = new System.Threading.Thread(() =>
		{
			using (MainForm form = MainWindow.Start(path))
			{
				XmlGridEditor editor = form.GetActiveTab();
				editor.Scheme.CustomEditorFont = new System.Drawing.Font("URW Bookman", 53f);
				editor.Scheme.CreateFonts();
				editor.TabHost.SelectedIndex = 0;
				form.MainPanel.SwitchView();
				editor.Buffer.ReadAllText(ref shown);
			}
		});
		run.IsBackground = true;
		run.SetApartmentState(System.Threading.ApartmentState.STA);
		run.Start();
		Assert.True(run.Join(60000));
		Assert.Equal("<r>\n<book>1</book>\n</r>\n", shown);
	}

	static ControlFrame Frame(string find, string replace)
	{
		ControlFrame frame = new ControlFrame();
		frame.FindText = find;
		frame.ReplaceText = replace;
		return frame;
	}
}

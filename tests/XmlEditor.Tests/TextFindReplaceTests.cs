using XmlEditor;
using Xunit;

public class TextFindReplaceTests
{
	[Fact]
	public void ReplaceAfterTheFindTextChangedLeavesTheOldHit()
	{
		// Only the find text changes from book to cat, so the replace must not write cow over the
		// book hit left by the earlier searches. The whole text has to come back unchanged.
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
			// The bracket is never closed, so the pattern cannot compile. RunSearch must still
			// return true rather than throw.
			ControlFrame frame = Frame("b[", "");
			frame.UseRegex = true;
			form.searchForm.LoadSettings(frame);
			Assert.True(form.searchForm.RunSearch(false, false, true));
		}
	}

	static ControlFrame Frame(string find, string replace)
	{
		ControlFrame frame = new ControlFrame();
		frame.FindText = find;
		frame.ReplaceText = replace;
		return frame;
	}
}

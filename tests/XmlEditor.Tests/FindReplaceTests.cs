using XmlEditor;
using Xunit;

public class FindReplaceTests
{
	[Fact]
	public void ReplaceAllChangesEveryMatchingValue()
	{
		using (MainForm form = MainWindow.Start(MainWindow.Write("a.xml", "<r>\n\t<a>cat</a>\n\t<b>dog cat</b>\n\t<cat>x</cat>\n</r>")))
		{
			XmlGridEditor editor = form.GetActiveTab();
			editor.ShowPrimaryWindow();
			ControlFrame options = new ControlFrame();
			options.FindText = "cat";
			options.ReplaceText = "cow";
			options.SearchValues = true;
			form.documentTabs.LoadOptions(options);
			Assert.Equal(2, form.documentTabs.ReplaceAllMatches(true));
			Assert.Equal("cow", editor.Document.SelectSingleNode("/r/a").InnerText);
			Assert.Equal("dog cow", editor.Document.SelectSingleNode("/r/b").InnerText);
			Assert.NotNull(editor.Document.SelectSingleNode("/r/cat"));
		}
	}
}

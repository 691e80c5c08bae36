using XmlEditor;
using Xunit;

public class CompareTests
{
	[Fact]
	public void TwoFilesOnTheCommandLineAreCompared()
	{
		string left = MainWindow.Write("a.xml", "<r>\n\t<b>1</b>\n\t<c>2</c>\n</r>");
		string right = MainWindow.Write("b.xml", "<r>\n\t<b>1</b>\n\t<c>3</c>\n</r>");
		using (MainForm form = MainWindow.Start(left, right))
		{
			Assert.True(form.MainPanel.IsRightOpen);
			Assert.Equal(left, form.MainPanel.LeftTabs.ActiveEditor.DocumentText);
			Assert.Equal(right, form.MainPanel.RightTabs.ActiveEditor.DocumentText);
			Assert.Equal(1, form.MainPanel.Compare());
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
}

using System.Windows.Forms;
using XmlEditor;
using Xunit;

public class UndoRedoTests
{
	[Fact]
	public void UndoTakesBackAnEditAndRedoMakesItAgain()
	{
		using (MainForm form = MainWindow.Start(MainWindow.Write("a.xml", "<r>\n\t<a>old</a>\n</r>")))
		{
			XmlGridEditor editor = form.GetActiveTab();
			editor.CountMatches("/r/a/text()", false);
			editor.HandleKeyDown(editor.Grid, new KeyEventArgs(Keys.F2));
			editor.Editor.PlainText = "new";
			editor.OnEditBoxKeyDown(editor.Editor, new KeyEventArgs(Keys.Return));
			form.RunHostAction(form.MainPanel);
			Assert.Equal("old", editor.Document.SelectSingleNode("/r/a").InnerText);
			form.RunHostAlternateAction(form.MainPanel);
			Assert.Equal("new", editor.Document.SelectSingleNode("/r/a").InnerText);
		}
	}
}

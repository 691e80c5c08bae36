using System.IO;
using System.Windows.Forms;
using XmlEditor;
using Xunit;

public class EditTests
{
	const string Xml = "<r>\n\t<a>old</a>\n\t<b>x</b>\n</r>";

	static void TypeIntoValueOfA(XmlGridEditor editor, string text, Keys finish)
	{
		Assert.Equal(1, editor.CountMatches("/r/a/text()", false));
		Assert.True(editor.HandleKeyDown(editor.Grid, new KeyEventArgs(Keys.F2)));
		editor.Editor.PlainText = text;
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
			Assert.True(editor.IsModified);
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
			Assert.False(editor.IsModified);
		}
	}

	[Fact]
	public void CommentedOutElementIsSavedInTheComment()
	{
		string path = MainWindow.Write("a.xml", "<root><title>t</title><note>n1</note></root>");
		string copy = Path.Combine(MainWindow.Folder(), "b.xml");
		using (MainForm form = MainWindow.Start(path))
		{
			XmlGridEditor editor = form.GetActiveTab();
			Assert.Equal(1, editor.CountMatches("/root/note", false));
			editor.HandleKeyDown(editor.Grid, new KeyEventArgs(Keys.Control | Keys.K));
			Assert.True(form.ReplaceDocumentFile(editor, copy));
		}
		Assert.Equal("<root><title>t</title><!--<note>n1</note>--></root>", File.ReadAllText(copy));
	}
}

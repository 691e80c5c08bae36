using System;
using System.Text;
using XmlEditor;
using Xunit;

public class NewDocumentTests
{
	[Fact]
	public void NewXmlDocumentShowsItsTemplateInTheGrid()
	{
		using (MainForm form = MainWindow.Start())
		{
			form.OnInsertXmlUtf16Click(null, EventArgs.Empty);
			XmlGridEditor editor = form.GetActiveTab();
			Assert.True(editor.IsTableView);
			// Encoding.Unicode is UTF-16 little-endian.
			Assert.Equal(Encoding.Unicode.WebName, editor.TextEncoding.WebName);
			Assert.Equal("value", editor.Document.SelectSingleNode("/Root/Element").InnerText);
			// The template just inserted does not count as a change.
			Assert.False(editor.IsModified);
		}
	}
}

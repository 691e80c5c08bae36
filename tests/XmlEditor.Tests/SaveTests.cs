using System.IO;
using System.Text;
using XmlEditor;
using Xunit;

public class SaveTests
{
	[Fact]
	public void SavedDocumentKeepsItsEncodingAndText()
	{
		string text = "<?xml version=\"1.0\" encoding=\"UTF-16\"?>\n<r>\n\t<a x=\"1\">é &amp; ü</a>\n\t<!-- note -->\n</r>";
		// Little-endian with a byte order mark; the byte comparison below needs the mark, the
		// encoding, the "\n" line ends and the entity to come back unchanged.
		string path = MainWindow.Write("a.xml", text, new UnicodeEncoding(false, true));
		string copy = Path.Combine(MainWindow.Folder(), "b.xml");
		using (MainForm form = MainWindow.Start(path))
		{
			XmlGridEditor editor = form.GetActiveTab();
			Assert.True(form.ReplaceDocumentFile(editor, copy));
			// After the save, DocumentText holds the new file's path.
			Assert.Equal(copy, editor.DocumentText);
		}
		Assert.Equal(File.ReadAllBytes(path), File.ReadAllBytes(copy));
	}
}

using System.Xml;
using XmlEditor;
using Xunit;

public class JsonConversionTests
{
	[Fact]
	public void JsonBecomesAnXmlDocumentAndIsWrittenBackUnchanged()
	{
		// Tab indents and "\n" line ends match the Indenter below, so the round trip can be
		// compared as a plain string.
		string json = "{\n\t\"name\": \"x\",\n\t\"list\": [1, 2.5],\n\t\"on\": true,\n\t\"none\": null\n}";
		XmlJsonConverter converter = new XmlJsonConverter(json);
		Assert.True(converter.TryParse(null));
		XmlDocument document = converter.Document;
		Assert.Equal("x", document.SelectSingleNode("//name").InnerText);
		// Array items become repeated elements named after their key, so list[2] is the second
		// item.
		Assert.Equal("2.5", document.SelectSingleNode("//list[2]").InnerText);
		Assert.Equal(json, converter.ConvertElement(document.DocumentElement, null, new Indenter('\t', 1, "\n")));
	}

	[Fact]
	public void TextLikeAnUnfinishedNumberIsWrittenQuoted()
	{
		XmlDocument document = new XmlDocument();
		document.LoadXml("<r><a>-</a><b>1.</b><c>2e</c></r>");
		// ConvertElement needs no parsed source, so the converter is built from an empty string.
		string json = new XmlJsonConverter("").ConvertElement(document.DocumentElement, null, new Indenter('\t', 1, "\n"));
		Assert.Contains("\"-\"", json);
		Assert.Contains("\"1.\"", json);
		Assert.Contains("\"2e\"", json);
	}

	[Fact]
	public void AnEscapedSlashIsReadAsASlash()
	{
		XmlJsonConverter converter = new XmlJsonConverter("{\"url\": \"a\\/b\"}");
		Assert.True(converter.TryParse(null));
		Assert.Equal("a/b", converter.Document.SelectSingleNode("//url").InnerText);
	}

	[Fact]
	public void BrokenJsonGivesTheLineAndColumnOfTheFault()
	{
		XmlJsonConverter converter = new XmlJsonConverter("{\n  \"a\": [1,, 2]\n}");
		Assert.False(converter.TryParse(null));
		Assert.True(converter.HasError);
		Assert.Null(converter.Document);
		Assert.Equal(1, converter.errorLine);
		Assert.Equal(10, converter.errorColumn);
	}
}

using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using XmlEditor;
using Xunit;

public class SplitJoinTests
{
	static string WriteList(string folder, int count)
	{
		// Numbered items make the file grow with the count; 40 of them fill several 300-size
		// parts.
		StringBuilder xml = new StringBuilder("<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<list>\n");
		for (int i = 1; i <= count; i++)
		{
			xml.Append("\t<item n=\"" + i + "\">value " + i + "</item>\n");
		}
		xml.Append("</list>\n");
		string path = Path.Combine(folder, "data.xml");
		File.WriteAllText(path, xml.ToString());
		return path;
	}

	static PathJoinState ReadDefinition(string joinFile)
	{
		// The hidden declaration comes back as a placeholder; the elements start at the first '<'.
		string text = File.ReadAllText(joinFile);
		// The join file is rewritten in place, trimmed to its elements, before it is parsed.
		File.WriteAllText(joinFile, text.Substring(text.IndexOf('<')));
		return new PathJoinDocumentBuilder().ParseJoinDefinition(joinFile);
	}

	// The parts the join file lists are well-formed and join back to the source document.
	static void AssertPartsJoinBack(string folder, string source, string joinFile)
	{
		PathJoinState parts = ReadDefinition(joinFile);
		Assert.Empty(parts.Errors);
		XmlFileChecker checker = new XmlFileChecker();
		checker.CheckWellFormed(parts);
		// IsOkBad is true when a fault was found; the messages become the failure text.
		Assert.False(checker.IsOkBad, string.Join("\n", checker.Messages));
		string joined = Path.Combine(folder, "joined.xml");
		XmlFragmentMerger merger = new XmlFragmentMerger();
		// UTF8Encoding(false) writes no byte order mark.
		merger.integrate(parts, joined, new UTF8Encoding(false));
		Assert.False(merger.IsOkBad, string.Join("\n", merger.Messages));
		XmlDocument original = new XmlDocument();
		original.Load(source);
		XmlDocument result = new XmlDocument();
		result.Load(joined);
		// Only the root elements are compared, so the declaration and the whitespace outside the
		// root do not matter.
		Assert.Equal(original.DocumentElement.OuterXml, result.DocumentElement.OuterXml);
	}

	[Fact]
	public void SplitPartsAreWellFormedAndJoinBackToTheDocument()
	{
		string folder = MainWindow.Folder();
		string source = WriteList(folder, 40);
		string joinFile = Path.Combine(folder, "join.xml");
		using (XmlSplitJob split = new XmlSplitJob(source, 300, Path.Combine(folder, "parts"), joinFile))
		{
			split.Split();
			Assert.False(split.IsOkBad, string.Join("\n", split.Messages));
			// Finished holds whether or not the split found faults.
			Assert.True(split.Finished);
			// Forty items in parts of 300 need at least three parts.
			Assert.True(split.PartNumber > 2);
		}
		AssertPartsJoinBack(folder, source, joinFile);
	}

	[Fact]
	public void AFileEndingInAnOpeningBracketIsReportedAsUnclosed()
	{
		string folder = MainWindow.Folder();
		string source = Path.Combine(folder, "data.xml");
		// The '<' after the root is an unclosed tag at the very end of the file; it must be
		// reported, and the split must still finish.
		File.WriteAllText(source, "<list><item/></list>\n<");
		using (XmlSplitJob split = new XmlSplitJob(source, 300, Path.Combine(folder, "parts"), Path.Combine(folder, "join.xml")))
		{
			split.Split();
			Assert.True(split.IsOkBad);
			Assert.True(split.Finished);
		}
	}

	[Fact]
	public void PartsHeldOpenByAnotherProgramJoinBack()
	{
		string folder = MainWindow.Folder();
		string source = WriteList(folder, 40);
		string joinFile = Path.Combine(folder, "join.xml");
		using (XmlSplitJob split = new XmlSplitJob(source, 300, Path.Combine(folder, "parts"), joinFile))
		{
			split.Split();
		}
		// Another program keeps the parts open for writing and lets others read them.
		List<FileStream> held = new List<FileStream>();
		foreach (string part in Directory.GetFiles(Path.Combine(folder, "parts")))
		{
			// Each part is held open for writing, so the checker and the merger can only read it
			// if they open it with a share mode that allows a writer.
			held.Add(new FileStream(part, FileMode.Open, FileAccess.ReadWrite, FileShare.Read));
		}
		try
		{
			AssertPartsJoinBack(folder, source, joinFile);
		}
		finally
		{
			// The handles are released even when the check fails, so the files are not left
			// locked.
			held.ForEach(stream => stream.Dispose());
		}
	}

	[Fact]
	public void AnEntityWithMarkupDeclaredInALaterPartIsJoinedWhole()
	{
		string folder = MainWindow.Folder();
		string source = Path.Combine(folder, "data.xml");
		// Every part carries the internal subset, so a later part can add to its own copy.
		File.WriteAllText(source, File.ReadAllText(WriteList(folder, 40)).Replace("<list>", "<!DOCTYPE list [\n<!ENTITY a \"A\">\n]>\n<list>"));
		string joinFile = Path.Combine(folder, "join.xml");
		using (XmlSplitJob split = new XmlSplitJob(source, 300, Path.Combine(folder, "parts"), joinFile))
		{
			split.Split();
			string part = split.GetPartPath(2);
			// Part 2 declares an entity whose value is markup and uses it in place of item 9's
			// text; the test relies on item 9 being in part 2 at a part size of 300.
			File.WriteAllText(part, File.ReadAllText(part).Replace("]>", "<!ENTITY b \"<i>B</i>\">\n]>").Replace(">value 9<", ">&b;<"));
		}
		PathJoinState parts = ReadDefinition(joinFile);
		string joined = Path.Combine(folder, "joined.xml");
		new XmlFragmentMerger().integrate(parts, joined, new UTF8Encoding(false));
		XmlDocument result = new XmlDocument();
		result.Load(joined);
		// The entity is expanded in the joined file, so item 9's text is that of the i element.
		Assert.Equal("B", result.SelectSingleNode("//item[@n='9']").InnerText);
	}

	[Fact]
	public void MissingAndBrokenPartsAreReported()
	{
		string folder = MainWindow.Folder();
		File.WriteAllText(Path.Combine(folder, "p_1.xml"), "<list><item/></list>");
		File.WriteAllText(Path.Combine(folder, "p_2.xml"), "<list><item></list>");
		string joinFile = Path.Combine(folder, "join.xml");
		// Indices 1 to 3 with 0 digits give unpadded names p_1 to p_3, and p_3 is never written.
		new PathJoinDocumentBuilder().SaveXml(joinFile, folder, "p_*.xml", "1", "3", "0");
		PathJoinState parts = ReadDefinition(joinFile);
		XmlFileChecker exists = new XmlFileChecker();
		exists.CheckFilesExist(parts);
		// Each missing file gets an "x" line with its path, and a count line comes last.
		Assert.Contains("x '" + Path.Combine(folder, "p_3.xml") + "'", exists.Messages);
		Assert.Equal("1 file(s) not found.", exists.Messages[exists.Messages.Count - 1]);
		XmlFileChecker wellFormed = new XmlFileChecker();
		wellFormed.CheckWellFormed(parts);
		Assert.True(wellFormed.IsOkBad);
		// Only p_2 is reported here, so the missing p_3 adds no message to the well-formedness
		// check.
		Assert.Single(wellFormed.Messages);
		Assert.StartsWith("Not well-formed file '" + Path.Combine(folder, "p_2.xml") + "'", wellFormed.Messages[0]);
	}

	[Fact]
	public void AFileSmallerThanThePartSizeSplitsIntoOneWholePart()
	{
		string folder = MainWindow.Folder();
		string source = WriteList(folder, 3);
		string joinFile = Path.Combine(folder, "join.xml");
		// The part size is larger than the whole file, so everything goes into one part.
		using (XmlSplitJob split = new XmlSplitJob(source, 100000, Path.Combine(folder, "parts"), joinFile))
		{
			split.Split();
			Assert.False(split.IsOkBad, string.Join("\n", split.Messages));
			Assert.True(split.Finished);
			Assert.Equal(1, split.PartNumber);
		}
		Assert.Single(Directory.GetFiles(Path.Combine(folder, "parts")));
		AssertPartsJoinBack(folder, source, joinFile);
	}

	[Fact]
	public void PartsInAFolderNamedWithAnAmpersandJoinBack()
	{
		string folder = MainWindow.Folder();
		string source = WriteList(folder, 40);
		string joinFile = Path.Combine(folder, "join.xml");
		// The folder name is written into the join file's XML, so the '&' must be escaped there
		// and read back as '&'.
		using (XmlSplitJob split = new XmlSplitJob(source, 300, Path.Combine(folder, "a & b"), joinFile))
		{
			split.Split();
			Assert.False(split.IsOkBad, string.Join("\n", split.Messages));
		}
		AssertPartsJoinBack(folder, source, joinFile);
	}
}

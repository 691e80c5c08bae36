using System.IO;
using XmlEditor;
using Xunit;

public class PathJoinTests
{
	static string WriteDefinition(string folder, string baseName, string start, string end, string digits)
	{
		string xml = new PathJoinDocumentBuilder().BuildXml(folder, baseName, start, end, digits);
		// The hidden declaration comes back as a placeholder; the elements start at the first '<'.
		string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".xml");
		// Only the part from the first '<' is written, so the file starts with the root element.
		File.WriteAllText(path, xml.Substring(xml.IndexOf('<')));
		return path;
	}

	[Fact]
	public void JoinDefinitionListsTheNumberedFiles()
	{
		// Start 3, end 1 and 2 digits give a run that counts down, zero-padded: part_03, part_02,
		// part_01.
		string path = WriteDefinition("/data", "part_*.xml", "3", "1", "2");
		PathJoinDocumentBuilder builder = new PathJoinDocumentBuilder();
		PathJoinState state = builder.ParseJoinDefinition(path);
		Assert.Empty(state.Errors);
		Assert.Equal(path, builder.LoadedFilePath);
		Assert.Equal(3, state.TotalCount);
		// The cursor goes back to the first path before the paths are read.
		state.Reset();
		Assert.Equal(Path.Combine("/data", "part_03.xml"), state.NextPath());
		Assert.Equal(Path.Combine("/data", "part_02.xml"), state.NextPath());
		Assert.Equal(Path.Combine("/data", "part_01.xml"), state.NextPath());
		// Past the last path NextPath returns an empty string, not null.
		Assert.Equal("", state.NextPath());
	}

	[Fact]
	public void AsteriskWithoutIndexIsReportedAndSkipped()
	{
		// A name with an asterisk but an empty start and end gives one error and no paths.
		string path = WriteDefinition("/data", "part_*.xml", "", "", "2");
		PathJoinState state = new PathJoinDocumentBuilder().ParseJoinDefinition(path);
		Assert.Single(state.Errors);
		Assert.Empty(state.Paths);
	}
}

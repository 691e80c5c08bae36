namespace XmlEditor
{
	using System.Xml;

	/// <summary>
	/// The XmlDocument the editor loads and builds its documents in.
	/// </summary>
	public class PreservingXmlDocument : XmlDocument
	{
	}
}

using System.Text.RegularExpressions;
using XmlEditor;

namespace TextEditor
{
	public struct SearchResult
	{
		public Match RegexMatch;				// the regex match object containing the match's group names and captures
		public int StartIndex;
		public LoadOptions Details;
		public string Label;

		public string Note;
		
		/// <summary>
		/// Structs cannot have a parameterless constructor; this argument is ignored and only lets
		/// callers get non-null Label, Note and Details.
		/// </summary>
		public SearchResult(long reserved)
		{
			RegexMatch = null;
			Details = new LoadOptions();
			Label = "";

			StartIndex = 0;
			Note = "";
		}
	}
}

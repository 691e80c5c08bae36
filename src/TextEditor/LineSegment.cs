namespace TextEditor
{
    /// <summary>
    /// The segments of one line of a TextDocument.
    /// </summary>
    public class LineSegment
    {
    }
}

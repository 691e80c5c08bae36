namespace XmlEditor
{
    /// <summary>
    /// State of a drag in the grid.
    /// </summary>
    public class DragSession
    {
        public DragSession()
        {
        }
    }
}

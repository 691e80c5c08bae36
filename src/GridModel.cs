namespace XmlEditor
{
    /// <summary>
    /// Selection and cursor model of the grid, painted by two renderers.
    /// </summary>
    public class GridModel
    {
    }
}

namespace XmlEditor
{
    /// <summary>
    /// Display settings of one scheme (fonts, colours) of the grid editor.
    /// </summary>
    public class EditorSettings
    {
        public EditorSettings(string name, float dpiX, global::AppContext fonts)
        {
        }

        public EditorSettings(EditorSettings source, bool copy, global::AppContext fonts)
        {
        }
    }
}

namespace XmlEditor
{
    public class LayoutNavigator
    {
        public LayoutNavigator(MainForm form, AppSettings settings)
        {
        }
    }
}

namespace XmlEditor
{
    public class SearchDialogHost
    {
        public SearchDialogHost()
        {
        }
    }
}

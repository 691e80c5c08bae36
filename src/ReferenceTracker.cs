namespace XmlEditor
{
    public class ReferenceTracker
    {
        public ReferenceTracker()
        {
        }
    }
}

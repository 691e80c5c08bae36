namespace XmlEditor
{
    public class InstanceServer
    {
        public InstanceServer()
        {
        }
    }
}

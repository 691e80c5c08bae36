namespace XmlEditor
{
    /// <summary>
    /// Run state of a script.
    /// </summary>
    public class ScriptContext
    {
        public ScriptContext()
        {
        }
    }
}

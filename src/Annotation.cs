/*
 * Record of a text, a label and start and end lines; a new one has empty strings and both lines at
 * -1.
 */
namespace XmlEditor
{
    public class Annotation
    {
        public string Text;
        public int StartLine;
        public int EndLine;
        public string Label;
        public Annotation()
        {
            Text = "";
            StartLine = -1;
            EndLine = -1;
            Label = "";
        }
    }
}

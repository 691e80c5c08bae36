using System.Windows.Forms;

namespace XmlEditor
{
    /// <summary>
    /// The registration dialog.
    /// </summary>
    public class RegistrationForm : Form
    {
        public RegistrationForm(MainForm form, bool showKeyEntry)
        {
        }
    }
}

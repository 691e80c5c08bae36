/// <summary>
/// The program's shared context: the font factory the editors get (MainForm.ConfigStore) and the
/// screen's working area. It stands in the global namespace, where callers reach it as
/// global::AppContext; in files with "using System;" outside their namespace it also wins over
/// System.AppContext.
/// </summary>
public class AppContext
{
    public AppContext()
    {
    }
}

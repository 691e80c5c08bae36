using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

/// <summary>
/// The program's shared context: the font factory the editors get (MainForm.ConfigStore) and the
/// screen's working area. It stands in the global namespace, where callers reach it as
/// global::AppContext; in files with "using System;" outside their namespace it also wins over
/// System.AppContext.
/// </summary>
public class AppContext
{
    /// <summary>
    /// Fonts already handed out, by family, size, style and unit, so that asking for the same font
    /// twice gives the same instance instead of a new GDI font each time.
    /// </summary>
    private static readonly Dictionary<string, Font> fonts = new Dictionary<string, Font>();

    /// <summary>
    /// The working area of the primary screen: the desktop less the task bar. Forms are kept
    /// inside it when they are placed.
    /// </summary>
    public static Rectangle WorkingArea
    {
        get
        {
            return Screen.PrimaryScreen.WorkingArea;
        }
    }

    /// <summary>
    /// A font of the given family, size in points and style.
    /// </summary>
    public Font CreateFont(string familyName, float size, FontStyle style)
    {
        return CreateFont(familyName, size, style, GraphicsUnit.Point);
    }

    /// <summary>
    /// A font of the given family, size, style and unit. The same request gives the same font.
    /// </summary>
    public Font CreateFont(string familyName, float size, FontStyle style, GraphicsUnit unit)
    {
        string key = familyName + "|" + size.ToString(System.Globalization.CultureInfo.InvariantCulture) + "|" + (int)style + "|" + (int)unit;
        Font font;
        lock (fonts)
        {
            if (!fonts.TryGetValue(key, out font))
            {
                font = new Font(familyName, size, style, unit);
                fonts.Add(key, font);
            }
        }
        return font;
    }

    /// <summary>
    /// The font of the same family, size and unit as the given one, in another style (for example
    /// the bold form of a button's font).
    /// </summary>
    public Font CreateFont(Font prototype, FontStyle style)
    {
        return CreateFont(prototype.FontFamily.Name, prototype.Size, style, prototype.Unit);
    }

    /// <summary>
    /// The handed-out font whose GDI handle (Font.ToHfont) this is, or null.
    /// </summary>
    public static Font FindFont(System.IntPtr fontHandle)
    {
        lock (fonts)
        {
            foreach (Font font in fonts.Values)
            {
                if (font.ToHfont() == fontHandle)
                {
                    return font;
                }
            }
        }
        return null;
    }
}

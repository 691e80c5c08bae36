/*
 * Lets native drawing calls use a .NET Font on a window's device context. HDC_init_f gets the
 * context from a Graphics for the window and selects a GDI copy of the font into it. Release
 * undoes those steps in reverse order. Call HDC_init_f before reading Hdc, and pair each call with
 * Release.
 */
using System;
using System.Drawing;
using XmlEditor;

namespace TextEditor
{
    public class WindowDeviceContext
    {
        private Graphics graphics;
        private IntPtr hdc;
        private IntPtr hFont;
        private IntPtr oldFont;

        public WindowDeviceContext()
        {
            graphics = null;
            hdc = IntPtr.Zero;
            hFont = IntPtr.Zero;
            oldFont = IntPtr.Zero; 
        }

        public IntPtr Hdc
        {
            get
            {
                return hdc;
            }
        }
        
        public IntPtr HDC_init_f(IntPtr hwnd, Font font)
        {
            graphics = Graphics.FromHwnd(hwnd);
            hdc = graphics.GetHdc();
            hFont = IntPtr.Zero;
            oldFont = IntPtr.Zero;

            if (font != null)
            {
                // ToHfont makes a new GDI handle, so Release deletes it.
                hFont = font.ToHfont();
            }
            if (hFont != IntPtr.Zero)
            {
                // Keeps the font that was selected before, so Release can put it back.
                oldFont = UiHelper.SelectObject(hdc, hFont);
            }
            return hdc;
        }

        public void Release()
        {
            if (graphics != null)
            {
                // Selects the old font back before deleting hFont, because a GDI font should not
                // be deleted while it is still selected into a context.
                if (oldFont != IntPtr.Zero)
                {
                    UiHelper.SelectObject(hdc, oldFont);
                }
                if (hFont != IntPtr.Zero)
                {
                    UiHelper.DeleteObject(hFont);
                }
                // Hands the context back before disposing the Graphics that issued it.
                graphics.ReleaseHdc(hdc);
                hdc = IntPtr.Zero;
                graphics.Dispose();
            }
        }
    }
}

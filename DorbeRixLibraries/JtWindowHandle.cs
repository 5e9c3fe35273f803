using System;

namespace DorbeRixLibraries
{
    /// <summary>
    /// Wraps a native window handle (Revit's main window) so it can own WPF windows.
    /// </summary>
    public class JtWindowHandle : System.Windows.Interop.IWin32Window
    {
        public JtWindowHandle(IntPtr handle)
        {
            Handle = handle;
        }

        public IntPtr Handle { get; }
    }
}

using System.Windows;

namespace DorbeRixLibraries
{
    /// <summary>
    /// Plain window that hosts a WPF user control (the FS tables, the 2D com list) as its content.
    /// </summary>
    public class ContainerForWPFform : Window
    {
        public ContainerForWPFform()
        {
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            ShowInTaskbar = false;
        }
    }
}

// Stand-in for ControlzEx's WindowChromeWindow (the ControlzEx package is not served here): a plain
// WPF window that MainWindow derives from.
using System.Windows;

namespace ControlzEx
{
    public class WindowChromeWindow : Window
    {
    }
}

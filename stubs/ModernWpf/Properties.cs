// Stand-in for the ModernWpfUI package (not served here): the XAML namespace mapping, the
// resource dictionaries App.xaml merges, the window style switch and the event handler type.
using System.Windows;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.modernwpf.com/2019", "ModernWpf")]
[assembly: XmlnsDefinition("http://schemas.modernwpf.com/2019", "ModernWpf.Controls")]

namespace ModernWpf
{
    public delegate void TypedEventHandler<TSender, TResult>(TSender sender, TResult args);

    public class ThemeResources : ResourceDictionary
    {
    }

    public static class WindowHelper
    {
        public static readonly DependencyProperty UseModernWindowStyleProperty = DependencyProperty.RegisterAttached("UseModernWindowStyle", typeof(bool), typeof(WindowHelper), new PropertyMetadata(false));

        public static bool GetUseModernWindowStyle(Window window) => (bool)window.GetValue(UseModernWindowStyleProperty);

        public static void SetUseModernWindowStyle(Window window, bool value) => window.SetValue(UseModernWindowStyleProperty, value);
    }
}

namespace ModernWpf.Controls
{
    public class XamlControlsResources : ResourceDictionary
    {
    }

    public class SimpleStackPanel : System.Windows.Controls.StackPanel
    {
    }

    public class Page : System.Windows.Controls.Page
    {
    }

    /// <summary>
    /// An indeterminate progress bar while IsActive is set.
    /// </summary>
    public class ProgressRing : System.Windows.Controls.ProgressBar
    {
        public static readonly DependencyProperty IsActiveProperty = DependencyProperty.Register(nameof(IsActive), typeof(bool), typeof(ProgressRing), new PropertyMetadata(false, (d, e) => ((ProgressRing)d).IsIndeterminate = (bool)e.NewValue));

        public bool IsActive { get => (bool)GetValue(IsActiveProperty); set => SetValue(IsActiveProperty, value); }

        public ProgressRing()
        {
            Width = 200;
            Height = 8;
        }
    }
}

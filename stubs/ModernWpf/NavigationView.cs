// Stand-in for ModernWpfUI's NavigationView (the package is not served here): a pane of menu items
// with a footer and a Settings item beside the content, and a button that opens or closes the pane.
using System;
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace ModernWpf.Controls
{
    public class NavigationViewItem : ListBoxItem
    {
    }

    public class NavigationViewSelectionChangedEventArgs : EventArgs
    {
        public object SelectedItem { get; internal set; }
    }

    public class NavigationViewPaneClosingEventArgs : EventArgs
    {
    }

    /// <summary>
    /// The children given in XAML (the content) fill the space right of the pane.
    /// </summary>
    public class NavigationView : DockPanel
    {
        public static readonly DependencyProperty MenuItemsSourceProperty = DependencyProperty.Register(nameof(MenuItemsSource), typeof(IEnumerable), typeof(NavigationView));

        private readonly ListBox _MenuItems = new ListBox { BorderThickness = new Thickness(0) };

        private readonly ListBox _SettingsItems = new ListBox { BorderThickness = new Thickness(0) };

        private readonly ContentControl _PaneFooter = new ContentControl();

        private readonly Border _Pane = new Border { Width = 280 };

        private object _SelectedItem;

        private bool _IsPaneOpen = true;

        public NavigationView()
        {
            SettingsItem = new NavigationViewItem { Content = "Settings" };
            _SettingsItems.Items.Add(SettingsItem);

            var toggle = new Button { Content = "\u2630", HorizontalAlignment = HorizontalAlignment.Left, Padding = new Thickness(12, 4, 12, 4) };
            toggle.Click += (s, e) => TogglePane();

            var pane = new DockPanel();
            SetDock(toggle, Dock.Top);
            SetDock(_SettingsItems, Dock.Bottom);
            SetDock(_PaneFooter, Dock.Bottom);
            pane.Children.Add(toggle);
            pane.Children.Add(_SettingsItems);
            pane.Children.Add(_PaneFooter);
            pane.Children.Add(_MenuItems);
            _Pane.Child = pane;
            SetDock(_Pane, Dock.Left);
            Children.Add(_Pane);

            _MenuItems.SetBinding(ItemsControl.ItemsSourceProperty, new Binding(nameof(MenuItemsSource)) { Source = this });
            _MenuItems.SelectionChanged += (s, e) => { if (_MenuItems.SelectedItem != null) SelectedItem = _MenuItems.SelectedItem; };
            _SettingsItems.SelectionChanged += (s, e) => { if (_SettingsItems.SelectedItem != null) SelectedItem = SettingsItem; };
        }

        public IEnumerable MenuItemsSource { get => (IEnumerable)GetValue(MenuItemsSourceProperty); set => SetValue(MenuItemsSourceProperty, value); }

        public DataTemplate MenuItemTemplate { get => _MenuItems.ItemTemplate; set => _MenuItems.ItemTemplate = value; }

        public object PaneFooter { get => _PaneFooter.Content; set => _PaneFooter.Content = value; }

        public object SettingsItem { get; }

        /// <summary>
        /// Setting another item, from code or by a click, raises SelectionChanged.
        /// </summary>
        public object SelectedItem
        {
            get => _SelectedItem;
            set
            {
                if (Equals(_SelectedItem, value))
                    return;
                _SelectedItem = value;
                _MenuItems.SelectedItem = value == SettingsItem ? null : value;
                _SettingsItems.SelectedItem = value == SettingsItem ? SettingsItem : null;
                SelectionChanged?.Invoke(this, new NavigationViewSelectionChangedEventArgs { SelectedItem = value });
            }
        }

        public event TypedEventHandler<NavigationView, NavigationViewSelectionChangedEventArgs> SelectionChanged;

        public event TypedEventHandler<NavigationView, object> PaneOpening;

        public event TypedEventHandler<NavigationView, NavigationViewPaneClosingEventArgs> PaneClosing;

        private void TogglePane()
        {
            _IsPaneOpen = !_IsPaneOpen;
            if (_IsPaneOpen)
                PaneOpening?.Invoke(this, null);
            else
                PaneClosing?.Invoke(this, new NavigationViewPaneClosingEventArgs());
            _Pane.Width = _IsPaneOpen ? 280 : 64;
        }
    }
}

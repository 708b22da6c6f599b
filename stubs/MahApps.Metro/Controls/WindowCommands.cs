// Stand-in for MahApps.Metro (MahApps.Metro.Controls.WindowCommands): the command bar of a
// MetroWindow (<Controls:WindowCommands> with Button children).
using System.Windows;
using System.Windows.Controls;

namespace MahApps.Metro.Controls
{
    /// <summary>
    /// Items shown side by side in the MetroWindow's title area, right-aligned (style in
    /// Themes/Generic.xaml).
    /// </summary>
    public class WindowCommands : ItemsControl
    {
        static WindowCommands()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(WindowCommands), new FrameworkPropertyMetadata(typeof(WindowCommands)));
        }
    }
}

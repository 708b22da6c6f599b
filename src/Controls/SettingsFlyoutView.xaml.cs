/*
 * Code-behind for a Catel user control; the constructor calls InitializeComponent to load its XAML
 * markup and does nothing else.
 */
using System.Windows;
using System.Windows.Controls;
using Catel.Windows.Controls;

namespace RalleVan.Controls
{
    /// <summary>
    /// Interaction logic for SettingsFlyoutView.xaml
    /// </summary>
    public partial class SettingsFlyoutView : Catel.Windows.Controls.UserControl
    {
        public SettingsFlyoutView()
        {
            this.InitializeComponent();
        }
    }
}

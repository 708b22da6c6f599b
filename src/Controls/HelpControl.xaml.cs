/*
 * Code-behind for a Catel user control whose constructor only builds the visual tree defined in
 * its XAML.
 */
using System.Windows;
using System.Windows.Controls;
using Catel.Windows.Controls;

namespace RalleVan.Controls
{
    /// <summary>
    /// Interaction logic for HelpControl.xaml
    /// </summary>
    public partial class HelpControl : Catel.Windows.Controls.UserControl
    {
        public HelpControl()
        {
            this.InitializeComponent();
        }
    }
}

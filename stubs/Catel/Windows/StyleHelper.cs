// Stand-in for Catel (Catel.Windows.StyleHelper): called first thing in App.OnStartup.
using System.Windows;

namespace Catel.Windows
{
    /// <summary>
    /// Style forwarding: makes an application-wide default style of the WPF UserControl apply to
    /// Catel's UserControl as well. RalleVan's App.xaml has no resources, so in this program there
    /// is nothing to forward and the call leaves the resources as they are.
    /// </summary>
    public static class StyleHelper
    {
        /// <summary>
        /// For each application-level implicit style of System.Windows.Controls.UserControl with no
        /// style for Catel.Windows.Controls.UserControl, adds one based on it.
        /// </summary>
        public static void CreateStyleForwardersForDefaultStyles()
        {
            Application application = Application.Current;
            if (application == null)
            {
                return;
            }
            ResourceDictionary resources = application.Resources;
            Style baseStyle = resources[typeof(System.Windows.Controls.UserControl)] as Style;
            if (baseStyle != null && !resources.Contains(typeof(Catel.Windows.Controls.UserControl)))
            {
                resources.Add(typeof(Catel.Windows.Controls.UserControl),
                    new Style(typeof(Catel.Windows.Controls.UserControl), baseStyle));
            }
        }
    }
}

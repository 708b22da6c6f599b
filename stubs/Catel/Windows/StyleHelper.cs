// Stand-in for Catel (Catel.Windows.StyleHelper): called first thing in App.OnStartup.
namespace Catel.Windows
{
    /// <summary>
    /// Style forwarding: makes application-wide default styles of WPF controls apply to Catel's
    /// controls as well. RalleVan's App.xaml defines no styles (only two converters and a
    /// string), so in this program there is nothing to forward.
    /// </summary>
    public static class StyleHelper
    {
        /// <summary>
        /// Nothing to forward here (see the class summary); the call only has to exist.
        /// </summary>
        public static void CreateStyleForwardersForDefaultStyles()
        {
        }
    }
}

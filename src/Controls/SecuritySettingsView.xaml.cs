namespace RalleVan.Controls
{
    /// <summary>
    /// Interaction logic for SecuritySettingsView.xaml (view model SecuritySettingsViewModel by
    /// naming convention).
    /// </summary>
    public partial class SecuritySettingsView : Catel.Windows.Controls.UserControl
    {
        public SecuritySettingsView()
        {
            InitializeComponent();
        }
    }
}

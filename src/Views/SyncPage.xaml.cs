namespace RalleVan.Views
{
    /// <summary>
    /// Interaction logic for SyncPage.xaml (view model SyncViewModel by naming convention).
    /// </summary>
    public partial class SyncPage : Catel.Windows.Controls.UserControl
    {
        public SyncPage()
        {
            InitializeComponent();
        }
    }
}

namespace RalleVan.Controls
{
    /// <summary>
    /// Interaction logic for SyncCompleteControl.xaml (view model SyncCompleteViewModel by naming
    /// convention, built from the SyncCompleteModel that is this control's DataContext).
    /// </summary>
    public partial class SyncCompleteControl : Catel.Windows.Controls.UserControl
    {
        public SyncCompleteControl()
        {
            InitializeComponent();
        }
    }
}

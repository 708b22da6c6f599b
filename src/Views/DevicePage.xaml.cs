namespace RalleVan.Views
{
    /// <summary>
    /// Interaction logic for DevicePage.xaml (view model DevicePageViewModel by naming convention).
    /// </summary>
    public partial class DevicePage : Catel.Windows.Controls.UserControl
    {
        public DevicePage()
        {
            InitializeComponent();
        }
    }
}

namespace RalleVan.Controls
{
    /// <summary>
    /// Interaction logic for SelectLanguageView.xaml (view model SelectLanguageViewModel by naming
    /// convention).
    /// </summary>
    public partial class SelectLanguageView : Catel.Windows.Controls.UserControl
    {
        public SelectLanguageView()
        {
            InitializeComponent();
        }
    }
}

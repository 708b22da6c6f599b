namespace RalleVan.Controls
{
    /// <summary>
    /// Interaction logic for AuthenticateControl.xaml. No view model of its own: the content binds
    /// to the AuthenticationDialogViewModel it inherits from the dialog.
    /// </summary>
    public partial class AuthenticateControl : Catel.Windows.Controls.UserControl
    {
        public AuthenticateControl()
        {
            InitializeComponent();
        }
    }
}

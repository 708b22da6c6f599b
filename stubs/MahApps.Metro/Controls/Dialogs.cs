// Stand-in for MahApps.Metro (namespace MahApps.Metro.Controls.Dialogs): AuthenticationDialog
// imports this namespace but uses nothing from it; one type makes the namespace exist.
namespace MahApps.Metro.Controls.Dialogs
{
    /// <summary>
    /// Names this namespace; the program uses no MahApps dialog.
    /// </summary>
    public static class MetroDialogsNamespace
    {
    }
}

// Stand-in for MahApps.Metro (namespace MahApps.Metro): AuthenticationDialog imports this
// namespace but uses nothing from it; one type makes the namespace exist.
namespace MahApps.Metro
{
    /// <summary>
    /// Names this namespace; the program uses no theme or accent from it.
    /// </summary>
    public static class MetroNamespace
    {
    }
}

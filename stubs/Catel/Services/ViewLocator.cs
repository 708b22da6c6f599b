// Stand-in for Catel (namespace Catel.Services, which the program imports): the naming rule that
// finds the view of a view model, used by the UI visualizer. Names no WPF type.
using System;

namespace Catel.Services
{
    /// <summary>
    /// View-model type to view type by naming convention.
    /// </summary>
    public static class ViewLocator
    {
        /// <summary>
        /// For A.B.ViewModels.XViewModel returns type A.B.Views.X from the view model's assembly
        /// (the last namespace segment "ViewModels" becomes "Views"; a trailing "ViewModel" is
        /// removed from the name), or null when there is none.
        /// </summary>
        public static Type ResolveViewType(Type viewModelType)
        {
            string name = viewModelType.Name;
            const string suffix = "ViewModel";
            if (name.Length > suffix.Length && name.EndsWith(suffix, StringComparison.Ordinal))
            {
                name = name.Substring(0, name.Length - suffix.Length);
            }

            string ns = viewModelType.Namespace ?? string.Empty;
            string[] segments = ns.Split('.');
            for (int i = segments.Length - 1; i >= 0; i--)
            {
                if (segments[i] == "ViewModels")
                {
                    segments[i] = "Views";
                    break;
                }
            }
            string viewNamespace = string.Join(".", segments);
            string fullName = viewNamespace.Length == 0 ? name : viewNamespace + "." + name;
            return viewModelType.Assembly.GetType(fullName, false);
        }
    }
}

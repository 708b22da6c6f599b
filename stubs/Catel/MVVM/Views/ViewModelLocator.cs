// Stand-in for Catel (namespace Catel.MVVM.Views, which the program imports): the naming rule
// by which a Catel UserControl finds its view-model type. Names no WPF type.
using System;

namespace Catel.MVVM.Views
{
    /// <summary>
    /// View type to view-model type by naming convention.
    /// </summary>
    public static class ViewModelLocator
    {
        /// <summary>
        /// For a view A.B.Views.N or A.B.Controls.N, in the view's assembly, tries
        /// A.B.ViewModels.NViewModel, then (when N ends in View, Control or Page) N without that
        /// ending + "ViewModel". Returns the first that implements IViewModel, else null.
        /// </summary>
        public static Type ResolveViewModelType(Type viewType)
        {
            string ns = viewType.Namespace ?? string.Empty;
            int dot = ns.LastIndexOf('.');
            string last = dot < 0 ? ns : ns.Substring(dot + 1);
            if (last != "Views" && last != "Controls")
            {
                return null;
            }
            string viewModelNamespace = (dot < 0 ? string.Empty : ns.Substring(0, dot + 1)) + "ViewModels";

            string name = viewType.Name;
            Type found = Find(viewType, viewModelNamespace + "." + name + "ViewModel");
            if (found != null)
            {
                return found;
            }
            foreach (string suffix in new[] { "View", "Control", "Page" })
            {
                if (name.Length > suffix.Length && name.EndsWith(suffix, StringComparison.Ordinal))
                {
                    return Find(viewType, viewModelNamespace + "." + name.Substring(0, name.Length - suffix.Length) + "ViewModel");
                }
            }
            return null;
        }

        private static Type Find(Type viewType, string fullName)
        {
            Type type = viewType.Assembly.GetType(fullName, false);
            return type != null && typeof(IViewModel).IsAssignableFrom(type) && !type.IsAbstract ? type : null;
        }
    }
}

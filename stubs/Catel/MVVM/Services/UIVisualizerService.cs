// Stand-in for Catel (the UI visualizer behind Catel.MVVM.Services.IUIVisualizerService).
// WPF code: its members name Window/Application only inside methods, so creating the service
// (ServiceLocator does so lazily) does not load WPF.
using System;
using System.Linq;
using System.Reflection;
using System.Windows;
using Catel.Services;

namespace Catel.MVVM.Services
{
    /// <summary>
    /// Shows the window belonging to a view model, modally. A new window is made on every call,
    /// so the same view model can be shown again.
    /// </summary>
    internal sealed class UIVisualizerService : IUIVisualizerService
    {
        /// <summary>
        /// Finds the view (ViewLocator), builds it with a constructor taking the view model when it
        /// has one, else with its parameterless one, makes the view model its DataContext unless
        /// the window set one itself, sets Owner to the active (or main) window, and runs
        /// ShowDialog. The program calls it on the UI thread only (directly or inside
        /// Dispatcher.Invoke).
        /// </summary>
        public bool? ShowDialog(IViewModel viewModel)
        {
            Type viewModelType = viewModel.GetType();
            Type viewType = ViewLocator.ResolveViewType(viewModelType);
            if (viewType == null || !typeof(Window).IsAssignableFrom(viewType))
            {
                throw new InvalidOperationException("No window found for view model " + viewModelType.FullName + ".");
            }

            ConstructorInfo withViewModel = viewType.GetConstructor(new[] { viewModelType });
            Window window = withViewModel != null
                ? (Window)withViewModel.Invoke(BindingFlags.DoNotWrapExceptions, null, new object[] { viewModel }, null)
                : (Window)viewType.GetConstructor(Type.EmptyTypes).Invoke(BindingFlags.DoNotWrapExceptions, null, null, null);
            if (window.DataContext == null)
            {
                window.DataContext = viewModel;
            }

            Window owner = FindOwner(window);
            if (owner != null)
            {
                window.Owner = owner;
            }
            return window.ShowDialog();
        }

        /// <summary>
        /// The active window, else the application's main window, when it is shown and is not
        /// the dialog itself.
        /// </summary>
        private static Window FindOwner(Window window)
        {
            Application application = Application.Current;
            Window active = application.Windows.OfType<Window>().FirstOrDefault(w => w.IsActive && IsPossibleOwner(w, window));
            if (active != null)
            {
                return active;
            }
            Window main = application.MainWindow;
            return main != null && IsPossibleOwner(main, window) ? main : null;
        }

        private static bool IsPossibleOwner(Window candidate, Window window)
        {
            return !ReferenceEquals(candidate, window) && candidate.IsVisible;
        }
    }
}

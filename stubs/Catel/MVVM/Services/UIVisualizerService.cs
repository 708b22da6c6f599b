// Stand-in for Catel (the UI visualizer behind Catel.MVVM.Services.IUIVisualizerService).
// WPF code: its members name Window/Application only inside methods, so creating the service
// (ServiceLocator does so lazily) does not load WPF.
using System;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Windows;
using System.Windows.Threading;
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
        /// has one, else with its parameterless one plus DataContext = viewModel, sets Owner to the
        /// active (or main) window, and runs ShowDialog. Called off the UI thread it runs there
        /// through Application.Current.Dispatcher.Invoke and still blocks until the dialog closes.
        /// </summary>
        public bool? ShowDialog(IViewModel viewModel)
        {
            if (viewModel == null) throw new ArgumentNullException("viewModel");

            Application application = Application.Current;
            Dispatcher dispatcher = application != null ? application.Dispatcher : Dispatcher.CurrentDispatcher;
            if (!dispatcher.CheckAccess())
            {
                return (bool?)dispatcher.Invoke(new Func<bool?>(() => ShowDialogOnUIThread(viewModel)));
            }
            return ShowDialogOnUIThread(viewModel);
        }

        private static bool? ShowDialogOnUIThread(IViewModel viewModel)
        {
            Type viewModelType = viewModel.GetType();
            Type viewType = ViewLocator.ResolveViewType(viewModelType);
            if (viewType == null || !typeof(Window).IsAssignableFrom(viewType))
            {
                throw new InvalidOperationException("No window found for view model " + viewModelType.FullName + ".");
            }

            Window window = CreateWindow(viewType, viewModel);
            if (window.DataContext == null)
            {
                window.DataContext = viewModel;
            }

            Window owner = FindOwner(window);
            if (owner != null)
            {
                try
                {
                    window.Owner = owner;
                }
                catch (InvalidOperationException ex)
                {
                    System.Diagnostics.Trace.TraceWarning("UIVisualizerService: owner not set for {0}: {1}", viewType.Name, ex.Message);
                }
            }

            return window.ShowDialog();
        }

        private static Window CreateWindow(Type viewType, IViewModel viewModel)
        {
            Type viewModelType = viewModel.GetType();
            ConstructorInfo best = null;
            foreach (ConstructorInfo ctor in viewType.GetConstructors(BindingFlags.Public | BindingFlags.Instance))
            {
                ParameterInfo[] parameters = ctor.GetParameters();
                if (parameters.Length == 1 && parameters[0].ParameterType.IsAssignableFrom(viewModelType)
                    && (best == null || best.GetParameters()[0].ParameterType.IsAssignableFrom(parameters[0].ParameterType)))
                {
                    best = ctor;
                }
            }

            try
            {
                if (best != null)
                {
                    return (Window)best.Invoke(new object[] { viewModel });
                }
                Window window = (Window)Activator.CreateInstance(viewType);
                window.DataContext = viewModel;
                return window;
            }
            catch (TargetInvocationException ex)
            {
                ExceptionDispatchInfo.Capture(ex.InnerException ?? ex).Throw();
                throw;
            }
        }

        /// <summary>
        /// The active window, else the application's main window, when it is shown and is not
        /// the dialog itself or the busy indicator.
        /// </summary>
        private static Window FindOwner(Window window)
        {
            Application application = Application.Current;
            if (application == null)
            {
                return null;
            }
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
            return !ReferenceEquals(candidate, window) && candidate.IsVisible && !PleaseWaitService.IsIndicatorWindow(candidate);
        }
    }
}

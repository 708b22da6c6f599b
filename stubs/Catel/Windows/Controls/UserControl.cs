// Stand-in for Catel (Catel.Windows.Controls.UserControl): a WPF UserControl that creates its
// own view model and makes it the DataContext of its content. XAML root <catel:UserControl>.
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Media;
using Catel.MVVM;
using Catel.MVVM.Views;

namespace Catel.Windows.Controls
{
    /// <summary>
    /// User control with a view model.
    /// Which view model: GetViewModelInstance(dataContext), else the type from
    /// GetViewModelType(dataContext), else GetViewModelType(), else by name (ViewModelLocator:
    /// A.B.Views.N or A.B.Controls.N gives A.B.ViewModels.NViewModel, or N without a trailing
    /// View/Control/Page + "ViewModel").
    /// How: a public constructor with one parameter that accepts the DataContext gets it (the most
    /// specific one), else the parameterless one; with neither there is no view model (nothing
    /// throws).
    /// When: on the first read of ViewModel, on DataContextChanged and on Loaded; made once, and
    /// made again only when a DataContext arrives that a one-parameter constructor takes and that
    /// differs from the one passed before (an ItemsControl reusing the control for another item).
    /// The view model is initialized when the control is loaded, and closed when it is replaced or
    /// the control is unloaded; a control loaded again makes a new one.
    /// The view model becomes the DataContext of Content; this control's own DataContext stays
    /// what its parent gave it (the model). ParentViewModel of the view model is the ViewModel of
    /// the nearest enclosing Catel UserControl.
    /// </summary>
    public class UserControl : System.Windows.Controls.UserControl
    {
        private IViewModel _viewModel;
        private object _passedDataContext;
        private object _lastTriedDataContext;
        private bool _tried;

        public UserControl()
        {
            DataContextChanged += OnDataContextChangedForViewModel;
            Loaded += OnLoadedForViewModel;
            Unloaded += OnUnloadedForViewModel;
        }

        /// <summary>
        /// Only skips a search for an info-bar control; this stand-in never searches, so the value
        /// is just kept. The program sets it to true at startup.
        /// </summary>
        public static bool DefaultSkipSearchingForInfoBarMessageControlValue { get; set; }

        /// <summary>
        /// The control's view model (created on first read if it can be), or null.
        /// </summary>
        public IViewModel ViewModel
        {
            get
            {
                if (!_tried)
                {
                    UpdateViewModel();
                }
                return _viewModel;
            }
        }

        /// <summary>
        /// View-model type to use; null lets the naming convention decide.
        /// </summary>
        protected virtual Type GetViewModelType()
        {
            return null;
        }

        /// <summary>
        /// View-model type for this data context; null falls back to GetViewModelType().
        /// </summary>
        protected virtual Type GetViewModelType(object dataContext)
        {
            return null;
        }

        /// <summary>
        /// A ready-made view model for this data context; null lets the control build one.
        /// </summary>
        protected virtual IViewModel GetViewModelInstance(object dataContext)
        {
            return null;
        }

        /// <summary>
        /// InitializeComponent sets Content after this class's constructor, so the view model (if
        /// already made) is handed to each new content here.
        /// </summary>
        protected override void OnContentChanged(object oldContent, object newContent)
        {
            base.OnContentChanged(oldContent, newContent);
            ApplyViewModelToContent();
        }

        private void OnDataContextChangedForViewModel(object sender, DependencyPropertyChangedEventArgs e)
        {
            UpdateViewModel();
        }

        /// <summary>
        /// Now the control is in its window's tree, so the enclosing control is found for sure.
        /// </summary>
        private void OnLoadedForViewModel(object sender, RoutedEventArgs e)
        {
            UpdateViewModel();
            ViewModelBase viewModel = _viewModel as ViewModelBase;
            if (viewModel != null)
            {
                viewModel.ParentViewModel = FindParentViewModel();
                viewModel.InitializeViewModel();
            }
        }

        /// <summary>
        /// The control left the tree: its view model is closed, and a new one is made if the
        /// control is loaded again.
        /// </summary>
        private void OnUnloadedForViewModel(object sender, RoutedEventArgs e)
        {
            ViewModelBase viewModel = _viewModel as ViewModelBase;
            if (viewModel != null)
            {
                viewModel.CloseViewModel();
            }
            _viewModel = null;
            _passedDataContext = null;
            _lastTriedDataContext = null;
            _tried = false;
        }

        /// <summary>
        /// Makes the view model if there is none yet, or remakes it for a new injectable
        /// DataContext. Does nothing when the DataContext has not changed since the last try.
        /// </summary>
        private void UpdateViewModel()
        {
            object dataContext = DataContext;
            if (_tried && ReferenceEquals(dataContext, _lastTriedDataContext))
            {
                return;
            }
            _tried = true;
            _lastTriedDataContext = dataContext;

            IViewModel instance = GetViewModelInstance(dataContext);
            if (instance != null)
            {
                if (!ReferenceEquals(instance, _viewModel))
                {
                    SetViewModel(instance, dataContext);
                }
                return;
            }

            Type viewModelType = GetViewModelType(dataContext) ?? GetViewModelType() ?? ViewModelLocator.ResolveViewModelType(GetType());
            if (viewModelType == null)
            {
                return;
            }

            // A public one-parameter constructor whose parameter accepts the DataContext.
            ConstructorInfo injecting = dataContext != null ? viewModelType.GetConstructor(new[] { dataContext.GetType() }) : null;
            if (_viewModel != null && viewModelType.IsInstanceOfType(_viewModel)
                && (injecting == null || ReferenceEquals(dataContext, _passedDataContext)))
            {
                // Made once; kept while no new model arrives for it.
                return;
            }

            if (injecting != null)
            {
                SetViewModel(Construct(injecting, new[] { dataContext }), dataContext);
                return;
            }
            ConstructorInfo parameterless = viewModelType.GetConstructor(Type.EmptyTypes);
            if (parameterless != null)
            {
                SetViewModel(Construct(parameterless, null), null);
            }
        }

        private void SetViewModel(IViewModel viewModel, object passedDataContext)
        {
            ViewModelBase oldViewModel = _viewModel as ViewModelBase;
            if (oldViewModel != null && !ReferenceEquals(oldViewModel, viewModel))
            {
                oldViewModel.CloseViewModel();
            }
            _viewModel = viewModel;
            _passedDataContext = passedDataContext;
            ViewModelBase viewModelBase = viewModel as ViewModelBase;
            if (viewModelBase != null)
            {
                viewModelBase.ParentViewModel = FindParentViewModel();
                if (IsLoaded)
                {
                    viewModelBase.InitializeViewModel();
                }
            }
            ApplyViewModelToContent();
        }

        private void ApplyViewModelToContent()
        {
            FrameworkElement element = Content as FrameworkElement;
            if (_viewModel != null && element != null && !ReferenceEquals(element.DataContext, _viewModel))
            {
                element.DataContext = _viewModel;
            }
        }

        /// <summary>
        /// Runs the view model's constructor; an exception from it reaches the caller as thrown.
        /// </summary>
        private static IViewModel Construct(ConstructorInfo ctor, object[] arguments)
        {
            return (IViewModel)ctor.Invoke(BindingFlags.DoNotWrapExceptions, null, arguments, null);
        }

        /// <summary>
        /// ViewModel of the nearest ancestor Catel UserControl (visual tree, else logical tree).
        /// </summary>
        private IViewModel FindParentViewModel()
        {
            DependencyObject current = GetParentObject(this);
            while (current != null)
            {
                UserControl parent = current as UserControl;
                if (parent != null)
                {
                    IViewModel viewModel = parent.ViewModel;
                    if (viewModel != null)
                    {
                        return viewModel;
                    }
                }
                current = GetParentObject(current);
            }
            return null;
        }

        private static DependencyObject GetParentObject(DependencyObject child)
        {
            DependencyObject parent = child is Visual ? VisualTreeHelper.GetParent(child) : null;
            return parent ?? LogicalTreeHelper.GetParent(child);
        }
    }
}

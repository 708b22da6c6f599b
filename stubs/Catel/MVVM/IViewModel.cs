// Stand-in for Catel (Catel.MVVM.IViewModel): the type the program uses for view models it
// passes around (UserControl.ViewModel, ParentViewModel, IUIVisualizerService.ShowDialog).
namespace Catel.MVVM
{
    /// <summary>
    /// Implemented by ViewModelBase. The program calls no members through it; it casts to the
    /// concrete view model type.
    /// </summary>
    public interface IViewModel
    {
    }
}

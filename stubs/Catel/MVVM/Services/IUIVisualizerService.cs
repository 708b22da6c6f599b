// Stand-in for Catel (Catel.MVVM.Services.IUIVisualizerService): shows the dialog window that
// belongs to a view model.
namespace Catel.MVVM.Services
{
    /// <summary>
    /// Shows views for view models.
    /// </summary>
    public interface IUIVisualizerService
    {
        /// <summary>
        /// Opens the view of <paramref name="viewModel"/> (RalleVan.ViewModels.XViewModel opens
        /// RalleVan.Views.X) as a modal dialog, waits until it closes and returns its DialogResult.
        /// </summary>
        bool? ShowDialog(IViewModel viewModel);
    }
}

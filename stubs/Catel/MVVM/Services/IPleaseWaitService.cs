// Stand-in for Catel (Catel.MVVM.Services.IPleaseWaitService): the busy indicator the program
// shows while it connects or builds a sync preview.
namespace Catel.MVVM.Services
{
    /// <summary>
    /// A non-modal busy indicator. Every member returns at once and may be called from any thread.
    /// </summary>
    public interface IPleaseWaitService
    {
        /// <summary>
        /// Shows the indicator with the status text (or replaces the text if already shown).
        /// </summary>
        void Show(string status = "");

        /// <summary>
        /// Replaces the shown status text.
        /// </summary>
        void UpdateStatus(string status);

        /// <summary>
        /// Removes the indicator; does nothing when none is shown.
        /// </summary>
        void Hide();
    }
}

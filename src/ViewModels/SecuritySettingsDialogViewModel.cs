using Catel.MVVM;

namespace RalleVan.ViewModels
{
	/// <summary>
	/// SecuritySettingsDialog view model. The dialog hosts SecuritySettingsView, whose own
	/// SecuritySettingsViewModel does the work and sends "SettingsComplete".
	/// </summary>
	public class SecuritySettingsDialogViewModel : ViewModelBase
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="SecuritySettingsDialogViewModel" /> class.
		/// </summary>
		public SecuritySettingsDialogViewModel()
			: base(true, false, false)
		{
		}

		/// <summary>
		/// Gets the title of the view model.
		/// </summary>
		public override string Title
		{
			get { return "SecuritySettingsDialogViewModel"; }
		}
	}
}

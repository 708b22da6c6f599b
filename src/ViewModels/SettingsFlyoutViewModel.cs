using Catel.IoC;
using Catel.Data;
using Catel.MVVM;
using Catel.MVVM.Services;
using Catel.Messaging;

using TraceTool;

namespace RalleVan.ViewModels
{
	using RalleVan.Localization;
	using RalleVan.Models;

	/// <summary>
	/// SettingsFlyout view model.
	/// </summary>
	public class SettingsFlyoutViewModel : ViewModelBase
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="SettingsFlyoutViewModel" /> class.
		/// </summary>
		public SettingsFlyoutViewModel()
			: base(true, false, false)
		{
			LanguageFlyout = new Command(OnLanguageFlyoutExecute);
			DoSecuritySettings = new Command(OnDoSecuritySettingsExecute);
			DoProgramSettings = new Command(OnDoProgramSettingsExecute);
		}
		
		/// <summary>
		/// Gets the title of the view model.
		/// </summary>
		/// <value>The title.</value>
		public override string Title
		{
			get { return "Settings"; }
		}
		
		#region Models
		/// <summary>
		/// Gets or sets the SettingsFlyoutModel value.
		/// </summary>
		[Model]
		public SettingsFlyoutModel SettingsFlyoutModel
		{
			get { return GetValue<SettingsFlyoutModel>(SettingsFlyoutModelProperty); }
			private set { SetValue(SettingsFlyoutModelProperty, value); }
		}
		#endregion
		
		
		/// <summary>
		/// Gets or sets the LanguageFlyout.
		/// </summary>
		public Command LanguageFlyout { get; private set; }
		
		private void OnLanguageFlyoutExecute()
		{
			SelectLanguageDialogViewModel selectLanguageDialog = new SelectLanguageDialogViewModel();
			IUIVisualizerService uiVisualizerService = this.GetService<IUIVisualizerService>();
			uiVisualizerService.ShowDialog(selectLanguageDialog);
		}

		/// <summary>
		/// Gets or sets the DoSecuritySettings.
		/// </summary>
		public Command DoSecuritySettings { get; private set; }
		
		private void OnDoSecuritySettingsExecute()
		{
			SecuritySettingsDialogViewModel securitySettingsDialog = new SecuritySettingsDialogViewModel();
			IUIVisualizerService uiVisualizerService = this.GetService<IUIVisualizerService>();
			uiVisualizerService.ShowDialog(securitySettingsDialog);
		}

		/// <summary>
		/// Gets or sets the DoProgramSettings.
		/// </summary>
		public Command DoProgramSettings { get; private set; }
		
		private void OnDoProgramSettingsExecute()
		{
			ProgramSettingsModel model = new ProgramSettingsModel();
			// The dialog works on a copy of the flag, inverted because the app stores NoSSL while
			// the dialog shows SslEnabled.
			model.SslEnabled = !App.Singleton.NoSSL;
			// SaveSettings starts false so that closing the dialog any other way leaves the
			// current setting untouched.
			model.SaveSettings = false;
			ProgramSettingsDialogViewModel dialog = new ProgramSettingsDialogViewModel(model);
			IUIVisualizerService uiVisualizerService = this.GetService<IUIVisualizerService>();
			uiVisualizerService.ShowDialog(dialog);

			// ShowDialog blocks until the dialog closes, so the model holds the user's final
			// choice here.
			if (model.SaveSettings)
			{
				// Both the running value and the stored setting are updated; Settings.Default is
				// not saved here, so persistence depends on a later Save call.
				App.Singleton.NoSSL = !model.SslEnabled;
				Properties.Settings.Default.NoSSL = !model.SslEnabled;
			}
		}
		/// <summary>
		/// Register the SettingsFlyoutModel property so it is known in the class.
		/// </summary>
		public static readonly PropertyData SettingsFlyoutModelProperty = RegisterProperty("SettingsFlyoutModel", typeof(SettingsFlyoutModel));

	}
}

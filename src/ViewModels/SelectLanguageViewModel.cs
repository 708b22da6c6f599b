using System;

using Catel.IoC;
using Catel.Data;
using Catel.MVVM;
using Catel.Messaging;
using Catel.MVVM.Services;

using TraceTool;

namespace RalleVan.ViewModels
{
	using System.Globalization;
	using System.Windows;

	using RalleVan.Localization;
	using RalleVan.Models;
	using RalleVan.Properties;

	/// <summary>
	/// SelectLanguage view model.
	/// </summary>
	public class SelectLanguageViewModel : ViewModelBase
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="SelectLanguageViewModel" /> class.
		/// </summary>
		public SelectLanguageViewModel()
			: base(true, false, false)
		{
			// Commands are created before the language fields are set so the view can bind to them
			// as soon as the model exists.
			DoOK = new Command(OnDoOKExecute);
			ChangeLanguage = new Command<string>(OnChangeLanguageExecute);
			// DetectedLanguage reflects the thread culture at construction and is not refreshed
			// when the user picks another language.
			DetectedLanguage = CultureInfo.CurrentCulture.NativeName;
			PresentLanguage = LanguageContext.Instance.Culture.NativeName;
		}
		
		/// <summary>
		/// Gets the title of the view model.
		/// </summary>
		/// <value>The title.</value>
		public override string Title
		{
			get { return "View model title"; }
		}
		
		#region Models
		/// <summary>
		/// Gets or sets the SelectLanguageModel value.
		/// </summary>
		[Model]
		public SelectLanguageModel SelectLanguageModel
		{
			get { return GetValue<SelectLanguageModel>(SelectLanguageModelProperty); }
			private set { SetValue(SelectLanguageModelProperty, value); }
		}
		#endregion
		
		

		/// <summary>
		/// Gets or sets the DetectedLanguage value.
		/// </summary>
		[ViewModelToModel("SelectLanguageModel")]
		public string DetectedLanguage
		{
			get { return GetValue<string>(DetectedLanguageProperty); }
			set { SetValue(DetectedLanguageProperty, value); }
		}
		

		/// <summary>
		/// Gets or sets the PresentLanguage value.
		/// </summary>
		[ViewModelToModel("SelectLanguageModel")]
		public string PresentLanguage
		{
			get { return GetValue<string>(PresentLanguageProperty); }
			set { SetValue(PresentLanguageProperty, value); }
		}
		

		/// <summary>
		/// Gets or sets the DoOK.
		/// </summary>
		public Command DoOK { get; private set; }
		
		private void OnDoOKExecute()
		{
			try
			{
				// A failure to resolve or send is only traced, so the dialog stays open and the
				// user sees no error.
				IMessageMediator messageMediator = this.GetService<IMessageMediator>();
				// The payload 0 carries no meaning; listeners react to the
				// "SelectLanguagesComplete" token alone.
				messageMediator.SendMessage(0, "SelectLanguagesComplete");
			}
			catch (Exception e)
			{
				TTrace.Error.Send(String.Format("Error setting Languages: {0}", e.Message));
			}
		}

		/// <summary>
		/// Gets or sets the ChangeLanguage.
		/// </summary>
		public Command<string> ChangeLanguage { get; private set; }
		
		private void OnChangeLanguageExecute(string language)
		{
			// GetCultureInfo throws for an unknown or null name, and nothing here catches it, so
			// the command parameter must be a valid culture name.
			LanguageContext.Instance.Culture = CultureInfo.GetCultureInfo(language);
			// Only the two-letter code is stored, so a regional choice such as "de-AT" is saved as
			// "de" and the region is lost on reload.
			Settings.Default.Language = LanguageContext.Instance.Culture.TwoLetterISOLanguageName;
			IMessageMediator messageMediator = this.GetService<IMessageMediator>();
			messageMediator.SendMessage(language, "LanguageChanged");
			// PresentLanguage is updated after the message so listeners see the new culture before
			// the label changes.
			PresentLanguage = LanguageContext.Instance.Culture.NativeName;
		}
		/// <summary>
		/// Register the SelectLanguageModel property so it is known in the class.
		/// </summary>
		public static readonly PropertyData SelectLanguageModelProperty = RegisterProperty("SelectLanguageModel", typeof(SelectLanguageModel));
		/// <summary>
		/// Register the DetectedLanguage property so it is known in the class.
		/// </summary>
		public static readonly PropertyData DetectedLanguageProperty = RegisterProperty("DetectedLanguage", typeof(string));

		/// <summary>
		/// Register the PresentLanguage property so it is known in the class.
		/// </summary>
		public static readonly PropertyData PresentLanguageProperty = RegisterProperty("PresentLanguage", typeof(string));
	}
}

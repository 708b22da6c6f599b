using Catel.IoC;
using Catel.Data;
using Catel.MVVM;
using Catel.MVVM.Services;
using Catel.Messaging;

using TraceTool;

namespace RalleVan.ViewModels
{
	/// <summary>
	/// SelectLanguageDialog view model.
	/// </summary>
	public class SelectLanguageDialogViewModel : ViewModelBase
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="SelectLanguageDialogViewModel" /> class.
		/// </summary>
		public SelectLanguageDialogViewModel()
			: base(true, false, false)
		{
			
		}
		
		/// <summary>
		/// Gets the title of the view model.
		/// </summary>
		/// <value>The title.</value>
		public override string Title
		{
			// The title text is a fixed string and is never localized, so it shows the same
			// whatever language is picked.
			get { return "SelectLanguageDialogViewModel"; }
		}
	}
}

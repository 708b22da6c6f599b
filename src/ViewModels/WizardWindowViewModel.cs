using Catel.IoC;
using Catel.Data;
using Catel.MVVM;
using Catel.MVVM.Services;
using Catel.Messaging;

using TraceTool;

namespace RalleVan.ViewModels
{
	/// <summary>
	/// WizardWindow view model.
	/// </summary>
	public class WizardWindowViewModel : ViewModelBase
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="WizardWindowViewModel" /> class.
		/// </summary>
		public WizardWindowViewModel()
			: base(true, false, false)
		{
			
		}
		
		/// <summary>
		/// Gets the title of the view model.
		/// </summary>
		/// <value>The title.</value>
		public override string Title
		{
			// The title is a fixed placeholder string and is not localized.
			get { return "View model title"; }
		}
	}
}

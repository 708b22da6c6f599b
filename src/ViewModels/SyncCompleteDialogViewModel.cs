using Catel.IoC;
using Catel.Data;
using Catel.MVVM;
using Catel.MVVM.Services;
using Catel.Messaging;

using TraceTool;

namespace RalleVan.ViewModels
{
	using RalleVan.Models;

	/// <summary>
	/// SyncCompleteDialog view model.
	/// </summary>
	public class SyncCompleteDialogViewModel : ViewModelBase
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="SyncCompleteDialogViewModel" /> class.
		/// </summary>
		public SyncCompleteDialogViewModel(SyncCompleteModel scm)
			: base(true, false, false)
		{
			// The model is stored without the Model attribute, so its fields are not mapped to
			// view model properties and the view must bind through SyncCompleteModel.
			SyncCompleteModel = scm;
		}

		/// <summary>
		/// Gets the title of the view model.
		/// </summary>
		/// <value>The title.</value>
		public override string Title
		{
			// The title is a fixed placeholder string and is not shown localized.
			get { return "View model title"; }
		}

		/// <summary>
		/// Gets or sets the SyncCompleteModel value.
		/// </summary>
		public SyncCompleteModel SyncCompleteModel
		{
			get { return GetValue<SyncCompleteModel>(SyncCompleteModelProperty); }
			set { SetValue(SyncCompleteModelProperty, value); }
		}
		/// <summary>
		/// Register the SyncCompleteModel property so it is known in the class.
		/// </summary>
		public static readonly PropertyData SyncCompleteModelProperty = RegisterProperty("SyncCompleteModel", typeof(SyncCompleteModel));

	}
}

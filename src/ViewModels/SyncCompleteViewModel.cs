using System;

using Catel.IoC;
using Catel.Data;
using Catel.MVVM;
using Catel.Messaging;
using Catel.MVVM.Services;

using TraceTool;

namespace RalleVan.ViewModels
{
	using RalleVan.Models;

	/// <summary>
	/// SyncComplete view model.
	/// </summary>
	public class SyncCompleteViewModel : ViewModelBase
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="SyncCompleteViewModel" /> class.
		/// </summary>
		public SyncCompleteViewModel(SyncCompleteModel sm)
			: base(true, false, false)
		{
			DoOK = new Command(OnDoOKExecute);
			// The model is assigned after the command so that the mapped counters are filled from
			// it once it is set.
			SyncCompleteModel = sm;
		}

		/// <summary>
		/// Gets the title of the view model.
		/// </summary>
		/// <value>The title.</value>
		public override string Title
		{
			get { return "View model title"; }
		}

		/// <summary>
		/// Gets or sets the SyncCompleteModel value.
		/// </summary>
		[Model]
		public SyncCompleteModel SyncCompleteModel
		{
			get { return GetValue<SyncCompleteModel>(SyncCompleteModelProperty); }
			private set { SetValue(SyncCompleteModelProperty, value); }
		}

		/// <summary>
		/// Gets or sets the FilesSent value.
		/// </summary>
		[ViewModelToModel("SyncCompleteModel")]
		public uint FilesSent
		{
			// Counts are unsigned, so they can never be negative; a zero means nothing of that
			// kind happened during the sync.
			get { return GetValue<uint>(FilesSentProperty); }
			set { SetValue(FilesSentProperty, value); }
		}

		/// <summary>
		/// Gets or sets the FilesReceived value.
		/// </summary>
		[ViewModelToModel("SyncCompleteModel")]
		public uint FilesReceived
		{
			get { return GetValue<uint>(FilesReceivedProperty); }
			set { SetValue(FilesReceivedProperty, value); }
		}

		/// <summary>
		/// Gets or sets the FilesRenamed value.
		/// </summary>
		[ViewModelToModel("SyncCompleteModel")]
		public uint FilesRenamed
		{
			get { return GetValue<uint>(FilesRenamedProperty); }
			set { SetValue(FilesRenamedProperty, value); }
		}

		/// <summary>
		/// Gets or sets the FilesDeleted value.
		/// </summary>
		[ViewModelToModel("SyncCompleteModel")]
		public uint FilesDeleted
		{
			get { return GetValue<uint>(FilesDeletedProperty); }
			set { SetValue(FilesDeletedProperty, value); }
		}

		/// <summary>
		/// Gets or sets the BytesTransferred value.
		/// </summary>
		[ViewModelToModel("SyncCompleteModel")]
		public ulong BytesTransferred
		{
			// Bytes use ulong because a large sync can pass the 4 GB limit of uint.
			get { return GetValue<ulong>(BytesTransferredProperty); }
			set { SetValue(BytesTransferredProperty, value); }
		}

		/// <summary>
		/// Gets or sets the Conflicts value.
		/// </summary>
		[ViewModelToModel("SyncCompleteModel")]
		public uint Conflicts
		{
			get { return GetValue<uint>(ConflictsProperty); }
			set { SetValue(ConflictsProperty, value); }
		}

		/// <summary>
		/// Gets or sets the Errors value.
		/// </summary>
		[ViewModelToModel("SyncCompleteModel")]
		public uint Errors
		{
			get { return GetValue<uint>(ErrorsProperty); }
			set { SetValue(ErrorsProperty, value); }
		}

		/// <summary>
		/// Gets or sets the TransferTime value.
		/// </summary>
		[ViewModelToModel("SyncCompleteModel")]
		public TimeSpan TransferTime
		{
			get { return GetValue<TimeSpan>(TransferTimeProperty); }
			set { SetValue(TransferTimeProperty, value); }
		}

		/// <summary>
		/// Gets or sets the DoOK.
		/// </summary>
		public Command DoOK { get; private set; }
		
		private void OnDoOKExecute()
		{
			IMessageMediator messageMediator = this.GetService<IMessageMediator>();
			// The payload 0 carries no meaning; the "SyncDialogComplete" token tells the owner to
			// close the summary.
			messageMediator.SendMessage(0, "SyncDialogComplete");
		}
		/// <summary>
		/// Register the SyncCompleteModel property so it is known in the class.
		/// </summary>
		public static readonly PropertyData SyncCompleteModelProperty = RegisterProperty("SyncCompleteModel", typeof(SyncCompleteModel));

		/// <summary>
		/// Register the FilesSent property so it is known in the class.
		/// </summary>
		public static readonly PropertyData FilesSentProperty = RegisterProperty("FilesSent", typeof(uint));

		/// <summary>
		/// Register the FilesReceived property so it is known in the class.
		/// </summary>
		public static readonly PropertyData FilesReceivedProperty = RegisterProperty("FilesReceived", typeof(uint));

		/// <summary>
		/// Register the FilesRenamed property so it is known in the class.
		/// </summary>
		public static readonly PropertyData FilesRenamedProperty = RegisterProperty("FilesRenamed", typeof(uint));

		/// <summary>
		/// Register the FilesDeleted property so it is known in the class.
		/// </summary>
		public static readonly PropertyData FilesDeletedProperty = RegisterProperty("FilesDeleted", typeof(uint));

		/// <summary>
		/// Register the BytesTransferred property so it is known in the class.
		/// </summary>
		public static readonly PropertyData BytesTransferredProperty = RegisterProperty("BytesTransferred", typeof(ulong));

		/// <summary>
		/// Register the Conflicts property so it is known in the class.
		/// </summary>
		public static readonly PropertyData ConflictsProperty = RegisterProperty("Conflicts", typeof(uint));

		/// <summary>
		/// Register the Errors property so it is known in the class.
		/// </summary>
		public static readonly PropertyData ErrorsProperty = RegisterProperty("Errors", typeof(uint));

		/// <summary>
		/// Register the TransferTime property so it is known in the class.
		/// </summary>
		public static readonly PropertyData TransferTimeProperty = RegisterProperty("TransferTime", typeof(TimeSpan));

	}
}

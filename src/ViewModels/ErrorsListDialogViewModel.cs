using System.Collections.ObjectModel;

using Catel.Data;
using Catel.MVVM;
using Catel.Messaging;

using RalleVan.Models;

namespace RalleVan.ViewModels
{
    /// <summary>
    /// ErrorsListDialog view model: the files that failed during the sync.
    /// </summary>
    public class ErrorsListDialogViewModel : ViewModelBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ErrorsListDialogViewModel" /> class.
        /// </summary>
        public ErrorsListDialogViewModel(ErrorsListModel model)
            : base(true, false, false)
        {
            DoOK = new Command(OnDoOKExecute);
            ErrorsListModel = model;
        }

        /// <summary>
        /// Gets the title of the view model.
        /// </summary>
        public override string Title
        {
            get { return "ErrorsListDialogViewModel"; }
        }

        [Model]
        public ErrorsListModel ErrorsListModel
        {
            get { return GetValue<ErrorsListModel>(ErrorsListModelProperty); }
            private set { SetValue(ErrorsListModelProperty, value); }
        }

        public static readonly PropertyData ErrorsListModelProperty = RegisterProperty("ErrorsListModel", typeof(ErrorsListModel));

        [ViewModelToModel("ErrorsListModel")]
        public ObservableCollection<FileInErrorModel> FilesInError
        {
            get { return GetValue<ObservableCollection<FileInErrorModel>>(FilesInErrorProperty); }
            set { SetValue(FilesInErrorProperty, value); }
        }

        public static readonly PropertyData FilesInErrorProperty = RegisterProperty("FilesInError", typeof(ObservableCollection<FileInErrorModel>));

        /// <summary>
        /// Gets the OK command.
        /// </summary>
        public Command DoOK { get; private set; }

        private void OnDoOKExecute()
        {
            IMessageMediator messageMediator = this.GetService<IMessageMediator>();
            messageMediator.SendMessage(0, "ErrorsListDialogComplete");
        }
    }
}

using Catel.Data;
using Catel.MVVM;
using Catel.Messaging;

using RalleVan.Models;

namespace RalleVan.ViewModels
{
    /// <summary>
    /// MetroYesNoDialog view model: a question answered Yes or No into MetroYesNoModel.Answer.
    /// </summary>
    public class MetroYesNoDialogViewModel : ViewModelBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MetroYesNoDialogViewModel" /> class.
        /// </summary>
        public MetroYesNoDialogViewModel(MetroYesNoModel model)
            : base(true, false, false)
        {
            DoYes = new Command(OnDoYesExecute);
            DoNo = new Command(OnDoNoExecute);
            MetroYesNoModel = model;
        }

        /// <summary>
        /// Gets the title of the view model.
        /// </summary>
        public override string Title
        {
            get { return "MetroYesNoDialogViewModel"; }
        }

        [Model]
        public MetroYesNoModel MetroYesNoModel
        {
            get { return GetValue<MetroYesNoModel>(MetroYesNoModelProperty); }
            private set { SetValue(MetroYesNoModelProperty, value); }
        }

        public static readonly PropertyData MetroYesNoModelProperty = RegisterProperty("MetroYesNoModel", typeof(MetroYesNoModel));

        [ViewModelToModel("MetroYesNoModel")]
        public string MessageBoxTitle
        {
            get { return GetValue<string>(MessageBoxTitleProperty); }
            set { SetValue(MessageBoxTitleProperty, value); }
        }

        public static readonly PropertyData MessageBoxTitleProperty = RegisterProperty("MessageBoxTitle", typeof(string));

        [ViewModelToModel("MetroYesNoModel")]
        public string MessageBoxMessage
        {
            get { return GetValue<string>(MessageBoxMessageProperty); }
            set { SetValue(MessageBoxMessageProperty, value); }
        }

        public static readonly PropertyData MessageBoxMessageProperty = RegisterProperty("MessageBoxMessage", typeof(string));

        [ViewModelToModel("MetroYesNoModel")]
        public bool Answer
        {
            get { return GetValue<bool>(AnswerProperty); }
            set { SetValue(AnswerProperty, value); }
        }

        public static readonly PropertyData AnswerProperty = RegisterProperty("Answer", typeof(bool), true);

        /// <summary>
        /// Gets the Yes command.
        /// </summary>
        public Command DoYes { get; private set; }

        private void OnDoYesExecute()
        {
            // The answer is in the model, which the caller reads, before the dialog is told to close.
            MetroYesNoModel.Answer = true;
            IMessageMediator messageMediator = this.GetService<IMessageMediator>();
            messageMediator.SendMessage(0, "YesNoComplete");
        }

        /// <summary>
        /// Gets the No command.
        /// </summary>
        public Command DoNo { get; private set; }

        private void OnDoNoExecute()
        {
            MetroYesNoModel.Answer = false;
            IMessageMediator messageMediator = this.GetService<IMessageMediator>();
            messageMediator.SendMessage(0, "YesNoComplete");
        }
    }
}

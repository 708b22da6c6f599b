/*
 * Backs a message-box dialog by exposing the title and first message line of a
 * MetroMessageBoxModel for binding. Catel fills both properties from the model that the
 * constructor hands in and writes edits back to it. The OK command only sends an int message
 * tagged "MessageComplete" through the message mediator, and nothing here closes the dialog.
 */
using Catel.Data;
using Catel.MVVM;
using Catel.Messaging;

using RalleVan.Models;

namespace RalleVan.ViewModels
{
    /// <summary>
    /// MetroMessageBoxDialog view model: a title, a message and OK.
    /// </summary>
    public class MetroMessageBoxDialogViewModel : ViewModelBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MetroMessageBoxDialogViewModel" /> class.
        /// </summary>
        public MetroMessageBoxDialogViewModel(MetroMessageBoxModel model)
            : base(true, false, false)
        {
            // The command is built without a CanExecute check, so OK is always enabled.
            DoOK = new Command(OnDoOKExecute);
            // Setting the model through its registered property is what triggers Catel's Model
            // handling, which fills the mapped properties below.
            MetroMessageBoxModel = model;
        }

        /// <summary>
        /// Gets the title of the view model.
        /// </summary>
        public override string Title
        {
            get { return "MetroMessageBoxDialogViewModel"; }
        }

        [Model]
        public MetroMessageBoxModel MetroMessageBoxModel
        {
            get { return GetValue<MetroMessageBoxModel>(MetroMessageBoxModelProperty); }
            private set { SetValue(MetroMessageBoxModelProperty, value); }
        }

        public static readonly PropertyData MetroMessageBoxModelProperty = RegisterProperty("MetroMessageBoxModel", typeof(MetroMessageBoxModel));

        /// <summary>
        /// No model property name is given, so Catel maps this to the model's property of the same
        /// name, MessageBoxTitle; MessageBoxMessage1 is mapped the same way.
        /// </summary>
        [ViewModelToModel("MetroMessageBoxModel")]
        public string MessageBoxTitle
        {
            get { return GetValue<string>(MessageBoxTitleProperty); }
            set { SetValue(MessageBoxTitleProperty, value); }
        }

        public static readonly PropertyData MessageBoxTitleProperty = RegisterProperty("MessageBoxTitle", typeof(string));

        [ViewModelToModel("MetroMessageBoxModel")]
        public string MessageBoxMessage1
        {
            get { return GetValue<string>(MessageBoxMessage1Property); }
            set { SetValue(MessageBoxMessage1Property, value); }
        }

        public static readonly PropertyData MessageBoxMessage1Property = RegisterProperty("MessageBoxMessage1", typeof(string));

        /// <summary>
        /// Gets the OK command.
        /// </summary>
        public Command DoOK { get; private set; }

        private void OnDoOKExecute()
        {
            // The mediator is looked up when the command runs. The payload 0 only gives the
            // message the type int, so only handlers registered for int messages with this tag
            // receive it, and the bool returned by SendMessage is ignored.
            IMessageMediator messageMediator = this.GetService<IMessageMediator>();
            messageMediator.SendMessage(0, "MessageComplete");
        }
    }
}

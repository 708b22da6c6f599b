/*
 * Backs the registration dialog by exposing a RegistrationModel's first and last name, email,
 * serial number, days-left count, prompt text and button caption for two-way binding. Catel copies
 * each mapped property from the same-named model property when the model is assigned, and writes
 * changes back. The Register command sets the model's Cancelled flag directly on the model rather
 * than through a mapped property, then sends an int message tagged "RegistrationComplete" through
 * the message mediator. Nothing here validates the entered values or closes the dialog.
 */
using Catel.Data;
using Catel.MVVM;
using Catel.Messaging;

using RalleVan.Models;

namespace RalleVan.ViewModels
{
    /// <summary>
    /// RegistrationDialog view model: the user's details and serial number.
    /// </summary>
    public class RegistrationDialogViewModel : ViewModelBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RegistrationDialogViewModel" /> class.
        /// </summary>
        public RegistrationDialogViewModel(RegistrationModel model)
            : base(true, false, false)
        {
            // The command has no CanExecute check, so Register stays enabled even while fields are
            // empty or partly filled.
            DoRegister = new Command(OnDoRegisterExecute);
            // The setter is private, so the model cannot be replaced after construction. Assigning
            // it here lets Catel's Model handling initialize every mapped property from it.
            RegistrationModel = model;
        }

        /// <summary>
        /// Gets the title of the view model.
        /// </summary>
        public override string Title
        {
            get { return "RegistrationDialogViewModel"; }
        }

        [Model]
        public RegistrationModel RegistrationModel
        {
            get { return GetValue<RegistrationModel>(RegistrationModelProperty); }
            private set { SetValue(RegistrationModelProperty, value); }
        }

        public static readonly PropertyData RegistrationModelProperty = RegisterProperty("RegistrationModel", typeof(RegistrationModel));

        /// <summary>
        /// No property name is given, so each ViewModelToModel mapping binds to the model property
        /// with the same name, here FirstName, and edits flow back to the model.
        /// </summary>
        [ViewModelToModel("RegistrationModel")]
        public string FirstName
        {
            get { return GetValue<string>(FirstNameProperty); }
            set { SetValue(FirstNameProperty, value); }
        }

        public static readonly PropertyData FirstNameProperty = RegisterProperty("FirstName", typeof(string));

        [ViewModelToModel("RegistrationModel")]
        public string LastName
        {
            get { return GetValue<string>(LastNameProperty); }
            set { SetValue(LastNameProperty, value); }
        }

        public static readonly PropertyData LastNameProperty = RegisterProperty("LastName", typeof(string));

        [ViewModelToModel("RegistrationModel")]
        public string Email
        {
            get { return GetValue<string>(EmailProperty); }
            set { SetValue(EmailProperty, value); }
        }

        public static readonly PropertyData EmailProperty = RegisterProperty("Email", typeof(string));

        [ViewModelToModel("RegistrationModel")]
        public string SerialNumber
        {
            get { return GetValue<string>(SerialNumberProperty); }
            set { SetValue(SerialNumberProperty, value); }
        }

        public static readonly PropertyData SerialNumberProperty = RegisterProperty("SerialNumber", typeof(string));

        /// <summary>
        /// DaysLeft is mapped two-way like the strings, so a binding that writes it changes the
        /// model's count as well.
        /// </summary>
        [ViewModelToModel("RegistrationModel")]
        public int DaysLeft
        {
            get { return GetValue<int>(DaysLeftProperty); }
            set { SetValue(DaysLeftProperty, value); }
        }

        public static readonly PropertyData DaysLeftProperty = RegisterProperty("DaysLeft", typeof(int));

        [ViewModelToModel("RegistrationModel")]
        public string EnterMsg
        {
            get { return GetValue<string>(EnterMsgProperty); }
            set { SetValue(EnterMsgProperty, value); }
        }

        public static readonly PropertyData EnterMsgProperty = RegisterProperty("EnterMsg", typeof(string));

        /// <summary>
        /// ButtonString and EnterMsg are display text supplied by the model, mapped the same way as
        /// the user's details.
        /// </summary>
        [ViewModelToModel("RegistrationModel")]
        public string ButtonString
        {
            get { return GetValue<string>(ButtonStringProperty); }
            set { SetValue(ButtonStringProperty, value); }
        }

        public static readonly PropertyData ButtonStringProperty = RegisterProperty("ButtonString", typeof(string));

        /// <summary>
        /// Gets the Register command.
        /// </summary>
        public Command DoRegister { get; private set; }

        private void OnDoRegisterExecute()
        {
            // Cleared before the dialog closes: the caller reads Cancelled to tell the button from
            // a plain close.
            RegistrationModel.Cancelled = false;
            // The mediator is resolved when the command runs. The payload 0 only types the message
            // as int, so only recipients registered for int messages tagged "RegistrationComplete"
            // are notified, and whether any received it is not checked.
            IMessageMediator messageMediator = this.GetService<IMessageMediator>();
            messageMediator.SendMessage(0, "RegistrationComplete");
        }
    }
}

/*
 * A Catel view model for a username and password form. The OK command checks three things in
 * order: the username is not empty, the password has at least six characters, and both password
 * entries match. The first failed check sets ForegroundColor to "Red" and ErrorMsg to a translated
 * text, then stops. When all checks pass, it removes the first user from the UltraSync user list
 * (if there is one), adds the entered credentials and sends "SettingsComplete" through the message
 * mediator. Cancel sends the same message and changes nothing.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

using Catel.MVVM;
using Catel.Data;
using Catel.IoC;
using System.Windows.Controls.Primitives;
using Catel.Messaging;

using RalleVan.Models;
using RalleVan.Helpers;
using TraceTool;

using RalleVan.Localization;

namespace RalleVan.ViewModels
{
    /// <summary>
    /// SecuritySettings view model.
    /// </summary>
    public class SecuritySettingsViewModel : ViewModelBase 
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SecuritySettingsViewModel"/> class.
        /// </summary>
        public SecuritySettingsViewModel() : base(skipInvalidViewModelCheck: true)
        {
            // Both commands are created here, so their bindings work as soon as the view model
            // exists.
            DoOK = new Command(OnDoOKExecute);
            DoCancel = new Command(OnDoCancelExecute);
            // Uses the same translation key as the empty-username check, so the form already shows
            // that message before OK is first pressed.
            ErrorMsg = LanguageDictionary.Current.Translate<string>("83", "Text");
        }

        /// <summary>
        /// Gets the title of the view model.
        /// </summary>
        /// <value>The title.</value>
        public override string Title { get { return "View model title"; } }

        /// <summary>
        /// Catel maps each property marked ViewModelToModel("SecuritySettingsModel") onto the
        /// property of the same name on this model.
        /// </summary>
        [Model]
        public SecuritySettingsModel SecuritySettingsModel
        {
            get { return GetValue<SecuritySettingsModel>(SecuritySettingsModelProperty); }
            private set { SetValue(SecuritySettingsModelProperty, value); }
        }

        public static readonly PropertyData SecuritySettingsModelProperty = RegisterProperty("SecuritySettingsModel", typeof(SecuritySettingsModel));

        [ViewModelToModel("SecuritySettingsModel")]
        public string Username
        {
            get { return GetValue<string>(UsernameProperty); }
            set { SetValue(UsernameProperty, value); }
        }

        public static readonly PropertyData UsernameProperty = RegisterProperty("Username", typeof(string));

        [ViewModelToModel("SecuritySettingsModel")]
        public string Password
        {
            get { return GetValue<string>(PasswordProperty); }
            set { SetValue(PasswordProperty, value); }
        }

        public static readonly PropertyData PasswordProperty = RegisterProperty("Password", typeof(string));

        [ViewModelToModel("SecuritySettingsModel")]
        public string ReEnteredPassword
        {
            get { return GetValue<string>(ReEnteredPasswordProperty); }
            set { SetValue(ReEnteredPasswordProperty, value); }
        }

        public static readonly PropertyData ReEnteredPasswordProperty = RegisterProperty("ReEnteredPassword", typeof(string));

        [ViewModelToModel("SecuritySettingsModel")]
        public string ErrorMsg
        {
            get { return GetValue<string>(ErrorMsgProperty); }
            set { SetValue(ErrorMsgProperty, value); }
        }

        public static readonly PropertyData ErrorMsgProperty = RegisterProperty("ErrorMsg", typeof(string));

        [ViewModelToModel("SecuritySettingsModel")]
        public string ForegroundColor
        {
            get { return GetValue<string>(ForegroundColorProperty); }
            set { SetValue(ForegroundColorProperty, value); }
        }

        /// <summary>
        /// The default is "Black". In this class only the validation failures change it, always to
        /// "Red".
        /// </summary>
        public static readonly PropertyData ForegroundColorProperty = RegisterProperty("ForegroundColor", typeof(string), "Black");

        /// <summary>
        /// Gets the OK command.
        /// </summary>
        /// <value>The  ok command.</value>
        public Command DoOK { get; private set; }


        /// <summary>
        /// Method to invoke when the Ok command is executed.
        /// </summary>
        private void OnDoOKExecute()
        {
            // The try block covers validation, the user-list update and the message. An exception
            // before SendMessage means no completion message is sent.
            try
            {
                //do validation
                if (string.IsNullOrEmpty(Username))
                {
                    this.ForegroundColor = "Red";
                    ErrorMsg = LanguageDictionary.Current.Translate<string>("83", "Text");
                    return;
                }

                // A null password fails here, as does any password shorter than six characters.
                // For example, "abc12" (5 characters) is rejected and "abc123" passes.
                if ((Password == null) || (Password.Length < 6))
                {
                    this.ForegroundColor = "Red";
                    ErrorMsg = LanguageDictionary.Current.Translate<string>("85", "Text");
                    return;
                }

                // This is an ordinal string comparison. A null re-entry can't match, because a
                // null Password was already rejected above.
                if (Password != ReEnteredPassword)
                {
                    this.ForegroundColor = "Red";

                    ErrorMsg = LanguageDictionary.Current.Translate<string>("84", "Text");
                    return;
                }


                //replace security settings in the UltraSync Lib
                ElretraUltrasyncLib.userlist list = App.Singleton.Ultrasynclib.GetUserList();

                // Removes only the user at index 0. An empty list is left as it is before the add.
                if (list.numberOfUsers > 0)
                {
                    //there is a single user
                    list.RemoveUser(list.GetUsername(0));
                }

                // Adds the credentials to the list from a new GetUserList call, not to the list
                // variable used above.
                App.Singleton.Ultrasynclib.GetUserList().AddUser(this.Username, this.Password);

                // Retrieve the Message Mediator and send the SettingsComplete message.
                IMessageMediator messageMediator = this.GetService<IMessageMediator>();
                // Listeners registered for the "SettingsComplete" tag receive the payload 0.
                messageMediator.SendMessage<int>(0, "SettingsComplete");               
            }
            catch (Exception ex)
            {
                // Only the exception message is traced. ErrorMsg and ForegroundColor keep whatever
                // values they had.
                TTrace.Error.Send(string.Format("Error setting Security Settings: {0}", ex.Message));
            }
        }

        /// <summary>
        /// Gets the cancel command.
        /// </summary>
        /// <value>The cancel command.</value>
        public Command DoCancel { get; private set; }

        /// <summary>
        /// Method to invoke when the Cancel command is executed.
        /// </summary>
        private void OnDoCancelExecute()
        {
            // Skips validation and never touches the UltraSync user list, but sends the same tag
            // and payload as a successful OK.
            IMessageMediator messageMediator = this.GetService<IMessageMediator>();
            messageMediator.SendMessage<int>(0, "SettingsComplete");                        
        }

       
    }

}

using Catel.Data;
using Catel.MVVM;
using Catel.Messaging;

using RalleVan.Models;

namespace RalleVan.ViewModels
{
    /// <summary>
    /// AuthenticationDialog view model: the user name and password for a connection to DeviceName.
    /// The dialog's AuthenticateControl binds to it.
    /// </summary>
    public class AuthenticationDialogViewModel : ViewModelBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AuthenticationDialogViewModel" /> class.
        /// </summary>
        /// <param name="deviceName">The device being connected to.</param>
        public AuthenticationDialogViewModel(string deviceName)
            : base(true, false, false)
        {
            DoOK = new Command(OnDoOKExecute);
            DeviceName = deviceName;
            AuthenticateModel = new AuthenticateModel();
        }

        /// <summary>
        /// Gets the title of the view model.
        /// </summary>
        public override string Title
        {
            get { return "AuthenticationDialogViewModel"; }
        }

        public string DeviceName
        {
            get { return GetValue<string>(DeviceNameProperty); }
            set { SetValue(DeviceNameProperty, value); }
        }

        public static readonly PropertyData DeviceNameProperty = RegisterProperty("DeviceName", typeof(string));

        /// <summary>
        /// Gets the entered credentials; the caller reads them once the dialog returns true.
        /// </summary>
        public AuthenticateModel AuthenticateModel
        {
            get { return GetValue<AuthenticateModel>(AuthenticateModelProperty); }
            private set { SetValue(AuthenticateModelProperty, value); }
        }

        public static readonly PropertyData AuthenticateModelProperty = RegisterProperty("AuthenticateModel", typeof(AuthenticateModel));

        /// <summary>
        /// Gets the OK command.
        /// </summary>
        public Command DoOK { get; private set; }

        private void OnDoOKExecute()
        {
            IMessageMediator messageMediator = this.GetService<IMessageMediator>();
            messageMediator.SendMessage(0, "AuthenticationComplete");
        }
    }
}

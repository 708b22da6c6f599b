using Catel.Data;
using Catel.MVVM;
using Catel.Messaging;

using RalleVan.Models;

namespace RalleVan.ViewModels
{
    /// <summary>
    /// ProgramSettingsDialog view model: the SSL switch, kept only when the dialog closes with OK.
    /// </summary>
    public class ProgramSettingsDialogViewModel : ViewModelBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ProgramSettingsDialogViewModel" /> class.
        /// </summary>
        public ProgramSettingsDialogViewModel(ProgramSettingsModel model)
            : base(true, false, false)
        {
            DoOK = new Command(OnDoOKExecute);
            DoCancel = new Command(OnDoCancelExecute);
            ProgramSettingsModel = model;
        }

        /// <summary>
        /// Gets the title of the view model.
        /// </summary>
        public override string Title
        {
            get { return "ProgramSettingsDialogViewModel"; }
        }

        [Model]
        public ProgramSettingsModel ProgramSettingsModel
        {
            get { return GetValue<ProgramSettingsModel>(ProgramSettingsModelProperty); }
            private set { SetValue(ProgramSettingsModelProperty, value); }
        }

        public static readonly PropertyData ProgramSettingsModelProperty = RegisterProperty("ProgramSettingsModel", typeof(ProgramSettingsModel));

        [ViewModelToModel("ProgramSettingsModel")]
        public bool SslEnabled
        {
            get { return GetValue<bool>(SslEnabledProperty); }
            set { SetValue(SslEnabledProperty, value); }
        }

        public static readonly PropertyData SslEnabledProperty = RegisterProperty("SslEnabled", typeof(bool), true);

        /// <summary>
        /// Gets the OK command.
        /// </summary>
        public Command DoOK { get; private set; }

        private void OnDoOKExecute()
        {
            // SaveSettings is set before the dialog closes; the caller reads it afterwards.
            ProgramSettingsModel.SaveSettings = true;
            IMessageMediator messageMediator = this.GetService<IMessageMediator>();
            messageMediator.SendMessage(0, "ProgramSettingsComplete");
        }

        /// <summary>
        /// Gets the Cancel command.
        /// </summary>
        public Command DoCancel { get; private set; }

        private void OnDoCancelExecute()
        {
            ProgramSettingsModel.SaveSettings = false;
            IMessageMediator messageMediator = this.GetService<IMessageMediator>();
            messageMediator.SendMessage(0, "ProgramSettingsComplete");
        }
    }
}

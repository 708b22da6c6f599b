using Catel.Data;
using Catel.MVVM;
using Catel.Messaging;

using RalleVan.Models;

namespace RalleVan.ViewModels
{
    /// <summary>
    /// HelpDialog view model: the program version and Close. The dialog's HelpControl binds to it.
    /// </summary>
    public class HelpDialogViewModel : ViewModelBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="HelpDialogViewModel" /> class.
        /// </summary>
        public HelpDialogViewModel()
            : base(true, false, false)
        {
            DoClose = new Command(OnDoCloseExecute);
            HelpModel model = new HelpModel();
            // The version of the RalleVan assembly, e.g. "1.0.0.0".
            model.ProgramVersion = typeof(HelpDialogViewModel).Assembly.GetName().Version.ToString();
            HelpModel = model;
        }

        /// <summary>
        /// Gets the title of the view model.
        /// </summary>
        public override string Title
        {
            get { return "HelpDialogViewModel"; }
        }

        [Model]
        public HelpModel HelpModel
        {
            get { return GetValue<HelpModel>(HelpModelProperty); }
            private set { SetValue(HelpModelProperty, value); }
        }

        public static readonly PropertyData HelpModelProperty = RegisterProperty("HelpModel", typeof(HelpModel));

        [ViewModelToModel("HelpModel")]
        public string ProgramVersion
        {
            get { return GetValue<string>(ProgramVersionProperty); }
            set { SetValue(ProgramVersionProperty, value); }
        }

        public static readonly PropertyData ProgramVersionProperty = RegisterProperty("ProgramVersion", typeof(string));

        /// <summary>
        /// Gets the Close command.
        /// </summary>
        public Command DoClose { get; private set; }

        private void OnDoCloseExecute()
        {
            IMessageMediator messageMediator = this.GetService<IMessageMediator>();
            messageMediator.SendMessage(0, "HelpComplete");
        }
    }
}

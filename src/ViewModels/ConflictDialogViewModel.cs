using System;
using System.ComponentModel;

using Catel.Data;
using Catel.MVVM;
using Catel.Messaging;

using RalleVan.Models;

namespace RalleVan.ViewModels
{
    /// <summary>
    /// ConflictDialog view model: one Direction choice per conflicting pair, plus the "ALL" row
    /// whose choice is copied to every pair.
    /// </summary>
    public class ConflictDialogViewModel : ViewModelBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ConflictDialogViewModel" /> class.
        /// </summary>
        public ConflictDialogViewModel(ConflictModel model)
            : base(true, false, false)
        {
            DoOK = new Command(OnDoOKExecute);
            Directions = (ConflictPairModel.Directions[])Enum.GetValues(typeof(ConflictPairModel.Directions));
            ConflictModel = model;
            if (model != null && model.AllPair != null)
            {
                model.AllPair.PropertyChanged += OnAllPairPropertyChanged;
            }
        }

        /// <summary>
        /// Gets the title of the view model.
        /// </summary>
        public override string Title
        {
            get { return "ConflictDialogViewModel"; }
        }

        /// <summary>
        /// Gets the conflicts shown by the dialog.
        /// </summary>
        [Model]
        public ConflictModel ConflictModel
        {
            get { return GetValue<ConflictModel>(ConflictModelProperty); }
            private set { SetValue(ConflictModelProperty, value); }
        }

        public static readonly PropertyData ConflictModelProperty = RegisterProperty("ConflictModel", typeof(ConflictModel));

        /// <summary>
        /// Gets the choices for the Direction combo boxes (Left, Right, Skip, Newest).
        /// </summary>
        public ConflictPairModel.Directions[] Directions { get; private set; }

        /// <summary>
        /// A new choice on the "ALL" row is given to every pair.
        /// </summary>
        private void OnAllPairPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != "Direction")
                return;
            ConflictPairModel.Directions direction = ((ConflictPairModel)sender).Direction;
            foreach (ConflictPairModel pair in ConflictModel.ConflictPairs)
            {
                pair.Direction = direction;
            }
        }

        /// <summary>
        /// Gets the OK command.
        /// </summary>
        public Command DoOK { get; private set; }

        private void OnDoOKExecute()
        {
            IMessageMediator messageMediator = this.GetService<IMessageMediator>();
            messageMediator.SendMessage(0, "ConflictDialogComplete");
        }
    }
}

/*
 * A view model for one left and right folder pair and its sync direction. LeftFolder, RightFolder
 * and Direction are read from and written to SyncFolderPairModel through Catel's ViewModelToModel
 * mapping. Callers can wrap an existing SyncFolderPairModel, or build a new one from a
 * FolderPairModel. With the parameterless constructor, no model is assigned.
 */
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




namespace RalleVan.ViewModels
{
    /// <summary>
    /// SyncFolderPair view model.
    /// </summary>
    public class SyncFolderPairViewModel : ViewModelBase 
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SyncFolderPairViewModel"/> class.
        /// </summary>
        public SyncFolderPairViewModel(): base(skipInvalidViewModelCheck: true)
        {
        }

        /// <summary>
        /// The given model is wrapped as is, so edits made through this view model reach the
        /// caller's own object.
        /// </summary>
        public SyncFolderPairViewModel(SyncFolderPairModel folderPairModel) : base(skipInvalidViewModelCheck: true)
        {
            SyncFolderPairModel = folderPairModel;
        }

        /// <summary>
        /// folderPairModel is dereferenced, so it must not be null. The new model is assigned first
        /// and then filled in. Folder and Direction values set later through this view model go to
        /// the new model, not to folderPairModel.
        /// </summary>
        public SyncFolderPairViewModel(FolderPairModel folderPairModel) : base(skipInvalidViewModelCheck: true)
        {
            SyncFolderPairModel = new SyncFolderPairModel();
            SyncFolderPairModel.LeftFolder = new FolderModel(folderPairModel.LeftFolder);
            SyncFolderPairModel.RightFolder = new FolderModel(folderPairModel.RightFolder);
            SyncFolderPairModel.Direction = folderPairModel.Direction;
        }


        /// <summary>
        /// This is the target of the three ViewModelToModel properties below. Its setter is
        /// private, so it can only be set from the constructors.
        /// </summary>
        [Model]
        public SyncFolderPairModel SyncFolderPairModel
        {
            get { return GetValue<SyncFolderPairModel>(SyncFolderPairModelProperty); }
            private set { SetValue(SyncFolderPairModelProperty, value); }
        }

        public static readonly PropertyData SyncFolderPairModelProperty = RegisterProperty("SyncFolderPairModel", typeof(SyncFolderPairModel));


        [ViewModelToModel("SyncFolderPairModel")]
        public FolderModel LeftFolder
        {
            get { return GetValue<FolderModel>(LeftFolderProperty); }
            set { SetValue(LeftFolderProperty, value); }
        }

        public static readonly PropertyData LeftFolderProperty = RegisterProperty("LeftFolder", typeof(FolderModel));

        [ViewModelToModel("SyncFolderPairModel")]
        public FolderModel RightFolder
        {
            get { return GetValue<FolderModel>(RightFolderProperty); }
            set { SetValue(RightFolderProperty, value); }
        }
        public static readonly PropertyData RightFolderProperty = RegisterProperty("RightFolder", typeof(FolderModel));

        [ViewModelToModel("SyncFolderPairModel")]
        public FolderPairModel.Directions Direction
        {
            get { return GetValue<FolderPairModel.Directions>(DirectionProperty); }
            set { SetValue(DirectionProperty, value); }
        }

       /// <summary>
       /// Registered without a default, so an unmapped Direction holds the enum's zero value.
       /// </summary>
       public static readonly PropertyData DirectionProperty = RegisterProperty("Direction", typeof(FolderPairModel.Directions));

       public override string Title
       {
           get { return "SyncFolderViewModel"; }
       }
    }


}

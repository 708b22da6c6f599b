using Catel.Data;
using Catel.MVVM;

using RalleVan.Models;
using RalleVan.SyncModelLiveClass;

namespace RalleVan.ViewModels
{
    /// <summary>
    /// FolderPicker view model: the folder the picker opens at and the path the user picked, which
    /// stays null unless the picker closes with OK.
    /// </summary>
    public class FolderPickerViewModel : ViewModelBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="FolderPickerViewModel" /> class.
        /// </summary>
        /// <param name="rootFolder">The root folder the tree starts from; its ConnectionID picks the side.</param>
        public FolderPickerViewModel(FolderModel rootFolder)
            : base(true, false, false)
        {
            FolderPickerModel model = new FolderPickerModel(rootFolder == null ? null : rootFolder.FolderRoot);
            model.InitialFolderModel = rootFolder;
            FolderPickerModel = model;
        }

        /// <summary>
        /// Gets the title of the view model.
        /// </summary>
        public override string Title
        {
            get { return "FolderPickerViewModel"; }
        }

        /// <summary>
        /// Properties marked ViewModelToModel("FolderPickerModel") read from and write through to
        /// this model.
        /// </summary>
        [Model]
        public FolderPickerModel FolderPickerModel
        {
            get { return GetValue<FolderPickerModel>(FolderPickerModelProperty); }
            private set { SetValue(FolderPickerModelProperty, value); }
        }

        public static readonly PropertyData FolderPickerModelProperty = RegisterProperty("FolderPickerModel", typeof(FolderPickerModel));

        [ViewModelToModel("FolderPickerModel")]
        public string InitialPath
        {
            get { return GetValue<string>(InitialPathProperty); }
            set { SetValue(InitialPathProperty, value); }
        }

        public static readonly PropertyData InitialPathProperty = RegisterProperty("InitialPath", typeof(string));

        [ViewModelToModel("FolderPickerModel")]
        public string SelectedPath
        {
            get { return GetValue<string>(SelectedPathProperty); }
            set { SetValue(SelectedPathProperty, value); }
        }

        public static readonly PropertyData SelectedPathProperty = RegisterProperty("SelectedPath", typeof(string));

        [ViewModelToModel("FolderPickerModel")]
        public FolderModel InitialFolderModel
        {
            get { return GetValue<FolderModel>(InitialFolderModelProperty); }
            set { SetValue(InitialFolderModelProperty, value); }
        }

        public static readonly PropertyData InitialFolderModelProperty = RegisterProperty("InitialFolderModel", typeof(FolderModel));

        /// <summary>
        /// The picker window's folder tree, handed in by the window.
        /// </summary>
        public FolderPickerControl FolderPickerControl { get; set; }
    }
}

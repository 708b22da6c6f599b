using System;
using Catel.Data;


namespace RalleVan.Models
{
    /// <summary>
    /// There is no parameterless constructor, so instances come only from the path constructor or
    /// from deserialization.
    /// </summary>
    [Serializable]
    public class FolderPickerModel
        : Catel.Data.ModelBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="FolderPickerModel" /> class.
        /// </summary>
        /// <param name="path">The path.</param>
        public FolderPickerModel(string path) : base()
        {
        }

        /// <summary>
        /// Binary deserialization calls this protected constructor, which restores InitialPath,
        /// SelectedPath and InitialFolderModel through the base class.
        /// </summary>
        protected FolderPickerModel(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }


        #region Properties

        #region InitialPath property

        /// <summary>
        /// Gets or sets the InitialPath value.
        /// </summary>
        public string InitialPath
        {
            get { return GetValue<string>(InitialPathProperty); }
            set {  SetValue(InitialPathProperty, value); }
        }

        /// <summary>
        /// InitialPath property data.
        /// </summary>
        public static readonly PropertyData InitialPathProperty = RegisterProperty("InitialPath", typeof(string));

        #endregion


        #region SelectedPath property

        /// <summary>
        /// Gets or sets the SelectedPath value.
        /// </summary>
        public string SelectedPath
        {
            // SelectedPath is separate from InitialPath, and this class never copies one into the
            // other.
            get { return GetValue<string>(SelectedPathProperty); }
            set { SetValue(SelectedPathProperty, value); }
        }

        /// <summary>
        /// SelectedPath property data.
        /// </summary>
        public static readonly PropertyData SelectedPathProperty = RegisterProperty("SelectedPath", typeof(string));

        #endregion

        #region InitialFolderModel property

        /// <summary>
        /// Gets or sets the InitialFolderModel value.
        /// </summary>
        public FolderModel InitialFolderModel
        {
            // InitialFolderModel is stored independently of InitialPath. Nothing here keeps the
            // two consistent, so a caller setting one must set the other.
            get { return GetValue<FolderModel>(InitialFolderModelProperty); }
            set { SetValue(InitialFolderModelProperty, value); }
        }

        /// <summary>
        /// InitialFolderModel property data.
        /// </summary>
        public static readonly PropertyData InitialFolderModelProperty = RegisterProperty("InitialFolderModel", typeof(FolderModel));

        #endregion
        #endregion

    }
}

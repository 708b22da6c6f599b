/*
 * Wraps one FolderModel for binding. The constructor stores the model in the [Model] property.
 * Each property in the View binding region is a Catel value that [ViewModelToModel] maps to the
 * model member of the same name, read and written through GetValue and SetValue with the
 * PropertyData registered at the end of the class. Nothing here computes a value: path parts,
 * name, counts, size, text, image, visibility and type all pass straight through from the model.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Forms;
using Catel.Data;
using Catel.IoC;
using Catel.MVVM;
using Catel.MVVM.Services;

using RalleVan.Models;
using RalleVan.Common;



namespace RalleVan.ViewModels
{
    /// <summary>
    /// FolderViewModel
    /// </summary>
    public class FolderViewModel : ViewModelBase
    {

        /// <summary>
        /// The model is the only input, and there are no commands, so every displayed value is read
        /// from and written back to this FolderModel.
        /// </summary>
        public FolderViewModel(FolderModel folderModel)
            : base(true,false,false)
        {
            FolderModel = folderModel;
        }

        #region View binding
        /// <summary>
        /// Root location of the Folder
        /// </summary>
        [ViewModelToModel("FolderModel")]
        public string FolderRoot
        {
            // Together with FolderRemainder this gives the folder's full path. FolderPairViewModel
            // stores the root here and the rest of the picked path in FolderRemainder, for example
            // "C:\Data" and "\Photos".
            get { return GetValue<string>(FolderRootProperty); }
            set { SetValue(FolderRootProperty, value); }
        }

        /// <summary>
        /// Remainder location of the Folder
        /// </summary>
        [ViewModelToModel("FolderModel")]
        public string FolderRemainder
        {
            get { return GetValue<string>(FolderRemainderProperty); }
            set { SetValue(FolderRemainderProperty, value); }
        }

        /// <summary>
        /// Name of the Folder
        /// </summary>
        [ViewModelToModel("FolderModel")]
        public string FolderName
        {
            // When the folder is its pair's root, FolderPairViewModel sets this name in square
            // brackets, such as "[Data]".
            get { return GetValue<string>(FolderNameProperty); }
            set { SetValue(FolderNameProperty, value); }
        }

        /// <summary>
        /// Number of Files in the Folder
        /// </summary>
        [ViewModelToModel("FolderModel")]
        public int NumberOfFiles
        {
            // The counts and sizes from here on are only passed through; nothing in this class
            // computes or refreshes them.
            get { return GetValue<int>(NumberOfFilesProperty); }
            set { SetValue(NumberOfFilesProperty, value); }
        }

        /// <summary>
        /// Number of Subfolders in the Folder
        /// </summary>
        [ViewModelToModel("FolderModel")]
        public int NumberOfSubfolders
        {
            get { return GetValue<int>(NumberOfSubfoldersProperty); }
            set { SetValue(NumberOfSubfoldersProperty, value); }
        }

        /// <summary>
        /// List of Files and Size in Folder
        /// </summary>
        [ViewModelToModel("FolderModel")]
        public string FilesInfo
        {
            get { return GetValue<string>(FilesInfoProperty); }
            set { SetValue(FilesInfoProperty, value); }
        }

        /// <summary>
        /// Size of Folder
        /// </summary>
        [ViewModelToModel("FolderModel")]
        public ulong FolderSize
        {
            // Unsigned 64-bit, matching the typeof(ulong) it is registered with, which
            // GetValue<ulong> relies on.
            get { return GetValue<ulong>(FolderSizeProperty); }
            set { SetValue(FolderSizeProperty, value); }
        }

        /// <summary>
        /// Size Info Text
        /// </summary>
        [ViewModelToModel("FolderModel")]
        public string SizeInfo
        {
            get { return GetValue<string>(SizeInfoProperty); }
            set { SetValue(SizeInfoProperty, value); }
        }

        /// <summary>
        /// Image Selection.  Folder, File, Computer 
        /// </summary>
        [ViewModelToModel("FolderModel")]
        public Uri ImageUri
        {
            get { return GetValue<Uri>(ImageUriProperty); }
            set { SetValue(ImageUriProperty, value); }
        }

        [ViewModelToModel("FolderModel")]
        public bool bDoProgress
        {
            // Mapped to the model's bDoProgress under the same name; renaming it means changing
            // the registration string and the model member too.
            get { return GetValue<bool>(bDoProgressProperty); }
            set { SetValue(bDoProgressProperty, value); }
        }

        /// <summary>
        /// Visibility of the graphic
        /// </summary>
        [ViewModelToModel("FolderModel")]
        public Visibility ShowGraphic
        {
            // A WPF Visibility rather than a bool, so a view can bind it to a Visibility property
            // without a converter.
            get { return GetValue<Visibility>(ShowGraphicProperty); }
            set { SetValue(ShowGraphicProperty, value); }
        }

        /// <summary>
        /// Folder Type
        /// </summary>
        [ViewModelToModel("FolderModel")]
        public FolderModel.FolderTypes FolderType
        {
            // Its enum type is nested in FolderModel, and the registration below uses
            // FolderModel.FolderTypes as well.
            get { return GetValue<FolderModel.FolderTypes>(FolderTypeProperty); }
            set { SetValue(FolderTypeProperty, value); }
        }
        #endregion

        /// <summary>
        /// Gets the Model Property.
        /// </summary>
        [Model]
        public FolderModel FolderModel
        {
            // The setter is private, so only the constructor assigns the model; the [Model]
            // attribute makes the mapped properties above follow it.
            get { return GetValue<FolderModel>(FolderModelProperty); }
            private set { SetValue(FolderModelProperty, value); }
        }

        /// <summary>
        /// Gets the title of the view model.
        /// </summary>
        /// <value>The title.</value>
        public override string Title 
        { 
            // Fixed text that does not depend on the folder shown.
            get { return "FolderViewModel"; } 
        }

        /// <summary>
        /// Register the FolderModel property so it is known in the class.
        /// </summary>
        public static readonly PropertyData FolderModelProperty = RegisterProperty("FolderModel", typeof(FolderModel));
        /// <summary>
        /// Each name string here must match its property and the model member it maps to, and each
        /// type must match the one its getter reads.
        /// </summary>
        public static readonly PropertyData FolderRootProperty = RegisterProperty("FolderRoot", typeof(string));
        public static readonly PropertyData FolderRemainderProperty = RegisterProperty("FolderRemainder", typeof(string));
        public static readonly PropertyData FolderNameProperty = RegisterProperty("FolderName", typeof(string));
        public static readonly PropertyData NumberOfFilesProperty = RegisterProperty("NumberOfFiles", typeof(int));
        public static readonly PropertyData NumberOfSubfoldersProperty = RegisterProperty("NumberOfSubfolders", typeof(int));
        public static readonly PropertyData FilesInfoProperty = RegisterProperty("FilesInfo", typeof(string));
        public static readonly PropertyData FolderSizeProperty = RegisterProperty("FolderSize", typeof(ulong));
        public static readonly PropertyData SizeInfoProperty = RegisterProperty("SizeInfo", typeof(string));
        public static readonly PropertyData ImageUriProperty = RegisterProperty("ImageUri", typeof(Uri));
        public static readonly PropertyData bDoProgressProperty = RegisterProperty("bDoProgress", typeof(bool));
        public static readonly PropertyData ShowGraphicProperty = RegisterProperty("ShowGraphic", typeof(Visibility));
        public static readonly PropertyData FolderTypeProperty = RegisterProperty("FolderType", typeof(FolderModel.FolderTypes));
    }
}

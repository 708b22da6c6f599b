/*
 * Lets the user pick the left and right folders of one sync pair and cycle the pair's sync
 * direction. The three commands receive the tapped FolderPairModel as their parameter and change
 * that object directly, not this view model's own FolderPairModel. The other properties are Catel
 * values that [ViewModelToModel] maps to members of the same name on the wrapped model. A folder
 * tap opens a FolderPickerViewModel dialog through IUIVisualizerService, then splits the chosen
 * path into that side's root and a remainder, sets a display name and root flag, and calls
 * UpdateFolder on that side's FolderModel. The folder handlers catch their errors and only trace
 * them.
 */
using System;
using System.IO;
using System.Windows;
using Catel.Data;
using Catel.IoC;
using Catel.MVVM;
using Catel.MVVM.Services;

using RalleVan.Models;
using RalleVan.Common;
using RalleVan.ViewModels;

using TraceTool;



namespace RalleVan.ViewModels
{
    /// <summary>
    /// FolderPairViewModel view model.
    /// </summary>
    public class FolderPairViewModel : ViewModelBase
    {

        /// <summary>
        /// Used when no model is given: FolderPairModel stays unset, but the commands still work
        /// because they act on whatever pair the binding passes in.
        /// </summary>
        public FolderPairViewModel()
            : base(true,false,false)
        {
            LeftFolderTapped = new Command<FolderPairModel>((fpm) => OnLeftFolderTappedExecute(fpm));
            RightFolderTapped = new Command<FolderPairModel>((fpm) => OnRightFolderTappedExecute(fpm));
            DirectionTapped = new Command<FolderPairModel>((fpm) => OnDirectionTappedExecute(fpm));
            SyncEnabled = true;
        }

        /// <summary>
        /// Sets SyncEnabled before the model is assigned, then stores the model in the [Model]
        /// property, which every [ViewModelToModel] property below reads from.
        /// </summary>
        public FolderPairViewModel(FolderPairModel folderPairModel)
            : base(true,false,false)
        {
            LeftFolderTapped = new Command<FolderPairModel>((fpm) => OnLeftFolderTappedExecute(fpm));
            RightFolderTapped = new Command<FolderPairModel>((fpm) => OnRightFolderTappedExecute(fpm));
            DirectionTapped = new Command<FolderPairModel>((fpm) => OnDirectionTappedExecute(fpm));
            SyncEnabled = true;
            FolderPairModel = folderPairModel;
        }

        #region Model to ViewModel interface to expose to XAML view

        /// <summary>
        /// Mapped to the model's Direction, which DirectionTapped changes on the tapped pair.
        /// </summary>
        [ViewModelToModel("FolderPairModel")]
        public FolderPairModel.Directions Direction
        {
            get { return GetValue<FolderPairModel.Directions>(DirectionProperty); }
            set { SetValue(DirectionProperty, value); }
        }

        /// <summary>
        /// Registered with a default of true, and both constructors also set it to true.
        /// </summary>
        [ViewModelToModel("FolderPairModel")]
        public bool SyncEnabled
        {
            get { return GetValue<bool>(SyncEnabledProperty); }
            set { SetValue(SyncEnabledProperty, value); }
        }

        #endregion

        #region Model

        /// <summary>
        /// Gets or sets the FolderPairModel property. This is a model property and will be automatically wrapped to a
        /// view model property and set in the constructor.
        /// </summary>
        [Model]
        public FolderPairModel FolderPairModel
        {
            // The setter is private, and only the second constructor assigns it.
            get { return GetValue<FolderPairModel>(FolderPairModelProperty); }
            private set { SetValue(FolderPairModelProperty, value); }
        }


        /// <summary>
        /// Left Folder
        /// </summary>
        [ViewModelToModel("FolderPairModel")]
        public FolderModel LeftFolder
        {
            // The side's displayed folder: after a pick, the left handler rewrites its FolderName,
            // bIsRoot, FolderRoot and FolderRemainder and then calls UpdateFolder.
            get { return GetValue<FolderModel>(LeftFolderProperty); }
            set { SetValue(LeftFolderProperty, value); }
        }

        /// <summary>
        /// Right Folder
        /// </summary>
        [ViewModelToModel("FolderPairModel")]
        public FolderModel RightFolder
        {
            get { return GetValue<FolderModel>(RightFolderProperty); }
            set { SetValue(RightFolderProperty, value); }
        }

        /// <summary>
        /// Left Root Folder
        /// </summary>
        [ViewModelToModel("FolderPairModel")]
        public FolderModel LeftFolderRoot
        {
            // FolderRoot here holds the side's root path. A pick inside the root keeps it; a pick
            // outside clears it to an empty string, or on the right side possibly to "//?/".
            get { return GetValue<FolderModel>(LeftFolderRootProperty); }
            set { SetValue(LeftFolderRootProperty, value); }
        }

        /// <summary>
        /// Right Root Folder
        /// </summary>
        [ViewModelToModel("FolderPairModel")]
        public FolderModel RightFolderRoot
        {
            get { return GetValue<FolderModel>(RightFolderRootProperty); }
            set { SetValue(RightFolderRootProperty, value); }
        }
        #endregion

        /// <summary>
        /// Gets the title of the view model.
        /// </summary>
        /// <value>The title.</value>
        public override string Title 
        { 
            // Fixed text that does not depend on the folder pair.
            get { return "View model title"; } 
        }

        public Command<FolderPairModel> LeftFolderTapped { get; private set; }
        private void OnLeftFolderTappedExecute(FolderPairModel fpm)
        {
            try
            {
                // A null pair is only traced as a warning, and nothing is changed.
                if (fpm != null)
                {
                    // The picker is built before the root null check, so it receives the root
                    // model even when that is null, but it is only shown when a root exists.
                    FolderPickerViewModel folderPicker = new FolderPickerViewModel(fpm.LeftFolderRoot);
                    if (fpm.LeftFolderRoot != null)
                    {
                        // The dialog starts at the left folder's own FolderRoot, not at the root
                        // model's path.
                        folderPicker.InitialPath = fpm.LeftFolder.FolderRoot;
                        var visualizerService = GetService<IUIVisualizerService>();
                        // SelectedPath is read after the modal dialog closes; when it is null, the
                        // pair is left unchanged.
                        visualizerService.ShowDialog(folderPicker);
                        //get results
                        if (folderPicker.SelectedPath != null)
                        {
                            // The root itself or a path below it after a separator, so a sibling
                            // such as "C:\Data2" does not count as inside a root of "C:\Data".
                            if (folderPicker.SelectedPath == fpm.LeftFolderRoot.FolderRoot || folderPicker.SelectedPath.StartsWith(fpm.LeftFolderRoot.FolderRoot.TrimEnd('\\', '/') + Path.DirectorySeparatorChar))
                            {
                                // Picking the root itself shows the name in square brackets, for
                                // example "[Data]", and marks the folder as the root again.
                                if (folderPicker.SelectedPath == fpm.LeftFolderRoot.FolderRoot)
                                {
                                    fpm.LeftFolder.FolderName = "[" + PathHelper.GetFolderName(folderPicker.SelectedPath) + "]";
                                    fpm.LeftFolder.bIsRoot = true;
                                }
                                else
                                {
                                    fpm.LeftFolder.FolderName = PathHelper.GetFolderName(folderPicker.SelectedPath);
                                    fpm.LeftFolder.bIsRoot = false;
                                }

                            }
                            else
                            {
                                // A folder outside the root clears the root on both the root model
                                // and the left folder, so the remainder computed below becomes the
                                // whole selected path.
                                fpm.LeftFolderRoot.FolderRoot = "";
                                fpm.LeftFolder.FolderRoot = "";
                                fpm.LeftFolder.FolderName = PathHelper.GetFolderName(folderPicker.SelectedPath);
                                fpm.LeftFolder.bIsRoot = false;
                            }

                            // Example: root "C:\Data" with pick "C:\Data\Photos" gives remainder
                            // "\Photos". Picking "C:\Data" itself gives an empty remainder. After
                            // the root was cleared, picking "D:\Music" gives "D:\Music".
                            fpm.LeftFolder.FolderRemainder = folderPicker.SelectedPath.Substring(fpm.LeftFolderRoot.FolderRoot.Length);

                            // Runs after the name, root flag and remainder are all set, so it sees
                            // them together.
                            fpm.LeftFolder.UpdateFolder();
                        }
                    }else
                    {
                        TTrace.Warning.Send("Left Root Folder not set in OnLeftFolderTappedExecute");
                    }

                }
                else
                {
                    TTrace.Warning.Send("Null FolderPairModel not set in OnLeftFolderTappedExecute");
                }
            }
            catch (Exception ex)
            {
                // Only the message is traced, and fields set before the failure keep their new
                // values.
                TTrace.Error.Send("Error processing Left Folder in OnLeftFolderTappedExecute", ex.Message);
            }
        }
        /// <summary>
        /// Command to allow tapping the Right Folder Pair
        /// </summary>
        public Command<FolderPairModel> RightFolderTapped { get; private set; }
        private void OnRightFolderTappedExecute(FolderPairModel fpm)
        {
            try
            {
                if (fpm != null)
                {
                    FolderPickerViewModel folderPicker = new FolderPickerViewModel(fpm.RightFolderRoot);
                    
                    if (fpm.RightFolderRoot != null)
                    {
                        folderPicker.InitialPath = fpm.RightFolder.FolderRoot;
                        var visualizerService = GetService<IUIVisualizerService>();
                        visualizerService.ShowDialog(folderPicker);
                        //get results
                        if (folderPicker.SelectedPath != null)
                        {
                            // The converted forward-slash path is used for the name inside the
                            // root and for the remainder, while the root tests below compare the
                            // unconverted SelectedPath against a root ending in "/".
                            string sSelectedPath = folderPicker.SelectedPath.Replace(@"\",@"/");
                            // Unlike the left side, an empty root never counts as containing the
                            // pick. Example: with root "/store", "/store/music" is inside but
                            // "/store2" is not.
                            if(fpm.RightFolderRoot.FolderRoot != "" && (folderPicker.SelectedPath == fpm.RightFolderRoot.FolderRoot || folderPicker.SelectedPath.StartsWith(fpm.RightFolderRoot.FolderRoot.TrimEnd('/') + "/")))
                            {
                                if (folderPicker.SelectedPath == fpm.RightFolderRoot.FolderRoot)
                                    {
                                    fpm.RightFolder.FolderName = "[" + PathHelper.GetFolderName(sSelectedPath) + "]";
                                    fpm.RightFolder.bIsRoot = true;
                                }
                                else
                                {
                                    fpm.RightFolder.FolderName = PathHelper.GetFolderName(sSelectedPath);
                                    fpm.RightFolder.bIsRoot = false;
                                }

                            }
                            else
                            {
                                // InitialPath is the right folder's previous FolderRoot, because
                                // it was set before this branch overwrites it. If that path began
                                // with "//?/", that prefix is kept as the new root; otherwise the
                                // root is cleared, as on the left side.
                                if(folderPicker.InitialPath.StartsWith(@"//?/"))
                                {
                                    fpm.RightFolderRoot.FolderRoot = @"//?/";
                                    fpm.RightFolder.FolderRoot = @"//?/";
                                }
                                else
                                {
                                    fpm.RightFolderRoot.FolderRoot = "";
                                    fpm.RightFolder.FolderRoot = "";
                                }
                                // This name comes from the unconverted SelectedPath, while the
                                // inside-root branch uses the converted one.
                                fpm.RightFolder.FolderName = PathHelper.GetFolderName(folderPicker.SelectedPath);
                                fpm.RightFolder.bIsRoot = false;
                            }


                            // Example: root "//?/" with converted pick "//?/store/music" gives
                            // remainder "store/music".
                            fpm.RightFolder.FolderRemainder = sSelectedPath.Substring(fpm.RightFolderRoot.FolderRoot.Length);

                            fpm.RightFolder.UpdateFolder();
                        }
                    }
                    else
                    {
                        TTrace.Warning.Send("Right Root Folder not set in OnRightFolderTappedExecute");
                    }
                }
                else
                {
                    TTrace.Warning.Send("Null FolderPairModel not set in OnRightFolderTappedExecute");
                }
            }
            catch (Exception ex)
            {
                // As on the left side, only the message is traced, and fields already set keep
                // their new values.
                TTrace.Error.Send("Error processing Right Folder in OnRightFolderTappedExecute", ex.Message);
            }
        }

        /// <summary>
        /// Command to allow tapping the Direction Button
        /// </summary>
        public Command<FolderPairModel> DirectionTapped { get; private set; }
        private void OnDirectionTappedExecute(FolderPairModel fm)
        {

            // Each tap moves one step: Bidirectional to Left, Left to Right, Right back to
            // Bidirectional. Any other value is left as it is.
            switch (fm.Direction)
            {
                case FolderPairModel.Directions.Bidirectional:
                    fm.Direction = FolderPairModel.Directions.Left;
                    break;
                case FolderPairModel.Directions.Left:
                    fm.Direction = FolderPairModel.Directions.Right;
                    break;
                case FolderPairModel.Directions.Right:
                    fm.Direction = FolderPairModel.Directions.Bidirectional;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Register the FolderPairModel property so it is known in the class.
        /// </summary>
        public static readonly PropertyData FolderPairModelProperty = RegisterProperty("FolderPairModel", typeof(FolderPairModel));
        /// <summary>
        /// Each registered name must match its property's name, and the model member of that name,
        /// for GetValue, SetValue and the [ViewModelToModel] mapping to line up.
        /// </summary>
        public static readonly PropertyData LeftFolderProperty = RegisterProperty("LeftFolder", typeof(FolderModel));
        public static readonly PropertyData RightFolderProperty = RegisterProperty("RightFolder", typeof(FolderModel));
        public static readonly PropertyData DirectionProperty = RegisterProperty("Direction", typeof(FolderPairModel.Directions));
        /// <summary>
        /// Because of this default, SyncEnabled reads true before any model is assigned.
        /// </summary>
        public static readonly PropertyData SyncEnabledProperty = RegisterProperty("SyncEnabled", typeof(bool), defaultValue: true);
        public static readonly PropertyData LeftFolderRootProperty = RegisterProperty("LeftFolderRoot", typeof(FolderModel));
        public static readonly PropertyData RightFolderRootProperty = RegisterProperty("RightFolderRoot", typeof(FolderModel));

    }
}

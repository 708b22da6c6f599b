/*
 * Keeps the list of folder pairs that sync a local folder with a folder on a second device, and
 * keeps that list in step with the sync job for the two devices. Init reads the fileset entries of
 * the sync job named by joining Device1's and Device2's names, and turns each entry into a
 * FolderPairModel with left and right folder models plus bracketed root models. The AddXPair
 * commands build a default pair for one folder type from the local special folders and Device2's
 * folders. A removal arrives as a "RemovePair" message: it deletes the matching fileset entries,
 * writes the job and drops the pair from FolderPairs. A boolean "FolderExist" message is sent true
 * when pairs are loaded or added, and false when the last pair is removed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Catel.Data;
using Catel.MVVM;
using Catel.Messaging;
using System.Collections.ObjectModel;
using RalleVan.Models;
using RalleVan.Common;
using Catel.IoC;
using ElretraUltrasyncLib;
using Hardcodet.Wpf.TaskbarNotification;
using System.Windows;
using System.Reflection;

namespace RalleVan.ViewModels
{
    /// <summary>
    /// Catel view model whose FolderPairs, Device1 and Device2 properties are mapped through
    /// ViewModelToModel onto the same-named properties of the FolderPairsModel model.
    /// </summary>
    public class FolderPairsViewModel : ViewModelBase
    {		
    	public FolderPairsViewModel()
            : base(true, false, false)
		{
            UpdateLeftFolder = new Command<FolderModel>(OnUpdateLeftFolderExecute);
            UpdateRightFolder = new Command<FolderModel>(OnUpdateRightFolderExecute);
            AddFolderPair = new Command<FolderPairModel>(OnAddFolderPairExecute);

            AddPicturesPair = new Command(OnAddPicturesPairExecute);
            AddVideoPair = new Command(OnAddVideoPairExecute);
            AddMusicPair = new Command(OnAddMusicPairExecute);
            AddDocumentsPair = new Command(OnAddDocumentsPairExecute);
            AddOtherPair = new Command(OnAddOtherPairExecute);

            // Both devices start as empty non-null models, so the name joining and Device2 lookups
            // in Init, CreateDefaultFolderPair and OnRemovePair have objects to read from before
            // other values are assigned.
            Device1 = new MyDeviceModel();
            Device2 = new MyDeviceModel();

            // Starts empty; AddFolderPair, Init and CreateDefaultFolderPair all append to this
            // collection.
            FolderPairs = new ObservableCollection<FolderPairModel>();
            IMessageMediator msgmedia = this.ServiceLocator.ResolveType<IMessageMediator>();
            // Unregistering first leaves this instance with at most one RemovePair subscription
            // before the handler is registered; the rest of the UI asks for a pair's removal by
            // sending the pair under this tag.
            msgmedia.Unregister<FolderPairModel>(this, OnRemovePair, "RemovePair");
            msgmedia.Register<FolderPairModel>(this, OnRemovePair, "RemovePair");            
		}
        
        #region Models

        /// <summary>
        /// This value can't be data-bound directly, but can be viewmodel-to-model bound.
        /// </summary>
        [Model]
        public FolderPairsModel FolderPairsModel
        {
            get { return GetValue<FolderPairsModel>(FolderPairsModelProperty); }
            private set { SetValue(FolderPairsModelProperty, value); }
        }
        public static readonly PropertyData FolderPairsModelProperty = RegisterProperty("FolderPairsModel", typeof(FolderPairsModel));

        [ViewModelToModel("FolderPairsModel")]
        public ObservableCollection<FolderPairModel> FolderPairs
        {
            get { return GetValue<ObservableCollection<FolderPairModel>>(FolderPairsProperty); }
            set { SetValue(FolderPairsProperty, value);}
        }
        public static readonly PropertyData FolderPairsProperty = RegisterProperty("FolderPairs", typeof(ObservableCollection<FolderPairModel>));

        [ViewModelToModel("FolderPairsModel")]
        public MyDeviceModel Device1
        {
            get { return GetValue<MyDeviceModel>(Device1Property); }
            set { SetValue(Device1Property, value); }
        }
        public static readonly PropertyData Device1Property = RegisterProperty("Device1", typeof(MyDeviceModel));

        [ViewModelToModel("FolderPairsModel")]
        public MyDeviceModel Device2
        {
            get { return GetValue<MyDeviceModel>(Device2Property); }
            set { SetValue(Device2Property, value); }
        }
        public static readonly PropertyData Device2Property = RegisterProperty("Device2", typeof(MyDeviceModel));

        #endregion
 
        #region Updates
		
        /// <summary>
        /// Gets the UpdateLeftFolder command.
        /// </summary>
        public Command<FolderModel> UpdateLeftFolder { get; private set; }

        /// <summary>
        /// Method to invoke when the UpdateLeftFolder command is executed.
        /// </summary>
        private void OnUpdateLeftFolderExecute(FolderModel leftFolder)
        {
        }

        /// <summary>
        /// Gets the UpdateRightFolder command.
        /// </summary>
        public Command<FolderModel> UpdateRightFolder { get; private set; }

        /// <summary>
        /// Method to invoke when the UpdateRightFolder command is executed.
        /// </summary>
        private void OnUpdateRightFolderExecute(FolderModel rightFolder)
        {
        }

        #endregion

        #region AddPair
		

        /// <summary>
        /// Gets the AddFolderPair command.
        /// </summary>
        public Command<FolderPairModel> AddFolderPair { get; private set; }

        /// <summary>
        /// Method to invoke when the AddFolderPair command is executed.
        /// </summary>
        private void OnAddFolderPairExecute(FolderPairModel folderPair)
        {
            // Appends the pair exactly as given; this path neither touches the sync job nor sends
            // FolderExist.
            FolderPairs.Add(folderPair);
        }

        #endregion
        #region AddDefaultPairs

        /// <summary>
        /// Gets the AddPicturesPair command.
        /// </summary>
        public Command AddPicturesPair { get; private set; }

        /// <summary>
        /// Method to invoke when the AddPicturesPair command is executed.
        /// </summary>
        private void OnAddPicturesPairExecute()
        {
            // Each of the five default-pair commands only passes its folder type to
            // CreateDefaultFolderPair, which builds the pair, adds it and announces it.
            CreateDefaultFolderPair(FolderModel.FolderTypes.Pictures);
        }

        /// <summary>
        /// Gets the AddVideoPair command.
        /// </summary>
        public Command AddVideoPair { get; private set; }

        /// <summary>
        /// Method to invoke when the AddVideoPair command is executed.
        /// </summary>
        private void OnAddVideoPairExecute()
        {
            CreateDefaultFolderPair(FolderModel.FolderTypes.Video);
        }

        /// <summary>
        /// Gets the AddMusicPair command.
        /// </summary>
        public Command AddMusicPair { get; private set; }

        /// <summary>
        /// Method to invoke when the AddMusicPair command is executed.
        /// </summary>
        private void OnAddMusicPairExecute()
        {
            CreateDefaultFolderPair(FolderModel.FolderTypes.Music);
        }

        /// <summary>
        /// Gets the AddDocumentsPair command.
        /// </summary>
        public Command AddDocumentsPair { get; private set; }

        /// <summary>
        /// Method to invoke when the AddDocumentsPair command is executed.
        /// </summary>
        private void OnAddDocumentsPairExecute()
        {
            CreateDefaultFolderPair(FolderModel.FolderTypes.Documents);
        }

        /// <summary>
        /// Gets the AddOtherPair command.
        /// </summary>
        public Command AddOtherPair { get; private set; }

        /// <summary>
        /// Method to invoke when the AddOtherPair command is executed.
        /// </summary>
        private void OnAddOtherPairExecute()
        {
            // Other goes through the default branch of CreateDefaultFolderPair, so its local side
            // gets an empty path.
            CreateDefaultFolderPair(FolderModel.FolderTypes.Other);
        }

        #endregion AddDefaultPairs

        public void ClearPairs()
        {
            // An empty collection is left alone.
            if (FolderPairs.Count > 0)
            {
                // Removes items from the last index to the first, for example indexes 2, 1, 0 for
                // three items, so each item leaves in its own removal; the following Clear then
                // finds an empty collection.
                for (int i = FolderPairs.Count; i > 0; i--)
                    FolderPairs.RemoveAt(i - 1);
                FolderPairs.Clear();
            }
        }

        /// <summary>
        /// Maps a folder-type name (Init passes the display names stored in the sync job) to the
        /// root folder for that type: a local special-folder path when isLocal is true, otherwise
        /// the matching Device2 folder root.
        /// </summary>
        private string GetRootFolder(string ft, bool isLocal)
        {
            // Fallback that is returned when the name does not parse: the local Pictures folder,
            // or Device2's Other root on the remote side.
            string rootFolder = isLocal == true ? Environment.GetFolderPath(Environment.SpecialFolder.MyPictures) : Device2.OtherFolder.FolderRoot;

            try
            {
                // Enum.Parse is case-sensitive and throws on an unknown name, which lands in the
                // catch; it also accepts numeric strings, which is why IsDefined is checked next.
                FolderModel.FolderTypes ftp = (FolderModel.FolderTypes)Enum.Parse(typeof(FolderModel.FolderTypes), ft);

                if (Enum.IsDefined(typeof(FolderModel.FolderTypes), ftp))
                {
                    switch (ftp)
                    {
                        case FolderModel.FolderTypes.Pictures:
                            // SpecialFolderOption.Create makes the local folder exist if it is
                            // missing. For example, "Music" with isLocal true gives the user's
                            // Music path, and with false gives Device2.MusicFolder.FolderRoot.
                            rootFolder = isLocal == true ? Environment.GetFolderPath(Environment.SpecialFolder.MyPictures, Environment.SpecialFolderOption.Create) : Device2.PicturesFolder.FolderRoot;
                            break;
                        case FolderModel.FolderTypes.Music:
                            rootFolder = isLocal == true ? Environment.GetFolderPath(Environment.SpecialFolder.MyMusic, Environment.SpecialFolderOption.Create) : Device2.MusicFolder.FolderRoot;
                            break;
                        case FolderModel.FolderTypes.Video:
                            rootFolder = isLocal == true ? Environment.GetFolderPath(Environment.SpecialFolder.MyVideos, Environment.SpecialFolderOption.Create) : Device2.VideoFolder.FolderRoot;
                            break;
                        case FolderModel.FolderTypes.Documents:
                            rootFolder = isLocal == true ? Environment.GetFolderPath(Environment.SpecialFolder.Personal, Environment.SpecialFolderOption.Create) : Device2.DocumentsFolder.FolderRoot;
                            break;
                        default:
                            // Other and any other defined type have no local root, so the local
                            // side gets an empty string.
                            rootFolder = isLocal == true ? "" : Device2.OtherFolder.FolderRoot;
                            break;                        
                    }
                }                
            }
            catch (Exception ex)
            {
                // The failure is only logged, and the fallback chosen above is returned.
                TraceTool.TTrace.Error.Send( String.Format("Unexpected exception in GetRootFolder: {0}, {1}", ft, ex.Message));
            }
            return rootFolder;
        }

        /// <summary>
        /// Loads the device pair's sync job into FolderPairs, one pair for each fileset entry. It
        /// appends without clearing, so calling it twice duplicates pairs unless ClearPairs runs
        /// first.
        /// </summary>
        public void Init()
        {
            // The device names are joined with no separator; for example, "Dev1" and "Dev2" give
            // the job name "Dev1Dev2". OnRemovePair rebuilds the same name.
            string theSyncJobName = Device1.DeviceName + Device2.DeviceName;
            try
            {
                SyncJobObject SJO = App.Singleton.Ultrasynclib.GetSyncJob(theSyncJobName);                                
                // Declared outside the loop, so an entry whose direction, after the disabled bit
                // is removed, is not 0, 1 or 2 keeps the Direction set by the previous entry, or
                // Bidirectional for the first entry.
                FolderPairModel.Directions Direction = FolderPairModel.Directions.Bidirectional;
               
                if (SJO != null)
                {
                    // Starting icon for the folder models; the two Determine calls below replace
                    // it.
                    Uri fsuri = new Uri("pack://application:,,,/Assets/Other.png");                    
                    uint x = SJO.fileSetLength;
                    // FolderExist is announced once, before any pair is built, whenever the job
                    // has at least one entry.
                    if (x > 0)
                    {
                        IServiceLocator serviceLocator = ServiceLocator.Default;
                        IMessageMediator _msgmedia = serviceLocator.ResolveType<IMessageMediator>();                                                
                        _msgmedia.SendMessage<bool>(true, "FolderExist");
                    }

                    for (uint i = 0; i < x; i++)
                    {
                        string FolderLeft;
                        string FolderRight;
                        bool syncEnabled = true;
                        
                        SyncDirection direction;
                        SJO.GetFilesetEntry(i, out FolderLeft, out FolderRight, out direction);
                        string LeftDisplayFolderName;
                        string RightDisplayFolderName;
                        // The display names are looked up by the entry's left path and hold
                        // folder-type names, which GetRootFolder then turns into root paths.
                        SJO.GetFilesetEntryDisplayNames(FolderLeft, out LeftDisplayFolderName, out RightDisplayFolderName);
                        
                        int dir = (int)direction;

                        // Bit 4 of the stored direction marks a disabled entry and is removed
                        // before the direction is decoded. For example, 6 gives syncEnabled false
                        // and dir 2, which is Left.
                        if ((dir & 4) == 4)
                        {
                            syncEnabled = false;
                            dir -= 4;
                        }

                        LeftDisplayFolderName = GetRootFolder(LeftDisplayFolderName, true);
                        RightDisplayFolderName = GetRootFolder(RightDisplayFolderName, false);
                        // When the entry's own path does not start with the type's root, the root
                        // is blanked, and the folder models below are built with an empty root.
                        if (!PathHelper.GetProperPath(FolderLeft, true, true).StartsWith(LeftDisplayFolderName))
                            LeftDisplayFolderName = "";

                        if (!PathHelper.GetProperPath(FolderRight, false, true).StartsWith(RightDisplayFolderName))
                            RightDisplayFolderName = "";
                        
                        switch (dir)
                        {
                            case 0:
                                Direction = FolderPairModel.Directions.Bidirectional;
                                break;
                            case 1:
                                Direction = FolderPairModel.Directions.Right;
                                break;
                            case 2:
                                Direction = FolderPairModel.Directions.Left;
                                break;
                        }
                        // The fourth argument is 0 for the local side and Device2.ConnectionID for
                        // the remote side; the remainder holds the part of the entry path that
                        // goes beyond the root.
                        FolderModel LeftFolderModel = new FolderModel(PathHelper.GetProperPath(LeftDisplayFolderName, true, true), PathHelper.GetFolderName(FolderLeft), fsuri, 0);
                        LeftFolderModel.FolderRemainder = PathHelper.GetRemainder(LeftDisplayFolderName, FolderLeft, true);

                        FolderModel RightFolderModel = new FolderModel(PathHelper.GetProperPath(RightDisplayFolderName, false, true), PathHelper.GetFolderName(FolderRight), fsuri, Device2.ConnectionID);
                        RightFolderModel.FolderRemainder = PathHelper.GetRemainder(RightDisplayFolderName, FolderRight, false);

                        FolderPairModel folderpair = new FolderPairModel();
                        folderpair.Direction = Direction;
                        folderpair.SyncEnabled = syncEnabled;

                        LeftFolderModel.IsLocal = true;
                        LeftFolderModel.FolderRoot = PathHelper.GetProperPath(LeftDisplayFolderName, true, true);
                        LeftFolderModel.FolderType = DetermineType(LeftFolderModel.FolderRoot, out fsuri);
                        LeftFolderModel.ImageUri = fsuri;

                        string LeftFolderName = PathHelper.GetFolderName(LeftDisplayFolderName);
                        // A root whose name is "/" is labelled with localized text "14", the same
                        // label CreateDefaultFolderPair uses for Other.
                        if(LeftFolderName == "/")
                        {
                            LeftFolderName = Localization.LanguageDictionary.Current.Translate<string>("14", "Text");
                        }
                        // Root models show their name in brackets, for example "[Music]", and are
                        // flagged with bIsRoot.
                        folderpair.LeftFolderRoot = new FolderModel(PathHelper.GetProperPath(LeftDisplayFolderName, true, true), "[" + LeftFolderName + "]", fsuri, 0);                        
                        folderpair.LeftFolderRoot.bIsRoot = true;

                        RightFolderModel.IsLocal = false;
                        RightFolderModel.FolderRoot = PathHelper.GetProperPath(RightDisplayFolderName, false, true);
                        RightFolderModel.FolderType = RemoteDetermineType(RightFolderModel.FolderRoot, out fsuri);
                        RightFolderModel.ImageUri = fsuri;

                        string RightFolderName = PathHelper.GetFolderName(RightDisplayFolderName);
                        if (RightFolderName == "/")
                        {
                            RightFolderName = Localization.LanguageDictionary.Current.Translate<string>("14", "Text");
                        }
                        folderpair.RightFolderRoot = new FolderModel(PathHelper.GetProperPath(RightDisplayFolderName, false, true), "[" + RightFolderName + "]", fsuri, Device2.ConnectionID);                        
                        folderpair.RightFolderRoot.bIsRoot = true;

                        folderpair.RightFolder = RightFolderModel;
                        folderpair.LeftFolder = LeftFolderModel;

                        // The pair is added before UpdateFolder runs. If UpdateFolder throws, the
                        // pair stays in FolderPairs, and the outer catch ends the loop, so the
                        // remaining entries are not loaded.
                        FolderPairs.Add(folderpair);

                        if (folderpair.LeftFolder != null)
                        {
                            folderpair.LeftFolder.UpdateFolder();
                        }

                        if (folderpair.RightFolder != null)
                        {
                            folderpair.RightFolder.UpdateFolder();
                        }
                    }
                }
                
            }
            catch (Exception ex)
            {
                // Pairs built before the failure remain in FolderPairs; the error is only traced.
                TraceTool.TTrace.Error.Send(String.Format("Unexpected exception reading sync job in FolderPairsViewModel Init: {0}, {1}", theSyncJobName, ex.Message));
            }
        }

        /// <summary>
        /// Builds and adds a pair for one folder type. The left side is the local special folder;
        /// the right side is the matching folder of Device2. The pair starts bidirectional, and
        /// FolderExist is sent true. Nothing is written to the sync job here.
        /// </summary>
        public void CreateDefaultFolderPair(FolderModel.FolderTypes ft)
        {
            FolderPairModel FolderPair = new FolderPairModel();                
            string LeftStr;
            string LeftRootName = "[";
                        
            Uri fsuri;

            switch (ft)
            {
                case FolderModel.FolderTypes.Pictures:
                    // The local paths here are read without SpecialFolderOption.Create, unlike in
                    // GetRootFolder.
                    LeftStr = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures);
                    LeftRootName += Localization.LanguageDictionary.Current.Translate<string>("10", "Text");
                    fsuri = new Uri("pack://application:,,,/Assets/Pictures.png");
                    break;
                case FolderModel.FolderTypes.Video:
                    LeftStr = Environment.GetFolderPath(Environment.SpecialFolder.MyVideos);
                    LeftRootName += Localization.LanguageDictionary.Current.Translate<string>("12", "Text");
                    fsuri = new Uri("pack://application:,,,/Assets/Videos.png");
                    break;
                case FolderModel.FolderTypes.Music:
                    LeftStr = Environment.GetFolderPath(Environment.SpecialFolder.MyMusic);
                    LeftRootName += Localization.LanguageDictionary.Current.Translate<string>("11", "Text");
                    fsuri = new Uri("pack://application:,,,/Assets/Music.png");
                    break;
                case FolderModel.FolderTypes.Documents:
                    LeftStr = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                    LeftRootName += Localization.LanguageDictionary.Current.Translate<string>("13", "Text");
                    fsuri = new Uri("pack://application:,,,/Assets/Documents.png");
                    break;
                default:
                    LeftStr = "";
                    LeftRootName += Localization.LanguageDictionary.Current.Translate<string>("14", "Text");
                    fsuri = new Uri("pack://application:,,,/Assets/Other.png");
                    // Any type outside the four handled above is changed to Other, so the Device2
                    // lookups below search for Other.
                    ft = FolderModel.FolderTypes.Other;
                    break;
            }
            LeftRootName += "]";
            FolderModel LeftFolderModel;
            LeftFolderModel = new FolderModel(LeftStr, LeftRootName, fsuri, 0);                        
            LeftFolderModel.IsLocal = true;
            LeftFolderModel.bIsRoot = true;
            // LeftFolderRoot is the Clone result cast to FolderModel. If that cast yields null,
            // the type is not set and only an error is traced.
            FolderPair.LeftFolderRoot = LeftFolderModel.Clone() as FolderModel;
            if (FolderPair.LeftFolderRoot != null)
            {
                FolderPair.LeftFolderRoot.FolderType = ft;
            }
            else
            {
                TraceTool.TTrace.Error.Send("Error getting folder root");
            }

            // The first of Device2's TopFolders with the wanted type becomes the right side. That
            // object is changed in place: IsLocal, ImageUri and bIsRoot are set on the device's
            // own instance.
            foreach (FolderModel TopFolder in Device2.TopFolders)
            {
                if (TopFolder.FolderType == ft)
                {
                    TopFolder.IsLocal = false;
                    TopFolder.ImageUri = fsuri;
                    TopFolder.bIsRoot = true;
                    FolderPair.RightFolder = TopFolder;
                    FolderPair.RightFolderRoot = TopFolder.Clone() as FolderModel;

                    break;
                }
            }

            {
                // Device2's own folder for the type replaces any TopFolders match whenever it is
                // non-null. If both are missing, RightFolder and RightFolderRoot keep whatever
                // FolderPairModel starts with.
                FolderModel RightFolderModel = null;
                switch (ft)
                {
                    case FolderModel.FolderTypes.Pictures:
                        RightFolderModel = Device2.PicturesFolder;
                        break;
                    case FolderModel.FolderTypes.Video:
                        RightFolderModel = Device2.VideoFolder;
                        break;
                    case FolderModel.FolderTypes.Music:
                        RightFolderModel = Device2.MusicFolder;
                        break;
                    case FolderModel.FolderTypes.Documents:
                        RightFolderModel = Device2.DocumentsFolder;
                        break;
                    case FolderModel.FolderTypes.Other:
                        RightFolderModel = Device2.OtherFolder;
                        break;
                }
                if (RightFolderModel != null)
                {
                    RightFolderModel.IsLocal = false;
                    RightFolderModel.ImageUri = fsuri;
                    RightFolderModel.bIsRoot = true;
                    // RightFolder is the device's instance itself, so the flags set just above are
                    // visible through Device2 as well.
                    FolderPair.RightFolder = RightFolderModel;
                    FolderPair.RightFolderRoot = RightFolderModel.Clone() as FolderModel;
                }

                FolderPair.Direction = FolderPairModel.Directions.Bidirectional;
                // LeftFolder is the original model; LeftFolderRoot holds the cloned one made
                // earlier.
                FolderPair.LeftFolder = LeftFolderModel;

                FolderPairs.Add(FolderPair);
                if (FolderPair.LeftFolder != null)
                {
                    FolderPair.LeftFolder.UpdateFolder();
                }

                if (FolderPair.RightFolder != null)
                {
                    FolderPair.RightFolder.UpdateFolder();
                }

                IServiceLocator serviceLocator = ServiceLocator.Default;

                IMessageMediator _msgmedia = serviceLocator.ResolveType<IMessageMediator>();
                // Sent on every call, even when pairs already exist.
                _msgmedia.SendMessage<bool>(true, "FolderExist");
            }
        }

        /// <summary>
        /// Classifies a local path by the first special folder whose path it contains, checked in
        /// the order Pictures, Videos, Music, Documents, and returns the matching icon. Contains is
        /// used rather than a prefix test, so the folder path may appear anywhere in the string.
        /// Other is returned when nothing matches; Regular is returned only when an exception is
        /// caught, for example on a null path.
        /// </summary>
        public FolderModel.FolderTypes DetermineType(string path, out Uri uri)
        {
            FolderModel.FolderTypes ft = FolderModel.FolderTypes.Regular;
            try
            {
                if (path.Contains(Environment.GetFolderPath(Environment.SpecialFolder.MyPictures)))
                {
                    ft = FolderModel.FolderTypes.Pictures;
                    uri = new Uri("pack://application:,,,/Assets/Pictures.png");
                }
                else if (path.Contains(Environment.GetFolderPath(Environment.SpecialFolder.MyVideos)))
                {
                    ft = FolderModel.FolderTypes.Video;
                    uri = new Uri("pack://application:,,,/Assets/Videos.png");
                }
                else if (path.Contains(Environment.GetFolderPath(Environment.SpecialFolder.MyMusic)))
                {
                    ft = FolderModel.FolderTypes.Music;
                    uri = new Uri("pack://application:,,,/Assets/Music.png");
                }
                else if (path.Contains(Environment.GetFolderPath(Environment.SpecialFolder.Personal)))
                {
                    ft = FolderModel.FolderTypes.Documents;
                    uri = new Uri("pack://application:,,,/Assets/Documents.png");
                }
                else
                {
                    ft = FolderModel.FolderTypes.Other;
                    uri = new Uri("pack://application:,,,/Assets/Other.png");
                }
            }
            catch
            {
                // The icon still has to be assigned here, because an out parameter must be set on
                // every path.
                uri = new Uri("pack://application:,,,/Assets/Other.png");
            }
            return ft;
        }

        /// <summary>
        /// Remote counterpart of DetermineType, matched against the remote roots held by
        /// App.Singleton, in the same order. A null path or a null root makes Contains throw, which
        /// gives Regular with the Other icon.
        /// </summary>
        public FolderModel.FolderTypes RemoteDetermineType(string path, out Uri uri)
        {
            FolderModel.FolderTypes ft = FolderModel.FolderTypes.Regular;
            try
            {
                if (path.Contains(App.Singleton.RemotePicturesRoot))
                {
                    ft = FolderModel.FolderTypes.Pictures;
                    uri = new Uri("pack://application:,,,/Assets/Pictures.png");
                }
                else if (path.Contains(App.Singleton.RemoteVideoRoot))
                {
                    ft = FolderModel.FolderTypes.Video;
                    uri = new Uri("pack://application:,,,/Assets/Videos.png");
                }
                else if (path.Contains(App.Singleton.RemoteMusicRoot))
                {
                    ft = FolderModel.FolderTypes.Music;
                    uri = new Uri("pack://application:,,,/Assets/Music.png");
                }
                else if (path.Contains(App.Singleton.RemoteDocumentsRoot))
                {
                    ft = FolderModel.FolderTypes.Documents;
                    uri = new Uri("pack://application:,,,/Assets/Documents.png");
                }
                else
                {
                    ft = FolderModel.FolderTypes.Other;
                    uri = new Uri("pack://application:,,,/Assets/Other.png");
                }
            }
            catch
            {
                uri = new Uri("pack://application:,,,/Assets/Other.png");
            }
            return ft;
        }

        /// <summary>
        /// Handles the "RemovePair" message. It deletes every fileset entry whose left and right
        /// paths both equal the pair's normalized paths, writes the job once, then removes the pair
        /// from FolderPairs.
        /// </summary>
        private void OnRemovePair(FolderPairModel fpm)
        {
            string theSyncJobName = Device1.DeviceName + Device2.DeviceName;
            try
            {
                SyncJobObject SJO = App.Singleton.Ultrasynclib.GetSyncJob(theSyncJobName);
                // Both paths take the form UpdateFromFolderPairs stores: GetProperPath with a
                // trailing '/'.
                string LeftStr = fpm.LeftFolder.FolderRoot + fpm.LeftFolder.FolderRemainder;
                LeftStr = PathHelper.GetProperPath(LeftStr, false, false).TrimEnd('/') + "/";
                string RightStr = fpm.RightFolder.FolderRoot + fpm.RightFolder.FolderRemainder;
                RightStr = PathHelper.GetProperPath(RightStr, false, false).TrimEnd('/') + "/";
                if (SJO != null)
                {                    
                    // Walks from the end, so removing an entry does not skip the one after it.
                    for (uint i = SJO.fileSetLength; i > 0; --i)
                    {
                        string l;
                        string r;
                        SyncDirection direction;
                        SJO.GetFilesetEntry(i - 1, out l, out r, out direction);
                        // Both sides have to match exactly, using ordinal string equality, so an
                        // entry stored in another form is not removed.
                        if (l == LeftStr && r == RightStr)
                        {
                            // The entry is removed by its left path alone.
                            SJO.RemoveFilesetEntry(l);
                        }
                    }
                    try
                    {
                        // Written once after all removals; a failed write is only traced.
                        SJO.WriteSyncJob();
                    }
                    catch
                    {
                        TraceTool.TTrace.Error.Send(String.Format("Could not write sync job {0}", theSyncJobName));
                    }
                }
            }
            catch
            {
                TraceTool.TTrace.Error.Send(String.Format("Error removing folder pair from {0}", theSyncJobName));
            }

            // The pair leaves FolderPairs even when the job lookup, the path building or the write
            // failed, for example when fpm.LeftFolder is null.
            FolderPairs.Remove(fpm);
            // Only removing the last pair sends FolderExist false.
            if (FolderPairs.Count == 0)
            {
                IServiceLocator serviceLocator = ServiceLocator.Default;

                IMessageMediator _msgmedia = serviceLocator.ResolveType<IMessageMediator>();
                _msgmedia.SendMessage<bool>(false, "FolderExist");
            }
        }
    }
}

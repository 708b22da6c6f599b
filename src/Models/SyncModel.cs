/*
 * Holds the working state of one synchronization between two devices: the folder pairs to sync,
 * the two MyDeviceModel endpoints, the file lists on each side, an overall progress value, a
 * connection identifier, running counters for sent, received, renamed and deleted files, conflicts
 * and errors, and a ClearResolutions flag. Every value lives in Catel's property bag through a
 * registered PropertyData entry, so each setter raises a change notification. The counters carry
 * the same names as those in SyncCompleteModel, but this model has no byte total or transfer time.
 */
using Catel.Data;
using System;
using System.Collections.ObjectModel;
using System.Runtime.Serialization;

namespace RalleVan.Models
{
    [Serializable]
    public class SyncModel : ModelBase
    {
        public SyncModel()
        {
            
        }
        /// <summary>
        /// Deserialization constructor that passes the stored state to ModelBase so the
        /// collections, devices and counters are restored.
        /// </summary>
        protected SyncModel(SerializationInfo info, StreamingContext context) : base(info, context) { }


        public ObservableCollection<SyncFolderPairModel> SyncFolderPairs
        {
            get { return GetValue<ObservableCollection<SyncFolderPairModel>>(SyncFolderPairsProperty); }
            set { SetValue(SyncFolderPairsProperty, value); }
        }

        /// <summary>
        /// No default collection is supplied here, so a collection has to be assigned before any
        /// folder pairs can be added.
        /// </summary>
        public static readonly PropertyData SyncFolderPairsProperty = RegisterProperty("SyncFolderPairs", typeof(ObservableCollection<SyncFolderPairModel>));


        public MyDeviceModel Device1
        {
            get { return GetValue<MyDeviceModel>(Device1Property); }
            set { SetValue(Device1Property, value); }
        }
        /// <summary>
        /// Device1 and Device2 are the two endpoints of the sync; the model does not check that
        /// they are different devices.
        /// </summary>
        public static readonly PropertyData Device1Property = RegisterProperty("Device1", typeof(MyDeviceModel));


        public MyDeviceModel Device2
        {
            get { return GetValue<MyDeviceModel>(Device2Property); }
            set { SetValue(Device2Property, value); }
        }
        public static readonly PropertyData Device2Property = RegisterProperty("Device2", typeof(MyDeviceModel));


        /// <summary>
        /// FromFiles and ToFiles are ObservableCollections, so adding or removing items notifies
        /// bound lists without replacing the property, while assigning a new collection raises the
        /// property's own change notification.
        /// </summary>
        public ObservableCollection<FileModel> FromFiles
        {
            get { return GetValue<ObservableCollection<FileModel>>(FromFilesProperty); }
            set { SetValue(FromFilesProperty, value); }
        }

        public static readonly PropertyData FromFilesProperty = RegisterProperty("FromFiles", typeof(ObservableCollection<FileModel>));


        public ObservableCollection<FileModel> ToFiles
        {
            get { return GetValue<ObservableCollection<FileModel>>(ToFilesProperty); }
            set { SetValue(ToFilesProperty, value); }
        }

        public static readonly PropertyData ToFilesProperty = RegisterProperty("ToFiles", typeof(ObservableCollection<FileModel>));


        public int OverallCurrentProgress
        {
            get { return GetValue<int>(OverallCurrentProgressProperty); }
            set { SetValue(OverallCurrentProgressProperty, value); }
        }

        /// <summary>
        /// OverallCurrentProgress is a plain int with no range enforced here; any bounds are up to
        /// the code that sets it.
        /// </summary>
        public static readonly PropertyData OverallCurrentProgressProperty = RegisterProperty("OverallCurrentProgress", typeof(int));


        public int ConnectionID
        {
            get { return GetValue<int>(ConnectionIDProperty); }
            set { SetValue(ConnectionIDProperty, value); }
        }

        /// <summary>
        /// ConnectionID is stored exactly as given, with no uniqueness or validity check.
        /// </summary>
        public static readonly PropertyData ConnectionIDProperty = RegisterProperty("ConnectionID", typeof(int));


        public UInt32 FilesSent
        {
            get { return GetValue<UInt32>(FilesSentProperty); }
            set { SetValue(FilesSentProperty, value); }
        }

        /// <summary>
        /// The running counters start at 0 and are unsigned, so they never go negative while a sync
        /// is in progress.
        /// </summary>
        public static readonly PropertyData FilesSentProperty = RegisterProperty<Int32>("FilesSent", typeof(UInt32), defaultValue: 0);

        public UInt32 FilesReceived
        {
            get { return GetValue<UInt32>(FilesReceivedProperty); }
            set { SetValue(FilesReceivedProperty, value); }
        }

        public static readonly PropertyData FilesReceivedProperty = RegisterProperty<Int32>("FilesReceived", typeof(UInt32), defaultValue: 0);


        public UInt32 FilesRenamed
        {
            get { return GetValue<UInt32>(FilesRenamedProperty); }
            set { SetValue(FilesRenamedProperty, value); }
        }

        public static readonly PropertyData FilesRenamedProperty = RegisterProperty<Int32>("FilesRenamed", typeof(UInt32), defaultValue: 0);


        public UInt32 FilesDeleted
        {
            get { return GetValue<UInt32>(FilesDeletedProperty); }
            set { SetValue(FilesDeletedProperty, value); }
        }

        public static readonly PropertyData FilesDeletedProperty = RegisterProperty<Int32>("FilesDeleted", typeof(UInt32), defaultValue: 0);


        public UInt32 Conflicts
        {
            get { return GetValue<UInt32>(ConflictsProperty); }
            set { SetValue(ConflictsProperty, value); }
        }

        public static readonly PropertyData ConflictsProperty = RegisterProperty<Int32>("Conflicts", typeof(UInt32), defaultValue: 0);


        public UInt32 Errors
        {
            get { return GetValue<UInt32>(ErrorsProperty); }
            set { SetValue(ErrorsProperty, value); }
        }

        /// <summary>
        /// Errors is the last running counter and, like the others, is registered with a default of
        /// 0.
        /// </summary>
        public static readonly PropertyData ErrorsProperty = RegisterProperty<Int32>("Errors", typeof(UInt32), defaultValue: 0);


        public bool ClearResolutions
        {
            get { return GetValue<bool>(ClearResolutionsProperty); }
            set { SetValue(ClearResolutionsProperty, value); }
        }

        /// <summary>
        /// ClearResolutions is registered with an explicit default of false, so it stays off until
        /// code sets it.
        /// </summary>
        public static readonly PropertyData ClearResolutionsProperty = RegisterProperty<bool>("ClearResolutions", typeof(bool), defaultValue: false);


    }
}

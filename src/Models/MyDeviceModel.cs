/*
 * Holds one device entry for display and selection, stored as Catel registered properties so each
 * change raises notifications. It carries a name, a type label, an image URI, the discovered
 * UltraSync device object, a list of top folders, five named folder slots, a connection ID and a
 * presence flag. The device page view model builds these entries and keeps them in step with
 * discovery by clearing and setting IsStillThere on each pass. The three constructors differ in
 * which defaults run: only the parameterless one reads the localized "Unknown" name and sets the
 * default image.
 */
using System;
using Catel.Data;
using System.Collections.ObjectModel;
using System.Windows;
using System.Runtime.Serialization; // for deep cloneable


namespace RalleVan.Models
{
    /// <summary>
    /// The serialization constructor below passes straight to ModelBase, so the registered property
    /// values are what gets stored and restored.
    /// </summary>
    [Serializable] // for deep cloning
    public class MyDeviceModel : ModelBase, DeviceModelBase
    {
        public static readonly PropertyData DeviceNameProperty = RegisterProperty("DeviceName", typeof(string), string.Empty);
        public static readonly PropertyData DeviceTypeProperty = RegisterProperty("DeviceType", typeof(string), null);
        public static readonly PropertyData DeviceImageProperty = RegisterProperty("DeviceImage", typeof(Uri), null);
        /// <summary>
        /// Going by Catel's RegisterProperty overload, the trailing false leaves this value out of
        /// serialization, so a restored entry has no live discovered device until one is assigned
        /// again.
        /// </summary>
        public static readonly PropertyData UltraSyncDeviceProperty = RegisterProperty("UltraSyncDevice", typeof(ElretraUltrasyncLib.DiscoveredDevice), null, null, false);
        public static readonly PropertyData TopFoldersProperty = RegisterProperty("TopFolders", typeof(ObservableCollection<FolderModel>), null);
        public static readonly PropertyData PicturesFolderProperty = RegisterProperty("PicturesFolder", typeof(FolderModel), null);
        public static readonly PropertyData MusicFolderProperty = RegisterProperty("MusicFolder", typeof(FolderModel), null);
        public static readonly PropertyData VideoFolderProperty = RegisterProperty("VideoFolder", typeof(FolderModel), null);
        public static readonly PropertyData DocumentsFolderProperty = RegisterProperty("DocumentsFolder", typeof(FolderModel), null);
        public static readonly PropertyData OtherFolderProperty = RegisterProperty("OtherFolder", typeof(FolderModel), null);
        public static readonly PropertyData ConnectionIDProperty = RegisterProperty("ConnectionID", typeof(int), null);

        /// <summary>
        /// Acts as a mark-and-sweep flag: DevicePageViewModel clears it on every entry before each
        /// discovery pass, sets it on each entry it matches, and removes entries still false
        /// afterwards.
        /// </summary>
        public static readonly PropertyData IsStillThereProperty = RegisterProperty("IsStillThere", typeof(bool), false);

        public MyDeviceModel()
        {
            try
            {
                // FindResource throws ResourceReferenceKeyNotFoundException when the key is
                // absent, which the catch below turns into an empty name.
                object o = Application.Current.FindResource("Unknown");
                this.DeviceName = (string)o;
            }
            catch (ResourceReferenceKeyNotFoundException)
            {
                this.DeviceName = "";
            }
            DeviceType = "";
            // A pack URI names an image compiled into the application's resources, not a file on
            // disk.
            DeviceImage = new Uri("pack://application:,,,/Assets/Unknown.png");
            Init();
        }


        /// <summary>
        /// Copies only the name, type and image; the folders, discovered device, connection ID and
        /// IsStillThere keep their registered defaults, and TopFolders is a new empty collection
        /// rather than the source's list.
        /// </summary>
        public MyDeviceModel(MyDeviceModel myDeviceModel)
        {
            DeviceName = myDeviceModel.DeviceName;
            DeviceType = myDeviceModel.DeviceType;
            DeviceImage = myDeviceModel.DeviceImage;
            Init();
        }

        /// <summary>
        /// Chains to the parameterless constructor first, so the resource lookup and default image
        /// run and are then overwritten by the arguments; Init runs twice, leaving one fresh empty
        /// TopFolders.
        /// </summary>
        public MyDeviceModel(string deviceName, string deviceType, Uri deviceImage) : this()
        {
            DeviceName = deviceName;
            DeviceType = deviceType;
            DeviceImage = deviceImage;
            Init();

        }

        /// <summary>
        /// Gives each new entry its own empty TopFolders collection so that callers can add to it
        /// without a null check.
        /// </summary>
        private void Init()
        {
            TopFolders = new ObservableCollection<FolderModel>();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MyDeviceModel" /> class from serialization info and context.
        /// </summary>
        /// <param name="info">The serialization info.</param>
        /// <param name="context">The serialization context.</param>
        protected MyDeviceModel(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {

        }

        public string DeviceName
        {
            get { return GetValue<string>(DeviceNameProperty); }
            set { SetValue(DeviceNameProperty, value); }
        }

        public string DeviceType
        {
            get { return GetValue<string>(DeviceTypeProperty); }
            set { SetValue(DeviceTypeProperty, value); }
        }
        public Uri DeviceImage
        {
            get { return GetValue<Uri>(DeviceImageProperty); }
            set { SetValue(DeviceImageProperty, value); }
        }

        public ElretraUltrasyncLib.DiscoveredDevice UltraSyncDevice
        {
            get { return GetValue<ElretraUltrasyncLib.DiscoveredDevice>(UltraSyncDeviceProperty); }
            set { SetValue(UltraSyncDeviceProperty, value); }
        }

        public ObservableCollection<FolderModel> TopFolders
        {
            get { return GetValue<ObservableCollection<FolderModel>>(TopFoldersProperty); }
            set { SetValue(TopFoldersProperty, value); }
        }

        public FolderModel PicturesFolder
        {
            get { return GetValue<FolderModel>(PicturesFolderProperty); }
            set { SetValue(PicturesFolderProperty, value); }
        }

        public FolderModel MusicFolder
        {
            get { return GetValue<FolderModel>(MusicFolderProperty); }
            set { SetValue(MusicFolderProperty, value); }
        }
        public FolderModel VideoFolder
        {
            get { return GetValue<FolderModel>(VideoFolderProperty); }
            set { SetValue(VideoFolderProperty, value); }
        }
        public FolderModel DocumentsFolder
        {
            get { return GetValue<FolderModel>(DocumentsFolderProperty); }
            set { SetValue(DocumentsFolderProperty, value); }
        }
        public FolderModel OtherFolder
        {
            get { return GetValue<FolderModel>(OtherFolderProperty); }
            set { SetValue(OtherFolderProperty, value); }
        }

        public int ConnectionID
        {
            get { return GetValue<int>(ConnectionIDProperty); }
            set { SetValue(ConnectionIDProperty, value); }
        }

        public bool IsStillThere
        {
            get { return GetValue<bool>(IsStillThereProperty); }
            set { SetValue(IsStillThereProperty, value); }
        }

    }
}

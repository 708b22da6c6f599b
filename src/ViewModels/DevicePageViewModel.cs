/*
 * Drives the device selection page: it describes the local machine, advertises it through
 * UltraSync discovery, and keeps a list of discovered devices current by polling on a timer. The
 * constructor detects a battery through WMI to choose desktop or laptop, sends that choice as a
 * small XML user-data payload, then runs a first refresh and starts the timer. Each refresh reads
 * every discovered device, gets a type code from the STC capability flag or from the peer's XML
 * user data, and matches devices by name against the existing list. Entries that are not matched
 * are removed in the same pass. SelectedDevice1 holds this machine and SelectedDevice2 the chosen
 * target, and setting the second one turns on the Next button.
 */
using Catel.Data;
using Catel.MVVM;
using System.Collections.ObjectModel;
using RalleVan.Models;
using System;
using TraceTool;
using System.Windows.Threading;
using System.Xml;
using System.IO;
using System.Text;
using RalleVan.Localization;
using System.Threading;
using System.Management;
using ElretraUltrasyncLib;

namespace RalleVan.ViewModels
{
    public class DevicePageViewModel : ViewModelBase
    {
        // Use for constantly refreshing the device list
        private readonly DispatcherTimer _dispatcherTimer = new DispatcherTimer();
        #region Properties

        /// <summary>
        /// Gets the Device1Selected command.
        /// </summary>
        public Command<MyDeviceModel> Device1Selected { get; private set; }


        /// <summary>
        /// Gets the Device2Selected command.
        /// </summary>
        public Command<MyDeviceModel> Device2Selected { get; private set; }

        /// <summary>
        /// Gets the property value.
        /// </summary>
        [Model]
        public DevicePageModel DevicePageModel
        {
            get { return GetValue<DevicePageModel>(DevicePageModelProperty); }
            private set { SetValue(DevicePageModelProperty, value); }
        }
        /// <summary>
        /// Register the DevicePageModel property so it is known in the class.
        /// </summary>
        public static readonly PropertyData DevicePageModelProperty = RegisterProperty("DevicePageModel", typeof(DevicePageModel));

        /// <summary>
        /// Gets or sets the property value.
        /// </summary>
        [ViewModelToModel("DevicePageModel")]
        public ObservableCollection<MyDeviceModel> Devices
        {
            // ViewModelToModel maps this property onto the same-named property of DevicePageModel,
            // so the list lives in the model and the view model reads and writes it there.
            get { return GetValue<ObservableCollection<MyDeviceModel>>(DevicesProperty); }
            set { SetValue(DevicesProperty, value); }
        }
        /// <summary>
        /// Register the Devices property so it is known in the class.
        /// </summary>
        public static readonly PropertyData DevicesProperty = RegisterProperty("Devices", typeof(ObservableCollection<MyDeviceModel>));



        /// <summary>
        /// Gets or sets the property value.
        /// </summary>
        [ViewModelToModel("DevicePageModel")]
        public MyDeviceModel SelectedDevice1
        {
            get { return GetValue<MyDeviceModel>(SelectedDevice1Property); }
            set { SetValue(SelectedDevice1Property, value); }
        }
        /// <summary>
        /// Register the SelectedDevice1 property so it is known in the class.
        /// </summary>
        public static readonly PropertyData SelectedDevice1Property = RegisterProperty("SelectedDevice1", typeof(MyDeviceModel));

        /// <summary>
        /// Gets or sets the property value.
        /// </summary>
        [ViewModelToModel("DevicePageModel")]
        public MyDeviceModel SelectedDevice2
        {
            get { return GetValue<MyDeviceModel>(SelectedDevice2Property); }
            set
            {
                SetValue(SelectedDevice2Property, value);
                // Every assignment enables Next, including null and the placeholder assigned in
                // the constructor, so the constructor has to turn it off again afterwards.
                NextButtonEnabled = true;
            }
        }
        /// <summary>
        /// Register the SelectedDevice2 property so it is known in the class.
        /// </summary>
        public static readonly PropertyData SelectedDevice2Property = RegisterProperty("SelectedDevice2", typeof(MyDeviceModel));

        /// <summary>
        /// Gets or sets the property value.
        /// </summary>
        [ViewModelToModel("DevicePageModel")]
        public bool NextButtonEnabled
        {
            get { return GetValue<bool>(NextButtonEnabledProperty); }
            set { SetValue(NextButtonEnabledProperty, value); }
        }
        /// <summary>
        /// Register the NextButtonEnabled property so it is known in the class.
        /// </summary>
        public static readonly PropertyData NextButtonEnabledProperty = RegisterProperty("NextButtonEnabled", typeof(bool));


        #endregion
        #region Constructor & destructor

        /// <summary>
        /// Initializes a new instance of the <see cref="DevicePageViewModel" /> class.
        /// </summary>
        public DevicePageViewModel() : base(true, false, false) // no constructor logic used, no dependency resolver used, no throw on null
        {
            Device1Selected = new Command<MyDeviceModel>(OnDevice1SelectedExecute);
            Device2Selected = new Command<MyDeviceModel>(OnDevice2SelectedExecute);
            // The model is created before SelectedDevice1, SelectedDevice2, NextButtonEnabled and
            // Devices are assigned, because those properties are mapped onto it.
            DevicePageModel = new DevicePageModel();

            SelectedDevice1 = new MyDeviceModel(); //new device for this machine
            // Placeholder target until the user picks a discovered device; assigning it goes
            // through the setter and enables Next.
            SelectedDevice2 = new MyDeviceModel(); //new device for UltraSync target

            // Undoes the enable caused by the SelectedDevice2 assignment just above.
            NextButtonEnabled = false;
            SelectedDevice1.DeviceName = System.Environment.MachineName;
            // We need to determine if this device is a laptop, tablet, or desktop
            // Try: http://stackoverflow.com/questions/6778235/determine-laptop-or-desktop
            int portableMachine = 0;
            // Any Win32_Battery instance marks the machine as portable; a machine with none, or a
            // query that fails, is treated as a desktop and keeps code 0.
            ManagementObjectSearcher searcher = new ManagementObjectSearcher("select * from Win32_Battery");
            if (searcher != null)
            {
                try
                {
                    // Get runs the WMI query; each returned object is disposed as it is visited,
                    // and the collection is disposed by the using block.
                    using (ManagementObjectCollection batteries = searcher.Get())
                    {
                        foreach (ManagementObject o in batteries)
                        {
                            portableMachine = 1;
                            o.Dispose();
                        }
                    }
                }
                catch (Exception ex)
                {
                    TTrace.Debug.Send($"Exception reading battery into: {ex.Message}");
                }
                searcher.Dispose();
            }
            // Uses the same text key and image as codes 1 and 0 in ProcessDevices, so this machine
            // looks the same as peers of the same kind.
            if (portableMachine == 1)
            {
                SelectedDevice1.DeviceType = LanguageDictionary.Current.Translate<string>("88", "Text");
                SelectedDevice1.DeviceImage = new Uri("pack://application:,,,/Assets/Laptop.png");
            }
            else
            {
                SelectedDevice1.DeviceType = LanguageDictionary.Current.Translate<string>("87", "Text");
                SelectedDevice1.DeviceImage = new Uri("pack://application:,,,/Assets/Desktop.png");
            }
            NextButtonEnabled = false;

            UTF8Encoding utf8EncodingObj = new UTF8Encoding();
            // The payload is the XML that ProcessDevices parses from UDP peers; on a laptop it is
            // <UserData><DeviceType>1</DeviceType></UserData>.
            byte[] userData = utf8EncodingObj.GetBytes("<UserData><DeviceType>" + portableMachine + "</DeviceType></UserData>");

            ElretraUltrasyncLib.Capabilities app_caps = ElretraUltrasyncLib.Capabilities.NoCapabilities;
            // The buffer is passed as a reference to its first byte together with its length, the
            // usual interop form for a native byte pointer; the payload is never empty, so index 0
            // exists.
            App.Singleton.Cm.EnableDiscovery(App.Singleton.CmPort, app_caps, ref userData[0], userData.Length);

            // Must exist before Refresh, because ProcessDevices enumerates and adds to it.
            Devices = new ObservableCollection<MyDeviceModel>();

            // Give the discovery some time...
            Thread.Sleep(500);
            // The first pass runs synchronously on the constructing thread after the 500 ms pause,
            // so the page opens with whatever discovery has found by then.
            Refresh();

            _dispatcherTimer.Tick += dispatcherTimer_Tick;
            // TimeSpan(hours, minutes, seconds): the DiscoveryTick setting is read as whole
            // seconds.
            _dispatcherTimer.Interval = new TimeSpan(0, 0, Properties.Settings.Default.DiscoveryTick);
            _dispatcherTimer.Start();
        }
        ~DevicePageViewModel()
        {
            _dispatcherTimer.Stop();
        }

        /// <summary>
        /// The page is gone: a running timer would keep this view model alive and refreshing.
        /// </summary>
        protected override void Close()
        {
            _dispatcherTimer.Stop();
        }
        #endregion
        #region Commands

        /// <summary>
        /// Method to invoke when the Device1Selected command is executed.
        /// </summary>
        private void OnDevice1SelectedExecute(MyDeviceModel dm)
        {
            // Replaces the local machine entry with the device the view passes in.
            SelectedDevice1 = dm;
        }

        /// <summary>
        /// Method to invoke when the Device2Selected command is executed.
        /// </summary>
        private void OnDevice2SelectedExecute(MyDeviceModel dm)
        {
            // Goes through the SelectedDevice2 setter, so choosing a target also enables Next.
            SelectedDevice2 = dm;
        }

        #endregion

        /// <summary>
        /// Keeps Devices in step with discovery by mark and sweep: every entry is marked absent,
        /// each discovered device re-marks or adds the entry with its name, and entries still
        /// absent are removed. Existing entries keep the type and image they were first given; only
        /// the presence flag and the discovered device object are refreshed.
        /// </summary>
        private void ProcessDevices()
        {
            foreach (MyDeviceModel d in Devices )
            {
                d.IsStillThere = false;
            }
            //get the number of discovered devices (use this to populate)
            uint nd = App.Singleton.Cm.GetNumberOfDiscoveredDevices();
            
            // Walks discovery indices 0 to nd-1; nd is read once, so the count is fixed for this
            // pass.
            for (uint i = 0; i < nd; ++i)
            {
                // Stays 0, which gives the desktop look, when a UDP peer sends no user data or
                // when no DeviceType element is found.
                int t = 0; // will contain the UserData<DeviceType> (0 for desktop, 1 for laptop, 2 for tablet, 3 for smartphone, 99 for unknown)
                // A failure for one index is logged and the loop moves on; if it happens before
                // the name match, an existing entry for that device stays marked absent and is
                // removed by the sweep.
                try
                {
                    DiscoveredDevice device = App.Singleton.Cm.getDiscoveredDevice(i);
                    // The STC capability flag takes precedence: such devices get code 5 whatever
                    // their connection type, and their user data is not read.
                    if ((device.Capabilities & Capabilities.IsSTCUser) != 0)
                    {
                        try
                        {
                            // this is a remote user device connecting via STC
                            t = 5;
                        }
                        catch (Exception ex)
                        {
                            TTrace.Debug.Send($"Exception accessing remote STC user data: {ex.Message}");
                        }
                    }
                    else if (device.type == ConnectionType.UDPConnectionType)
                    {
                        // a local connection and should have Userdata transmitted
                        try
                        {
                            uint length = device.userDataLength;
                            if (length > 0)
                            {
                                byte[] userdata = new byte[length];
                                // GetUserData fills the buffer through a reference to its first
                                // byte; length goes in as the buffer size.
                                device.GetUserData(ref length, ref userdata[0]);
                                UTF8Encoding utf8 = new UTF8Encoding();
                                String xmlDoc = utf8.GetString(userdata);

                                // An exact match of the whole payload against a fixed literal
                                // selects code 100; the XML read below still runs and replaces it
                                // if a DeviceType element is present.
                                if (xmlDoc == "<UserData>Pat is a pratt!</UserData>")
                                {
                                    t = 100;
                                }
                                using (XmlReader reader = XmlReader.Create(new StringReader(xmlDoc)))
                                {
                                    // ReadToFollowing finds the first DeviceType element anywhere
                                    // in the payload; content that is not an integer throws, is
                                    // logged below, and leaves t unchanged.
                                    if (reader.ReadToFollowing("DeviceType"))
                                    {
                                        t = reader.ReadElementContentAsInt();
                                    }
                                }

                            }

                        }
                        catch (Exception ex)
                        {
                            TTrace.Debug.Send($"Exception accessing remote UDP user data: {ex.Message}");
                        }


                    }
                    // Make a model
                    MyDeviceModel dm = null;
                    // Matches on name only, so two discovered devices with the same name share one
                    // entry, and the later one's device object is the one kept.
                    foreach(MyDeviceModel dm2 in Devices)
                    {
                        if (device.name == dm2.DeviceName)
                        {
                            dm = dm2;
                            dm2.IsStillThere = true;
                            dm2.UltraSyncDevice = device;
                            break;
                        }
                    }

                    if (dm == null)
                    {
                        dm = new MyDeviceModel { DeviceName = device.name, UltraSyncDevice = device };
                        TTrace.Debug.Send($"Adding {dm.DeviceName}");
                        dm.IsStillThere = true;
                        // Maps the code to a type label and image; for example a peer sending
                        // <DeviceType>3</DeviceType> gets text key 90 and Phone.png, and an
                        // unlisted code such as 7 falls to default.
                        switch (t)
                        {
                            case 0:
                                dm.DeviceType = LanguageDictionary.Current.Translate<string>("87", "Text");
                                dm.DeviceImage = new Uri("pack://application:,,,/Assets/Desktop.png");
                                break;
                            case 1:
                                dm.DeviceType = LanguageDictionary.Current.Translate<string>("88", "Text");
                                dm.DeviceImage = new Uri("pack://application:,,,/Assets/Laptop.png");
                                break;
                            case 2:
                                dm.DeviceType = LanguageDictionary.Current.Translate<string>("89", "Text");
                                dm.DeviceImage = new Uri("pack://application:,,,/Assets/Tablet.png");
                                break;
                            case 3:
                                dm.DeviceType = LanguageDictionary.Current.Translate<string>("90", "Text");
                                dm.DeviceImage = new Uri("pack://application:,,,/Assets/Phone.png");
                                break;
                            case 4:
                                dm.DeviceType = LanguageDictionary.Current.Translate<string>("91", "Text");
                                dm.DeviceImage = new Uri("pack://application:,,,/Assets/Cloud.png");
                                break;
                            // If GetAvatarFile throws, DeviceImage keeps the Unknown.png set by
                            // the parameterless constructor; a null result selects the generic STC
                            // image.
                            case 5:
                                dm.DeviceType = LanguageDictionary.Current.Translate<string>("98", "Text");
                                string avatarImageFile;
                                try
                                {
                                    avatarImageFile = dm.UltraSyncDevice.GetAvatarFile();
                                    dm.DeviceImage = avatarImageFile != null ? new Uri(avatarImageFile) : new Uri("pack://application:,,,/Assets/StcGeneric.png");
                                }
                                catch (Exception ex)
                                {
                                    TTrace.Warning.Send($"Error getting Avatar: {ex.Message}");
                                }
                                break;

                            // Uses a fixed literal as the type label rather than a translated
                            // text.
                            case 100: // An odd device
                                dm.DeviceType = "Lee is a pinhead";
                                dm.DeviceImage = new Uri("pack://application:,,,/Assets/OddDevice.png");
                                break;
                            default:
                                dm.DeviceType = LanguageDictionary.Current.Translate<string>("92", "Text");
                                dm.DeviceImage = new Uri("pack://application:,,,/Assets/Unknown.png");
                                break;
                        }

                        // Only new entries are added; entries that were matched are already in the
                        // list.
                        Devices.Add(dm);
                    }
                }
                catch (Exception ex)
                {
                    if (i == nd)
                    {
                        TTrace.Debug.Send($"Expected exception getting discovered device #{i}: {ex.Message}");
                    }
                    else
                    {
                        TTrace.Warning.Send($"Unexpected exception getting discovered device #{i}: {ex.Message}");
                    }
                }
            }
            // Remove devices no longer present
            for (int i = Devices.Count; i > 0;)
            {
                // Scans from the end; after a removal i is set back to the new count, so the scan
                // restarts and the loop ends only after a full pass finds nothing to remove.
                i--;
                if (!Devices[i].IsStillThere)
                {
                    Devices.RemoveAt(i);
                    i = Devices.Count;
                }
            }
        }

        /// <summary>
        /// Public entry point, also called by the timer, so a view can force a pass between ticks.
        /// </summary>
        public void Refresh()
        {
            ProcessDevices();
        }

        /// <summary>
        /// DispatcherTimer raises Tick on its dispatcher thread, so Devices is changed on the same
        /// thread that created it.
        /// </summary>
        private void dispatcherTimer_Tick(object sender, EventArgs e)
        {
            Refresh();
        }

    }

}

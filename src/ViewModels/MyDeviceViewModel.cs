using System;
using Catel.Data;
using Catel.IoC;
using Catel.MVVM;
using Catel.MVVM.Services;
using Catel.Messaging;

using RalleVan.Models;

namespace RalleVan.ViewModels
{
    /// <summary>
    /// MyDeviceViewModel
    /// </summary>
    public class MyDeviceViewModel : ViewModelBase
    {
        /// <summary>
        /// Initializes a new instance of the MyDeviceViewModel class.
        /// </summary>
        public MyDeviceViewModel(MyDeviceModel myDevice)
            : base(true,false,false)
        {
            // The command is built before the model is set, so it exists as soon as the view binds
            // to it.
            DeviceSelected = new Command(OnDeviceSelectedExecute);
            MyDevice = myDevice;
        }

        #region View binding


        /// <summary>
        /// Name of the device
        /// </summary>
        [ViewModelToModel("MyDevice")]
        public string DeviceName
        {
            get { return GetValue<string>(DeviceNameProperty); }
            set { SetValue(DeviceNameProperty, value); }
        }

        /// <summary>
        /// Type of the device
        /// </summary>
        [ViewModelToModel("MyDevice")]
        public string DeviceType
        {
            get { return GetValue<string>(DeviceTypeProperty); }
            set { SetValue(DeviceTypeProperty, value); }
        }

        /// <summary>
        /// Image of the device
        /// </summary>
        [ViewModelToModel("MyDevice")]
        public Uri DeviceImage
        {
            get { return GetValue<Uri>(DeviceImageProperty); }
            set { SetValue(DeviceImageProperty, value); }
        }

        /// <summary>
        /// UltraSync Device
        /// </summary>
        [ViewModelToModel("MyDevice")]
        public ElretraUltrasyncLib.DiscoveredDevice UltraSyncDevice
        {
            get { return GetValue<ElretraUltrasyncLib.DiscoveredDevice>(UltraSyncDeviceProperty); }
            set { SetValue(UltraSyncDeviceProperty, value); }
        }

        /// <summary>
        /// Record Connection ID
        /// </summary>
        [ViewModelToModel("MyDevice")]
        public Int32 ConnectionID
        {
            get { return GetValue<Int32>(ConnectionIDProperty); }
            set { SetValue(ConnectionIDProperty, value); }
        }

        /// <summary>
        /// Device Still There
        /// </summary>
        [ViewModelToModel("MyDevice")]
        public Boolean IsStillThere
        {
            get { return GetValue<Boolean>(IsStillThereProperty); }
            set { SetValue(IsStillThereProperty, value); }
        }        
        #endregion

        /// <summary>
        /// Gets the Model Property.
        /// </summary>
        [Model]
        public MyDeviceModel MyDevice
        {
            get { return GetValue<MyDeviceModel>(MyDeviceProperty); }
            private set { SetValue(MyDeviceProperty, value); }
        }

        /// <summary>
        /// Gets the title of the view model.
        /// </summary>
        /// <value>The title.</value>
        public override string Title 
        { 
            // The title follows the device name, so it is null until the model supplies a name.
            get { return DeviceName; } 
        }

        /// <summary>
        /// Command to allow selection of this device, passed on to the parent view model
        /// </summary>
        public Command DeviceSelected { get; private set; }
        /// <summary>
        /// Selection is handed on to the parent view model, which passes the whole MyDevice model
        /// to its own command.
        /// </summary>
        private void OnDeviceSelectedExecute()
        {
            //tell the parent about this
            DevicePageViewModel devicePage = this.ParentViewModel as DevicePageViewModel;
            // When the parent is missing or is not a DevicePageViewModel, the tap does nothing and
            // logs nothing.
            if (devicePage != null)
            {
                devicePage.Device2Selected.Execute(MyDevice);
            }
        }

        /// <summary>
        /// Register the MyDevice property so it is known in the class.
        /// </summary>
        public static readonly PropertyData MyDeviceProperty = RegisterProperty("MyDevice", typeof(MyDeviceModel));
        /// <summary>
        /// These names must match the property names and the model members exactly, or the mapping
        /// fails without an error.
        /// </summary>
        public static readonly PropertyData DeviceNameProperty = RegisterProperty("DeviceName", typeof(string));
        public static readonly PropertyData DeviceTypeProperty = RegisterProperty("DeviceType", typeof(string));
        public static readonly PropertyData DeviceImageProperty = RegisterProperty("DeviceImage", typeof(Uri));
        public static readonly PropertyData UltraSyncDeviceProperty = RegisterProperty("UltraSyncDevice", typeof(ElretraUltrasyncLib.DiscoveredDevice));
        public static readonly PropertyData ConnectionIDProperty = RegisterProperty("ConnectionID", typeof(Int32));
        public static readonly PropertyData IsStillThereProperty = RegisterProperty("IsStillThere", typeof(Boolean));
     }
}

using System;
using System.Collections.ObjectModel;
using Catel.Data;


namespace RalleVan.Models
{
    /// <summary>
    /// Model of the device page: the discovered devices and the two chosen ends of the sync.
    /// </summary>
    [Serializable]
    public class DevicePageModel : Catel.Data.ModelBase
    {
        public DevicePageModel()
        {
        }

        /// <summary>
        /// Binary deserialization calls this protected constructor, which restores the registered
        /// values through the base class.
        /// </summary>
        protected DevicePageModel(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }

        /// <summary>
        /// Gets or sets the discovered devices.
        /// </summary>
        public ObservableCollection<MyDeviceModel> Devices
        {
            get { return GetValue<ObservableCollection<MyDeviceModel>>(DevicesProperty); }
            set { SetValue(DevicesProperty, value); }
        }

        public static readonly PropertyData DevicesProperty = RegisterProperty("Devices", typeof(ObservableCollection<MyDeviceModel>));

        /// <summary>
        /// Gets or sets this machine.
        /// </summary>
        public MyDeviceModel SelectedDevice1
        {
            get { return GetValue<MyDeviceModel>(SelectedDevice1Property); }
            set { SetValue(SelectedDevice1Property, value); }
        }

        public static readonly PropertyData SelectedDevice1Property = RegisterProperty("SelectedDevice1", typeof(MyDeviceModel));

        /// <summary>
        /// Gets or sets the chosen sync target.
        /// </summary>
        public MyDeviceModel SelectedDevice2
        {
            get { return GetValue<MyDeviceModel>(SelectedDevice2Property); }
            set { SetValue(SelectedDevice2Property, value); }
        }

        public static readonly PropertyData SelectedDevice2Property = RegisterProperty("SelectedDevice2", typeof(MyDeviceModel));

        /// <summary>
        /// Gets or sets whether Next may be pressed.
        /// </summary>
        public bool NextButtonEnabled
        {
            get { return GetValue<bool>(NextButtonEnabledProperty); }
            set { SetValue(NextButtonEnabledProperty, value); }
        }

        public static readonly PropertyData NextButtonEnabledProperty = RegisterProperty("NextButtonEnabled", typeof(bool));
    }
}

using Catel.Data;

namespace RalleVan.Models
{
    /// <summary>
    /// Catel model holding a device's display name, type text and image location, so the view is
    /// notified when any of them changes.
    /// </summary>
    public class DeviceOldModel : ModelBase, DeviceModelBase
    {
        public static readonly PropertyData DeviceNameProperty = RegisterProperty("DeviceName", typeof(string));
        public static readonly PropertyData DeviceTypeProperty = RegisterProperty("DeviceType", typeof(string));
        public static readonly PropertyData DeviceImageProperty = RegisterProperty("DeviceImage", typeof(System.Uri));

        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceOldModel"/> class.
        /// </summary>
        public DeviceOldModel()
        {
        }

        /// <summary>
        /// Chains to the parameterless constructor, then sets each value through its property so
        /// change notification fires as for any later edit.
        /// </summary>
        public DeviceOldModel(string deviceName, string deviceType, System.Uri deviceImage):this()
        {
            DeviceName = deviceName;
            DeviceType = deviceType;
            DeviceImage = deviceImage;
        }

        /// <summary>
        /// Gets or sets the DeviceName value.
        /// </summary>
        public string DeviceName
        {
            get { return GetValue<string>(DeviceNameProperty); }
            set { SetValue(DeviceNameProperty, value); }
        }

        /// <summary>
        /// Gets or sets the DeviceType value.
        /// </summary>
        public string DeviceType
        {
            get { return GetValue<string>(DeviceTypeProperty); }
            set { SetValue(DeviceTypeProperty, value); }
        }

        /// <summary>
        /// Gets or sets the DeviceImage value.
        /// </summary>
        public System.Uri DeviceImage
        {
            get { return GetValue<System.Uri>(DeviceImageProperty); }
            set { SetValue(DeviceImageProperty, value); }
        }
    }
}

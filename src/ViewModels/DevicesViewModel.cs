using Catel.Data;
using Catel.MVVM;
using RalleVan.Models;
using Catel.IoC;
using RalleVan.Views;
using ElretraUltrasyncLib;
using System;
using System.Management;

namespace RalleVan.ViewModels
{
    /// <summary>
    /// Devices view model.
    /// </summary>
    public class DevicesViewModel : ViewModelBase
    {
        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="DevicesViewModel" /> class.
        /// </summary>
        public DevicesViewModel() : base(true, false, false) // no constructor logic used, no dependency resolver used, no throw on null
        {
            
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="DevicesViewModel" /> class.
        /// </summary>
        public DevicesViewModel(DeviceOldModel device) : base(true, false, false) // no constructor logic used, no dependency resolver used, no throw on null
        {
            // The supplied model backs the name, type and image properties below through
            // ViewModelToModel mapping.
            this.DeviceModel = device;
        }
        #endregion

        #region Properties
        
        /// <summary>
        /// Gets the title of the view model.
        /// </summary>
        /// <returns></returns>
        public override string Title { get { return "My application"; } }

        /// <summary>
        /// Gets or sets the property value.
        /// </summary>
        [Model]
        public DeviceOldModel DeviceModel
        {
            // Private setter: the model is fixed at construction, and the parameterless
            // constructor leaves it null, so the mapped properties then have no model to read from
            // or write to.
            get { return GetValue<DeviceOldModel>(DeviceModelProperty); }
            private set { SetValue(DeviceModelProperty, value); }
        }
        /// <summary>
        /// Register the DeviceModel property so it is known in the class.
        /// </summary>
        public static readonly PropertyData DeviceModelProperty = RegisterProperty("DeviceModel", typeof(DeviceOldModel));

        /// <summary>
        /// Gets or sets the property value.
        /// </summary>
        [ViewModelToModel("DeviceModel")]
        public string DeviceName
        {
            // Reads and writes go through to DeviceModel.DeviceName because of the
            // ViewModelToModel attribute.
            get { return GetValue<string>(DeviceNameProperty); }
            set { SetValue(DeviceNameProperty, value); }
        }
        /// <summary>
        /// Register the DeviceName property so it is known in the class.
        /// </summary>
        public static readonly PropertyData DeviceNameProperty = RegisterProperty("DeviceName", typeof(string));

        /// <summary>
        /// Gets or sets the property value.
        /// </summary>
        [ViewModelToModel("DeviceModel")]
        public string DeviceType
        {
            // Passed through to the model's DeviceType, the localized text chosen when the device
            // was classified.
            get { return GetValue<string>(DeviceTypeProperty); }
            set { SetValue(DeviceTypeProperty, value); }
        }
        /// <summary>
        /// Register the DeviceType property so it is known in the class.
        /// </summary>
        public static readonly PropertyData DeviceTypeProperty = RegisterProperty("DeviceType", typeof(string));

        /// <summary>
        /// Gets or sets the property value.
        /// </summary>
        [ViewModelToModel("DeviceModel")]
        public Uri DeviceImage
        {
            // Passed through to the model's image, a pack URI or, for a remote user, an avatar
            // file path.
            get { return GetValue<Uri>(DeviceImageProperty); }
            set { SetValue(DeviceImageProperty, value); }
        }
        /// <summary>
        /// Register the DeviceImage property so it is known in the class.
        /// </summary>
        public static readonly PropertyData DeviceImageProperty = RegisterProperty("DeviceImage", typeof(Uri));
        #endregion
    }
}

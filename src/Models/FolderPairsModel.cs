using System;
using System.Collections.ObjectModel;
using Catel.Data;


namespace RalleVan.Models
{
    [Serializable]
    public class FolderPairsModel : Catel.Data.ModelBase
    {
        /// <summary>
        /// Nothing is assigned here, and this class never creates the FolderPairs collection. A
        /// caller must assign one before adding pairs.
        /// </summary>
        public FolderPairsModel()
        {
        }
        /// <summary>
        /// Binary deserialization calls this protected constructor, which restores the registered
        /// values through the base class.
        /// </summary>
        protected FolderPairsModel(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }

        #region Properties

        #region FolderPairs property

        /// <summary>
        /// Gets or sets the FolderPairs value.
        /// </summary>
        public ObservableCollection<FolderPairModel> FolderPairs
        {
            get { return GetValue<ObservableCollection<FolderPairModel>>(FolderPairsProperty); }
            // Only replacing the whole collection goes through SetValue. Adding or removing pairs
            // is reported by the ObservableCollection's own events, not by this property.
            set { SetValue(FolderPairsProperty, value); }
        }

        /// <summary>
        /// FolderPairs property data.
        /// </summary>
        public static readonly PropertyData FolderPairsProperty = RegisterProperty("FolderPairs", typeof(ObservableCollection<FolderPairModel>));

        #endregion

        #region Device1 property

        /// <summary>
        /// Gets or sets the Device1 value.
        /// </summary>
        public MyDeviceModel Device1
        {
            get { return GetValue<MyDeviceModel>(Device1Property); }
            // Device1 and Device2 are independent properties, and nothing here stops both from
            // holding the same device.
            set { SetValue(Device1Property, value); }
        }

        /// <summary>
        /// Device1 property data.
        /// </summary>
        public static readonly PropertyData Device1Property = RegisterProperty("Device1", typeof(MyDeviceModel));

        #endregion

        #region Device2 property

        /// <summary>
        /// Gets or sets the Device2 value.
        /// </summary>
        public MyDeviceModel Device2
        {
            get { return GetValue<MyDeviceModel>(Device2Property); }
            set { SetValue(Device2Property, value); }
        }

        /// <summary>
        /// Device2 property data.
        /// </summary>
        public static readonly PropertyData Device2Property = RegisterProperty("Device2", typeof(MyDeviceModel));

        #endregion

        #endregion

    }
}

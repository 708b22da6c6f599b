using System;
using System.Collections.ObjectModel;
using Catel.Data;


namespace RalleVan.Models
{
    /// <summary>
    /// Model of the conflict dialog: the conflicting pairs, the "ALL" row and the two devices.
    /// </summary>
    [Serializable]
    public class ConflictModel : Catel.Data.ModelBase
    {
        /// <summary>
        /// The pair list is created here, since callers add to it straight away.
        /// </summary>
        public ConflictModel()
        {
            ConflictPairs = new ObservableCollection<ConflictPairModel>();
        }

        /// <summary>
        /// Binary deserialization calls this protected constructor, which restores the registered
        /// values through the base class.
        /// </summary>
        protected ConflictModel(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }

        /// <summary>
        /// Gets or sets the "ALL" row; its Direction is applied to every pair.
        /// </summary>
        public ConflictPairModel AllPair
        {
            get { return GetValue<ConflictPairModel>(AllPairProperty); }
            set { SetValue(AllPairProperty, value); }
        }

        public static readonly PropertyData AllPairProperty = RegisterProperty("AllPair", typeof(ConflictPairModel));

        public ObservableCollection<ConflictPairModel> ConflictPairs
        {
            get { return GetValue<ObservableCollection<ConflictPairModel>>(ConflictPairsProperty); }
            set { SetValue(ConflictPairsProperty, value); }
        }

        public static readonly PropertyData ConflictPairsProperty = RegisterProperty("ConflictPairs", typeof(ObservableCollection<ConflictPairModel>));

        public MyDeviceModel Device1
        {
            get { return GetValue<MyDeviceModel>(Device1Property); }
            set { SetValue(Device1Property, value); }
        }

        public static readonly PropertyData Device1Property = RegisterProperty("Device1", typeof(MyDeviceModel));

        public MyDeviceModel Device2
        {
            get { return GetValue<MyDeviceModel>(Device2Property); }
            set { SetValue(Device2Property, value); }
        }

        public static readonly PropertyData Device2Property = RegisterProperty("Device2", typeof(MyDeviceModel));
    }
}

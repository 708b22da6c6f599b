/*
 * Collects the totals of a finished synchronization: counts of files sent, received, renamed and
 * deleted, conflicts and errors, the bytes transferred and the elapsed transfer time. Each value
 * is a Catel-registered property held in the ModelBase property bag, so setting one raises a
 * change notification for bound views. The counters are unsigned and cannot hold negative values,
 * while BytesTransferred is 64-bit so that large byte totals fit.
 */
using Catel.Data;
using System;
using System.Runtime.Serialization;

namespace RalleVan.Models
{
    [Serializable]
    public class SyncCompleteModel : ModelBase
    {
        public SyncCompleteModel()
        {
            
        }
        /// <summary>
        /// Deserialization constructor that passes the stored state to ModelBase, which restores
        /// every registered total.
        /// </summary>
        protected SyncCompleteModel(SerializationInfo info, StreamingContext context) : base(info, context) { }

        public UInt32 FilesSent
        {
            get { return GetValue<UInt32>(FilesSentProperty); }
            set { SetValue(FilesSentProperty, value); }
        }

        /// <summary>
        /// Each counter is registered with a default of 0, so a freshly constructed model reports
        /// zero until a value is set.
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


        /// <summary>
        /// A 64-bit unsigned total is needed for transfers above the 32-bit limit: 5,000,000,000
        /// bytes fits here but is larger than UInt32.MaxValue of 4,294,967,295.
        /// </summary>
        public UInt64 BytesTransferred
        {
            get { return GetValue<UInt64>(BytesTransferredProperty); }
            set { SetValue(BytesTransferredProperty, value); }
        }

        public static readonly PropertyData BytesTransferredProperty = RegisterProperty<Int32>("BytesTransferred", typeof(UInt64), defaultValue: 0);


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

        public static readonly PropertyData ErrorsProperty = RegisterProperty<Int32>("Errors", typeof(UInt32), defaultValue: 0);

        /// <summary>
        /// TransferTime holds the elapsed duration as a TimeSpan rather than a raw count of seconds
        /// or ticks.
        /// </summary>
        public TimeSpan TransferTime
        {
            get { return GetValue<TimeSpan>(TransferTimeProperty); }
            set { SetValue(TransferTimeProperty, value); }
        }

        /// <summary>
        /// Unlike the counters, TransferTime is registered without an explicit default value.
        /// </summary>
        public static readonly PropertyData TransferTimeProperty = RegisterProperty("TransferTime", typeof(TimeSpan));


    }
}

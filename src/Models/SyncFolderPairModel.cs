/*
 * Pairs two SyncCore FolderModel values with a direction from FolderPairModel.Directions. It keeps
 * all three as Catel registered properties so the pair can be bound, change-notified and
 * serialized.
 */
using System;
using System.Runtime.Serialization;
using Catel.Data;
using Catel.MVVM;
using SyncCore;

namespace RalleVan.Models
{
    /// <summary>
    /// Model class used to save folder pair information
    /// </summary>
    [Serializable]
    public class SyncFolderPairModel : ModelBase
    {
        /// <summary>
        /// Leaves both folders and the direction to be set later through the properties.
        /// </summary>
        public SyncFolderPairModel()
        {
        }

        /// <summary>
        /// Assigns through the property setters, so each value lands in the base class's property
        /// bag just like later edits; no argument is checked for null.
        /// </summary>
        public SyncFolderPairModel(FolderModel leftFolder, FolderModel rightFolder, FolderPairModel.Directions direction)
        {
            LeftFolder = leftFolder;
            RightFolder = rightFolder;
            Direction = direction;
        }

        /// <summary>
        /// Restores the pair from serialized data through the base class.
        /// </summary>
        protected SyncFolderPairModel(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        public static readonly PropertyData LeftFolderProperty =
            RegisterProperty("LeftFolder", typeof(FolderModel));
        public FolderModel LeftFolder
        {
            get { return GetValue<FolderModel>(LeftFolderProperty); }
            set { SetValue(LeftFolderProperty, value); }
        }

        public static readonly PropertyData RightFolderProperty =
            RegisterProperty("RightFolder", typeof(FolderModel));
        public FolderModel RightFolder
        {
            get { return GetValue<FolderModel>(RightFolderProperty); }
            set { SetValue(RightFolderProperty, value); }
        }

        public static readonly PropertyData DirectionProperty =
            RegisterProperty("Direction", typeof(FolderPairModel.Directions));
        public FolderPairModel.Directions Direction
        {
            get { return GetValue<FolderPairModel.Directions>(DirectionProperty); }
            set { SetValue(DirectionProperty, value); }
        }
    }
}

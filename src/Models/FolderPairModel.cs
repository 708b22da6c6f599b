/*
 * Pairs a left and a right FolderModel with a sync direction and an enabled flag, plus two more
 * FolderModel values under the root names. Every value except IsFound is a Catel registered
 * property, set and read through SetValue and GetValue.
 */
using Catel.Data;

namespace RalleVan.Models
{
    [System.Serializable()]
    public class FolderPairModel : ModelBase
    {
        public static readonly PropertyData LeftFolderProperty = RegisterProperty("LeftFolder", typeof(FolderModel));
        public static readonly PropertyData RightFolderProperty = RegisterProperty("RightFolder", typeof(FolderModel));
        /// <summary>
        /// Left, Right and Bidirectional carry the explicit numbers 0 to 2.
        /// </summary>
        public enum Directions
        {
            Left   = 0,
            Right  = 1,
            Bidirectional = 2
        }
        public static readonly PropertyData DirectionProperty = RegisterProperty("Direction", typeof(Directions));
        /// <summary>
        /// Registered with a true default, and both public constructors also set it to true
        /// explicitly.
        /// </summary>
        public static readonly PropertyData SyncEnabledProperty = RegisterProperty("SyncEnabled", typeof(bool), true);
        public static readonly PropertyData LeftFolderRootProperty = RegisterProperty("LeftFolderRoot", typeof(FolderModel));
        public static readonly PropertyData RightFolderRootProperty = RegisterProperty("RightFolderRoot", typeof(FolderModel));

        /// <summary>
        /// A plain field rather than a registered property, so changes to IsFound bypass SetValue
        /// and raise no property change through the base model.
        /// </summary>
        private bool _isFound;
        public FolderPairModel()
        {
            SyncEnabled = true;
        }
        /// <summary>
        /// Stores the two folders as given; LeftFolderRoot, RightFolderRoot and Direction are not
        /// set here.
        /// </summary>
        public FolderPairModel(FolderModel leftFolder, FolderModel rightFolder)
        {
            LeftFolder = leftFolder;
            RightFolder = rightFolder;
            SyncEnabled = true;
        }

        /// <summary>
        /// Deserialization constructor; all restoring is left to the base class.
        /// </summary>
        protected FolderPairModel(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {
        }
        public FolderModel LeftFolder
        {
            get { return GetValue<FolderModel>(LeftFolderProperty); }
            set { SetValue(LeftFolderProperty, value); }
        }

        public FolderModel RightFolder
        {
            get { return GetValue<FolderModel>(RightFolderProperty); }
            set { SetValue(RightFolderProperty, value); }
        }

        public Directions Direction
        {
            get { return GetValue<Directions>(DirectionProperty); }
            set { SetValue(DirectionProperty, value); }
        }

        public bool SyncEnabled
        {
            get { return GetValue<bool>(SyncEnabledProperty); }
            set { SetValue(SyncEnabledProperty, value); }
        }

        public FolderModel LeftFolderRoot
        {
            get { return GetValue<FolderModel>(LeftFolderRootProperty); }
            set { SetValue(LeftFolderRootProperty, value); }
        }

        public FolderModel RightFolderRoot
        {
            get { return GetValue<FolderModel>(RightFolderRootProperty); }
            set { SetValue(RightFolderRootProperty, value); }
        }

        public bool IsFound
        {
            get { return _isFound; }
            set { _isFound = value; }
        }

    }
}

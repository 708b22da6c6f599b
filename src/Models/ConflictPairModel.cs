/*
 * Represents one conflict between a left and a right file, plus a chosen resolution direction and
 * an index, as a Catel model. Every property is stored by key through GetValue and SetValue on a
 * registered PropertyData rather than in backing fields, so reads and writes go through ModelBase.
 * Only the two-file constructor sets a direction.
 */
using System;
using Catel.Data;

namespace RalleVan.Models
{
    [Serializable]
    public class ConflictPairModel : Catel.Data.ModelBase
    {
        public enum Directions
        {
            Left, Right, Skip, Newest
        }

        public ConflictPairModel() : base()
        {
            
        }

        public ConflictPairModel(ConflictFileModel leftFile, ConflictFileModel rightFile) : this()
        {
            this.LeftFile = leftFile;
            this.RightFile = rightFile;
            // Pairs built from two files start with Newest; the parameterless constructor does not
            // assign Direction.
            Direction = Directions.Newest;
        }

        /// <summary>
        /// Serialization constructor that hands the info to ModelBase, which restores the
        /// registered property values.
        /// </summary>
        protected ConflictPairModel(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }


        #region Properties

        #region LeftFile property

        /// <summary>
        /// Gets or sets the LeftFile value.
        /// </summary>
        public ConflictFileModel LeftFile
        {
            // Values are looked up by the static LeftFileProperty key registered below, whose name
            // string must match this property's name.
            get { return GetValue<ConflictFileModel>(LeftFileProperty); }
            set {  SetValue(LeftFileProperty, value); }
        }

        /// <summary>
        /// LeftFile property data.
        /// </summary>
        public static readonly PropertyData LeftFileProperty = RegisterProperty("LeftFile", typeof(ConflictFileModel));

        #endregion

        #region RightFile property

        /// <summary>
        /// Gets or sets the RightFile value.
        /// </summary>
        public ConflictFileModel RightFile
        {
            get { return GetValue<ConflictFileModel>(RightFileProperty); }
            set {  SetValue(RightFileProperty, value); }
        }

        /// <summary>
        /// RightFile property data.
        /// </summary>
        public static readonly PropertyData RightFileProperty = RegisterProperty("RightFile", typeof(ConflictFileModel));

        #endregion

        #region Direction property

        /// <summary>
        /// Gets or sets the Direction value.
        /// </summary>
        public Directions Direction
        {
            get { return GetValue<Directions>(DirectionProperty); }
            set { SetValue(DirectionProperty, value); }
        }

        /// <summary>
        /// Direction property data.
        /// </summary>
        public static readonly PropertyData DirectionProperty = RegisterProperty("Direction", typeof(Directions));

        #endregion

        #region ConflictIndex property

        /// <summary>
        /// Gets or sets the ConflictIndex value.
        /// </summary>
        public uint ConflictIndex
        {
            // Because the type is uint, the index cannot be negative; nothing in this class
            // assigns it, so callers must set it.
            get { return GetValue<uint>(ConflictIndexProperty); }
            set {  SetValue(ConflictIndexProperty, value); }
        }

        /// <summary>
        /// ConflictIndex property data.
        /// </summary>
        public static readonly Catel.Data.PropertyData ConflictIndexProperty = Catel.Data.ModelBase.RegisterProperty("ConflictIndex", typeof(uint));

        #endregion

        #endregion

    
    }
}

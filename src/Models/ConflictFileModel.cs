/*
 * Describes one file of a conflicting pair with Catel registered properties, so a view bound to it
 * updates as each value is set. IsLocal tells the two sides apart. DateInfo is what the two sides
 * are compared by when choosing the newer file.
 */
using System;
using Catel.Data;


namespace RalleVan.Models
{
    /// <summary>
    /// One side of a conflict: the file's name, path, size, date, thumbnail and whether it is the
    /// local one.
    /// </summary>
    [Serializable]
    public class ConflictFileModel : Catel.Data.ModelBase
    {
        public ConflictFileModel()
        {
        }

        /// <summary>
        /// Used by deserialization: the base restores the registered values from info.
        /// </summary>
        protected ConflictFileModel(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }

        public string FileName
        {
            get { return GetValue<string>(FileNameProperty); }
            set { SetValue(FileNameProperty, value); }
        }

        /// <summary>
        /// Each PropertyData is registered once, in a static field; the name passed must equal the
        /// property name for Catel's notifications to match.
        /// </summary>
        public static readonly PropertyData FileNameProperty = RegisterProperty("FileName", typeof(string));

        public string FilePath
        {
            get { return GetValue<string>(FilePathProperty); }
            set { SetValue(FilePathProperty, value); }
        }

        public static readonly PropertyData FilePathProperty = RegisterProperty("FilePath", typeof(string));

        /// <summary>
        /// Unsigned, so a size can never be negative.
        /// </summary>
        public ulong FileSize
        {
            get { return GetValue<ulong>(FileSizeProperty); }
            set { SetValue(FileSizeProperty, value); }
        }

        public static readonly PropertyData FileSizeProperty = RegisterProperty("FileSize", typeof(ulong));

        public bool IsLocal
        {
            get { return GetValue<bool>(IsLocalProperty); }
            set { SetValue(IsLocalProperty, value); }
        }

        public static readonly PropertyData IsLocalProperty = RegisterProperty("IsLocal", typeof(bool));

        /// <summary>
        /// Last write time, local time; the Newest choice compares the two sides by it.
        /// </summary>
        public DateTime DateInfo
        {
            get { return GetValue<DateTime>(DateInfoProperty); }
            set { SetValue(DateInfoProperty, value); }
        }

        public static readonly PropertyData DateInfoProperty = RegisterProperty("DateInfo", typeof(DateTime));

        /// <summary>
        /// Stored as a Uri, the location the image is loaded from, not the image data itself.
        /// </summary>
        public Uri ThumbnailImage
        {
            get { return GetValue<Uri>(ThumbnailImageProperty); }
            set { SetValue(ThumbnailImageProperty, value); }
        }

        public static readonly PropertyData ThumbnailImageProperty = RegisterProperty("ThumbnailImage", typeof(Uri));
    }
}

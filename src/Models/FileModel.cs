/*
 * Holds one file's display state as Catel registered properties, so every assignment goes through
 * SetValue on the base model. Most properties are plain stores. Size is the exception: assigning
 * FileSize also assigns SizeInfo, whose setter discards the value it is given and rebuilds the
 * text from FileSize with the formatter nested in FolderModel. Transfer state, progress, images
 * and display flags sit alongside for whatever binds to the model.
 */
using Catel.Data;
using System;

namespace RalleVan.Models
{
    public class FileModel : ModelBase
    {
        /// <summary>
        /// Each PropertyData is registered once per type under the name its property passes to
        /// GetValue and SetValue; that name and the registered type must match the property, or
        /// reads and writes reach a different or mistyped slot.
        /// </summary>
        public static readonly PropertyData FileNameProperty = RegisterProperty("FileName", typeof(string));
        public static readonly PropertyData FileSizeProperty = RegisterProperty("FileSize", typeof(ulong));
        public static readonly PropertyData SizeInfoProperty = RegisterProperty("SizeInfo", typeof(string));
        public static readonly PropertyData SecondFileNameProperty = RegisterProperty("SecondFileName", typeof(string));
        public static readonly PropertyData FilePathProperty = RegisterProperty("FilePath", typeof(string));
        public static readonly PropertyData LongFilePathProperty = RegisterProperty("LongFilePath", typeof(string));

        public static readonly PropertyData bDoProgressProperty = RegisterProperty("bDoProgress", typeof(bool));
        public static readonly PropertyData bShowOperationProperty = RegisterProperty("bShowOperation", typeof(bool));
        public static readonly PropertyData bShowSecondFilenameProperty = RegisterProperty("bShowSecondFilename", typeof(bool));
        public static readonly PropertyData bShowSizeProperty = RegisterProperty("bShowSize", typeof(bool));
        public static readonly PropertyData CurrentProgressProperty = RegisterProperty("CurrentProgress", typeof(int));
        public static readonly PropertyData OperationImageProperty = RegisterProperty("OperationImage", typeof(System.Uri));
        public static readonly PropertyData ThumbnailImageProperty = RegisterProperty("ThumbnailImage", typeof(System.Uri));

        public static readonly PropertyData IsTransferringProperty = RegisterProperty("IsTransferring", typeof(bool));
        public static readonly PropertyData BytesTransferredProperty = RegisterProperty("BytesTransferred", typeof(ulong));

        public static readonly PropertyData IsLocalProperty = RegisterProperty("IsLocal", typeof(bool));

        public FileModel()
        {
        }

        /// <summary>
        /// Because the FileSize setter also fills SizeInfo, a model built here has its size text
        /// ready without a separate call.
        /// </summary>
        public FileModel(string fileName, UInt64 fileSize, string filePath, bool bdoProgress)
        {
            FileName = fileName;
            FileSize = fileSize;
            FilePath = filePath;
            this.bDoProgress = bdoProgress;
        }
        public string FileName
        {
            get { return GetValue<string>(FileNameProperty); }
            set { SetValue(FileNameProperty, value); }
        }
        public UInt64 FileSize
        {
            get { return GetValue<ulong>(FileSizeProperty); }
            set
            {
                // The value must be stored before the SizeInfo assignment below, because that
                // setter reads FileSize back; in the other order it would format the previous
                // size.
                SetValue(FileSizeProperty, value);
                SizeInfo = "";
            }
        }
        public string SizeInfo
        {
            get { return GetValue<string>(SizeInfoProperty); }
            // The assigned value is ignored; the stored text is always FileSize run through the fs
            // format, so 1536 gives 1.50kB and 500 gives 500.00 B.
            set { SetValue(SizeInfoProperty, String.Format(new FolderModel.FileSizeFormatProvider(), "{0:fs}", FileSize)); }
        }
        public string SecondFileName
        {
            get { return GetValue<string>(SecondFileNameProperty); }
            set { SetValue(SecondFileNameProperty, value); }
        }
        public string FilePath
        {
            get { return GetValue<string>(FilePathProperty); }
            set { SetValue(FilePathProperty, value); }
        }

        public string LongFilePath
        {
            get { return GetValue<string>(LongFilePathProperty); }
            set { SetValue(LongFilePathProperty, value); }
        }

        public bool bDoProgress
        {
            get { return GetValue<bool>(bDoProgressProperty); }
            set { SetValue(bDoProgressProperty, value); }
        }
        public bool bShowOperation
        {
            get { return GetValue<bool>(bShowOperationProperty); }
            set { SetValue(bShowOperationProperty, value); }
        }
        public bool bShowSecondFilename
        {
            get { return GetValue<bool>(bShowSecondFilenameProperty); }
            set { SetValue(bShowSecondFilenameProperty, value); }
        }
        public bool bShowSize
        {
            get { return GetValue<bool>(bShowSizeProperty); }
            set { SetValue(bShowSizeProperty, value); }
        }

        /// <summary>
        /// No range is enforced here; any int is stored as given.
        /// </summary>
        public int CurrentProgress
        {
            get { return GetValue<int>(CurrentProgressProperty); }
            set { SetValue(CurrentProgressProperty, value); }
        }
        public System.Uri OperationImage
        {
            get { return GetValue<System.Uri>(OperationImageProperty); }
            set { SetValue(OperationImageProperty, value); }
        }
        public System.Uri ThumbnailImage
        {
            get { return GetValue<System.Uri>(ThumbnailImageProperty); }
            set { SetValue(ThumbnailImageProperty, value); }
        }

        public bool IsTransferring
        {
            get { return GetValue<bool>(IsTransferringProperty); }
            set { SetValue(IsTransferringProperty, value); }
        }

        /// <summary>
        /// Nothing here limits this to FileSize or derives CurrentProgress from it; the two are set
        /// independently.
        /// </summary>
        public ulong BytesTransferred
        {
            get { return GetValue<ulong>(BytesTransferredProperty); }
            set { SetValue(BytesTransferredProperty, value); }
        }

        public bool IsLocal
        {
            get { return GetValue<bool>(IsLocalProperty); }
            set { SetValue(IsLocalProperty, value); }
        }
    }
}

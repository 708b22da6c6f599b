using System;
using System.ComponentModel;

using Catel.Data;
using Catel.MVVM;
using Catel.Messaging;

using RalleVan.Models;

namespace RalleVan.ViewModels
{
    /// <summary>
    /// File view model: one file row of the sync page. Values written here go straight through to
    /// the FileModel. While its row is shown (from Initialize to Close) it follows the per-file
    /// progress messages "S"+LongFilePath (sending) and "R"+LongFilePath (receiving), whose payload
    /// is the bytes of that file done so far, and passes the growth on as "FileProgress". May be
    /// built on a worker thread.
    /// </summary>
    public class FileViewModel : ViewModelBase
    {
        // The path whose progress messages are registered, or null.
        private string registeredPath;

        /// <summary>
        /// Initializes a new instance of the <see cref="FileViewModel" /> class.
        /// </summary>
        public FileViewModel(FileModel file)
            : base(true, false, false)
        {
            FileModel = file;
        }

        /// <summary>
        /// Gets the title of the view model.
        /// </summary>
        public override string Title
        {
            get { return "FileViewModel"; }
        }

        [Model]
        public FileModel FileModel
        {
            get { return GetValue<FileModel>(FileModelProperty); }
            private set { SetValue(FileModelProperty, value); }
        }

        public static readonly PropertyData FileModelProperty = RegisterProperty("FileModel", typeof(FileModel));

        [ViewModelToModel("FileModel")]
        public string FileName
        {
            get { return GetValue<string>(FileNameProperty); }
            set { SetValue(FileNameProperty, value); }
        }

        public static readonly PropertyData FileNameProperty = RegisterProperty("FileName", typeof(string));

        [ViewModelToModel("FileModel")]
        public ulong FileSize
        {
            get { return GetValue<ulong>(FileSizeProperty); }
            set { SetValue(FileSizeProperty, value); }
        }

        public static readonly PropertyData FileSizeProperty = RegisterProperty("FileSize", typeof(ulong));

        [ViewModelToModel("FileModel")]
        public string SizeInfo
        {
            get { return GetValue<string>(SizeInfoProperty); }
            set { SetValue(SizeInfoProperty, value); }
        }

        public static readonly PropertyData SizeInfoProperty = RegisterProperty("SizeInfo", typeof(string));

        [ViewModelToModel("FileModel")]
        public string SecondFileName
        {
            get { return GetValue<string>(SecondFileNameProperty); }
            set { SetValue(SecondFileNameProperty, value); }
        }

        public static readonly PropertyData SecondFileNameProperty = RegisterProperty("SecondFileName", typeof(string));

        [ViewModelToModel("FileModel")]
        public string FilePath
        {
            get { return GetValue<string>(FilePathProperty); }
            set { SetValue(FilePathProperty, value); }
        }

        public static readonly PropertyData FilePathProperty = RegisterProperty("FilePath", typeof(string));

        /// <summary>
        /// The file's path in the long form the library reports progress with.
        /// </summary>
        [ViewModelToModel("FileModel")]
        public string LongFilePath
        {
            get { return GetValue<string>(LongFilePathProperty); }
            set { SetValue(LongFilePathProperty, value); }
        }

        public static readonly PropertyData LongFilePathProperty = RegisterProperty("LongFilePath", typeof(string));

        [ViewModelToModel("FileModel")]
        public bool bDoProgress
        {
            get { return GetValue<bool>(bDoProgressProperty); }
            set { SetValue(bDoProgressProperty, value); }
        }

        public static readonly PropertyData bDoProgressProperty = RegisterProperty("bDoProgress", typeof(bool));

        [ViewModelToModel("FileModel")]
        public bool bShowOperation
        {
            get { return GetValue<bool>(bShowOperationProperty); }
            set { SetValue(bShowOperationProperty, value); }
        }

        public static readonly PropertyData bShowOperationProperty = RegisterProperty("bShowOperation", typeof(bool));

        [ViewModelToModel("FileModel")]
        public bool bShowSecondFilename
        {
            get { return GetValue<bool>(bShowSecondFilenameProperty); }
            set { SetValue(bShowSecondFilenameProperty, value); }
        }

        public static readonly PropertyData bShowSecondFilenameProperty = RegisterProperty("bShowSecondFilename", typeof(bool));

        [ViewModelToModel("FileModel")]
        public bool bShowSize
        {
            get { return GetValue<bool>(bShowSizeProperty); }
            set { SetValue(bShowSizeProperty, value); }
        }

        public static readonly PropertyData bShowSizeProperty = RegisterProperty("bShowSize", typeof(bool));

        /// <summary>
        /// Percent of the file done, 0 to 100.
        /// </summary>
        [ViewModelToModel("FileModel")]
        public int CurrentProgress
        {
            get { return GetValue<int>(CurrentProgressProperty); }
            set { SetValue(CurrentProgressProperty, value); }
        }

        public static readonly PropertyData CurrentProgressProperty = RegisterProperty("CurrentProgress", typeof(int));

        [ViewModelToModel("FileModel")]
        public Uri OperationImage
        {
            get { return GetValue<Uri>(OperationImageProperty); }
            set { SetValue(OperationImageProperty, value); }
        }

        public static readonly PropertyData OperationImageProperty = RegisterProperty("OperationImage", typeof(Uri));

        [ViewModelToModel("FileModel")]
        public Uri ThumbnailImage
        {
            get { return GetValue<Uri>(ThumbnailImageProperty); }
            set { SetValue(ThumbnailImageProperty, value); }
        }

        public static readonly PropertyData ThumbnailImageProperty = RegisterProperty("ThumbnailImage", typeof(Uri));

        [ViewModelToModel("FileModel")]
        public bool IsTransferring
        {
            get { return GetValue<bool>(IsTransferringProperty); }
            set { SetValue(IsTransferringProperty, value); }
        }

        public static readonly PropertyData IsTransferringProperty = RegisterProperty("IsTransferring", typeof(bool));

        [ViewModelToModel("FileModel")]
        public ulong BytesTransferred
        {
            get { return GetValue<ulong>(BytesTransferredProperty); }
            set { SetValue(BytesTransferredProperty, value); }
        }

        public static readonly PropertyData BytesTransferredProperty = RegisterProperty("BytesTransferred", typeof(ulong));

        [ViewModelToModel("FileModel")]
        public bool IsLocal
        {
            get { return GetValue<bool>(IsLocalProperty); }
            set { SetValue(IsLocalProperty, value); }
        }

        public static readonly PropertyData IsLocalProperty = RegisterProperty("IsLocal", typeof(bool));

        /// <summary>
        /// A new LongFilePath moves the progress registration from the old path to the new one.
        /// </summary>
        private void OnOwnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "LongFilePath")
                RegisterProgress(LongFilePath);
        }

        /// <summary>
        /// The row is shown on page 3: it follows its file's progress messages, also for a
        /// LongFilePath set later.
        /// </summary>
        protected override void Initialize()
        {
            PropertyChanged += OnOwnPropertyChanged;
            RegisterProgress(LongFilePath);
        }

        /// <summary>
        /// The row is gone from page 3: it stops answering its file's progress messages.
        /// </summary>
        protected override void Close()
        {
            PropertyChanged -= OnOwnPropertyChanged;
            RegisterProgress(null);
        }

        private void RegisterProgress(string path)
        {
            if (path == registeredPath)
                return;
            IMessageMediator messageMediator = this.GetService<IMessageMediator>();
            if (registeredPath != null)
            {
                messageMediator.Unregister<ulong>(this, OnFileProgress, "S" + registeredPath);
                messageMediator.Unregister<ulong>(this, OnFileProgress, "R" + registeredPath);
            }
            registeredPath = path;
            if (path != null)
            {
                messageMediator.Register<ulong>(this, OnFileProgress, "S" + path);
                messageMediator.Register<ulong>(this, OnFileProgress, "R" + path);
            }
        }

        /// <summary>
        /// bytes: this file's bytes done so far. Only the growth since the last message is passed on,
        /// so SyncViewModel can add up the payloads; a second view model of the same FileModel sees
        /// BytesTransferred already updated and passes on nothing.
        /// </summary>
        private void OnFileProgress(ulong bytes)
        {
            ulong previous = BytesTransferred;
            ulong delta = bytes > previous ? bytes - previous : 0;
            BytesTransferred = bytes;
            ulong size = FileSize;
            CurrentProgress = (size == 0 || bytes >= size) ? 100 : (int)(bytes * 100 / size);
            IsTransferring = bytes < size;
            IMessageMediator messageMediator = this.GetService<IMessageMediator>();
            messageMediator.SendMessage<ulong>(delta, "FileProgress");
        }
    }
}

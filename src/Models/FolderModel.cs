/*
 * Describes one folder, local or reached through a numbered connection, and fills in its file
 * count, subfolder count and total size on demand. UpdateFolder hands the work to a thread-pool
 * thread. There, PerformLocalUpdateFolder walks the disk through the recursive FullDirList, or
 * PerformRemoteUpdateFolder asks the connection for a listing and reads its XML summary while
 * following mediator progress messages. Both paths zero the counts, raise bDoProgress and collapse
 * ShowGraphic first, then reverse that at the end. Setting counts or size rebuilds the FilesInfo
 * and SizeInfo text, the latter through the nested FileSizeFormatProvider.
 */
using Catel.Data;
using Catel.IoC;
using Catel.Messaging;
using ElretraUltrasyncLib;
using System;
using System.Globalization;
using System.IO;
using System.Runtime.Serialization;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using System.Xml;
using TraceTool;

namespace RalleVan.Models
{
    /// <summary>
    /// Goes with the protected SerializationInfo constructor below, which leaves all restoring to
    /// the base class.
    /// </summary>
    [System.Serializable()]
    public class FolderModel : ModelBase
    {
        public static readonly PropertyData FolderRootProperty = RegisterProperty("FolderRoot", typeof(string));
        public static readonly PropertyData FolderRemainderProperty = RegisterProperty("FolderRemainder", typeof(string));
        public static readonly PropertyData FolderNameProperty = RegisterProperty("FolderName", typeof(string));
        public static readonly PropertyData NumberOfFilesProperty = RegisterProperty("NumberOfFiles", typeof(int));
        public static readonly PropertyData NumberOfSubfoldersProperty = RegisterProperty("NumberOfSubfolders", typeof(int));
        public static readonly PropertyData FilesInfoProperty = RegisterProperty("FilesInfo", typeof(string), string.Empty);
        public static readonly PropertyData FolderSizeProperty = RegisterProperty("FolderSize", typeof(ulong));
        public static readonly PropertyData SizeInfoProperty = RegisterProperty("SizeInfo", typeof(string));
        public static readonly PropertyData ImageUriProperty = RegisterProperty("ImageUri", typeof(System.Uri));
        public static readonly PropertyData bDoProgressProperty = RegisterProperty("bDoProgress", typeof(bool));
        /// <summary>
        /// Collapsed is also the state both update methods set while a count is running.
        /// </summary>
        public static readonly PropertyData ShowGraphicProperty = RegisterProperty("ShowGraphic", typeof(Visibility), Visibility.Collapsed);

        public static readonly PropertyData FolderTypeProperty = RegisterProperty("FolderType", typeof(FolderTypes));

        /// <summary>
        /// Members carry explicit numbers, so inserting a member does not renumber the others.
        /// </summary>
        public enum FolderTypes
        {
            Regular   = 0,
            Drive     = 1,
            Pictures  = 2,
            Music     = 3,
            Video     = 4,
            Documents = 5,
            Desktop   = 6,
            Other     = 7
        }

        public static readonly PropertyData IsLocalProperty = RegisterProperty("IsLocal", typeof(bool));
        public static readonly PropertyData ConnectionIDProperty = RegisterProperty("ConnectionID", typeof(int));
        public static readonly PropertyData bIsRootProperty = RegisterProperty("bIsRoot", typeof(bool));

        /// <summary>
        /// Formats a byte count for String.Format with the fs specifier, using the largest binary
        /// unit the value strictly exceeds; other specifiers and string arguments fall back to the
        /// argument's own formatting.
        /// </summary>
        public class FileSizeFormatProvider : IFormatProvider, ICustomFormatter
        {
            /// <summary>
            /// Each unit step is a factor of 1024, held as decimal so the division keeps its
            /// fraction.
            /// </summary>
            private static readonly decimal OneKiloByte = 1024M;
            private static readonly decimal OneMegaByte = OneKiloByte * 1024M;
            private static readonly decimal OneGigaByte = OneMegaByte * 1024M;
            private const string fileSizeFormat = "fs";

            /// <summary>
            /// String.Format asks the provider for an ICustomFormatter; returning this sends every
            /// placeholder through Format below, and null for other types leaves them to the
            /// runtime defaults.
            /// </summary>
            public object GetFormat(Type formatType)
            {
                if (formatType == typeof(ICustomFormatter))
                    return this;
                return null;
            }

            public string Format(string format, object arg, IFormatProvider formatProvider)
            {
                // Only specifiers starting with fs are handled here; a null or other specifier
                // such as N0 goes to the default path.
                if (format == null || !format.StartsWith(fileSizeFormat))
                {
                    return DefaultFormat(format, arg, formatProvider);
                }

                // Strings go to default formatting before conversion, so numeric text is printed
                // as it stands rather than read as a size.
                if (arg is string)
                {
                    return DefaultFormat(format, arg, formatProvider);
                }

                decimal size;

                // Values with no decimal conversion, such as a DateTime, throw
                // InvalidCastException here and are printed the default way.
                try
                {
                    size = Convert.ToDecimal(arg);
                }
                catch (InvalidCastException)
                {
                    return DefaultFormat(format, arg, formatProvider);
                }

                string suffix;
                // The comparisons are strict, so a value exactly on a boundary stays in the
                // smaller unit: 1024 prints in bytes, and 1048576 prints as 1,024.00kB under a
                // culture that groups thousands with commas.
                if (size > OneGigaByte)
                {
                    size /= OneGigaByte;
                    suffix = "GB";
                }
                else if (size > OneMegaByte)
                {
                    size /= OneMegaByte;
                    suffix = "MB";
                }
                else if (size > OneKiloByte)
                {
                    size /= OneKiloByte;
                    suffix = "kB";
                }
                else
                {
                    suffix = " B";
                }

                // Whatever follows fs is the number of decimals, and plain fs means two, so 1536
                // with fs1 gives 1.5kB. The composed N format uses the current culture, not the
                // formatProvider argument.
                string precision = format.Substring(2);
                if (String.IsNullOrEmpty(precision)) precision = "2";
                return String.Format("{0:N" + precision + "}{1}", size, suffix);
            }

            private static string DefaultFormat(string format, object arg, IFormatProvider formatProvider)
            {
                IFormattable formattableArg = arg as IFormattable;
                if (formattableArg != null)
                {
                    return formattableArg.ToString(format, formatProvider);
                }
                return arg.ToString();
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="FolderModel"/> class.
        /// </summary>
        public FolderModel()
        {
            
        }

        /// <summary>
        /// Copies ten values from another model; FolderType, IsLocal and bIsRoot are not copied.
        /// The counts and size go through their setters, so the copy rebuilds its own FilesInfo and
        /// SizeInfo.
        /// </summary>
        public FolderModel(FolderModel folderModel)
        {
            FolderRoot = folderModel.FolderRoot;
            FolderRemainder = folderModel.FolderRemainder;
            FolderName = folderModel.FolderName;
            ConnectionID = folderModel.ConnectionID;
            NumberOfFiles = folderModel.NumberOfFiles;
            NumberOfSubfolders = folderModel.NumberOfSubfolders;
            FolderSize = folderModel.FolderSize;
            ImageUri = folderModel.ImageUri;
            bDoProgress = folderModel.bDoProgress;
            ShowGraphic = folderModel.ShowGraphic;
        }

        /// <summary>
        /// Each count setter rebuilds FilesInfo from both current counts, so the text is final only
        /// once NumberOfSubfolders has been assigned after NumberOfFiles.
        /// </summary>
        public FolderModel(string folderRoot, string folderName, int numberOfFiles, int numberOfSubfolders, ulong folderSize, 
            System.Uri imageUri, bool bdoProgress, Visibility showGraphic, int connectionID)
        {
            FolderRoot = folderRoot;
            FolderName = folderName;
            NumberOfFiles = numberOfFiles;
            NumberOfSubfolders = numberOfSubfolders;
            FolderSize = folderSize;
            ImageUri = imageUri;
            this.bDoProgress = bdoProgress;
            this.ShowGraphic = showGraphic;
            ConnectionID = connectionID;
        }

        public FolderModel(string folderRoot, string folderName, System.Uri defaultBitmapUri, int connectionID)
        {
            FolderRoot = folderRoot;
            FolderName = folderName;
            ImageUri = defaultBitmapUri;
            ConnectionID = connectionID;
        }

        /// <summary>
        /// Releasing first keeps a repeated call from registering the handlers twice, which would
        /// apply each message twice. Each of the three tags is routed to the handler that
        /// overwrites the matching count or size.
        /// </summary>
        private void SetupMessages()
        {
            IServiceLocator serviceLocator = ServiceLocator.Default;
            var mediator = serviceLocator.ResolveType<IMessageMediator>();
            ReleaseMessages();
            mediator.Register<int>(this, OnFileProgress, "RemoteFiles");
            mediator.Register<int>(this, OnFolderProgress, "RemoteFolders");
            mediator.Register<UInt64>(this, OnSizeProgress, "RemoteSize");
        }

        /// <summary>
        /// Stops following the listing progress messages.
        /// </summary>
        private void ReleaseMessages()
        {
            var mediator = ServiceLocator.Default.ResolveType<IMessageMediator>();
            mediator.Unregister<int>(this, OnFileProgress, "RemoteFiles");
            mediator.Unregister<int>(this, OnFolderProgress, "RemoteFolders");
            mediator.Unregister<UInt64>(this, OnSizeProgress, "RemoteSize");
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="FolderModel"/> class.
        /// </summary>
        /// <param name="info">The <see cref="SerializationInfo"/> that contains the serialized object data.</param>
        /// <param name="context">The destination context of the serialized object.</param>
        protected FolderModel(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
        public string FolderRoot
        {
            get { return GetValue<string>(FolderRootProperty); }
            set { SetValue(FolderRootProperty, value); }
        }

        public string FolderRemainder
        {
            get { return GetValue<string>(FolderRemainderProperty); }
            set { SetValue(FolderRemainderProperty, value); }
        }

        public string FolderName
        {
            get { return GetValue<string>(FolderNameProperty); }
            set { SetValue(FolderNameProperty, value); }
        }

        public int NumberOfFiles
        {
            get { return GetValue<int>(NumberOfFilesProperty); }
            set { SetValue(NumberOfFilesProperty, value);FilesInfo = ""; }
        }

        public int NumberOfSubfolders
        {
            get { return GetValue<int>(NumberOfSubfoldersProperty); }
            set { SetValue(NumberOfSubfoldersProperty, value); FilesInfo = ""; }
        }

        public string FilesInfo
        {
            get { return GetValue<string>(FilesInfoProperty); }
            set { SetValue(FilesInfoProperty, NumberOfFiles + " Files, " + NumberOfSubfolders + " Folders");}
        }

        public ulong FolderSize
        {
            get { return GetValue<ulong>(FolderSizeProperty); }
            set { SetValue(FolderSizeProperty, value); SizeInfo = ""; }
        }

        public string SizeInfo
        {
            get { return GetValue<string>(SizeInfoProperty); }
            set { SetValue(SizeInfoProperty, String.Format(new FileSizeFormatProvider(), "{0:fs}", FolderSize)); }
        }

        public System.Uri ImageUri
        {
            get { return GetValue<System.Uri>(ImageUriProperty); }
            set { SetValue(ImageUriProperty, value); }
        }

        public bool bDoProgress
        {
            get { return GetValue<bool>(bDoProgressProperty); }
            set { SetValue(bDoProgressProperty, value); }
        }

        public Visibility ShowGraphic
        {
            get { return GetValue<Visibility>(ShowGraphicProperty); }
            set { SetValue(ShowGraphicProperty, value); }
        }

        public FolderTypes FolderType
        {
            get { return GetValue<FolderTypes>(FolderTypeProperty); }
            set { SetValue(FolderTypeProperty, value); }
        }

        public bool IsLocal
        {
            get { return GetValue<bool>(IsLocalProperty); }
            set { SetValue(IsLocalProperty, value); }
        }

        public int ConnectionID
        {
            get { return GetValue<int>(ConnectionIDProperty); }
            set { SetValue(ConnectionIDProperty, value); }
        }

        public bool bIsRoot
        {
            get { return GetValue<bool>(bIsRootProperty); }
            set { SetValue(bIsRootProperty, value); }
        }

        /// <summary>
        /// Returns at once; the counting runs on a thread-pool thread, so the properties change and
        /// raise their notifications on that thread rather than the caller's.
        /// </summary>
        public void UpdateFolder()
        {
            if (IsLocal == true)
            {
                ThreadPool.QueueUserWorkItem(o => PerformLocalUpdateFolder());
            }
            else
            {
                ThreadPool.QueueUserWorkItem(o => PerformRemoteUpdateFolder());
            }
        }

        public void PerformRemoteUpdateFolder()
        {
            try
            {

                // A null name is replaced with ? so the error trace below always has a name to
                // print.
                if (FolderName == null) FolderName = "?";
                // Progress messages arriving during the listing overwrite the counts as they come
                // in, until the listing ends.
                SetupMessages();

                // Old totals are cleared before the connection is asked, so they do not show
                // during the listing and progress messages start from zero.
                NumberOfFiles = 0;
                NumberOfSubfolders = 0;
                FolderSize = 0;
                ShowGraphic = Visibility.Collapsed;
                bDoProgress = true;

                string folderPath = FolderRoot + FolderRemainder;
                // If no connection exists for this ConnectionID the listing is skipped, but the
                // method still ends by clearing bDoProgress and showing the graphic, with the
                // counts as zeroed above.
                ultrasyncConnection connection = App.Singleton.Ultrasynclib.GetConnection(ConnectionID);
                if (connection != null)
                {
                    String filepath;
                    // An empty root and remainder means the top level, where only directories
                    // matching * are listed; any other path is listed with its files and payload.
                    if (FolderRoot + FolderRemainder != "")
                    {
                        filepath = connection.List(folderPath, ElretraUltrasyncLib.ListFlags.CalculatePayload | ElretraUltrasyncLib.ListFlags.DirectoriesAndFiles, -1, -1, -1);
                    }
                    else
                    {
                        filepath = connection.List("*", ElretraUltrasyncLib.ListFlags.DirectoriesOnly, 1, -1, -1);
                    }
                    // List hands back the path of the XML result to load; a null result skips
                    // reading entirely.
                    if (filepath != null)
                    {
                        TraceTool.TTrace.Debug.Send(string.Format("List file: {0}", filepath));
                        XmlDocument xmlDoc = new XmlDocument();
                        // With no resolver, external entities and DTD references in the listing
                        // are not fetched while it loads.
                        xmlDoc.XmlResolver = null;
                        xmlDoc.Load(filepath);
                        // A missing Summary leaves the counts as they stand, which may include
                        // values set by progress messages.
                        XmlElement summary = (XmlElement)xmlDoc.DocumentElement.SelectSingleNode("/Response/LS/Summary");
                        if (summary != null)
                        {
                            // GetAttribute returns an empty string for a missing attribute, which
                            // Convert.ToInt32 rejects with the FormatException caught below.
                            String dirs = summary.GetAttribute("dirs");
                            String files = summary.GetAttribute("files");
                            String totalBytes = summary.GetAttribute("totalBytes");
                            try
                            {
                                // The reported dirs count is reduced by one, so dirs="5" gives 4.
                                // If files then fails to parse, that new subfolder count stays
                                // while files and size keep their earlier values.
                                NumberOfSubfolders = Convert.ToInt32(dirs) - 1;
                                NumberOfFiles = Convert.ToInt32(files);
                                // totalBytes is read as hexadecimal with no 0x prefix: "1A00"
                                // gives 6656 bytes.
                                UInt64 totalBytesUint = UInt64.Parse(totalBytes, System.Globalization.NumberStyles.AllowHexSpecifier);

                                FolderSize = totalBytesUint;
                            }
                            catch (FormatException)
                            {
                                TraceTool.TTrace.Debug.Send("Input string is not a sequence of digits.");
                            }
                            TraceTool.TTrace.Debug.Send(String.Format("Dirs: {0} - Files: {1} - totalBytes: {2}", dirs, files, totalBytes));
                        }
                    }
                }
            }
            catch(Exception e)
            {
                // Any other failure, such as a parse overflow or an unreadable file, is only
                // traced, and control falls through to the cleanup below.
                TraceTool.TTrace.Error.Send(String.Format("Unexpected exception listing: {0}, {1}", FolderName, e.Message));
            }

            // The listing is over, so the progress of a later listing is not this folder's.
            ReleaseMessages();

            bDoProgress = false;
            ShowGraphic = Visibility.Visible;
        }

        /// <summary>
        /// Adds every file under dir to the running totals, counting each subdirectory before
        /// recursing into it. Totals build on the current values, so callers zero them first. For
        /// example, a folder with files of 10 and 20 bytes and one subfolder holding a 5-byte file
        /// ends at 3 files, 1 subfolder and 35 bytes.
        /// </summary>
        public void FullDirList(DirectoryInfo dir, string searchPattern)
        {
            // Get the Files
            try
            {
                // Each file goes through the setters, so FilesInfo and SizeInfo are rebuilt and
                // change notifications raised once per file.
                foreach (FileInfo file in dir.GetFiles(searchPattern))
                {
                    //we got another file, so account for size and count
                    FolderSize = FolderSize + (ulong)file.Length;
                    NumberOfFiles = NumberOfFiles + 1;
                }
            }
            catch
            {
                TraceTool.TTrace.Error.Send(String.Format("Directory {0}  \n could not be accessed!!!!", dir.FullName));
                // Undoes the subfolder increment made by the caller for a directory whose files
                // cannot be listed; the top-level call (count still 0) made none.
                if (NumberOfSubfolders > 0)
                {
                    NumberOfSubfolders = NumberOfSubfolders - 1;
                }
                // If we cant access the directory, we just return.
                return;
            }

            // Runs outside the try, so an exception while listing subdirectories goes to the
            // caller, which stops the count there.
            foreach (DirectoryInfo d in dir.GetDirectories())
            {
                NumberOfSubfolders = NumberOfSubfolders + 1;
                FullDirList(d, searchPattern);
            }
        }

        //We need to call this on a different thread (ideally a thread-pool thread) because local updates can be expensive and blocking.
        public void PerformLocalUpdateFolder()
        {
            // Starts like the remote path, but registers no messages because the counts are
            // updated directly as the walk goes.
            if (FolderName == null) FolderName = "?";

            NumberOfFiles = 0;
            NumberOfSubfolders = 0;
            FolderSize = 0;
            ShowGraphic = Visibility.Collapsed;
            bDoProgress = true;

            if (FolderRoot + FolderRemainder != "")
            {
                NumberOfSubfolders = 0;

                DirectoryInfo dir = new DirectoryInfo(FolderRoot + FolderRemainder);

                // Call FullDirList
                try
                {
                    // An exception escaping FullDirList, for example from GetDirectories, is
                    // written to the console and the partial totals are kept.
                    FullDirList(dir, "*");
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.Message);
                }

            }
            else
            {
                //Start with all of the Drives

                DriveInfo[] allDrives = DriveInfo.GetDrives();

                // With no folder path the drives are summarised instead: NumberOfFiles counts
                // ready drives and FolderSize sums their free space. Two ready drives with 100 and
                // 50 bytes free give 2 and 150; drives not ready are skipped.
                foreach (DriveInfo d in allDrives)
                {
                    if (d.IsReady == true)
                    {
                        FolderSize = FolderSize + (ulong)d.AvailableFreeSpace;
                        NumberOfFiles = NumberOfFiles + 1;
                    }
                }
            }

            bDoProgress = false;
            ShowGraphic = Visibility.Visible;
        }

        /// <summary>
        /// Pushes a nested frame on the current thread's dispatcher and queues ExitFrame at
        /// Background priority, so work queued at higher priorities runs before this returns.
        /// </summary>
        public void DoEvents()
        {
            DispatcherFrame frame = new DispatcherFrame();
            Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background, new DispatcherOperationCallback(ExitFrame), frame);
            Dispatcher.PushFrame(frame);
        }
        /// <summary>
        /// Setting Continue to false ends the frame pushed by DoEvents; the null return only
        /// satisfies the DispatcherOperationCallback signature.
        /// </summary>
        public object ExitFrame(object f)
        {
            ((DispatcherFrame)f).Continue = false;

            return null;
        }

        /// <summary>
        /// These handlers replace rather than add to the counts, and each assignment rebuilds
        /// FilesInfo or SizeInfo. They fire only between SetupMessages and ReleaseMessages in
        /// PerformRemoteUpdateFolder.
        /// </summary>
        private void OnFileProgress(int files)
        {
            NumberOfFiles = files;
        }

        private void OnFolderProgress(int folders)
        {
            NumberOfSubfolders = folders;
        }
        private void OnSizeProgress(ulong bytes)
        {
            FolderSize = bytes;
        }
    }
}

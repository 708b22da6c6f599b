/*
 * Drives a folder sync between two devices in three stages: it records the chosen folder pairs in
 * a named sync job, runs a preview on a background worker, and then either runs the sync at once
 * or leaves it to OnStart. The worker reads the preview XML that the connection produces and
 * passes each PUT, GET, DELETE and COPYMOVE entry to ProcessNode. ProcessNode builds file entries,
 * or hands conflicts to ProcessConflict, which adds them to the shared conflict dialog model.
 * Progress reports carry file entries back to the UI thread, which adds them to ToFiles or
 * FromFiles. Message-mediator handlers count file events and drive the overall progress figure,
 * and a completion summary is shown from the accumulated totals. ResetScreen clears the lists,
 * totals and conflict pairs between runs.
 */
#region Using Directives

using System;
using Catel.MVVM;
using Catel.Data;
using Catel.MVVM.Services;
using Catel.Messaging;
using System.Collections.ObjectModel;
using System.Windows;
using RalleVan.Models;
using Catel.IoC;
using System.Windows.Threading;
using System.IO;
using RalleVan;
using ElretraUltrasyncLib;
using TraceTool;
using System.Windows.Forms;
using RalleVan.Common;
using System.Xml;
using System.Diagnostics;
using System.ComponentModel;
using RalleVan.Localization;

#endregion

namespace RalleVan.ViewModels
{
    /// <summary>
    /// SyncModel view model.
    /// </summary>
    public class SyncViewModel : ViewModelBase
    {
        #region Fields
       
        /// <summary>
        /// Sum of the byte sizes of every entry the preview lists plus the sizes of conflict files
        /// chosen for transfer; OnProgress divides by it and the completion summary reports it as
        /// bytes transferred.
        /// </summary>
        public ulong TotalFileSize = 0;
        /// <summary>
        /// Running total of the byte counts from "FileProgress" messages, capped at TotalFileSize
        /// by OnProgress and zeroed by ResetScreen.
        /// </summary>
        ulong TransferredSoFar{get;set;}

        /// <summary>
        /// Set by OnProgress once the transferred total reaches TotalFileSize, and cleared again by
        /// OnStart before each sync.
        /// </summary>
        bool isComplete = false;
        /// <summary>
        /// Worker for the preview stage; DoWork runs off the UI thread, while its progress and
        /// completion events handle the collections and the wait indicator.
        /// </summary>
        private readonly BackgroundWorker bwFileList;
        /// <summary>
        /// Elapsed stopwatch time, copied in OnProgress when the transfer total is reached and
        /// passed to the completion summary.
        /// </summary>
        public TimeSpan transferTime;

        /// <summary>
        /// Restarted by OnStart just before PerformSync and stopped by OnCancel, so its reading
        /// covers a single sync.
        /// </summary>
        readonly Stopwatch stopWatch;

        /// <summary>
        /// Folder that holds the preview file, worked out by DoWork; ProcessNode and
        /// ProcessConflict put fetched remote thumbnails there.
        /// </summary>
        private string thumbDir;
        /// <summary>
        /// Connection for ConnectionID, fetched again on each worker run and set to null after a
        /// sync that runs directly inside the worker.
        /// </summary>
        private ultrasyncConnection ultrasyncConnection;

        /// <summary>
        /// One conflict dialog model lives for the whole life of this view model; ProcessConflict
        /// adds pairs to it, DoWork shows it, and ResetScreen empties it.
        /// </summary>
        readonly ConflictDialogViewModel cdvm;
        /// <summary>
        /// Cleared at the start of every worker run and set by ProcessNode when any preview entry
        /// has a ConflictType attribute.
        /// </summary>
        bool bConflicts = false;

        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="SyncViewModel"/> class.
        /// </summary>
        public SyncViewModel()
            : base(true,false,false )
        {
            // Starts as an empty list so UpdateFromFolderPairs can update it by index before any
            // model is attached.
            SyncFolderPairs = new ObservableCollection<SyncFolderPairModel>();

            // Each handler is removed before it is added, so this instance holds each topic
            // registration once at most; the topic strings must match the ones the senders use.
            IMessageMediator messageMediator = ServiceLocator.ResolveType<IMessageMediator>();
            messageMediator.Unregister<ulong>(this, OnProgress, "FileProgress");
            messageMediator.Unregister<int>(this, OnSyncComplete, "SyncComplete");
            messageMediator.Unregister<int>(this, OnDeleted, "FileDeleted");
            messageMediator.Unregister<int>(this, OnRenamed, "FileRenamed");
            messageMediator.Unregister<int>(this, OnSent, "FileSent");
            messageMediator.Unregister<int>(this, OnReceived, "FileReceived");

            // "FileProgress" carries a byte count as ulong, and each of the other five topics
            // carries an int that its handler ignores.
            messageMediator.Register<ulong>(this, OnProgress, "FileProgress");
            messageMediator.Register<int>(this, OnSyncComplete, "SyncComplete");
            messageMediator.Register<int>(this, OnDeleted, "FileDeleted");
            messageMediator.Register<int>(this, OnRenamed, "FileRenamed");
            messageMediator.Register<int>(this, OnSent, "FileSent");
            messageMediator.Register<int>(this, OnReceived, "FileReceived");

            // The counters start at zero and are zeroed again each time the worker completes.
            FilesDeleted = 0;
            FilesRenamed = 0;
            FilesSent = 0;
            FilesReceived = 0;
            // The stopwatch is created once and reused; OnStart resets it before each sync.
            stopWatch = new Stopwatch();
            // The "ALL" pair goes into the conflict model as its AllPair, while real conflicts go
            // into ConflictPairs. Both sides are named "ALL" and use the same image, and only the
            // right side is flagged as local.
            ConflictFileModel allLeft = new ConflictFileModel();
            allLeft.FileName = "ALL";
            allLeft.ThumbnailImage = new Uri("pack://application:,,,/Assets/All.png");
            allLeft.FileSize = 1;
            
            ConflictFileModel allRight = new ConflictFileModel();
            allRight.FileName = "ALL";
            allRight.ThumbnailImage = new Uri("pack://application:,,,/Assets/All.png");
            allRight.IsLocal = true;
            allRight.FileSize = 1;
            // Left is the plain "ALL" model and right is the one marked local.
            ConflictPairModel allPair = new ConflictPairModel(allLeft, allRight);

            ConflictModel conflictModel = new ConflictModel();
            conflictModel.AllPair = allPair;
            
            // The conflict dialog view model is built once around this conflict model, so
            // conflicts from different previews go into the same ConflictPairs list until
            // ResetScreen clears it.
            cdvm = new ConflictDialogViewModel(conflictModel);
            
            // ProgressChanged puts entries reported with 0 into ToFiles and all others into
            // FromFiles.
            FromFiles = new ObservableCollection<FileModel>();
            ToFiles = new ObservableCollection<FileModel>();

            Device1 = new MyDeviceModel();
            Device2 = new MyDeviceModel();
            // WorkerReportsProgress is enabled after the handlers are attached, which is required
            // before ReportProgress can be called inside DoWork.
            bwFileList = new BackgroundWorker();

            // Preview stage, started by UpdateFromFolderPairs with the SyncJobObject as its
            // argument.
            bwFileList.DoWork += (sender, args) =>
            {
                // Stays true only if no file entry was reported and no conflict was resolved; in
                // that case the worker runs the sync itself.
                bool bNoFiles = true;
                bConflicts = false;
                // The argument is the job object that UpdateFromFolderPairs passed to
                // RunWorkerAsync.
                SyncJobObject syncJob = (SyncJobObject)args.Argument;
                // The connection is fetched inside the worker, so ConnectionID must already be set
                // when the worker starts.
                ultrasyncConnection = App.Singleton.Ultrasynclib.GetConnection(ConnectionID);

                // InitializeSync runs the preview for the job; only after it succeeds is
                // previewFile read.
                if (ultrasyncConnection.InitializeSync(syncJob))
                {
                    //if previewfile finished successfully then preview file will contain the name of the preview file if an error occured then there will be no name and this will return an empty string
                    string PreviewFile = ultrasyncConnection.previewFile;
                    
                    //this should never happen but to protect against microsoft doing something unexpected I'm going to put protection here.
                    if (!string.IsNullOrEmpty(PreviewFile))
                    {
                        // thumbDir is everything before the last '/' or '\', e.g. "x/y/preview.xml"
                        // gives "x/y", and "." for a bare file name. Remote thumbnails are fetched
                        // into that folder.
                        int lastslash = PreviewFile.LastIndexOfAny(new char[] { '/', '\\' });
                        thumbDir = lastslash < 0 ? "." : PreviewFile.Substring(0, lastslash);
                        TTrace.Debug.Send(String.Format("Preview file: {0}", PreviewFile));
                        // The whole preview document is loaded, then written back out to a string
                        // so the trace log gets a copy of its XML.
                        XmlDocument doc = new XmlDocument();
                        doc.Load(PreviewFile);
                        // Both writers are disposed at the end of the using blocks; Flush runs
                        // first so that every part of the XML is already in the StringWriter when
                        // its buffer is read.
                        using (StringWriter sw = new StringWriter())
                        using (XmlWriter xw = XmlWriter.Create(sw))
                        {
                            doc.WriteTo(xw);
                            xw.Flush();
                            TTrace.Debug.SendXml("Preview", sw.GetStringBuilder().ToString());
                        }
							
                        // SelectSingleNode with "/Preview" is an absolute path, so it looks for a
                        // root element named Preview no matter which node it is called on.
                        XmlElement root = doc.DocumentElement;
                        XmlNode previewnode = doc.DocumentElement.SelectSingleNode("/Preview");

                        // Entries are handled by kind in a fixed order (0 PUT, 1 GET, 2 DELETE, 3
                        // COPYMOVE), and the number of each kind is passed on as nodetype to
                        // choose remote flags and icons.
                        for (int nodetype = 0; nodetype < 4; nodetype++)
                        {
                            XmlNodeList nodelist;
                            switch( nodetype )
                            {
                                // Case labels 0 through 3 cover every value the loop can produce,
                                // so the default branch cannot be reached.
                                case 0:
                                nodelist = previewnode.SelectNodes("PUT");
                                break;
                                case 1:
                                nodelist = previewnode.SelectNodes("GET");
                                break;
                                case 2:
                                nodelist = previewnode.SelectNodes("DELETE");
                                break;
                                case 3:					
                                nodelist = previewnode.SelectNodes("COPYMOVE");
                                break;
                                default:
                                return;
                            }

                            //This loop will process the nodes of the current type
                            foreach (XmlElement node in nodelist)
                            {
                                // bNoFiles is passed by reference, so the first file entry that
                                // ProcessNode reports turns it false for the whole run.
                                ProcessNode(node, nodetype, ref bNoFiles);
                            }
                        }
                    }

                    //after preview we need to check if there were conflicts.
                    if (bConflicts)
                    {
                        //we have data so hide wait screen
                        IPleaseWaitService wait = GetService<IPleaseWaitService>();
                        // The wait indicator is hidden before the modal conflict dialog opens.
                        wait.Hide();
                        //show conflict screen
                        Dispatcher uiDispatcher = System.Windows.Application.Current.Dispatcher;
                        // Invoke is synchronous, so the worker thread waits here until the dialog
                        // is closed and every conflict has been resolved.
                        uiDispatcher.Invoke((Action)(() =>
                        {
                            try
                            {

                                IUIVisualizerService visService = GetService<IUIVisualizerService>();
                                bool? dialogResult = false;
                                cdvm.ConflictModel.Device1 = Device1;
                                cdvm.ConflictModel.Device2 = Device2;
                                // The dialog result is not checked; the loop below reads the
                                // Direction that each pair holds once the dialog has closed.
                                dialogResult = visService.ShowDialog(cdvm);
                                //loop over conflictlist, change file models to reflect users decision, resolve conflict.
                                foreach (ConflictPairModel pair in cdvm.ConflictModel.ConflictPairs)
                                {
                                    FileModel file1 = new FileModel();
                                    FileModel file2 = new FileModel();
                                    ConflictResolution CR;
                                    // Each chosen direction is mapped to a resolution code for the
                                    // connection. Right copies from local and Left copies from
                                    // remote.
                                    switch (pair.Direction)
                                    {
                                        case ConflictPairModel.Directions.Skip:
                                            CR = ConflictResolution.eConflictAlwaysSkip;
                                            break;
                                        // Newest is turned into a concrete direction by comparing
                                        // dates. For example, a left DateInfo one hour later than
                                        // the right gives Right, so the left file is counted and
                                        // reported. Equal dates go to the else branch and give
                                        // Left.
                                        case ConflictPairModel.Directions.Newest:
                                            if (pair.LeftFile.DateInfo > pair.RightFile.DateInfo)
                                            {
                                                CR = ConflictResolution.eConflictAlwaysCopyNewest;
                                                pair.Direction = ConflictPairModel.Directions.Right;
                                                break;
                                            }
                                            else
                                            {
                                                CR = ConflictResolution.eConflictAlwaysCopyNewest;
                                                pair.Direction = ConflictPairModel.Directions.Left;
                                                break;
                                            }
                                        // Right is the direction in which the left, local file is
                                        // the one copied.
                                        case ConflictPairModel.Directions.Right:
                                            CR = ConflictResolution.eConflictAlwaysCopyFromLocal;
                                            break;
                                        case ConflictPairModel.Directions.Left:
                                            CR = ConflictResolution.eConflictAlwaysCopyFromRemote;
                                            break;
                                        // Any direction that none of the cases above match gets
                                        // the copy-newest code, and its Direction is left as it
                                        // was.
                                        default:
                                            CR = ConflictResolution.eConflictAlwaysCopyNewest;
                                            break;
                                    }
                                    // Right counts the left file's size and Left the right
                                    // file's; a skipped file is not transferred and counts nothing.
                                    if (pair.Direction == ConflictPairModel.Directions.Right)
                                    {
                                        TotalFileSize += pair.LeftFile.FileSize;
                                        file1.LongFilePath = PathHelper.ToLongFilePath(pair.LeftFile.FilePath);
                                    }
                                    else if (pair.Direction != ConflictPairModel.Directions.Skip)
                                    {
                                        TotalFileSize += pair.RightFile.FileSize;
                                        file2.LongFilePath = PathHelper.ToLongFilePath(pair.RightFile.FilePath);
                                    }
                                    // Only one of the two models gets a LongFilePath, depending on
                                    // the direction. The left model is always marked local and the
                                    // right one remote.
                                    file1.IsLocal = true;
                                    file2.IsLocal = false;

                                    // The view models are set up from the pair's names, sizes,
                                    // paths and thumbnails, while the FileModel objects are what
                                    // get reported to the lists.
                                    FileViewModel leftViewModel = new FileViewModel(file1);
                                    FileViewModel rightViewModel = new FileViewModel(file2);
                                    leftViewModel.FileName = pair.LeftFile.FileName;
                                    rightViewModel.FileName = pair.RightFile.FileName;
                                    leftViewModel.FileSize = pair.LeftFile.FileSize;
                                    rightViewModel.FileSize = pair.RightFile.FileSize;
                                    leftViewModel.bShowSecondFilename = false;
                                    leftViewModel.bShowSize = true;
                                    rightViewModel.bShowSecondFilename = false;
                                    rightViewModel.bShowSize = true;
                                    leftViewModel.bDoProgress = false;
                                    rightViewModel.bDoProgress = false;
                                    leftViewModel.FilePath = pair.LeftFile.FilePath;
                                    rightViewModel.FilePath = pair.RightFile.FilePath;
                                    leftViewModel.ThumbnailImage = pair.LeftFile.ThumbnailImage;
                                    rightViewModel.ThumbnailImage = pair.RightFile.ThumbnailImage;

                                    // These report codes follow the same ProgressChanged mapping:
                                    // 0 adds file1 to ToFiles and 1 adds file2 to FromFiles. Skip
                                    // and any other direction add nothing to either list.
                                    if (pair.Direction == ConflictPairModel.Directions.Right)
                                    {
                                        //sending a zero in the args it will go to left
                                        bwFileList.ReportProgress(0, file1);
                                    }
                                    else if (pair.Direction == ConflictPairModel.Directions.Left)
                                    {
                                        //sending a one in the args it will go to right follow
                                        bwFileList.ReportProgress(1, file2);
                                    }
                                    // Every pair is resolved, including skipped ones, using the
                                    // ConflictIndex that ProcessConflict copied from the preview
                                    // entry.
                                    ultrasyncConnection.ResolveConflict(pair.ConflictIndex, CR, false, false);
                                    // Once any conflict has been handled the worker no longer runs
                                    // the sync itself; the sync is started later through OnStart.
                                    bNoFiles = false;
                                }
                            }
                            catch (System.Exception ex)
                            {
                                TTrace.Error.Send(string.Format("Exception with Conflict Dialog: {0}", ex.Message));
                            }

                        }));
                    }
                }
                else
                {
                    // Nothing was prepared: no sync runs and no completion is reported.
                    TTrace.Debug.Send("SyncJob initialization Failed");
                    return;
                }
                // When the preview did produce entries, the worker ends with the lists filled and
                // nothing synced, and the sync is left to OnStart.
                if (bNoFiles)
                {
                    // Direct path: hide the wait indicator, run the sync on this worker thread,
                    // send the status to the remote side, and disconnect.
                    IPleaseWaitService wait = GetService<IPleaseWaitService>();
                    wait.Hide();
                    Dispatcher uiDispatcher = System.Windows.Application.Current.Dispatcher;
                    // The dispatcher is taken before the connection is used so that the message
                    // box can be shown on the UI thread afterwards.
                    ultrasyncConnection.PerformSync();

                    ultrasyncConnection.SendStatusToRemote("Sync Complete");

                    // The field is cleared after disconnecting, and the next worker run fetches a
                    // connection again.
                    ultrasyncConnection.Disconnect();
                    ultrasyncConnection = null;
                    //have the back end notify me when the transfer is complete.
                    uiDispatcher.Invoke((Action)(() =>
                    {
                        try
                        {
                            // Titles and messages come from LanguageDictionary keys; the box is
                            // modal, and "TransferComplete" is sent only after it has been closed.
                            MetroMessageBoxModel mmbm = new MetroMessageBoxModel();
                            mmbm.MessageBoxTitle = LanguageDictionary.Current.Translate<string>("30", "Text");
                            mmbm.MessageBoxMessage1 = LanguageDictionary.Current.Translate<string>("32", "Text");
                            
                            MetroMessageBoxDialogViewModel mmbdvm = new MetroMessageBoxDialogViewModel(mmbm);
                            IUIVisualizerService visService = GetService<IUIVisualizerService>();
                            var result = visService.ShowDialog(mmbdvm);
                            // The message is sent on the UI thread from inside the Invoke, through
                            // the mediator resolved in the constructor.
                            messageMediator.SendMessage(this, "TransferComplete");

                        }
                        catch (System.Exception ex)
                        {
                            TTrace.Error.Send(string.Format("Exception with MetroMessageBox Dialog: {0}", ex.Message));
                        }

                    }));
                }
            };

            // Runs after every DoWork exit, including the early return when initialization fails.
            // It hides the wait indicator and zeroes the four event counters, but leaves
            // TotalFileSize and the lists as they are.
            bwFileList.RunWorkerCompleted += (sender, args) =>
            {
                IPleaseWaitService wait = GetService<IPleaseWaitService>();
                wait.Hide();
                FilesDeleted = 0;
                FilesRenamed = 0;
                FilesSent = 0;
                FilesReceived = 0;
            };

            // Adds entries to the observable lists on the thread that started the worker, so
            // bindings are not updated from the worker thread. UserState must be a FileModel.
            bwFileList.ProgressChanged += (sender, args) =>
            {
                FileModel temp = (FileModel)args.UserState;
                // Code 0 goes to ToFiles; every other code goes to FromFiles.
                if (args.ProgressPercentage == 0)
                {
                    ToFiles.Add(temp);
                }
                else
                {
                    FromFiles.Add(temp);
                }
            };

            // This must be true before RunWorkerAsync, or ReportProgress throws an
            // InvalidOperationException.
            bwFileList.WorkerReportsProgress = true;
        }

        #endregion

        /// <summary>
        /// Information from a XML provided by ELRETRA Ultrasync API.
        /// </summary>
        /// <param name="node">The node.</param>
        private void ProcessNode( XmlElement node, int nodetype, ref bool bNoFiles)
        {
            
            // Reads one preview entry. Sizes, flags and times come from optional attributes, and
            // one or two paths come from CDATA children. The entry becomes either a conflict pair
            // or a file entry that is reported to the lists. Every attribute may be missing, and a
            // missing one leaves its default below.
            XmlAttribute sz = node.Attributes["sz"];
            XmlAttribute move = node.Attributes["move"];
            XmlAttribute remote = node.Attributes["Remote"];
            XmlAttribute rsz = node.Attributes["rsz"];
            XmlAttribute rwt = node.Attributes["rwt"];
            XmlAttribute lsz = node.Attributes["lsz"];
            XmlAttribute lwt = node.Attributes["lwt"];
            XmlAttribute conflictlistindex = node.Attributes["ConflictListIndex"];
            XmlAttribute conflicttype = node.Attributes["ConflictType"];
            XmlAttribute isFolder = node.Attributes["isFolder"];
            // Defaults: sizes 0, flags false, times DateTime.MinValue, and conflict index 0.
            ulong filesize = 0;
            bool bRemoteFile = false;
            bool bMove = false;
            bool bFolder = false;
            ulong lSize = 0;
            ulong rSize = 0;
            DateTime lTime =new DateTime();
            DateTime rTime = new DateTime();
            uint conflictIndex = 0;
            // All parsing is inside one try block. If one attribute fails to parse, the error is
            // logged, later attributes are not read, and processing goes on with the values
            // gathered so far.
            try
            {
                //the file size and time are ommitted in some cases to shrink the size of the preview doc. it's mostly a debug thing. this check will keep it from throwing exceptions.
                //the original idea was to base 64 encode. Funnily enough. The old service had to base 64 encode because it was binary from the ultrasync lib. The new ultrasync service
                //returns xml. Thank god.
                if (sz != null)
                {
                    string size = sz.Value;
                    // Sizes are hexadecimal without a prefix; for example sz="1A" gives 26 bytes
                    // and sz="400" gives 1024.
                    filesize = UInt64.Parse(size, System.Globalization.NumberStyles.AllowHexSpecifier);
                }
                if( remote!=null )
                {
                    string iremote = remote.Value;
	    		    // The remote, move and isFolder flags are hexadecimal integers, and only the
	    		    // value 1 counts as true; for example "0" and "2" both give false.
	    		    int iiRemote = Int32.Parse(iremote, System.Globalization.NumberStyles.AllowHexSpecifier);
                
                    bRemoteFile = iiRemote == 1 ? true : false;
                }
                if( move != null )
                {
                    string imove = move.Value;
			        int iiMove = Int32.Parse(imove, System.Globalization.NumberStyles.AllowHexSpecifier);
			        bMove = iiMove == 1 ? true : false;
                }
                if (rsz != null)
                {
                    string rz = rsz.Value;
                    rSize = UInt64.Parse(rz, System.Globalization.NumberStyles.AllowHexSpecifier);
                }
                if (lsz != null)
                {
                    string z = lsz.Value;
                    lSize = UInt64.Parse(z, System.Globalization.NumberStyles.AllowHexSpecifier);
                }
                if (conflictlistindex != null)
                {
                    string s_conflictlistindex = conflictlistindex.Value;
                    // The conflict index is parsed as plain decimal, unlike the hex attributes
                    // around it; for example "10" gives 10, not 16.
                    conflictIndex = UInt32.Parse(s_conflictlistindex);
                }
                if (isFolder != null)
                {
                    string isFolderString = isFolder.Value;
                    int iisFolder = Int32.Parse(isFolderString, System.Globalization.NumberStyles.AllowHexSpecifier);
                    bFolder = (iisFolder == 1 ? true : false);
                }
			    if (rwt!=null){
				    string swt = rwt.Value;
                    // The write times are hexadecimal counts of 100-nanosecond ticks since the
                    // 1601 base, marked as UTC and then converted to local time. For example,
                    // "989680" is 10,000,000 ticks, which is one second after the base.
                    DateTime ulDate = new DateTime(1601, 1, 1).AddTicks(Int64.Parse(swt, System.Globalization.NumberStyles.AllowHexSpecifier));
                    ulDate = DateTime.SpecifyKind(ulDate, DateTimeKind.Utc);
                    rTime = ulDate.ToLocalTime();
			    }
                if (lwt != null)
                {
                    string t = lwt.Value;
                    DateTime ulDate = new DateTime(1601, 1, 1).AddTicks(Int64.Parse(t, System.Globalization.NumberStyles.AllowHexSpecifier));
                    ulDate = DateTime.SpecifyKind(ulDate, DateTimeKind.Utc);
                    lTime = ulDate.ToLocalTime();
                }
            }
            catch (Exception ex)
            {
                // Only the exception message is logged; the node is still processed with whatever
                // values were parsed before the failure.
                TTrace.Error.Send(string.Format("Exception processing node {0}", ex.Message ));
            }
		//this check was here because some code didn't set remote flag correctly. it's a consistency check for now as i'm not sure why we need it.
		if (nodetype == 1)
		{
			// Entries of the GET kind are treated as remote whatever their Remote attribute says.
			bRemoteFile = true;
		}

		//There are always two paths nodes for copies and rename and deletes, but i made the deletes single because twisting this adapter code around would be annoying to all get the file size and all get that to recognize the delete is a local deletion and not due to a local rename
		//left child will be nodetype 3 "MOVE"
		XmlNode firstChild = node.ChildNodes[0];
        // By default both paths point to the first child. Only a non-DELETE entry that is remote,
        // a move or a conflict looks at a second child.
        XmlNode secondChild = firstChild;
        // DELETE entries (nodetype 2) keep one path, so their second path is the same as the
        // first.
        if (nodetype != 2)
		{
			if( ( bRemoteFile ) || ( bMove ) || ( conflicttype != null) )
			{
				// The XmlNodeList indexer returns null for an index out of range, so an entry with
				// a single child keeps its default paths.
				XmlNode nextchild = node.ChildNodes[1];
                if (nextchild != null)
                {
                    // For a move, the nested node's first child becomes the destination path.
                    // Otherwise it replaces the first path, and the original first child stays as
                    // the second path. For example, a GET with children A and then an element
                    // holding B gives first B and second A.
                    if (bMove)
                    {
                        secondChild = nextchild.ChildNodes[0];
                    }
                    else
                    {
                        firstChild = nextchild.ChildNodes[0];
                    }
                }
			}
		}

            //If the folder node is a CData type (which only the items that are pathnames are) the output from the node will be the path. if the first child node was CData type
            if (firstChild is XmlCDataSection)
		{
                // Only an entry whose first path is CDATA is used; any other node type is skipped
                // without a report or a log.
                XmlCDataSection cdata = firstChild as XmlCDataSection;
                string folderpath = cdata.Value;
                string name;

                // Folders keep their last path part, and files drop the extension as well. For
                // example, "docs/report.pdf" gives "report", and the folder "docs/sub" gives
                // "sub".
                if (bFolder == true)
                {
                    name = Path.GetFileName(folderpath);
                }
                else
                {
                    name = Path.GetFileNameWithoutExtension(folderpath);
                }

                // A path ending in a separator gives an empty name; for example "docs/" gives "",
                // so the whole path is used as the name instead.
                if (name == "")
                {
                    name = folderpath;
                }

                // Any ConflictType attribute, whatever its value, sends the entry to the conflict
                // dialog rather than to the file lists.
                if( conflicttype != null )
                {
                    bConflicts = true;
                    // The conflict gets the local and remote sizes and times, not the sz value,
                    // and its size is only added to TotalFileSize once the user has chosen a
                    // direction.
                    ProcessConflict(name, folderpath, lSize, lTime, rSize, rTime, secondChild, conflictIndex);
                }
                else
                {
                    //this chunk processes non-conflict node.
                    FileModel file1 = new FileModel();

                    // Local entries go to ToFiles and remote ones to FromFiles through the report
                    // code below.
                    if (bRemoteFile == false)
                    {
                        file1.IsLocal = true;
                    }
                    else
                    {
                        file1.IsLocal = false;
                    }

                    // The view model is built around file1, and file1 is what is reported to the
                    // list.
                    FileViewModel fileViewModel = new FileViewModel(file1);
                    fileViewModel.FileName = name;
                    fileViewModel.FileSize = filesize;
                    string secondfile = null;

                    // secondChild is always set when this line is reached, so the branch runs; the
                    // cast requires it to be a CDATA section.
                    if (secondChild != null)
                    {
                        // When the first path was not replaced, secondChild is the same node as
                        // firstChild, so secondfile equals folderpath.
                        XmlCDataSection cdata2 = secondChild as XmlCDataSection;
                        secondfile = cdata2.Value;
                        string secondname;

                        if (bFolder == true)
                        {
                            secondname = Path.GetFileName(secondfile);
                        }
                        else
                        {
                            secondname = Path.GetFileNameWithoutExtension(secondfile);
                        }

                        // Moves show the destination name in place of the size; every other entry
                        // shows its size.
                        if (bMove)
                        {
                            fileViewModel.SecondFileName = secondname;
                            fileViewModel.bShowSecondFilename = true;
                            fileViewModel.bShowSize = false;
                        }
                        else
                        {
                            fileViewModel.bShowSecondFilename = false;
                            fileViewModel.bShowSize = true;
                        }
                    }

                    // Every non-conflict entry adds its sz value, including deletes and renames,
                    // so these also count toward the total that OnProgress divides by.
                    TotalFileSize += filesize;
                    fileViewModel.bDoProgress = false;

                    // LongFilePath keeps the path as the preview gave it, and FilePath holds the
                    // PathHelper.FromLongPath form used for the local thumbnail.
                    fileViewModel.LongFilePath = folderpath;
                    fileViewModel.FilePath = PathHelper.FromLongPath(folderpath);
                    if (bRemoteFile == false)
                    {
                        fileViewModel.IsLocal = true;
                        // A local entry uses its own file path as the thumbnail source.
                        fileViewModel.ThumbnailImage = new Uri(fileViewModel.FilePath);
                    }
                    else
                    {
                        fileViewModel.IsLocal = false;
                        // A remote entry asks the connection for a separate Get transfer of a
                        // thumbnail.
                        FileTransferList list = ultrasyncConnection.CreateFileTransferList(FileTransferType.Get);
                        if (list != null)
                        {
                            //here thumbnaildir is a member populated by the preview in code above. if the class is used to preform a non-backup sync where there is no preview you will probably crash. better check for null first.
                            string thumbnail = thumbDir + "\\" + name;
                            // The thumbnail is saved as thumbDir + "\" + name + ".png" from
                            // secondfile, the second path worked out above, with thumbnailFlags
                            // set to 1 on the entry. For example, with thumbDir "x/y" and name
                            // "report", the file is "x/y\report.png".
                            FileTransferListEntry pEntry = list.AddEntry(thumbnail + ".png", secondfile);
                            pEntry.thumbnailFlags = 1;
                            FileTransferStatus status = ultrasyncConnection.FileTransfer(list);
                            // The thumbnail is used only if the overall status and both entry
                            // statuses are zero; a failure is written to the console and the entry
                            // keeps no thumbnail.
                            if (status != 0 || pEntry.localStatus != 0 || pEntry.remoteStatus != 0)
                            {
                                Console.WriteLine("Get of thumbnail for {0} failed: status = {1}; {2}; {3}", secondfile, status, pEntry.localStatus, pEntry.remoteStatus);
                            }
                            else
                            {
                                fileViewModel.ThumbnailImage = new Uri(thumbnail + ".png");
                            }
                        }
                    }

                    // Icons mark DELETE entries (2) with a remove image and COPYMOVE entries (3)
                    // with a rename image; PUT and GET entries get no operation icon.
                    if (nodetype == 2)
                    {
                        fileViewModel.bShowOperation = true;
                        fileViewModel.OperationImage = new Uri("pack://application:,,,/Assets/Remove.png");
                    }
                    if (nodetype == 3)
                    {
                        fileViewModel.bShowOperation = true;
                        fileViewModel.OperationImage = new Uri("pack://application:,,,/Assets/Rename.png");
                    }
                    // Any reported entry stops the worker from running the sync itself.
                    bNoFiles = false;
                    // Local entries are reported with 0 and go into ToFiles; remote ones are
                    // reported with 1 and go into FromFiles.
                    bwFileList.ReportProgress((bRemoteFile == false) ? 0 : 1, file1);
                    
                    TTrace.Debug.Send(string.Format("folder: {0} - File: {1}", name, folderpath));
                }
                
            }
        }

        /// <summary>
        /// Builds a left/right pair for one conflict and adds it to the shared dialog model. The
        /// left side gets the local size and time; the right side gets the remote size and time
        /// and, when a second path exists, a name and a fetched thumbnail taken from it.
        /// </summary>
        private void ProcessConflict(string name, string folderpath, ulong lsize, DateTime lTime, ulong rsize, DateTime rTime, XmlNode secondFileNode, uint conflictIndex)
        {

            // Left is the local side, and its thumbnail is the local file path.
            ConflictFileModel leftModel = new ConflictFileModel();
            leftModel.FileName = name;
            leftModel.FilePath = PathHelper.FromLongPath(folderpath);
            leftModel.IsLocal = true;
            leftModel.FileSize = lsize;
            leftModel.DateInfo = lTime;
            leftModel.ThumbnailImage = new Uri(leftModel.FilePath);
            
            // Both sides start with the same name and the path taken from folderpath.
            ConflictFileModel rightModel = new ConflictFileModel();
            rightModel.FileName = name;
            rightModel.FilePath = PathHelper.FromLongPath(folderpath);
            rightModel.FileSize = rsize;
            // The right model is also flagged as local, as the left is.
            rightModel.IsLocal = true;
            rightModel.DateInfo = rTime;
            // Without a second path, the right side reuses the local file path as its thumbnail.
            if (secondFileNode != null)
            {
                //some things to note
                //the folder wont be there because it is becoming a file
                //i'm assuming there is no thumbnail because we coerce them from previews at this time. we could check this and make a middle state where we check for files that don't have thumbnails and then copy them over? that might be the way.
                XmlCDataSection cdata2 = secondFileNode as XmlCDataSection;
                // The second path must be a CDATA section, or the cast gives null and reading
                // Value throws.
                string secondfile = cdata2.Value;
                rightModel.FilePath = PathHelper.FromLongPath(folderpath);
                string secondname;


                // Only the displayed name changes here; FilePath still comes from folderpath, and
                // the extension is always dropped, even for folders.
                secondname = Path.GetFileNameWithoutExtension(secondfile);

                rightModel.FileName = secondname;
                
                //get thumbnail from remote, maybe this wont be necessary
                FileTransferList list = ultrasyncConnection.CreateFileTransferList(FileTransferType.Get);
                if (list != null)
                {
                    //here thumbnaildir is a member populated by the preview in code above. if the class is used to preform a non-backup sync where there is no preview you will probably crash. better check for null first.
                    string thumbnail = thumbDir + "\\" + name;
                    // The thumbnail file is named after the left-side name, not the second name,
                    // and is fetched from the second path into thumbDir.
                    FileTransferListEntry pEntry = list.AddEntry(thumbnail + ".png", secondfile);
                    pEntry.thumbnailFlags = 1;
                    FileTransferStatus status = ultrasyncConnection.FileTransfer(list);
                    // As in ProcessNode, all three statuses must be zero before the fetched image
                    // is used.
                    if (status != 0 || pEntry.localStatus != 0 || pEntry.remoteStatus != 0)
                    {
                        Console.WriteLine("Get of thumbnail for {0} failed: status = {1}; {2}; {3}", secondfile, status, pEntry.localStatus, pEntry.remoteStatus);
                    }
                    else
                    {
                        rightModel.ThumbnailImage = new Uri(thumbnail + ".png");
                    }
                }
            }
            else
            {
                // The right side uses the same local path for its thumbnail as the left side does.
                rightModel.ThumbnailImage = new Uri(rightModel.FilePath);
            }

            // Left is passed before right, which matches the ALL pair built in the constructor.
            ConflictPairModel pair = new ConflictPairModel(leftModel, rightModel);
            // The index is copied from the ConflictListIndex attribute so that DoWork can pass it
            // back to ResolveConflict.
            pair.ConflictIndex = conflictIndex;
            // Adding to the shared model makes the pair part of the next dialog shown; ResetScreen
            // is what removes it.
            cdvm.ConflictModel.ConflictPairs.Add(pair);
            // GoNext zeroes the count before the preview and the summary shows it.
            Conflicts++;

        }

        #region Properties
        /// <summary>
        /// Returns false and does nothing else.
        /// </summary>
        public bool ThumbnailCallback()
        {
            return false;
        }

        /// <summary>
        /// Gets the title of the view model.
        /// </summary>
        /// <value>The title.</value>
        public override string Title { get { return "SyncViewModel"; } }

        #region Model
        /// <summary>
        /// Gets or sets the property value.
        /// </summary>
        [Model]
        public SyncModel SyncModel
        {
            // The setter is private, so the model is attached through the framework's model
            // handling rather than by callers.
            get { return GetValue<SyncModel>(SyncModelProperty); }
            private set { SetValue(SyncModelProperty, value); }
        }

        #endregion

        /// <summary>
        /// Gets or sets the sync folder pairs.
        /// </summary>
        [ViewModelToModel("SyncModel")]
        public ObservableCollection<SyncFolderPairModel> SyncFolderPairs
        {
            // Like the other properties marked with ViewModelToModel("SyncModel"), it maps to the
            // property of the same name on the attached SyncModel.
            get { return GetValue<ObservableCollection<SyncFolderPairModel>>(SyncFolderPairsProperty); }
            set { SetValue(SyncFolderPairsProperty, value); }
        }

        /// <summary>
        /// Gets or sets the from files.
        /// </summary>
        [ViewModelToModel("SyncModel")]
        public ObservableCollection<FileModel> FromFiles
        {
            get { return GetValue<ObservableCollection<FileModel>>(FromFilesProperty); }
            set { SetValue(FromFilesProperty, value); }

        }
        /// <summary>
        /// Gets or sets the to files.
        /// </summary>
        [ViewModelToModel("SyncModel")]
        public ObservableCollection<FileModel> ToFiles
        {
            get { return GetValue<ObservableCollection<FileModel>>(ToFilesProperty); }
            set { SetValue(ToFilesProperty, value); }
        }

        /// <summary>
        /// Gets or sets the device1.
        /// </summary>
        [ViewModelToModel("SyncModel")]
        public MyDeviceModel Device1
        {
            get { return GetValue<MyDeviceModel>(Device1Property); }
            set { SetValue(Device1Property, value); }
        }

        /// <summary>
        /// Gets or sets Device2 property value.
        /// </summary>
        [ViewModelToModel("SyncModel")]
        public MyDeviceModel Device2
        {
            get { return GetValue<MyDeviceModel>(Device2Property); }
            set { SetValue(Device2Property, value); }
        }

        /// <summary>
        /// Gets or sets the overall current progress.
        /// </summary>
        [ViewModelToModel("SyncModel")]
        public int OverallCurrentProgress
        {
            // Whole-number percentage from 0 to 100, set by OnProgress and set back to 0 by
            // ResetScreen.
            get { return GetValue<int>(OverallCurrentProgressProperty); }
            set { SetValue(OverallCurrentProgressProperty, value); }
        }

        /// <summary>
        /// Gets or sets the files sent.
        /// </summary>
        [ViewModelToModel("SyncModel")]
        public uint FilesSent
        {
            // Counted up by the "FileSent" handler, zeroed when the worker completes, and copied
            // into the completion summary.
            get { return GetValue<uint>(FilesSentProperty); }
            set { SetValue(FilesSentProperty, value); }
        }

        /// <summary>
        /// Gets or sets the files received.
        /// </summary>
        [ViewModelToModel("SyncModel")]
        public uint FilesReceived
        {
            get { return GetValue<uint>(FilesReceivedProperty); }
            set { SetValue(FilesReceivedProperty, value); }
        }

        /// <summary>
        /// Gets or sets the files renamed.
        /// </summary>
        [ViewModelToModel("SyncModel")]
        public uint FilesRenamed
        {
            get { return GetValue<uint>(FilesRenamedProperty); }
            set { SetValue(FilesRenamedProperty, value); }
        }

        /// <summary>
        /// Gets or sets the files deleted.
        /// </summary>
        [ViewModelToModel("SyncModel")]
        public uint FilesDeleted
        {
            get { return GetValue<uint>(FilesDeletedProperty); }
            set { SetValue(FilesDeletedProperty, value); }
        }

        /// <summary>
        /// Gets or sets the conflicts.
        /// </summary>
        [ViewModelToModel("SyncModel")]
        public uint Conflicts
        {
            // Counted up once for each conflict pair that ProcessConflict adds.
            get { return GetValue<uint>(ConflictsProperty); }
            set { SetValue(ConflictsProperty, value); }
        }

        /// <summary>
        /// Gets or sets the errors.
        /// </summary>
        [ViewModelToModel("SyncModel")]
        public uint Errors
        {
            get { return GetValue<uint>(ErrorsProperty); }
            set { SetValue(ErrorsProperty, value); }
        }

        /// <summary>
        /// Unlike the properties around it, this has no ViewModelToModel attribute, so its value
        /// stays on this view model.
        /// </summary>
        public int CompleteCount
        {
            get { return GetValue<int>(CompleteCountProperty); }
            set { SetValue(CompleteCountProperty, value); }
        }



        /// <summary>
        /// Set by UpdateFromFolderPairs before the worker starts; the worker and OnStart both use
        /// it to get the connection.
        /// </summary>
        [ViewModelToModel("SyncModel")]
        public int ConnectionID
        {
            get { return GetValue<int>(ConnectionIDProperty); }
            set { SetValue(ConnectionIDProperty, value); }
        }


        /// <summary>
        /// When true, UpdateFromFolderPairs sets eSyncPreviousSkipped on the job and marks the job
        /// for writing.
        /// </summary>
        [ViewModelToModel("SyncModel")]
        public bool ClearResolutions
        {
            get { return GetValue<bool>(ClearResolutionsProperty); }
            set { SetValue(ClearResolutionsProperty, value); }
        }

        #endregion
        #region public methods

        /// <summary>
        /// Resets the screen.
        /// </summary>
        public void ResetScreen()
        {
            // Items are removed one at a time from the end, so each removal raises its own
            // notification before Clear runs on the now-empty list.
            while (ToFiles.Count > 0)
            {
                ToFiles.RemoveAt(ToFiles.Count - 1);
            }
            ToFiles.Clear();

            while (FromFiles.Count > 0)
            {
                FromFiles.RemoveAt(FromFiles.Count - 1);
            }
            FromFiles.Clear();
            // Progress is set back to 0 so the bar does not show the last run's figure.
            OverallCurrentProgress = 0;
            // The totals, time and conflicts of this preview and sync must not carry into the next.
            TotalFileSize = 0;
            TransferredSoFar = 0;
            transferTime = TimeSpan.Zero;
            // Conflict pairs from the last preview are removed, and the ALL pair goes back to
            // Newest.
            cdvm.ConflictModel.ConflictPairs.Clear();
            cdvm.ConflictModel.AllPair.Direction = ConflictPairModel.Directions.Newest;
        }


        /// <summary>
        /// Updates from folder pairs.
        /// </summary>
        /// <param name="folderPairs">The folder pairs.</param>
        /// <returns></returns>
        public bool UpdateFromFolderPairs(ObservableCollection<FolderPairModel> folderPairs, int connectionID)
        {
            // The wait indicator is shown here and hidden later, either by the connection check,
            // by the worker, or when the worker completes.
            IPleaseWaitService wait = GetService<IPleaseWaitService>();
            wait.Show();
            wait.UpdateStatus(LanguageDictionary.Current.Translate<string>("74", "Text")); 

            // ConnectionID must be set before the worker starts, because DoWork reads it.
            ConnectionID = connectionID;            

            // i ends up as the number of existing pairs that were updated in place; j is how many
            // pairs there were to begin with.
            int i = 0;
            int j = SyncFolderPairs.Count;

            // Existing pairs are updated by position for as many entries as both lists have. For
            // example, with 3 existing pairs and 1 new one, only index 0 is updated and i ends at
            // 1.
            for (; i < j; i++)
            {
                // Stops when the incoming list is shorter, so the leftover existing pairs can be
                // removed below.
                if (folderPairs.Count <= i)
                {
                    break;
                }
                
                // Any pair missing a side, or an Other root with no remainder, makes the method
                // return false at once; pairs handled before it stay updated.
                if (folderPairs[i].LeftFolder == null || folderPairs[i].RightFolder == null)
                {
                    TTrace.Debug.Send("Null Folder Paired trapped in SyncViewModel");
                    return false;
                }
                else
                {
                    if ((folderPairs[i].LeftFolderRoot.FolderType == FolderModel.FolderTypes.Other) && (folderPairs[i].LeftFolder.FolderRemainder == null))
                    {
                        TTrace.Debug.Send("No Other Folder Set");
                        return false;
                    }
                    if ((folderPairs[i].RightFolderRoot.FolderType == FolderModel.FolderTypes.Other) && (folderPairs[i].RightFolder.FolderRemainder == null))
                    {
                        TTrace.Debug.Send("No Other Folder Set");
                        return false;
                    }

                    // Existing entries are changed in place rather than replaced, so the objects
                    // in the collection stay the same.
                    SyncFolderPairs[i].LeftFolder = folderPairs[i].LeftFolder;
                    SyncFolderPairs[i].RightFolder = folderPairs[i].RightFolder;
                    SyncFolderPairs[i].Direction = folderPairs[i].Direction;
                }
            }

            // When more pairs come in than exist, the rest are checked the same way and added as
            // new SyncFolderPairModel objects.
            if (folderPairs.Count > j)
            {
                for (; i < folderPairs.Count; i++)
                {
                    if (folderPairs[i].LeftFolder == null || folderPairs[i].RightFolder == null)
                    {
                        TTrace.Debug.Send("Null Folder Paired trapped in SyncViewModel");
                        return false;
                    }
                    if ((folderPairs[i].LeftFolderRoot.FolderType == FolderModel.FolderTypes.Other) && (folderPairs[i].LeftFolder.FolderRemainder == null))
                    {
                        TTrace.Debug.Send("No Other Folder Set");
                        return false;
                    }
                    if ((folderPairs[i].RightFolderRoot.FolderType == FolderModel.FolderTypes.Other) && (folderPairs[i].RightFolder.FolderRemainder == null))
                    {
                        TTrace.Debug.Send("No Other Folder Set");
                        return false;
                    }

                    // The folders and direction are copied from the incoming pair.
                    SyncFolderPairModel pair = new SyncFolderPairModel(folderPairs[i].LeftFolder,
                        folderPairs[i].RightFolder,
                        folderPairs[i].Direction);
                    if (pair != null)
                    {
                        SyncFolderPairs.Add(pair);
                    }
                }
            }
            else if (j > i)
            {
                // Leftover pairs are removed from the end backwards, so the indexes still to be
                // removed do not shift. For example, 3 existing pairs and 1 incoming removes index
                // 2 and then index 1.
                for (int k = j - 1; k >= i; k-- )
                {
                    SyncFolderPairs.RemoveAt(k);
                }
            }

            // With no connection, a message box is shown and the method returns true without
            // writing the job or starting the worker.
            ultrasyncConnection connection = App.Singleton.Ultrasynclib.GetConnection(ConnectionID);
            if (connection==null)
            {
                wait.Hide();
                MetroMessageBoxModel mmbm = new MetroMessageBoxModel();
                mmbm.MessageBoxTitle = LanguageDictionary.Current.Translate<string>("104", "Text");
                mmbm.MessageBoxMessage1 = LanguageDictionary.Current.Translate<string>("105", "Text");
                
                MetroMessageBoxDialogViewModel mmbdvm = new MetroMessageBoxDialogViewModel(mmbm);
                IUIVisualizerService visService = GetService<IUIVisualizerService>();
                var result = visService.ShowDialog(mmbdvm);
                return true;
            }


            // The job name is the two device names joined with nothing between them; for example
            // "A" and "B" give "AB". AlreadyExists builds the same name.
            string jobname = this.Device1.DeviceName + this.Device2.DeviceName;
            
            // A job that does not exist yet is created and marked for writing.
            SyncJobObject jobObject = App.Singleton.Ultrasynclib.GetSyncJob(jobname);
            //small optimization:: if the sync job is already there we will get it. if it's not there we create it and will definitely need to write the manifest. we wont need to read it if we are creating it new.
            bool bWriteJob = false;
            if (jobObject == null)
            {
                jobObject = App.Singleton.Ultrasynclib.CreateSyncJob(jobname);
                bWriteJob = true;
            }
            
            // Everything below runs only if a job object could be found or created.
            if(jobObject != null)
            {
                SyncAdvanced advValue = jobObject.advancedAttributes;
                // If the conflict-notification-disabled bit is set, it is cleared and the job is
                // marked for writing; if it is clear, nothing changes.
                if (((int)advValue&((int)SyncAdvanced.eSyncDisableConflictNotification)) > 0 )
                {
                    jobObject.advancedAttributes &= ~SyncAdvanced.eSyncDisableConflictNotification;
                    bWriteJob = true;
                }
                // When ClearResolutions is set, the previous-skipped bit is added, and the job is
                // written if there are folder pairs.
                if (ClearResolutions == true)
                {
                    jobObject.advancedAttributes |= SyncAdvanced.eSyncPreviousSkipped;
                    bWriteJob = true;
                }

                // With no pairs the job is written as it is; with pairs, each one is turned into a
                // fileset entry first.
                if (folderPairs.Count > 0)
                {

                    // IsFound is set to false on every incoming pair before the pairs are turned
                    // into fileset entries.
                    foreach(FolderPairModel pair in folderPairs)
                    {
                        pair.IsFound = false;
                    }

                    foreach (FolderPairModel pair in folderPairs)
                    {
                        // A pair needs both folders and both folder names; otherwise it is skipped
                        // and only traced.
                        if (pair.LeftFolder != null && pair.LeftFolder.FolderName != null && pair.RightFolder != null && pair.RightFolder.FolderName != null)
                        {
                            // Each side's path is its root followed by its remainder, passed
                            // through PathHelper.GetProperPath, with a trailing "/" added when
                            // missing. For example, a root "C:/Data" and remainder "/Pics" give
                            // "C:/Data/Pics/".
                            string f1 = pair.LeftFolder.FolderRoot + pair.LeftFolder.FolderRemainder;
                            f1 = PathHelper.GetProperPath(f1, false , false);
                            if (!f1.EndsWith("/"))
                            {
                                f1 += '/';
                            }

                            string f2 = pair.RightFolder.FolderRoot + pair.RightFolder.FolderRemainder;
                            f2 = PathHelper.GetProperPath(f2, false, false);
                            if (!f2.EndsWith("/"))
                            {
                                f2 += '/';
                            }

                            // Direction codes are 0 for bidirectional or unknown, 1 for right and
                            // 2 for left; the value 4 is added with OR when sync is turned off.
                            // For example, a disabled Left pair becomes 6.
                            int nDirection = 0;
                            switch (pair.Direction)
                            {
                                case FolderPairModel.Directions.Bidirectional:
                                    nDirection = 0;	// Currently not implemented, but you can sync left to right and then right to left to get the same effect
                                    break;
                                case FolderPairModel.Directions.Right:
                                    nDirection = 1;
                                    break;
                                case FolderPairModel.Directions.Left:
                                    nDirection = 2;
                                    break;
                                default:
                                    nDirection = 0;
                                    break;
                            }

                            if (!pair.SyncEnabled)
                            {
                                nDirection |= 4;
                            }
                            // AlreadyExists fills f1Old with the left path of the last fileset
                            // entry it read, or with f1 if the job has no entries.
                            string f1Old;
                            //Does the file pair exist
                            int result = AlreadyExists(f1, f2, (SyncDirection)nDirection, out f1Old);
                            // Codes from AlreadyExists: 4 means the same pair with the same
                            // direction, 5 means the same pair with a new direction, 0 means no
                            // match, and any other value means only part of the pair matched.
                            if (result == 5) //change the sync direction of the file
                            {
                                jobObject.SetFilesetEntryDirection(f1, (SyncDirection)nDirection);
                                bWriteJob = true;
                            }
                            else if (result != 4 && result != 0)	// This means one of the paths has changed
                            {
                                // A partial match removes the old entry by its left path, and the
                                // new pair is then added below.
                                jobObject.RemoveFilesetEntry(f1Old);
                                bWriteJob = true;
                            }

                            // Every code except 4 reaches the add step, including 5 after its
                            // direction has been updated.
                            if (result != 4)	// Add the file pair if it does not exist
                            {
                                try
                                {
                                    // Display names are taken from each root's FolderType name; an
                                    // error while adding is logged and the loop goes on to the
                                    // next pair.
                                    jobObject.AddFilesetEntry(f1, f2, (SyncDirection)nDirection);

                                    // SetFileSetEntryDisplayNames overrides appropriate jm computer names with 'This Computer' and 'Other Computer'
                                    jobObject.SetFilesetEntryDisplayNames(f1, pair.LeftFolderRoot.FolderType.ToString(), pair.RightFolderRoot.FolderType.ToString());
                                    bWriteJob = true;
                                }
                                catch (Exception ex)
                                {
                                    TTrace.Warning.Send(string.Format("Could not add file pair {0} {1} {2}", f1, f2, ex.Message));
                                }
                            }

                        }
                        else
                        {
                            TTrace.Debug.Send("Attempted to create sync job with a null folder");
                        }
                    }
                    // The job is written only if something was changed; a failed write is traced
                    // and the preview still starts.
                    if (bWriteJob)
                    {
                        if (!jobObject.WriteSyncJob())
                        {
                            TTrace.Debug.Send("WriteSyncJob Failed");
                        }
                    }
                }
                else
                {
                    // With no folder pairs, the job is written anyway, and any failure is logged.
                    try
                    {
                        jobObject.WriteSyncJob();
                    }
                    catch
                    {
                        TTrace.Error.Send(string.Format("Could not write sync job {0}", jobname));
                    }

                }
                try
                {
                    // The job object becomes the worker's argument. BackgroundWorker also throws
                    // here if a run is already in progress, and that case is logged and returns
                    // true too.
                    bwFileList.RunWorkerAsync(jobObject);
                }
                catch( Exception ex )	// This will happen if a user disconnects while the sync job is running
                {
                    TTrace.Error.Send(string.Format("Unexpected exception running sync job: {0}, {1}", jobname, ex.Message));
                    return true;
                }
            }
            else
            {
                TTrace.Debug.Send("No Sync Job");
            }

            return true;
        }
        /// <summary>
        /// Runs the sync that the preview prepared. Returns false only when there is no connection,
        /// after showing a message box on the UI thread. Any exception thrown by the sync is
        /// logged, and the method still returns true.
        /// </summary>
        public bool OnStart()
        {
            isComplete = false;

            try
            {
                ultrasyncConnection connection = App.Singleton.Ultrasynclib.GetConnection(ConnectionID);
                if (connection != null)
                {
                    // The stopwatch is restarted just before PerformSync so that the transferTime
                    // recorded by OnProgress covers only this sync.
                    stopWatch.Reset();
                    stopWatch.Start();
                    // Status is sent and the connection is closed only after PerformSync returns.
                    connection.PerformSync();
                    IServiceLocator serviceLocator = Catel.IoC.ServiceLocator.Default;
                    IMessageMediator messageMediator = serviceLocator.ResolveType<IMessageMediator>();
                    try
                    {
                        // Any exception from the "CheckForErrors" message is swallowed, so the
                        // status is still sent and the connection still closed.
                        messageMediator.SendMessage(0, "CheckForErrors");
                    }
                    catch { }
                    connection.SendStatusToRemote("Sync Complete");
                    connection.Disconnect();
                    connection = null;
                }
                else
                {
                    // The message box is shown through the application dispatcher, so this works
                    // whichever thread calls OnStart.
                    Dispatcher uiDispatcher = System.Windows.Application.Current.Dispatcher;
                    uiDispatcher.Invoke((Action)(() =>
                    {
                        try
                        {
                            MetroMessageBoxModel mmbm = new MetroMessageBoxModel();
                            mmbm.MessageBoxTitle = LanguageDictionary.Current.Translate<string>("104", "Text");
                            mmbm.MessageBoxMessage1 = LanguageDictionary.Current.Translate<string>("105", "Text");
                            
                            MetroMessageBoxDialogViewModel mmbdvm = new MetroMessageBoxDialogViewModel(mmbm);
                            IUIVisualizerService visService = GetService<IUIVisualizerService>();
                            var result = visService.ShowDialog(mmbdvm);
                        }
                        catch (System.Exception ex)
                        {
                            TTrace.Error.Send(string.Format("Exception with MetroMessageBox Dialog: {0}", ex.Message));
                        }

                    }));
                    // false tells the caller that no sync was started.
                    return false;
                }
            }
            catch (System.Exception ex)
            {
                TTrace.Error.Send(string.Format("Exception Performing Sync: {0}", ex.Message));
            }
            // true is returned after a sync ran and also after an exception was caught and logged.
            return true;
        }

        /// <summary>
        /// Stops timing and marks every listed file as no longer transferring, with bDoProgress set
        /// to true.
        /// </summary>
        public void OnCancel()
        {
            stopWatch.Stop();

            // Both lists are walked, covering local and remote entries alike.
            foreach (FileModel f in FromFiles)
            {
                f.bDoProgress = true; // Stop it from keeping up
                f.IsTransferring = false;
            }
            foreach (FileModel f in ToFiles)
            {
                f.bDoProgress = true; // Stop it from keeping up
                f.IsTransferring = false;
            }
        }
        #endregion

        #region private methods
        /// <summary>
        /// Called when [deleted].
        /// </summary>
        /// <param name="nothing">The nothing.</param>
        void OnDeleted(int nothing)
        {
            // Runs on each "FileDeleted" message; the count is zeroed when the worker completes.
            FilesDeleted++;
        }
        /// <summary>
        /// Called when [renamed].
        /// </summary>
        /// <param name="nothing">The nothing.</param>
        void OnRenamed(int nothing)
        {
            FilesRenamed++;
        }
        /// <summary>
        /// Called when [sent].
        /// </summary>
        /// <param name="nothing">The nothing.</param>
        void OnSent(int nothing)
        {
            FilesSent++;
        }
        /// <summary>
        /// Called when [received].
        /// </summary>
        /// <param name="nothing">The nothing.</param>
        void OnReceived(int nothing)
        {
            FilesReceived++;
        }
        /// <summary>
        /// Called when [sync complete].
        /// </summary>
        /// <param name="nothing">The nothing.</param>
        void OnSyncComplete(int nothing)
        {
            // Builds the summary from what has been gathered so far: TotalFileSize as bytes
            // transferred, the recorded transferTime, and the event, conflict and error counters.
            SyncCompleteModel syncCompleteModel = new SyncCompleteModel();
            syncCompleteModel.BytesTransferred = TotalFileSize;
            syncCompleteModel.TransferTime = transferTime;

            syncCompleteModel.FilesSent = FilesSent;
            syncCompleteModel.FilesReceived = FilesReceived;
            syncCompleteModel.FilesRenamed = FilesRenamed;
            syncCompleteModel.FilesDeleted = FilesDeleted;
            syncCompleteModel.Conflicts = Conflicts;
            syncCompleteModel.Errors = Errors;
            
            SyncCompleteDialogViewModel scdvm = new SyncCompleteDialogViewModel(syncCompleteModel);

            IUIVisualizerService visService = GetService<IUIVisualizerService>();
            bool? dialogResult = false;

            // The dialog is modal; its result is stored but not used afterwards.
            dialogResult = visService.ShowDialog(scdvm);
        }
        /// <summary>
        /// Called when [progress].
        /// </summary>
        /// <param name="bytesTransferred">The bytes transferred.</param>
        void OnProgress(ulong bytesTransferred)
        {
            // Progress is worked out only when the total is not zero, which avoids a division by
            // zero.
            if (TotalFileSize > 0)
            {
                // Each message adds its byte count, and the sum is capped at TotalFileSize. For
                // example, with a total of 200, adding 50 gives 25 percent, and a later sum of 230
                // is capped to 200, giving 100 percent.
                TransferredSoFar += bytesTransferred;

                // Sometimes this can get reset at the end of a sync

                if (TransferredSoFar > TotalFileSize)
                {
                    TransferredSoFar = TotalFileSize;
                }

                // Now we calcuate our progress:
                ulong prog = (TransferredSoFar * 100) / TotalFileSize;
                OverallCurrentProgress = (int)prog;
            }

            // With a total of 0 this test is met on the first message, because 0 >= 0, and
            // transferTime is recorded at once.
            if (TransferredSoFar >= TotalFileSize)
            {
                // transferTime is updated on every message once the total has been reached, so it
                // ends up as the time of the last such message.
                transferTime = stopWatch.Elapsed;
                if (!isComplete)
                {
                    isComplete = true;
                }
                GetService<IMessageMediator>();
            }
        }

        /// <summary>
        /// Compares a proposed pair against the fileset entries of the job named after both devices
        /// and returns a code from the first entry that matches any rule. 4 means the same pair and
        /// direction, 5 the same pair with another direction, 1 the same left path, 2 and 3 left
        /// paths that contain one another, -1 and -3 matches on the right path, and 0 no match or
        /// an error.
        /// </summary>
        private int AlreadyExists(string leftfolder, string rightfolder, SyncDirection syncDirection, out string f1Old)
        {
            //Figure out if we have marked this folder to be added to our sync job
            string jobname = this.Device1.DeviceName + this.Device2.DeviceName;
            // f1Old starts as the proposed left path, so it has a value when there are no entries
            // or no job.
            f1Old = leftfolder;

            try
            {
                // The job is looked up again by name, so the entries checked include any written
                // before this call.
                SyncJobObject jobObject = App.Singleton.Ultrasynclib.GetSyncJob(jobname);
                if (jobObject != null)
                {

                    // Both inputs are passed through GetProperPath with the same arguments the
                    // caller used, so equal paths compare equal as strings.
                    leftfolder = PathHelper.GetProperPath(leftfolder, false, false);
                    rightfolder = PathHelper.GetProperPath(rightfolder, false, false);

                    // Entries are checked in index order, and the first one that matches any rule
                    // ends the search.
                    for (UInt32 i = 0; i < jobObject.fileSetLength; i++)
                    {
                        string f1, f2;
                        SyncDirection direction;
                        jobObject.GetFilesetEntry(i, out f1, out f2, out direction);
                        // f1Old is updated for every entry read, so for a code other than 0 it
                        // holds the matching entry's left path.
                        f1Old = f1;
                        if (f1 != null && f2 != null)
                        {
                            // Comparisons are exact and case-sensitive string checks; an exact
                            // match on both paths is tested before any partial match.
                            if (f1 == leftfolder && f2 == rightfolder)
                            {
                                if (syncDirection == direction)
                                {
                                    return 4;
                                }
                                else
                                {
                                    return 5;
                                }
                            }
                            else if (f1 == leftfolder)
                            {
                                // Same left folder but a different right folder.
                                return 1;
                            }
                            else if (f1.Contains(leftfolder))
                            {
                                // The stored left path contains the new one as a substring. For
                                // example, a stored "C:/a/b/" with a new "C:/a/" gives 2, and the
                                // reverse gives 3.
                                return 2;
                            }
                            else if (leftfolder.Contains(f1))
                            {
                                return 3;
                            }
                            else if (f2 == rightfolder)
                            {
                                // The right paths match when the left ones are unrelated; both
                                // containment cases on the right side return -3.
                                return -1;
                            }
                            else if (f2.Contains(rightfolder))
                            {
                                return -3;
                            }
                            else if (rightfolder.Contains(f2))
                            {
                                return -3;
                            }
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                TTrace.Error.Send(string.Format("Error Checking for existing folder pair: {0}", ex.Message));
            }
            // Also returned when no job exists, when no entry matches, or after an exception has
            // been logged.
            return 0;
        }
        #endregion

        /// <summary>
        /// Property registrations for the framework; each name string must match its property name
        /// exactly, or GetValue and SetValue use the wrong entry.
        /// </summary>
        public static readonly PropertyData SyncModelProperty = RegisterProperty("SyncModel", typeof(SyncModel));
        public static readonly PropertyData SyncFolderPairsProperty = RegisterProperty("SyncFolderPairs", typeof(ObservableCollection<SyncFolderPairModel>));
        public static readonly PropertyData FromFilesProperty = RegisterProperty("FromFiles", typeof(ObservableCollection<FileModel>));
        public static readonly PropertyData ToFilesProperty = RegisterProperty("ToFiles", typeof(ObservableCollection<FileModel>));
        public static readonly PropertyData Device1Property = RegisterProperty("Device1", typeof(MyDeviceModel));
        public static readonly PropertyData Device2Property = RegisterProperty("Device2", typeof(MyDeviceModel));
        public static readonly PropertyData OverallCurrentProgressProperty = RegisterProperty("OverallCurrentProgress", typeof(int));

        public static readonly PropertyData FilesSentProperty = RegisterProperty("FilesSent", typeof(uint));
        public static readonly PropertyData FilesReceivedProperty = RegisterProperty("FilesReceived", typeof(uint));
        public static readonly PropertyData FilesRenamedProperty = RegisterProperty("FilesRenamed", typeof(uint));
        public static readonly PropertyData FilesDeletedProperty = RegisterProperty("FilesDeleted", typeof(uint));
        public static readonly PropertyData ConflictsProperty = RegisterProperty("Conflicts", typeof(uint));
        public static readonly PropertyData ErrorsProperty = RegisterProperty("Errors", typeof(uint));
        /// <summary>
        /// CompleteCount is the only registration here that passes an explicit default, 0.
        /// </summary>
        public static readonly PropertyData CompleteCountProperty = RegisterProperty("CompleteCount", typeof(int), 0);
        public static readonly PropertyData ConnectionIDProperty = RegisterProperty("ConnectionID", typeof(int));
        public static readonly PropertyData ClearResolutionsProperty = RegisterProperty("ClearResolutions", typeof(bool));
    }
}

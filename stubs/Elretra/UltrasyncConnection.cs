// Stand-in for the maker's Elretra sync library (ElretraUltrasyncLib): a session with this program
// on another device (log-in, listing its folders, preview, sync, thumbnails). Here the other device
// is this machine: the outgoing half (+id) and the incoming half (-id) of a loopback link both live
// in this process, the incoming half checks the log-in against the saved user list, and listing,
// copying, deleting and renaming are done for real on the local disk.

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Xml;

namespace ElretraUltrasyncLib
{
    /// <summary>A session over a connection-manager connection; positive id = outgoing, negative = incoming.</summary>
    public class ultrasyncConnection
    {
        private static readonly (int Csidl, Environment.SpecialFolder Folder)[] KnownFolders =
        {
            (16389, Environment.SpecialFolder.MyDocuments),
            (16397, Environment.SpecialFolder.MyMusic),
            (16423, Environment.SpecialFolder.MyPictures),
            (16398, Environment.SpecialFolder.MyVideos),
            (16384, Environment.SpecialFolder.Desktop),
        };

        private readonly Link link;
        private readonly int id;
        private readonly object syncGate = new object();
        private volatile UltrasyncConnectionCallbacks callbacks;
        private volatile string preview = "";
        private int started;
        private int lastStatus;
        private Plan plan;

        internal ultrasyncConnection(Link link, int id)
        {
            this.link = link;
            this.id = id;
        }

        internal UltrasyncConnectionCallbacks Callbacks
        {
            get { return callbacks; }
        }

        /// <summary>Where this session reports; null detaches (allowed from inside a callback).</summary>
        public void SetCallbacks(UltrasyncConnectionCallbacks cb)
        {
            callbacks = cb;
        }

        /// <summary>
        /// Returns at once. Once both halves are started a worker thread runs the log-in: Authenticating,
        /// the prompt, the incoming half's user check, then UltrasyncConnected on both halves, or
        /// Disconnected (outgoing half first) when refused or cancelled.
        /// </summary>
        public void Start()
        {
            if (Interlocked.Exchange(ref started, 1) != 0 || link.Closed)
            {
                return;
            }
            if (id < 0)
            {
                link.IncomingStarted.Set();
            }
            else
            {
                new Thread(LogIn) { IsBackground = true, Name = "Elretra log-in " + id }.Start();
            }
        }

        /// <summary>Drops both halves of the session; harmless when already closed.</summary>
        public void Disconnect()
        {
            link.Close();
        }

        private void LogIn()
        {
            try
            {
                if (!link.IncomingStarted.Wait(TimeSpan.FromSeconds(20)) || link.Closed)
                {
                    Trace.WriteLine("Elretra: the other side of connection " + id + " did not answer");
                    link.Close();
                    return;
                }
                ultrasyncConnection incoming = link.Half(-id);
                link.Deliver(() => callbacks?.UltrasyncConnectProgress(id, ConnectProgress.Authenticating));

                string domain, user, password, inDomain, inUser, inPassword;
                bool ok = Prompt(this, id, out domain, out user, out password) && !link.Closed
                    && Prompt(incoming, -id, out inDomain, out inUser, out inPassword)
                    && Allowed(incoming, -id, domain, user, password)
                    && Allowed(this, id, inDomain, inUser, inPassword);
                if (!ok || link.Closed)
                {
                    Trace.WriteLine("Elretra: log-in on connection " + id + " refused or cancelled");
                    link.Close();
                    return;
                }

                link.Connected = true;
                string machine = Environment.MachineName;
                string uniqueID = DeviceId();
                bool ret = true;
                link.Deliver(() => incoming.Callbacks?.UltrasyncConnected(-id, machine, uniqueID, "", "", ref ret));
                if (ret && !link.Closed)
                {
                    link.Deliver(() => callbacks?.UltrasyncConnected(id, machine, uniqueID, "", "", ref ret));
                }
                if (!ret)
                {
                    Trace.WriteLine("Elretra: connection " + id + " refused after log-in");
                    link.Close();
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine("Elretra: log-in on connection " + id + " failed: " + e);
                link.Close();
            }
        }

        /// <summary>Asks a half for credentials, on this worker thread (the program blocks in it until the user answers).</summary>
        private static bool Prompt(ultrasyncConnection half, int halfId, out string domain, out string user, out string password)
        {
            domain = "";
            user = "";
            password = "";
            UltrasyncConnectionCallbacks cb = half == null ? null : half.Callbacks;
            if (cb == null)
            {
                return halfId < 0;
            }
            try
            {
                AuthenticationType type = AuthenticationType.BasicAuthentication;
                bool ok = cb.authenticationPromptCallback(halfId, out domain, out user, out password, ref type);
                domain = domain ?? "";
                user = user ?? "";
                password = password ?? "";
                return ok;
            }
            catch (Exception e)
            {
                Trace.WriteLine("Elretra: authenticationPromptCallback threw: " + e);
                return false;
            }
        }

        /// <summary>Asks a half whether the other side's credentials are accepted; UseUserList checks the saved list.</summary>
        private static bool Allowed(ultrasyncConnection half, int halfId, string domain, string user, string password)
        {
            UserValidationReturn answer = UserValidationReturn.UseUserList;
            UltrasyncConnectionCallbacks cb = half == null ? null : half.Callbacks;
            if (cb != null)
            {
                half.link.Deliver(() => answer = cb.IsThisUserAllowed(halfId, domain, user, password, true));
            }
            if (answer == UserValidationReturn.AcceptUser)
            {
                return true;
            }
            return answer == UserValidationReturn.UseUserList && userlist.Shared.Check(user, password);
        }

        /// <summary>A stable id of this machine and user.</summary>
        private static string DeviceId()
        {
            byte[] hash = SHA256.HashData(Encoding.UTF8.GetBytes(Environment.MachineName + "\n" + Environment.UserName));
            return new Guid(hash.AsSpan(0, 16)).ToString("B");
        }

        /// <summary>
        /// Lists the device and returns the path of a /Response/LS XML file ('/' separators), or null.
        /// "*" gives the known folders (with csidl) and the ready drives. A folder gives its subfolders
        /// (and its files with DirectoriesAndFiles); CalculatePayload makes the Summary count the whole
        /// tree (dirs including the folder itself, totalBytes hex), with LsRunningTotals on the way.
        /// </summary>
        public string List(string path, ListFlags flags, int depth, int p4, int p5)
        {
            if (path == null || link.Closed || !link.Connected)
            {
                return null;
            }
            string file = null;
            try
            {
                if (path != "*" && !Directory.Exists(Paths.ToNative(path)))
                {
                    return null;
                }
                file = Store.NewWorkFile("list");
                bool ok;
                XmlWriterSettings settings = new XmlWriterSettings { Encoding = new UTF8Encoding(false), Indent = false };
                using (XmlWriter w = XmlWriter.Create(file, settings))
                {
                    w.WriteStartElement("Response");
                    w.WriteStartElement("LS");
                    w.WriteWhitespace("\n");
                    ok = path == "*" ? ListRoots(w) : ListFolder(w, Paths.ToNative(path), flags);
                    w.WriteEndElement();
                    w.WriteEndElement();
                }
                if (ok)
                {
                    return file;
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine("Elretra: listing " + path + " failed: " + e.Message);
            }
            try
            {
                if (file != null)
                {
                    File.Delete(file);
                }
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                Trace.WriteLine("Elretra: " + file + " not removed: " + e.Message);
            }
            return null;
        }

        private static bool ListRoots(XmlWriter w)
        {
            long dirs = 1;
            foreach ((int csidl, Environment.SpecialFolder folder) in KnownFolders)
            {
                string dir = Environment.GetFolderPath(folder);
                if (dir.Length > 0 && Directory.Exists(dir) && Entry(w, "Directory", dir, "csidl", csidl.ToString()))
                {
                    dirs++;
                }
            }
            foreach (DriveInfo d in DriveInfo.GetDrives())
            {
                try
                {
                    if (d.IsReady && (d.DriveType == DriveType.Fixed || d.DriveType == DriveType.Removable
                        || d.DriveType == DriveType.Network || d.DriveType == DriveType.CDRom)
                        && Entry(w, "Directory", d.RootDirectory.FullName, null, null))
                    {
                        dirs++;
                    }
                }
                catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
                {
                    Trace.WriteLine("Elretra: drive " + d.Name + " skipped: " + e.Message);
                }
            }
            Summary(w, dirs, 0, 0);
            return true;
        }

        private bool ListFolder(XmlWriter w, string dir, ListFlags flags)
        {
            List<FileSystemInfo> items = new List<FileSystemInfo>(new DirectoryInfo(dir).EnumerateFileSystemInfos());
            items.Sort((a, b) => string.Compare(a.Name, b.Name, StringComparison.OrdinalIgnoreCase));
            bool withFiles = (flags & ListFlags.DirectoriesAndFiles) != 0;
            long dirs = 1, files = 0;
            ulong bytes = 0;
            foreach (FileSystemInfo fi in items)
            {
                if (fi is DirectoryInfo)
                {
                    if (!SyncEngine.IsLink(fi) && Entry(w, "Directory", fi.FullName, null, null))
                    {
                        dirs++;
                    }
                }
                else if (withFiles && !fi.Name.EndsWith(SyncEngine.PartSuffix, StringComparison.Ordinal))
                {
                    long length = ((FileInfo)fi).Length;
                    if (Entry(w, "File", fi.FullName, "sz", SyncEngine.Hex(length)))
                    {
                        files++;
                        bytes += (ulong)length;
                    }
                }
            }
            if ((flags & ListFlags.CalculatePayload) != 0 && !Totals(dir, out dirs, out files, out bytes))
            {
                return false;
            }
            Summary(w, dirs, files, bytes);
            return true;
        }

        /// <summary>Counts the whole tree (unreadable folders skipped), reporting running totals now and then.</summary>
        private bool Totals(string root, out long dirs, out long files, out ulong bytes)
        {
            dirs = 1;
            files = 0;
            bytes = 0;
            Stopwatch clock = Stopwatch.StartNew();
            Stack<string> todo = new Stack<string>();
            todo.Push(root);
            while (todo.Count > 0)
            {
                string dir = todo.Pop();
                try
                {
                    foreach (FileSystemInfo fi in new DirectoryInfo(dir).EnumerateFileSystemInfos())
                    {
                        if (fi is DirectoryInfo)
                        {
                            if (!SyncEngine.IsLink(fi))
                            {
                                dirs++;
                                todo.Push(fi.FullName);
                            }
                        }
                        else
                        {
                            files++;
                            bytes += (ulong)((FileInfo)fi).Length;
                        }
                    }
                }
                catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is System.Security.SecurityException)
                {
                    Trace.WriteLine("Elretra: folder skipped while counting: " + dir + ": " + e.Message);
                }
                if (clock.ElapsedMilliseconds >= 250)
                {
                    clock.Restart();
                    // LsRunningTotals: iFileIndex = files, bytes, status = subfolders so far, path null
                    if (Progress(UltrasyncProgress.LsRunningTotals, null, (int)Math.Min(files, int.MaxValue), bytes, (int)Math.Min(dirs - 1, int.MaxValue), true) == CallbackReturn.CancelAllTransfers)
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        private static bool Entry(XmlWriter w, string element, string nativePath, string attribute, string value)
        {
            string path = Paths.ToLong(nativePath);
            if (!SyncEngine.XmlSafe(path))
            {
                return false;
            }
            w.WriteStartElement(element);
            if (attribute != null)
            {
                w.WriteAttributeString(attribute, value);
            }
            w.WriteCData(path);
            w.WriteEndElement();
            w.WriteWhitespace("\n");
            return true;
        }

        private static void Summary(XmlWriter w, long dirs, long files, ulong bytes)
        {
            w.WriteStartElement("Summary");
            w.WriteAttributeString("dirs", dirs.ToString());
            w.WriteAttributeString("files", files.ToString());
            w.WriteAttributeString("totalBytes", bytes.ToString("X"));
            w.WriteEndElement();
        }

        /// <summary>
        /// Compares the two folders of every enabled pair of the job and writes the &lt;Preview&gt; file
        /// (see previewFile); true when that worked. The incoming half gets PreviewReady.
        /// </summary>
        public bool InitializeSync(SyncJobObject job)
        {
            preview = "";
            if (job == null || link.Closed || !link.Connected)
            {
                return false;
            }
            string file;
            try
            {
                Options options = new Options();
                UltrasyncConnectionCallbacks cb = callbacks;
                if (cb != null)
                {
                    string records = null;
                    link.Deliver(() => records = cb.RequestConflictResolutions(id));
                    options.Parse(records);
                }
                SyncAdvanced advanced = job.advancedAttributes;
                options.ReofferSkipped = (advanced & SyncAdvanced.eSyncPreviousSkipped) != 0;
                Plan p = SyncEngine.Prepare(job, options);
                file = Store.NewWorkFile("preview");
                SyncEngine.WritePreview(p, file);
                lock (syncGate)
                {
                    plan = p;
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine("Elretra: preview failed: " + e);
                return false;
            }
            preview = file;
            ToOtherHalf(cb => cb.PreviewReady(-id, file));
            return true;
        }

        /// <summary>Path of the last preview ('/' separators), "" when there is none.</summary>
        public string previewFile
        {
            get { return preview; }
        }

        /// <summary>Records the choice for a conflict of the last preview; the next PerformSync applies it.</summary>
        public void ResolveConflict(uint conflictIndex, ConflictResolution resolution, bool b1, bool b2)
        {
            lock (syncGate)
            {
                if (plan == null || conflictIndex >= plan.ConflictCount)
                {
                    Trace.WriteLine("Elretra: no conflict " + conflictIndex + " in the current preview");
                    return;
                }
                plan.Choices[(int)conflictIndex] = resolution;
            }
        }

        /// <summary>
        /// Carries out the last preview. The file work runs on a worker thread while this thread delivers
        /// the ProgressCallback events (on Windows it keeps the window's messages flowing meanwhile).
        /// </summary>
        public void PerformSync()
        {
            Plan p;
            lock (syncGate)
            {
                p = plan;
                plan = null;
            }
            if (p == null || link.Closed)
            {
                Trace.WriteLine("Elretra: nothing to sync on connection " + id);
                return;
            }
            BlockingCollection<Call> calls = new BlockingCollection<Call>();
            SyncRun run = new SyncRun(p, (ev, path, index, bytes, status, remote) =>
            {
                Call c = new Call { Run = () => Progress(ev, path, index, bytes, status, remote) };
                calls.Add(c);
                c.Done.Wait();
                return c.Result;
            });
            Thread worker = new Thread(() =>
            {
                try
                {
                    run.Run();
                }
                catch (Exception e)
                {
                    Trace.WriteLine("Elretra: sync failed: " + e);
                }
                finally
                {
                    calls.CompleteAdding();
                }
            }) { IsBackground = true, Name = "Elretra sync " + id };
            worker.Start();

            bool pump = OperatingSystem.IsWindows() && SynchronizationContext.Current != null;
            while (!calls.IsCompleted)
            {
                Call c;
                if (calls.TryTake(out c, pump ? 20 : 250))
                {
                    c.Result = c.Run();
                    c.Done.Set();
                }
                if (pump)
                {
                    Win32Messages.Pump();
                }
            }
            worker.Join();

            lastStatus = run.Errors.Count == 0 ? 0 : run.Errors[0].Status;
            if (run.Errors.Count > 0)
            {
                string errors = WriteErrors(run.Errors);
                if (errors != null)
                {
                    ToOtherHalf(cb => cb.ErrorsReady(-id, errors));
                }
            }
        }

        /// <summary>ProgressCallback on the calling thread; a callback's exception is traced and the work goes on.</summary>
        private CallbackReturn Progress(UltrasyncProgress ev, string path, int index, ulong bytes, int status, bool remote)
        {
            UltrasyncConnectionCallbacks cb = callbacks;
            if (cb == null)
            {
                return CallbackReturn.ContinueOperation;
            }
            try
            {
                return cb.ProgressCallback(id, ev, path, index, bytes, status, remote);
            }
            catch (Exception e)
            {
                Trace.WriteLine("Elretra: ProgressCallback threw: " + e);
                return CallbackReturn.ContinueOperation;
            }
        }

        private static string WriteErrors(List<(string Path, int Status)> errors)
        {
            try
            {
                string file = Store.NewWorkFile("errors");
                using (XmlWriter w = XmlWriter.Create(file, new XmlWriterSettings { Encoding = new UTF8Encoding(false) }))
                {
                    w.WriteStartElement("Errors");
                    foreach ((string path, int status) in errors)
                    {
                        w.WriteStartElement("File");
                        w.WriteAttributeString("status", status.ToString());
                        w.WriteCData(path);
                        w.WriteEndElement();
                    }
                    w.WriteEndElement();
                }
                return file;
            }
            catch (Exception e)
            {
                Trace.WriteLine("Elretra: errors file not written: " + e.Message);
                return null;
            }
        }

        /// <summary>Tells the other side the outcome: TransferStatus (0 or the first error code), then SyncComplete.</summary>
        public void SendStatusToRemote(string status)
        {
            if (link.Closed)
            {
                return;
            }
            int code = lastStatus;
            ToOtherHalf(cb => cb.TransferStatus(-id, code));
            if (string.Equals(status, "Sync Complete", StringComparison.OrdinalIgnoreCase))
            {
                ToOtherHalf(cb => cb.SyncComplete(-id));
            }
        }

        public FileTransferList CreateFileTransferList(FileTransferType type)
        {
            return link.Closed ? null : new FileTransferList();
        }

        /// <summary>Fetches the list's remote files (with thumbnailFlags 1: the image itself as thumbnail); 0 when all worked.</summary>
        public FileTransferStatus FileTransfer(FileTransferList list)
        {
            if (list == null)
            {
                throw new ArgumentNullException(nameof(list));
            }
            bool ok = true;
            foreach (FileTransferListEntry e in list.Entries)
            {
                if (link.Closed || !link.Connected)
                {
                    e.remoteStatus = 10057;
                }
                else
                {
                    e.Transfer();
                }
                ok &= e.localStatus == 0 && e.remoteStatus == 0;
            }
            return ok ? FileTransferStatus.Success : FileTransferStatus.Failed;
        }

        private void ToOtherHalf(Action<UltrasyncConnectionCallbacks> callback)
        {
            ultrasyncConnection other = link.Half(-id);
            if (other != null)
            {
                link.Deliver(() =>
                {
                    UltrasyncConnectionCallbacks cb = other.Callbacks;
                    if (cb != null)
                    {
                        callback(cb);
                    }
                });
            }
        }

        /// <summary>A progress event waiting for the thread that called PerformSync.</summary>
        private sealed class Call
        {
            public Func<CallbackReturn> Run;
            public CallbackReturn Result;
            public readonly ManualResetEventSlim Done = new ManualResetEventSlim(false);
        }
    }

    /// <summary>Dispatches the waiting window messages of this thread (what a COM STA call does while it waits).</summary>
    internal static class Win32Messages
    {
        private const uint PM_REMOVE = 1;
        private const uint WM_QUIT = 0x12;

        [StructLayout(LayoutKind.Sequential)]
        private struct MSG
        {
            public IntPtr hwnd;
            public uint message;
            public UIntPtr wParam;
            public IntPtr lParam;
            public uint time;
            public int x;
            public int y;
        }

        [DllImport("user32.dll")]
        private static extern bool PeekMessage(out MSG msg, IntPtr hWnd, uint filterMin, uint filterMax, uint remove);

        [DllImport("user32.dll")]
        private static extern bool TranslateMessage(ref MSG msg);

        [DllImport("user32.dll")]
        private static extern IntPtr DispatchMessage(ref MSG msg);

        [DllImport("user32.dll")]
        private static extern void PostQuitMessage(int exitCode);

        internal static void Pump()
        {
            MSG msg;
            while (PeekMessage(out msg, IntPtr.Zero, 0, 0, PM_REMOVE))
            {
                if (msg.message == WM_QUIT)
                {
                    PostQuitMessage((int)msg.wParam.ToUInt32());
                    return;
                }
                TranslateMessage(ref msg);
                DispatchMessage(ref msg);
            }
        }
    }
}

// Stand-in for the maker's Elretra sync library (ElretraUltrasyncLib): the sync itself. The real
// library compares a local folder with one on this program's other device and moves the files over
// the network; here the other device is this machine, so both folders of a pair are on the local
// disk and the comparison, the preview file, the copies, deletes and renames are done for real.

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;

namespace ElretraUltrasyncLib
{
    /// <summary>A file or folder found by a scan: size and last-write time (UTC ticks).</summary>
    internal sealed class Item
    {
        public bool Dir;
        public long Size;
        public long Time;
    }

    /// <summary>What the preview lists and PerformSync does.</summary>
    internal enum Op
    {
        MakeRemote,     // PUT isFolder: create the folder on the remote side
        MakeLocal,      // GET isFolder: create the folder on the local side
        MoveLocal,      // COPYMOVE: rename on the local side (renamed on the remote since the last sync)
        MoveRemote,     // COPYMOVE Remote="1": rename on the remote side
        Put,            // PUT: copy local -> remote
        Get,            // GET: copy remote -> local
        Conflict,       // PUT ConflictType: changed on both sides
        DeleteLocal,    // DELETE: deleted on the remote since the last sync
        DeleteRemote,   // DELETE Remote="1": deleted locally since the last sync
    }

    internal sealed class Act
    {
        public Op Op;
        public PairJob Pair;
        public string Rel;
        public string NewRel;
        public bool Dir;
        public bool New;
        public int Conflict = -1;
        public int ConflictType;
        public Item L;
        public Item R;
    }

    /// <summary>One enabled folder pair of the job.</summary>
    internal sealed class PairJob
    {
        public string LeftLong;     // long form ending with '/'
        public string RightLong;
        public string LeftDir;      // native
        public string RightDir;
        public int Direction;
        public PairState State;

        public bool CanPut
        {
            get { return Direction == 0 || Direction == 1; }
        }

        public bool CanGet
        {
            get { return Direction == 0 || Direction == 2; }
        }

        public string LLong(string rel)
        {
            return rel.Length == 0 ? LeftLong.Substring(0, LeftLong.Length - 1) : LeftLong + rel;
        }

        public string RLong(string rel)
        {
            return rel.Length == 0 ? RightLong.Substring(0, RightLong.Length - 1) : RightLong + rel;
        }

        public string LNative(string rel)
        {
            return rel.Length == 0 ? LeftDir : Path.Combine(LeftDir, rel.Replace('/', Path.DirectorySeparatorChar));
        }

        public string RNative(string rel)
        {
            return rel.Length == 0 ? RightDir : Path.Combine(RightDir, rel.Replace('/', Path.DirectorySeparatorChar));
        }
    }

    /// <summary>Defaults from RequestConflictResolutions and the job's advanced options.</summary>
    internal sealed class Options
    {
        public bool CreateMissing = true;
        public bool DeleteMissing = true;
        public bool ReofferSkipped;

        /// <summary>Reads the record with index 0 of "index,code,createMissing,deleteMissing;".</summary>
        public void Parse(string records)
        {
            foreach (string record in (records ?? "").Split(';', StringSplitOptions.RemoveEmptyEntries))
            {
                string[] f = record.Split(',');
                int index;
                if (f.Length >= 4 && int.TryParse(f[0].Trim(), out index) && index == 0)
                {
                    CreateMissing = f[2].Trim() != "0";
                    DeleteMissing = f[3].Trim() != "0";
                }
            }
        }
    }

    /// <summary>The last preview of a session: what PerformSync will do.</summary>
    internal sealed class Plan
    {
        public SyncJobObject Job;
        public Options Options;
        public readonly List<PairJob> Pairs = new List<PairJob>();
        public readonly List<Act> Acts = new List<Act>();
        public int ConflictCount;
        public readonly Dictionary<int, ConflictResolution> Choices = new Dictionary<int, ConflictResolution>();
    }

    internal static class SyncEngine
    {
        internal const string PartSuffix = ".elretra-part";
        private const long TwoSeconds = 2 * TimeSpan.TicksPerSecond;
        private const long FileTimeEpoch = 504911232000000000;   // DateTime ticks of 1601-01-01

        /// <summary>All files and folders under a folder by relative path ('/'); unreadable folders go to <paramref name="unreadable"/>.</summary>
        internal static Dictionary<string, Item> Scan(string root, HashSet<string> unreadable, out bool rootOk)
        {
            Dictionary<string, Item> items = new Dictionary<string, Item>(Paths.Names);
            rootOk = Directory.Exists(root);
            if (!rootOk)
            {
                return items;
            }
            Stack<(string Dir, string Rel)> todo = new Stack<(string, string)>();
            todo.Push((root, ""));
            while (todo.Count > 0)
            {
                (string dir, string rel) = todo.Pop();
                List<FileSystemInfo> list = new List<FileSystemInfo>();
                try
                {
                    foreach (FileSystemInfo fi in new DirectoryInfo(dir).EnumerateFileSystemInfos())
                    {
                        list.Add(fi);
                    }
                }
                catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is System.Security.SecurityException)
                {
                    unreadable.Add(rel);
                    rootOk &= rel.Length != 0;
                    continue;
                }
                foreach (FileSystemInfo fi in list)
                {
                    if (!XmlSafe(fi.Name) || fi.Name.EndsWith(PartSuffix, StringComparison.Ordinal))
                    {
                        continue;
                    }
                    string r = rel.Length == 0 ? fi.Name : rel + "/" + fi.Name;
                    if (fi is DirectoryInfo)
                    {
                        if (!IsLink(fi))     // links and junctions are not followed
                        {
                            items[r] = new Item { Dir = true };
                            todo.Push((fi.FullName, r));
                        }
                    }
                    else
                    {
                        items[r] = new Item { Size = ((FileInfo)fi).Length, Time = fi.LastWriteTimeUtc.Ticks };
                    }
                }
            }
            return items;
        }

        /// <summary>A symbolic link or junction (other reparse points, such as cloud placeholders, are plain folders).</summary>
        internal static bool IsLink(FileSystemInfo fi)
        {
            try
            {
                return (fi.Attributes & FileAttributes.ReparsePoint) != 0 && fi.LinkTarget != null;
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                return true;
            }
        }

        internal static bool XmlSafe(string s)
        {
            try
            {
                XmlConvert.VerifyXmlChars(s);
                return !s.Contains("]]>");
            }
            catch (XmlException)
            {
                return false;
            }
        }

        /// <summary>True when the path lies in (or is) a folder that could not be read.</summary>
        internal static bool Under(string rel, HashSet<string> unreadable)
        {
            if (unreadable.Count == 0)
            {
                return false;
            }
            if (unreadable.Contains("") || unreadable.Contains(rel))
            {
                return true;
            }
            for (int i = rel.IndexOf('/'); i > 0; i = rel.IndexOf('/', i + 1))
            {
                if (unreadable.Contains(rel.Substring(0, i)))
                {
                    return true;
                }
            }
            return false;
        }

        private static bool Same(Item l, Item r)
        {
            return !l.Dir && !r.Dir && l.Size == r.Size && Math.Abs(l.Time - r.Time) <= TwoSeconds;
        }

        internal static Rec RecOf(Item l, Item r)
        {
            return new Rec { Dir = l.Dir, LSize = l.Size, LTime = l.Time, RSize = r.Size, RTime = r.Time };
        }

        internal static string Hex(long v)
        {
            return ((ulong)Math.Max(0, v)).ToString("X");
        }

        internal static string FileTime(long utcTicks)
        {
            return Hex(utcTicks - FileTimeEpoch);
        }

        /// <summary>Compares the two folders of every enabled pair of the job and plans the sync.</summary>
        internal static Plan Prepare(SyncJobObject job, Options options)
        {
            Plan plan = new Plan { Job = job, Options = options };
            foreach ((string left, string right, int direction) in job.Pairs())
            {
                if ((direction & 4) != 0)
                {
                    continue;
                }
                PairJob p = new PairJob
                {
                    LeftLong = WithSlash(Paths.ToLong(left)),
                    RightLong = WithSlash(Paths.ToLong(right)),
                    Direction = direction & 3,
                    State = job.State(left, right),
                };
                p.LeftDir = Paths.ToNative(p.LeftLong);
                p.RightDir = Paths.ToNative(p.RightLong);
                if (Overlap(p.LeftDir, p.RightDir))
                {
                    Trace.WriteLine("Elretra: pair skipped, one folder contains the other: " + left + " / " + right);
                    continue;
                }
                plan.Pairs.Add(p);
                Compare(plan, p);
            }
            return plan;
        }

        private static string WithSlash(string s)
        {
            return s.EndsWith("/", StringComparison.Ordinal) ? s : s + "/";
        }

        private static bool Overlap(string a, string b)
        {
            string x = Full(a), y = Full(b);
            return x.StartsWith(y, Paths.Comparison) || y.StartsWith(x, Paths.Comparison);
        }

        private static string Full(string dir)
        {
            string full = Path.GetFullPath(dir);
            return full.EndsWith(Path.DirectorySeparatorChar) ? full : full + Path.DirectorySeparatorChar;
        }

        private static void Compare(Plan plan, PairJob p)
        {
            Options o = plan.Options;
            HashSet<string> unreadableLeft = new HashSet<string>(Paths.Names), unreadableRight = new HashSet<string>(Paths.Names);
            bool lOk, rOk;
            Dictionary<string, Item> L = Scan(p.LeftDir, unreadableLeft, out lOk);
            Dictionary<string, Item> R = Scan(p.RightDir, unreadableRight, out rOk);
            if (!lOk && !rOk)
            {
                Trace.WriteLine("Elretra: neither folder of the pair can be read: " + p.LeftDir + " / " + p.RightDir);
                return;
            }
            // With a side missing or unreadable nothing is deleted: its files are not known to be gone.
            bool canDelete = lOk && rOk && o.DeleteMissing;
            PairState st = p.State;
            List<Act> acts = new List<Act>();

            // A whole pair folder missing on one side is created there.
            if (lOk && !Directory.Exists(p.RightDir) && p.CanPut && !IsRoot(p.RightDir))
            {
                acts.Add(new Act { Op = Op.MakeRemote, Pair = p, Rel = "", Dir = true });
            }
            else if (rOk && !Directory.Exists(p.LeftDir) && p.CanGet && !IsRoot(p.LeftDir))
            {
                acts.Add(new Act { Op = Op.MakeLocal, Pair = p, Rel = "", Dir = true });
            }

            SortedSet<string> all = new SortedSet<string>(Paths.Names);
            all.UnionWith(L.Keys);
            all.UnionWith(R.Keys);

            // Files
            foreach (string rel in all)
            {
                Item l, r;
                L.TryGetValue(rel, out l);
                R.TryGetValue(rel, out r);
                if (Under(rel, unreadableLeft) || Under(rel, unreadableRight) || (l != null && l.Dir && (r == null || r.Dir)) || (r != null && r.Dir && l == null))
                {
                    continue;
                }
                Rec s;
                bool seenBefore = st.Seen.TryGetValue(rel, out s) && !s.Dir;
                if (l != null && r != null)
                {
                    if (l.Dir != r.Dir)
                    {
                        Trace.WriteLine("Elretra: a file and a folder share the name " + rel + "; left alone");
                        continue;
                    }
                    if (Same(l, r))
                    {
                        continue;
                    }
                    bool leftChanged = !seenBefore || l.Size != s.LSize || l.Time != s.LTime;
                    bool rightChanged = !seenBefore || r.Size != s.RSize || r.Time != s.RTime;
                    if (seenBefore && leftChanged && !rightChanged)
                    {
                        if (p.CanPut)
                        {
                            acts.Add(new Act { Op = Op.Put, Pair = p, Rel = rel, L = l, R = r });
                        }
                    }
                    else if (seenBefore && !leftChanged && rightChanged)
                    {
                        if (p.CanGet)
                        {
                            acts.Add(new Act { Op = Op.Get, Pair = p, Rel = rel, L = l, R = r });
                        }
                    }
                    else
                    {
                        AddConflict(plan, acts, p, rel, l, r, seenBefore ? 1 : 2);
                    }
                }
                else if (l != null)
                {
                    bool unchanged = seenBefore && l.Size == s.LSize && l.Time == s.LTime;
                    if (unchanged && p.CanGet && canDelete)
                    {
                        acts.Add(new Act { Op = Op.DeleteLocal, Pair = p, Rel = rel, L = l });
                    }
                    else if (p.CanPut && o.CreateMissing)
                    {
                        acts.Add(new Act { Op = Op.Put, Pair = p, Rel = rel, L = l, New = !seenBefore });
                    }
                }
                else
                {
                    bool unchanged = seenBefore && r.Size == s.RSize && r.Time == s.RTime;
                    if (unchanged && p.CanPut && canDelete)
                    {
                        acts.Add(new Act { Op = Op.DeleteRemote, Pair = p, Rel = rel, R = r });
                    }
                    else if (p.CanGet && o.CreateMissing)
                    {
                        acts.Add(new Act { Op = Op.Get, Pair = p, Rel = rel, R = r, New = !seenBefore });
                    }
                }
            }

            FindRenames(acts, p);

            // Folders missing on one side, deepest first: delete when it was there at the last sync and
            // everything in it is leaving, else create it on the other side.
            HashSet<string> leavingL = new HashSet<string>(Paths.Names), leavingR = new HashSet<string>(Paths.Names);
            foreach (Act a in acts)
            {
                if (a.Op == Op.DeleteLocal || a.Op == Op.MoveLocal)
                {
                    leavingL.Add(a.Rel);
                }
                else if (a.Op == Op.DeleteRemote || a.Op == Op.MoveRemote)
                {
                    leavingR.Add(a.Rel);
                }
            }
            List<string> dirs = new List<string>(all);
            dirs.Reverse();
            foreach (string rel in dirs)
            {
                Item l, r;
                L.TryGetValue(rel, out l);
                R.TryGetValue(rel, out r);
                if (Under(rel, unreadableLeft) || Under(rel, unreadableRight))
                {
                    continue;
                }
                Rec s;
                bool seenBefore = st.Seen.TryGetValue(rel, out s) && s.Dir;
                if (l != null && l.Dir && r == null)
                {
                    if (seenBefore && p.CanGet && canDelete && AllLeaving(L, rel, leavingL))
                    {
                        acts.Add(new Act { Op = Op.DeleteLocal, Pair = p, Rel = rel, Dir = true });
                        leavingL.Add(rel);
                    }
                    else if (p.CanPut && o.CreateMissing)
                    {
                        acts.Add(new Act { Op = Op.MakeRemote, Pair = p, Rel = rel, Dir = true });
                    }
                }
                else if (r != null && r.Dir && l == null)
                {
                    if (seenBefore && p.CanPut && canDelete && AllLeaving(R, rel, leavingR))
                    {
                        acts.Add(new Act { Op = Op.DeleteRemote, Pair = p, Rel = rel, Dir = true });
                        leavingR.Add(rel);
                    }
                    else if (p.CanGet && o.CreateMissing)
                    {
                        acts.Add(new Act { Op = Op.MakeLocal, Pair = p, Rel = rel, Dir = true });
                    }
                }
            }
            plan.Acts.AddRange(acts);
        }

        private static bool IsRoot(string dir)
        {
            string full = Path.GetFullPath(dir);
            return string.Equals(Path.GetPathRoot(full), full, StringComparison.OrdinalIgnoreCase);
        }

        private static bool AllLeaving(Dictionary<string, Item> side, string folder, HashSet<string> leaving)
        {
            string prefix = folder + "/";
            foreach (string rel in side.Keys)
            {
                if (rel.StartsWith(prefix, Paths.Comparison) && !leaving.Contains(rel))
                {
                    return false;
                }
            }
            return true;
        }

        private static void AddConflict(Plan plan, List<Act> acts, PairJob p, string rel, Item l, Item r, int type)
        {
            Options o = plan.Options;
            Rec skipped;
            if (!o.ReofferSkipped && p.State.Skipped.TryGetValue(rel, out skipped) && skipped.Equals(RecOf(l, r)))
            {
                return;     // skipped before and unchanged since
            }
            acts.Add(new Act { Op = Op.Conflict, Pair = p, Rel = rel, L = l, R = r, Conflict = plan.ConflictCount++, ConflictType = type });
        }

        /// <summary>
        /// A file deleted on one side since the last sync, and a new file there with the very size and
        /// time it had, is a rename: done as a rename on the other side instead of a delete and a copy.
        /// </summary>
        private static void FindRenames(List<Act> acts, PairJob p)
        {
            Dictionary<(long, long), List<Act>> newOnRemote = new Dictionary<(long, long), List<Act>>();
            Dictionary<(long, long), List<Act>> newOnLocal = new Dictionary<(long, long), List<Act>>();
            foreach (Act a in acts)
            {
                if (a.New && a.Op == Op.Get)
                {
                    Add(newOnRemote, (a.R.Size, a.R.Time), a);
                }
                else if (a.New && a.Op == Op.Put)
                {
                    Add(newOnLocal, (a.L.Size, a.L.Time), a);
                }
            }
            if (newOnRemote.Count == 0 && newOnLocal.Count == 0)
            {
                return;
            }
            foreach (Act d in acts.ToArray())
            {
                Rec s;
                if (d.Dir || !p.State.Seen.TryGetValue(d.Rel, out s))
                {
                    continue;
                }
                List<Act> match;
                if (d.Op == Op.DeleteLocal && newOnRemote.TryGetValue((s.RSize, s.RTime), out match) && match.Count == 1)
                {
                    d.Op = Op.MoveLocal;
                    d.NewRel = match[0].Rel;
                    acts.Remove(match[0]);
                    match.Clear();
                }
                else if (d.Op == Op.DeleteRemote && newOnLocal.TryGetValue((s.LSize, s.LTime), out match) && match.Count == 1)
                {
                    d.Op = Op.MoveRemote;
                    d.NewRel = match[0].Rel;
                    acts.Remove(match[0]);
                    match.Clear();
                }
            }
        }

        private static void Add(Dictionary<(long, long), List<Act>> map, (long, long) key, Act a)
        {
            List<Act> list;
            if (!map.TryGetValue(key, out list))
            {
                map[key] = list = new List<Act>();
            }
            list.Add(a);
        }

        /// <summary>Writes the &lt;Preview&gt; file: PUT, GET, DELETE and COPYMOVE elements (sizes and times hex).</summary>
        internal static void WritePreview(Plan plan, string file)
        {
            XmlWriterSettings settings = new XmlWriterSettings { Encoding = new UTF8Encoding(false), Indent = false };
            using (XmlWriter w = XmlWriter.Create(file, settings))
            {
                w.WriteStartDocument();
                w.WriteStartElement("Preview");
                w.WriteWhitespace("\n");
                foreach (Op[] group in new[]
                {
                    new[] { Op.MakeRemote, Op.Put, Op.Conflict },
                    new[] { Op.MakeLocal, Op.Get },
                    new[] { Op.DeleteLocal, Op.DeleteRemote },
                    new[] { Op.MoveLocal, Op.MoveRemote },
                })
                {
                    foreach (Op op in group)
                    {
                        // folders to create come first, parents before children
                        IEnumerable<Act> acts = plan.Acts.Where(a => a.Op == op);
                        if (op == Op.MakeRemote || op == Op.MakeLocal)
                        {
                            acts = acts.OrderBy(a => a.Rel, StringComparer.Ordinal);
                        }
                        foreach (Act a in acts)
                        {
                            WriteAct(w, a);
                            w.WriteWhitespace("\n");
                        }
                    }
                }
                w.WriteEndElement();
                w.WriteEndDocument();
            }
        }

        private static void WriteAct(XmlWriter w, Act a)
        {
            PairJob p = a.Pair;
            switch (a.Op)
            {
                case Op.MakeRemote:
                case Op.Put:
                    w.WriteStartElement("PUT");
                    w.WriteAttributeString("sz", a.Dir ? "0" : Hex(a.L.Size));
                    WriteIsFolder(w, a);
                    w.WriteCData(p.LLong(a.Rel));
                    break;
                case Op.Conflict:
                    w.WriteStartElement("PUT");
                    w.WriteAttributeString("ConflictType", a.ConflictType.ToString());
                    w.WriteAttributeString("ConflictListIndex", a.Conflict.ToString());
                    w.WriteAttributeString("lsz", Hex(a.L.Size));
                    w.WriteAttributeString("lwt", FileTime(a.L.Time));
                    w.WriteAttributeString("rsz", Hex(a.R.Size));
                    w.WriteAttributeString("rwt", FileTime(a.R.Time));
                    w.WriteCData(p.RLong(a.Rel));
                    WritePathElement(w, "Local", p.LLong(a.Rel));
                    break;
                case Op.MakeLocal:
                case Op.Get:
                    w.WriteStartElement("GET");
                    w.WriteAttributeString("sz", a.Dir ? "0" : Hex(a.R.Size));
                    w.WriteAttributeString("Remote", "1");
                    WriteIsFolder(w, a);
                    w.WriteCData(p.RLong(a.Rel));
                    WritePathElement(w, "To", p.LLong(a.Rel));
                    break;
                case Op.DeleteLocal:
                case Op.DeleteRemote:
                    w.WriteStartElement("DELETE");
                    if (a.Op == Op.DeleteRemote)
                    {
                        w.WriteAttributeString("Remote", "1");
                    }
                    w.WriteAttributeString("sz", "0");
                    WriteIsFolder(w, a);
                    w.WriteCData(a.Op == Op.DeleteRemote ? p.RLong(a.Rel) : p.LLong(a.Rel));
                    break;
                default:
                    w.WriteStartElement("COPYMOVE");
                    if (a.Op == Op.MoveRemote)
                    {
                        w.WriteAttributeString("Remote", "1");
                    }
                    w.WriteAttributeString("move", "1");
                    w.WriteAttributeString("sz", "0");
                    w.WriteCData(a.Op == Op.MoveRemote ? p.RLong(a.Rel) : p.LLong(a.Rel));
                    WritePathElement(w, "To", a.Op == Op.MoveRemote ? p.RLong(a.NewRel) : p.LLong(a.NewRel));
                    break;
            }
            w.WriteEndElement();
        }

        private static void WriteIsFolder(XmlWriter w, Act a)
        {
            if (a.Dir)
            {
                w.WriteAttributeString("isFolder", "1");
            }
        }

        private static void WritePathElement(XmlWriter w, string element, string path)
        {
            w.WriteStartElement(element);
            w.WriteCData(path);
            w.WriteEndElement();
        }

        /// <summary>
        /// Records what every pair looks like now (paths equal on both sides, or kept from before) and the
        /// conflicts the user skipped, so the next preview can tell changes, deletions and renames apart.
        /// </summary>
        internal static void Record(Plan plan, List<Act> skipped)
        {
            foreach (PairJob p in plan.Pairs)
            {
                HashSet<string> unreadableLeft = new HashSet<string>(Paths.Names), unreadableRight = new HashSet<string>(Paths.Names);
                bool lOk, rOk;
                Dictionary<string, Item> L = Scan(p.LeftDir, unreadableLeft, out lOk);
                Dictionary<string, Item> R = Scan(p.RightDir, unreadableRight, out rOk);
                PairState st = p.State;
                Dictionary<string, Rec> seen = new Dictionary<string, Rec>(Paths.Names);
                HashSet<string> all = new HashSet<string>(L.Keys, Paths.Names);
                all.UnionWith(R.Keys);
                all.UnionWith(st.Seen.Keys);
                foreach (string rel in all)
                {
                    Item l, r;
                    L.TryGetValue(rel, out l);
                    R.TryGetValue(rel, out r);
                    bool hidden = !lOk || !rOk || Under(rel, unreadableLeft) || Under(rel, unreadableRight);
                    Rec old;
                    if (!hidden && l != null && r != null && l.Dir == r.Dir && (l.Dir || Same(l, r)))
                    {
                        seen[rel] = RecOf(l, r);
                    }
                    else if (st.Seen.TryGetValue(rel, out old) && (hidden || l != null || r != null))
                    {
                        seen[rel] = old;
                    }
                }
                st.Seen = seen;
                if (plan.Options.ReofferSkipped)
                {
                    st.Skipped.Clear();
                }
                foreach (Act a in skipped)
                {
                    if (a.Pair == p)
                    {
                        st.Skipped[a.Rel] = RecOf(a.L, a.R);
                    }
                }
                foreach (string rel in new List<string>(st.Skipped.Keys))
                {
                    Item l, r;
                    if (!L.TryGetValue(rel, out l) || !R.TryGetValue(rel, out r) || Same(l, r))
                    {
                        st.Skipped.Remove(rel);
                    }
                }
            }
            plan.Job.SaveStates();
            if (plan.Options.ReofferSkipped)
            {
                plan.Job.advancedAttributes &= ~SyncAdvanced.eSyncPreviousSkipped;
                plan.Job.WriteSyncJob();
            }
        }
    }

    /// <summary>
    /// Carries out a plan (on a worker thread). Every progress event goes through the report function,
    /// which hands it to the thread that called PerformSync; CancelAllTransfers stops the run at once.
    /// </summary>
    internal sealed class SyncRun
    {
        private const int Chunk = 256 * 1024;
        private readonly Plan plan;
        private readonly Func<UltrasyncProgress, string, int, ulong, int, bool, CallbackReturn> report;
        private bool cancelled;
        private int index;

        internal readonly List<Act> Skipped = new List<Act>();
        internal readonly List<(string Path, int Status)> Errors = new List<(string, int)>();

        internal SyncRun(Plan plan, Func<UltrasyncProgress, string, int, ulong, int, bool, CallbackReturn> report)
        {
            this.plan = plan;
            this.report = report;
        }

        /// <summary>
        /// Creates folders (parents first), renames, copies (conflicts as resolved), deletes files, then
        /// folders (deepest first); then records the state for the next sync.
        /// </summary>
        internal void Run()
        {
            List<Act> order = new List<Act>();
            order.AddRange(plan.Acts.Where(a => a.Op == Op.MakeRemote || a.Op == Op.MakeLocal).OrderBy(a => a.Rel, StringComparer.Ordinal));
            order.AddRange(plan.Acts.Where(a => a.Op == Op.MoveLocal || a.Op == Op.MoveRemote));
            order.AddRange(plan.Acts.Where(a => a.Op == Op.Put || a.Op == Op.Get || a.Op == Op.Conflict));
            order.AddRange(plan.Acts.Where(a => (a.Op == Op.DeleteLocal || a.Op == Op.DeleteRemote) && !a.Dir));
            order.AddRange(plan.Acts.Where(a => (a.Op == Op.DeleteLocal || a.Op == Op.DeleteRemote) && a.Dir).OrderByDescending(a => a.Rel, StringComparer.Ordinal));
            foreach (Act a in order)
            {
                if (cancelled)
                {
                    break;
                }
                Do(a);
            }
            try
            {
                SyncEngine.Record(plan, Skipped);
            }
            catch (Exception e)
            {
                Trace.WriteLine("Elretra: the sync state was not saved: " + e.Message);
            }
        }

        private void Do(Act a)
        {
            PairJob p = a.Pair;
            switch (a.Op)
            {
                case Op.MakeRemote:
                    Make(p.RNative(a.Rel), UltrasyncProgress.FileSent, p.LLong(a.Rel), false);
                    break;
                case Op.MakeLocal:
                    Make(p.LNative(a.Rel), UltrasyncProgress.FileReceiveStatus, p.LLong(a.Rel), true);
                    break;
                case Op.MoveLocal:
                    Move(p.LNative(a.Rel), p.LNative(a.NewRel), p.LLong(a.Rel), false);
                    break;
                case Op.MoveRemote:
                    Move(p.RNative(a.Rel), p.RNative(a.NewRel), p.RLong(a.Rel), true);
                    break;
                case Op.Put:
                    Copy(p, a.Rel, true);
                    break;
                case Op.Get:
                    Copy(p, a.Rel, false);
                    break;
                case Op.Conflict:
                    Resolve(a);
                    break;
                case Op.DeleteLocal:
                    Delete(p.LNative(a.Rel), a.Dir, p.LLong(a.Rel), false);
                    break;
                case Op.DeleteRemote:
                    Delete(p.RNative(a.Rel), a.Dir, p.RLong(a.Rel), true);
                    break;
            }
            index++;
        }

        /// <summary>Applies the user's choice (without one, leaves the files).</summary>
        private void Resolve(Act a)
        {
            ConflictResolution choice;
            if (!plan.Choices.TryGetValue(a.Conflict, out choice))
            {
                return;
            }
            if (choice == ConflictResolution.eConflictAlwaysSkip)
            {
                Skipped.Add(a);
                return;
            }
            bool toRemote = choice == ConflictResolution.eConflictAlwaysCopyFromLocal
                || (choice == ConflictResolution.eConflictAlwaysCopyNewest && a.L.Time > a.R.Time);
            Copy(a.Pair, a.Rel, toRemote);
        }

        /// <summary>Reports one event; false once the program asked to cancel.</summary>
        private bool Tell(UltrasyncProgress ev, string path, ulong bytes, int status, bool remote)
        {
            if (status < 0 || status > 1)
            {
                Errors.Add((path, status));
            }
            if (report(ev, path, index, bytes, status, remote) == CallbackReturn.CancelAllTransfers)
            {
                cancelled = true;
            }
            return !cancelled;
        }

        /// <summary>
        /// Copies a file of the pair to the remote side (SendingFile, FileSent) or from it (ReceivingFile,
        /// FileReceiveStatus), in chunks through a temporary file, reporting the bytes of this file so far
        /// under its local path (as the preview shows it); keeps the write time.
        /// </summary>
        private void Copy(PairJob p, string rel, bool toRemote)
        {
            string source = toRemote ? p.LNative(rel) : p.RNative(rel);
            string target = toRemote ? p.RNative(rel) : p.LNative(rel);
            UltrasyncProgress progress = toRemote ? UltrasyncProgress.SendingFile : UltrasyncProgress.ReceivingFile;
            UltrasyncProgress done = toRemote ? UltrasyncProgress.FileSent : UltrasyncProgress.FileReceiveStatus;
            string shown = p.LLong(rel);
            bool remote = !toRemote;
            string part = target + SyncEngine.PartSuffix;
            ulong bytes = 0;
            int status = 0;
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                using (FileStream from = new FileStream(source, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
                using (FileStream to = new FileStream(part, FileMode.Create, FileAccess.Write, FileShare.None))
                {
                    byte[] buffer = new byte[Chunk];
                    int n;
                    while ((n = from.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        to.Write(buffer, 0, n);
                        bytes += (ulong)n;
                        if (!Tell(progress, shown, bytes, 0, remote))
                        {
                            throw new OperationCanceledException();
                        }
                    }
                }
                DateTime written = File.GetLastWriteTimeUtc(source);
                File.Move(part, target, true);
                File.SetLastWriteTimeUtc(target, written);
            }
            catch (Exception e)
            {
                status = Paths.Win32Code(e);
                Trace.WriteLine(string.Format("Elretra: copy of {0} failed ({1}): {2}", source, status, e.Message));
                try
                {
                    File.Delete(part);
                }
                catch (Exception e2) when (e2 is IOException || e2 is UnauthorizedAccessException)
                {
                    Trace.WriteLine("Elretra: " + part + " not removed: " + e2.Message);
                }
            }
            Tell(done, shown, bytes, status, remote);
        }

        private void Make(string folder, UltrasyncProgress done, string shown, bool remote)
        {
            int status = 0;
            try
            {
                Directory.CreateDirectory(folder);
            }
            catch (Exception e)
            {
                status = Paths.Win32Code(e);
            }
            Tell(done, shown, 0, status, remote);
        }

        private void Move(string from, string to, string shown, bool remote)
        {
            int status = 0;
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(to));
                File.Move(from, to, false);
            }
            catch (Exception e)
            {
                status = Paths.Win32Code(e);
            }
            Tell(UltrasyncProgress.FileMoveStatus, shown, 0, status, remote);
        }

        private void Delete(string path, bool folder, string shown, bool remote)
        {
            int status = 0;
            try
            {
                if (!folder)
                {
                    File.Delete(path);
                }
                else if (Directory.Exists(path))
                {
                    Directory.Delete(path, false);
                }
            }
            catch (Exception e)
            {
                status = Paths.Win32Code(e);
            }
            Tell(UltrasyncProgress.FileDeleteStatus, shown, 0, status, remote);
        }
    }
}

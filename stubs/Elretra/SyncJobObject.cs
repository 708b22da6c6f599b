// Stand-in for the maker's Elretra sync library (ElretraUltrasyncLib): persistent sync jobs.
// The real library keeps jobs for syncing with this program on another device; here the other
// device is this machine. A job is one file per job name in the per-user store, plus a state file
// with what each folder pair looked like after its last sync (to tell changes and deletions apart)
// and the conflicts the user skipped.

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Xml.Linq;

namespace ElretraUltrasyncLib
{
    /// <summary>A sync job: folder pairs (left = local, right = remote) with direction and display names.</summary>
    public class SyncJobObject
    {
        private static readonly object jobsGate = new object();
        private static readonly Dictionary<string, SyncJobObject> jobs = new Dictionary<string, SyncJobObject>(StringComparer.Ordinal);

        private readonly object gate = new object();
        private readonly string name;
        private readonly List<Entry> entries = new List<Entry>();
        private SyncAdvanced advanced;
        private Dictionary<string, PairState> states;

        private sealed class Entry
        {
            public string Left;
            public string Right;
            public SyncDirection Direction;
            public string LeftName = "";
            public string RightName = "";
        }

        private SyncJobObject(string name)
        {
            this.name = name;
        }

        public SyncAdvanced advancedAttributes
        {
            get
            {
                lock (gate)
                {
                    return advanced;
                }
            }
            set
            {
                lock (gate)
                {
                    advanced = value;
                }
            }
        }

        public uint fileSetLength
        {
            get
            {
                lock (gate)
                {
                    return (uint)entries.Count;
                }
            }
        }

        public void GetFilesetEntry(uint index, out string left, out string right, out SyncDirection direction)
        {
            lock (gate)
            {
                if (index >= entries.Count)
                {
                    throw new ArgumentOutOfRangeException(nameof(index));
                }
                Entry e = entries[(int)index];
                left = e.Left;
                right = e.Right;
                direction = e.Direction;
            }
        }

        public void GetFilesetEntryDisplayNames(string left, out string leftName, out string rightName)
        {
            lock (gate)
            {
                Entry e = EntryOf(left);
                leftName = e.LeftName;
                rightName = e.RightName;
            }
        }

        public void SetFilesetEntryDisplayNames(string left, string leftName, string rightName)
        {
            lock (gate)
            {
                Entry e = EntryOf(left);
                e.LeftName = leftName ?? "";
                e.RightName = rightName ?? "";
            }
        }

        public void SetFilesetEntryDirection(string left, SyncDirection direction)
        {
            lock (gate)
            {
                EntryOf(left).Direction = direction;
            }
        }

        /// <summary>Adds a pair; an entry with the same left path is replaced (its display names are kept).</summary>
        public void AddFilesetEntry(string left, string right, SyncDirection direction)
        {
            if (string.IsNullOrEmpty(left) || string.IsNullOrEmpty(right))
            {
                throw new ArgumentException("Both folders of a pair are required.");
            }
            lock (gate)
            {
                Entry e = entries.Find(x => x.Left == left);
                if (e == null)
                {
                    e = new Entry { Left = left };
                    entries.Add(e);
                }
                e.Right = right;
                e.Direction = direction;
            }
        }

        public void RemoveFilesetEntry(string left)
        {
            lock (gate)
            {
                entries.RemoveAll(x => x.Left == left);
            }
        }

        /// <summary>Saves the job to its file; false when that fails.</summary>
        public bool WriteSyncJob()
        {
            try
            {
                XElement root = new XElement("SyncJob", new XAttribute("name", name));
                lock (gate)
                {
                    root.Add(new XAttribute("advanced", (int)advanced));
                    foreach (Entry e in entries)
                    {
                        root.Add(new XElement("Entry",
                            new XAttribute("left", e.Left),
                            new XAttribute("right", e.Right),
                            new XAttribute("direction", (int)e.Direction),
                            new XAttribute("leftName", e.LeftName),
                            new XAttribute("rightName", e.RightName)));
                    }
                }
                Store.Write(FileOf(name, ".job.xml"), new XDocument(root));
                return true;
            }
            catch (Exception e)
            {
                Trace.WriteLine("Elretra: sync job " + name + " not written: " + e.Message);
                return false;
            }
        }

        private Entry EntryOf(string left)
        {
            Entry e = entries.Find(x => x.Left == left);
            if (e == null)
            {
                throw new ArgumentException("The job has no folder pair for " + left + ".", nameof(left));
            }
            return e;
        }

        /// <summary>The job of this name: from memory, else from its file, else null.</summary>
        internal static SyncJobObject Find(string jobName)
        {
            jobName = jobName ?? "";
            lock (jobsGate)
            {
                SyncJobObject job;
                if (jobs.TryGetValue(jobName, out job))
                {
                    return job;
                }
                string file = FileOf(jobName, ".job.xml");
                if (!File.Exists(file))
                {
                    return null;
                }
                try
                {
                    XElement root = XDocument.Load(file).Root;
                    job = new SyncJobObject(jobName);
                    job.advanced = (SyncAdvanced)(int)root.Attribute("advanced");
                    foreach (XElement x in root.Elements("Entry"))
                    {
                        job.entries.Add(new Entry
                        {
                            Left = (string)x.Attribute("left"),
                            Right = (string)x.Attribute("right"),
                            Direction = (SyncDirection)(int)x.Attribute("direction"),
                            LeftName = (string)x.Attribute("leftName") ?? "",
                            RightName = (string)x.Attribute("rightName") ?? "",
                        });
                    }
                }
                catch (Exception e)
                {
                    Trace.WriteLine("Elretra: sync job " + jobName + " could not be read: " + e.Message);
                    return null;
                }
                jobs[jobName] = job;
                return job;
            }
        }

        internal static SyncJobObject Create(string jobName)
        {
            jobName = jobName ?? "";
            lock (jobsGate)
            {
                SyncJobObject job = Find(jobName);
                if (job == null)
                {
                    job = new SyncJobObject(jobName);
                    jobs[jobName] = job;
                    job.WriteSyncJob();
                }
                return job;
            }
        }

        /// <summary>The job's pairs as (left, right, direction code).</summary>
        internal List<(string Left, string Right, int Direction)> Pairs()
        {
            List<(string, string, int)> list = new List<(string, string, int)>();
            lock (gate)
            {
                foreach (Entry e in entries)
                {
                    list.Add((e.Left, e.Right, (int)e.Direction));
                }
            }
            return list;
        }

        /// <summary>The sync state of one pair (created empty when there is none).</summary>
        internal PairState State(string left, string right)
        {
            lock (gate)
            {
                LoadStates();
                string key = left + "\n" + right;
                PairState s;
                if (!states.TryGetValue(key, out s))
                {
                    s = new PairState(left, right);
                    states[key] = s;
                }
                return s;
            }
        }

        /// <summary>Saves the sync state of all pairs.</summary>
        internal void SaveStates()
        {
            XElement root = new XElement("SyncState");
            lock (gate)
            {
                LoadStates();
                foreach (PairState s in states.Values)
                {
                    if (!entries.Exists(e => e.Left == s.Left && e.Right == s.Right))
                    {
                        continue;   // the pair was removed from the job
                    }
                    XElement pair = new XElement("Pair", new XAttribute("left", s.Left), new XAttribute("right", s.Right));
                    foreach (KeyValuePair<string, Rec> r in s.Seen)
                    {
                        pair.Add(r.Value.ToXml("F", r.Key));
                    }
                    foreach (KeyValuePair<string, Rec> r in s.Skipped)
                    {
                        pair.Add(r.Value.ToXml("Skip", r.Key));
                    }
                    root.Add(pair);
                }
            }
            Store.Write(FileOf(name, ".state.xml"), new XDocument(root));
        }

        private void LoadStates()
        {
            if (states != null)
            {
                return;
            }
            states = new Dictionary<string, PairState>(StringComparer.Ordinal);
            string file = FileOf(name, ".state.xml");
            try
            {
                if (File.Exists(file))
                {
                    foreach (XElement p in XDocument.Load(file).Root.Elements("Pair"))
                    {
                        PairState s = new PairState((string)p.Attribute("left"), (string)p.Attribute("right"));
                        foreach (XElement f in p.Elements("F"))
                        {
                            s.Seen[(string)f.Attribute("p")] = Rec.FromXml(f);
                        }
                        foreach (XElement f in p.Elements("Skip"))
                        {
                            s.Skipped[(string)f.Attribute("p")] = Rec.FromXml(f);
                        }
                        states[s.Left + "\n" + s.Right] = s;
                    }
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine("Elretra: sync state of " + name + " could not be read: " + e.Message);
                states.Clear();
            }
        }

        /// <summary>Jobs/job-[name].ext, the name kept to letters and digits (others as _XXXX).</summary>
        private static string FileOf(string jobName, string extension)
        {
            StringBuilder sb = new StringBuilder("job-");
            foreach (char c in jobName)
            {
                if (c < 128 && (char.IsLetterOrDigit(c) || c == '-'))
                {
                    sb.Append(c);
                }
                else
                {
                    sb.Append('_').Append(((int)c).ToString("X4"));
                }
            }
            return Path.Combine(Store.Folder("Jobs"), sb.Append(extension).ToString());
        }
    }

    /// <summary>
    /// One folder pair's state: every path (relative, '/'-separated) as it was on both sides after
    /// the last sync, and the conflicts the user skipped (with the sizes and times they had then).
    /// </summary>
    internal sealed class PairState
    {
        internal readonly string Left;
        internal readonly string Right;
        internal Dictionary<string, Rec> Seen = new Dictionary<string, Rec>(Paths.Names);
        internal Dictionary<string, Rec> Skipped = new Dictionary<string, Rec>(Paths.Names);

        internal PairState(string left, string right)
        {
            Left = left;
            Right = right;
        }
    }

    /// <summary>Sizes and last-write times (UTC ticks) of one path on the local (L) and remote (R) side; equal when all are.</summary>
    internal record struct Rec
    {
        public bool Dir;
        public long LSize;
        public long LTime;
        public long RSize;
        public long RTime;

        internal XElement ToXml(string element, string path)
        {
            return new XElement(element, new XAttribute("p", path), new XAttribute("d", Dir ? 1 : 0),
                new XAttribute("ls", LSize), new XAttribute("lt", LTime), new XAttribute("rs", RSize), new XAttribute("rt", RTime));
        }

        internal static Rec FromXml(XElement x)
        {
            return new Rec
            {
                Dir = (int)x.Attribute("d") == 1,
                LSize = (long)x.Attribute("ls"),
                LTime = (long)x.Attribute("lt"),
                RSize = (long)x.Attribute("rs"),
                RTime = (long)x.Attribute("rt"),
            };
        }
    }
}

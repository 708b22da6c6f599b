// Stand-in for the maker's Elretra sync library (ElretraUltrasyncLib): the library object, its
// per-user store (config file, user list, sync jobs, work files) and the saved user list.
// The real library talks to this program on another device; here the other device is this machine,
// and the library's work is done for real on the local disk.

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;

namespace ElretraUltrasyncLib
{
    /// <summary>
    /// Entry point: the config file, the connection manager, the sessions by id, the user list and the sync jobs.
    /// </summary>
    public class UltrasyncLib
    {
        private readonly ElretraCM cm = new ElretraCM();

        /// <summary>Path of the per-user config file; written with the default port when missing.</summary>
        public string GetConfigFilePath()
        {
            return Store.ConfigFile();
        }

        /// <summary>Prepares the per-user store. The loopback peer offers no capabilities beyond plain connections.</summary>
        public void Init(Capabilities caps)
        {
            Store.Prepare();
        }

        public ElretraCM GetCM()
        {
            return cm;
        }

        /// <summary>The saved user list (the same persistent list on every call).</summary>
        public userlist GetUserList()
        {
            return userlist.Shared;
        }

        /// <summary>The session with this id, or null before CreateConnection and after Disconnect.</summary>
        public ultrasyncConnection GetConnection(int id)
        {
            Link link = cm.FindLink(id);
            return link == null ? null : link.Half(id);
        }

        /// <summary>Creates the session over the open connection-manager connection with this id (once; later calls return it).</summary>
        public ultrasyncConnection CreateConnection(int id)
        {
            Link link = cm.FindLink(id);
            if (link == null)
            {
                throw new ArgumentException("There is no open connection with id " + id + ".", nameof(id));
            }
            return link.CreateHalf(id);
        }

        /// <summary>The job of this name (the same instance within a run), or null when there is none.</summary>
        public SyncJobObject GetSyncJob(string jobName)
        {
            return SyncJobObject.Find(jobName);
        }

        /// <summary>Creates and writes the job of this name (returns the existing one if there is one).</summary>
        public SyncJobObject CreateSyncJob(string jobName)
        {
            return SyncJobObject.Create(jobName);
        }
    }

    /// <summary>
    /// The saved user list that incoming connections are checked against. Passwords are kept as
    /// salted, iterated SHA-256 hashes (PBKDF2), never in clear.
    /// </summary>
#pragma warning disable CS8981 // the callers name this type in lower case
    public class userlist
#pragma warning restore CS8981
    {
        internal static readonly userlist Shared = new userlist();

        private const int Iterations = 100000;
        private readonly object gate = new object();
        private List<User> users;

        private sealed class User
        {
            public string Name;
            public byte[] Salt;
            public byte[] Hash;
        }

        private userlist()
        {
        }

        public int numberOfUsers
        {
            get
            {
                lock (gate)
                {
                    return Users.Count;
                }
            }
        }

        public string GetUsername(int index)
        {
            lock (gate)
            {
                return Users[index].Name;
            }
        }

        /// <summary>Adds the user (replacing one of the same name) and saves the list.</summary>
        public void AddUser(string username, string password)
        {
            if (string.IsNullOrEmpty(username))
            {
                throw new ArgumentException("A user name is required.", nameof(username));
            }
            User u = new User { Name = username, Salt = RandomNumberGenerator.GetBytes(16) };
            u.Hash = HashOf(password ?? "", u.Salt);
            lock (gate)
            {
                Users.RemoveAll(x => x.Name == username);
                Users.Add(u);
                Save();
            }
        }

        /// <summary>Removes the user of that name and saves the list.</summary>
        public void RemoveUser(string username)
        {
            lock (gate)
            {
                if (Users.RemoveAll(x => x.Name == username) > 0)
                {
                    Save();
                }
            }
        }

        /// <summary>True when a saved user has this name and this password.</summary>
        internal bool Check(string username, string password)
        {
            User u;
            lock (gate)
            {
                u = Users.Find(x => x.Name == (username ?? ""));
            }
            return u != null && CryptographicOperations.FixedTimeEquals(u.Hash, HashOf(password ?? "", u.Salt));
        }

        private static byte[] HashOf(string password, byte[] salt)
        {
            return Rfc2898DeriveBytes.Pbkdf2(Encoding.UTF8.GetBytes(password), salt, Iterations, HashAlgorithmName.SHA256, 32);
        }

        private static string FilePath
        {
            get { return Path.Combine(Store.Root, "Users.xml"); }
        }

        private List<User> Users
        {
            get
            {
                if (users == null)
                {
                    users = new List<User>();
                    try
                    {
                        if (File.Exists(FilePath))
                        {
                            foreach (XElement e in XDocument.Load(FilePath).Root.Elements("User"))
                            {
                                users.Add(new User
                                {
                                    Name = (string)e.Attribute("name"),
                                    Salt = Convert.FromBase64String((string)e.Attribute("salt")),
                                    Hash = Convert.FromBase64String((string)e.Attribute("hash")),
                                });
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        Trace.WriteLine("Elretra: the user list could not be read: " + e.Message);
                        users.Clear();
                    }
                }
                return users;
            }
        }

        private void Save()
        {
            XElement root = new XElement("Users");
            foreach (User u in users)
            {
                root.Add(new XElement("User",
                    new XAttribute("name", u.Name),
                    new XAttribute("salt", Convert.ToBase64String(u.Salt)),
                    new XAttribute("hash", Convert.ToBase64String(u.Hash))));
            }
            Store.Write(FilePath, new XDocument(root));
        }
    }

    /// <summary>The per-user folder under LocalApplicationData and its files.</summary>
    internal static class Store
    {
        private static readonly object gate = new object();

        /// <summary>LocalApplicationData/Elretra/UltraSync (created when missing).</summary>
        internal static string Root
        {
            get
            {
                string baseDir = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create);
                if (string.IsNullOrEmpty(baseDir))
                {
                    baseDir = Path.GetTempPath();
                }
                string root = Path.Combine(baseDir, "Elretra", "UltraSync");
                Directory.CreateDirectory(root);
                return root;
            }
        }

        internal static string Folder(string name)
        {
            string dir = Path.Combine(Root, name);
            Directory.CreateDirectory(dir);
            return dir;
        }

        internal static string ConfigFile()
        {
            string path = Path.Combine(Root, "Config.xml");
            lock (gate)
            {
                if (!File.Exists(path))
                {
                    Write(path, new XDocument(new XElement("Config", new XElement("Net", new XAttribute("SpokePort", "8216")))));
                }
            }
            return path;
        }

        /// <summary>Writes the config file when missing and removes work files older than two days.</summary>
        internal static void Prepare()
        {
            ConfigFile();
            foreach (string f in Directory.GetFiles(Folder("Work")))
            {
                try
                {
                    if (File.GetLastWriteTimeUtc(f) < DateTime.UtcNow.AddDays(-2))
                    {
                        File.Delete(f);
                    }
                }
                catch (Exception e)
                {
                    Trace.WriteLine("Elretra: old work file not removed: " + e.Message);
                }
            }
        }

        /// <summary>A new, unique work file path (with '/' separators).</summary>
        internal static string NewWorkFile(string kind)
        {
            return Path.Combine(Folder("Work"), kind + "-" + Guid.NewGuid().ToString("N") + ".xml").Replace('\\', '/');
        }

        /// <summary>Saves a document through a temporary file, so a failed write leaves the old file.</summary>
        internal static void Write(string path, XDocument doc)
        {
            string tmp = path + ".tmp";
            doc.Save(tmp);
            File.Move(tmp, path, true);
        }
    }

    /// <summary>Long path form ("//?/" + path with '/') used in jobs, listings and previews.</summary>
    internal static class Paths
    {
        internal const string Prefix = "//?/";

        internal static string ToLong(string native)
        {
            if (native.StartsWith(Prefix, StringComparison.Ordinal))
            {
                return native;
            }
            return Prefix + (Path.DirectorySeparatorChar == '\\' ? native.Replace('\\', '/') : native);
        }

        internal static string ToNative(string path)
        {
            if (!path.StartsWith(Prefix, StringComparison.Ordinal))
            {
                return path;
            }
            path = path.Substring(Prefix.Length);
            return Path.DirectorySeparatorChar == '\\' ? path.Replace('/', '\\') : path;
        }

        /// <summary>Names compare without case on Windows.</summary>
        internal static StringComparer Names
        {
            get { return OperatingSystem.IsWindows() ? StringComparer.OrdinalIgnoreCase : StringComparer.Ordinal; }
        }

        internal static StringComparison Comparison
        {
            get { return OperatingSystem.IsWindows() ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal; }
        }

        /// <summary>The Win32 error code for a failed file operation.</summary>
        internal static int Win32Code(Exception e)
        {
            if (e is OperationCanceledException)
            {
                return 1223;
            }
            if (e is UnauthorizedAccessException || e is System.Security.SecurityException)
            {
                return 5;
            }
            if (e is FileNotFoundException)
            {
                return 2;
            }
            if (e is DirectoryNotFoundException)
            {
                return 3;
            }
            if (e is PathTooLongException)
            {
                return 206;
            }
            int h = e.HResult;
            int code = -1;                           // no Win32 equivalent: the library's own code
            if (((uint)h >> 16) == 0x8007)
            {
                code = h & 0xFFFF;                   // a Win32 error as HRESULT
            }
            else if (!OperatingSystem.IsWindows() && h > 0 && h < 0x10000)
            {
                code = FromErrno(h);                 // Unix: the errno
            }
            return code > 1 ? code : -1;
        }

        private static int FromErrno(int errno)
        {
            switch (errno)
            {
                case 1:
                case 13:
                    return 5;       // EPERM, EACCES: access denied
                case 2:
                    return 2;       // ENOENT: file not found
                case 16:
                case 26:
                    return 32;      // EBUSY, ETXTBSY: sharing violation
                case 17:
                    return 183;     // EEXIST: already exists
                case 28:
                    return 112;     // ENOSPC: disk full
                case 39:
                    return 145;     // ENOTEMPTY: directory not empty
                default:
                    return -1;      // no Win32 equivalent
            }
        }
    }
}

// Stand-in for the maker's Elretra sync library (ElretraUltrasyncLib): lists of files to fetch from
// this program on another device (the program fetches thumbnails of remote files with them). Here the
// other device is this machine, so a remote path is a local file; an image serves as its own thumbnail.

using System;
using System.Collections.Generic;
using System.IO;

namespace ElretraUltrasyncLib
{
    /// <summary>Files to fetch: local destination and remote source per entry.</summary>
    public class FileTransferList
    {
        internal readonly List<FileTransferListEntry> Entries = new List<FileTransferListEntry>();

        internal FileTransferList()
        {
        }

        public FileTransferListEntry AddEntry(string localPath, string remotePath)
        {
            FileTransferListEntry e = new FileTransferListEntry(localPath, remotePath);
            Entries.Add(e);
            return e;
        }
    }

    /// <summary>One file to fetch. thumbnailFlags 1 asks for a thumbnail; statuses are Win32 codes, 0 = success.</summary>
    public class FileTransferListEntry
    {
        private static readonly string[] Images = { ".png", ".jpg", ".jpeg", ".bmp", ".gif" };
        private readonly string localPath;
        private readonly string remotePath;

        public int thumbnailFlags;

        internal FileTransferListEntry(string localPath, string remotePath)
        {
            this.localPath = localPath;
            this.remotePath = remotePath;
        }

        /// <summary>Error on this machine's side (writing the destination).</summary>
        public int localStatus { get; internal set; }

        /// <summary>Error on the remote side (reading the source; 50 = no thumbnail for this kind of file).</summary>
        public int remoteStatus { get; internal set; }

        internal void Transfer()
        {
            localStatus = 0;
            remoteStatus = 0;
            if (string.IsNullOrEmpty(localPath) || string.IsNullOrEmpty(remotePath))
            {
                remoteStatus = 87;
                return;
            }
            string source = Paths.ToNative(remotePath);
            if ((thumbnailFlags & 1) != 0 && Array.IndexOf(Images, Path.GetExtension(source).ToLowerInvariant()) < 0)
            {
                remoteStatus = 50;
                return;
            }
            FileStream from;
            try
            {
                from = new FileStream(source, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete);
            }
            catch (Exception e)
            {
                remoteStatus = Paths.Win32Code(e);
                return;
            }
            using (from)
            {
                try
                {
                    string folder = Path.GetDirectoryName(localPath);
                    if (!string.IsNullOrEmpty(folder))
                    {
                        Directory.CreateDirectory(folder);
                    }
                    using (FileStream to = new FileStream(localPath, FileMode.Create, FileAccess.Write, FileShare.None))
                    {
                        from.CopyTo(to);
                    }
                }
                catch (Exception e)
                {
                    localStatus = Paths.Win32Code(e);
                }
            }
        }
    }
}

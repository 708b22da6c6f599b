using System;
using System.IO;
using System.Text;

namespace RalleVan.Common
{
    /// <summary>
    /// Converts between the two path forms the program uses: the long form of the sync jobs, the
    /// remote side and the preview ("//?/" + path with '/' separators, e.g. "//?/C:/Users/a"), and
    /// the local display form (the native path, e.g. "C:\Users\a").
    /// </summary>
    public static class PathHelper
    {
        const string LongPrefix = "//?/";

        /// <summary>
        /// The last segment of a '/' or '\' path, a trailing separator ignored. A bare root
        /// ("", "/", "//?/") gives "/"; "//?/C:/" gives "C:".
        /// </summary>
        public static string GetFolderName(string path)
        {
            string p = path ?? "";
            if (p.StartsWith(LongPrefix))
                p = p.Substring(LongPrefix.Length);
            p = p.TrimEnd('/', '\\');
            if (p == "")
                return "/";
            return p.Substring(p.LastIndexOfAny(new char[] { '/', '\\' }) + 1);
        }

        /// <summary>
        /// bDisplay false: the long form (both sides are stored so). bDisplay true: the native form
        /// for the local side (bLocal), the long form for the remote side. "" stays "".
        /// </summary>
        public static string GetProperPath(string path, bool bLocal, bool bDisplay)
        {
            if (string.IsNullOrEmpty(path))
                return path;
            if (bDisplay && bLocal)
                return Collapse(FromLongPath(path).Replace('/', Path.DirectorySeparatorChar).Replace('\\', Path.DirectorySeparatorChar), Path.DirectorySeparatorChar);
            return ToLongFilePath(path);
        }

        /// <summary>
        /// The part of fullPath (long form) after root (display form, may be ""), in the display
        /// form of that side and without a trailing separator, so that root + remainder is the
        /// folder. With root "" it is the whole path.
        /// </summary>
        public static string GetRemainder(string root, string fullPath, bool bLocal)
        {
            string full = GetProperPath(fullPath ?? "", bLocal, true);
            char separator = bLocal ? Path.DirectorySeparatorChar : '/';
            // A drive root ("C:\"), "/" and "//?/" keep their separator: without it they are no
            // longer the same folder.
            while (full.Length > 1 && full[full.Length - 1] == separator && full[full.Length - 2] != ':' && full != LongPrefix)
                full = full.Substring(0, full.Length - 1);
            string start = GetProperPath(root ?? "", bLocal, true);
            if (start != "" && full.StartsWith(start, StringComparison.Ordinal))
                return full.Substring(start.Length);
            return full;
        }

        /// <summary>
        /// Native (or long) path to the long form "//?/" + path with '/' separators; a long path
        /// comes back normalised. "" stays "".
        /// </summary>
        public static string ToLongFilePath(string path)
        {
            if (string.IsNullOrEmpty(path))
                return path;
            string rest = path.StartsWith(LongPrefix) ? path.Substring(LongPrefix.Length) : path;
            return LongPrefix + Collapse(rest.Replace('\\', '/'), '/');
        }

        /// <summary>
        /// Long form to the native path ("//?/C:/a" gives "C:\a" on Windows, "//?//tmp/a" gives
        /// "/tmp/a" elsewhere). A path without the "//?/" prefix comes back unchanged.
        /// </summary>
        public static string FromLongPath(string longPath)
        {
            if (longPath == null || !longPath.StartsWith(LongPrefix))
                return longPath;
            return longPath.Substring(LongPrefix.Length).Replace('/', Path.DirectorySeparatorChar);
        }

        /// <summary>
        /// Reduces doubled separators to one, except a leading pair (a UNC "\\server").
        /// </summary>
        static string Collapse(string path, char separator)
        {
            StringBuilder result = new StringBuilder(path.Length);
            for (int i = 0; i < path.Length; i++)
            {
                if (i > 1 && path[i] == separator && result[result.Length - 1] == separator)
                    continue;
                result.Append(path[i]);
            }
            return result.ToString();
        }
    }
}

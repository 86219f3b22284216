/*
 * String helpers for the diagnostics export. MakeRelative strips a required prefix from a path,
 * and GetFileVersion reads a file's version resource.
 */
using System;
using System.Diagnostics;

namespace SystemBrowser.Diagnostics
{
    public static class PathExtensions
    {
        public static string MakeRelative(this string path, string root)
        {
            if (root == null)
            {
                throw new ArgumentNullException("root");
            }
            if (path == null)
            {
                throw new ArgumentNullException("path");
            }

            // The comparison is case-sensitive and ordinal. The separator after the root is kept:
            // path "root/x" with root "root" gives "/x".
            if (path.Length < root.Length || !path.Substring(0, root.Length).Equals(root))
            {
                throw new ArgumentException("path");
            }

            return path.Substring(root.Length);
        }

        /// <summary>
        /// Returns null on any failure, such as a missing or unreadable file, instead of throwing.
        /// </summary>
        public static Version GetFileVersion(this string path)
        {
            try
            {
                var info = FileVersionInfo.GetVersionInfo(path);
                return new Version(info.FileMajorPart, info.FileMinorPart, info.FileBuildPart, info.FilePrivatePart);
            }
            catch
            {
                return null;
            }
        }
    }
}

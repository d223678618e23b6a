using System;
using System.IO;


namespace PriroTia.Common
{
    public static class PathEx
    {
        /// <summary>
        /// Normalizes a path to an absolute, upper-cased form without trailing separators, so paths
        /// can be compared. The input must parse as a Uri, or this throws.
        /// </summary>
        public static string NormalizePath(this string path)
            => Path.GetFullPath(new Uri(path).LocalPath).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar).ToUpperInvariant();

        /// <summary>
        /// Accepts rooted paths with a full root: a drive with a separator, "/", or a UNC server
        /// plus share.
        /// </summary>
        public static bool IsFullPath(this string path)
        {
            if (string.IsNullOrWhiteSpace(path)
                || path.IndexOfAny(Path.GetInvalidPathChars()) != -1
                || !Path.IsPathRooted(path))
                return false;

            string pathRoot = Path.GetPathRoot(path);
            // Rejects roots like "C:" or "\" that carry no full drive root.
            if (pathRoot.Length <= 2 && pathRoot != "/") //check if UNC style path or undefined root
                return false;

            if (pathRoot[0] != '\\' || pathRoot[1] != '\\')
                return true;

            return !(pathRoot.Trim('\\').IndexOf('\\') == -1);  // A UNC server name without a share name (e.g "\\NAME" or "\\NAME\") is invalid
        }
    }
}

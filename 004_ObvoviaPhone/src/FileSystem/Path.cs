/*
 * Static helpers for paths, with backslash as the separator they produce and /, \ and | all
 * accepted as input. NormalizePath is the common first step: most other helpers run their input
 * through it and then split on any of the accepted separators. A few members delegate to
 * System.IO.Path instead. Two tables map file extensions to MIME content types and back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Obvovia.Phone.FileSystem
{
    public static class Path
    {
        public static char DirectorySeparatorChar
        {
            get { return '\\'; }
        }

        public static IEnumerable<string> DecomposePath(string path)
        {
            //
            // normalize path
            //
            path = NormalizePath(path);

            if (!string.IsNullOrWhiteSpace(path))
            {
                // Each pass looks for the next backslash from lastSeparatorIndex and yields the
                // prefix before it. Scanning a\b\c finds backslashes at 1 and 3, yielding a and
                // then a\b, and the final pass yields the whole path. A path that is blank after
                // normalizing yields nothing.
                int nextSeparatorIndex = -1;
                int lastSeparatorIndex = 0;

                do
                {
                    nextSeparatorIndex = path.IndexOf(DirectorySeparatorChar, lastSeparatorIndex);
                    if (nextSeparatorIndex >= 0)
                    {
                        yield return NormalizePath(path.Substring(0, nextSeparatorIndex));
                        lastSeparatorIndex = nextSeparatorIndex + 1;
                    }
                    else
                    {
                        yield return NormalizePath(path);
                    }
                }
                while (nextSeparatorIndex >= 0);
            }
        }

        public static string NormalizePath(string path)
        {
            // A null path becomes an empty string, so every caller gets a non-null result.
            var s = new StringBuilder(path ?? "");
            s.Trim();
            s.Trim(DIRECTORY_SEPARATORS);
            s.Replace(DIRECTORY_SEPARATORS.Where(slash => slash != DirectorySeparatorChar).ToArray(), DirectorySeparatorChar);
            return s.ToString();
        }

        public static IEnumerable<string> SplitPath(string path)
        {
            path = NormalizePath(path);
            var split = path.Split(DIRECTORY_SEPARATORS, StringSplitOptions.RemoveEmptyEntries);
            // A path with no segments gives a single empty string, so callers can rely on at least
            // one element.
            if (split.Length == 0)
            {
                return new[] { "" };
            }
            else return split;
        }

        public static string GetParentPath(string path)
        {
            path = NormalizePath(path);
            var split = SplitPath(path);
            // Drops the last segment and rejoins with backslash: a/b/c gives a\b, and a single
            // segment gives an empty string.
            return string.Join(DirectorySeparatorChar.ToString(), split.Take(split.Count() - 1).ToArray());
        }

        public static string RemoveBaseDirectory(string path)
        {
            // Not normalized first, and path must not be null. It splits on any accepted separator
            // and drops the first piece, so a/b/c gives b\c.
            var s = path.Split(DIRECTORY_SEPARATORS);
            if (s.Count() > 0)
            {
                return string.Join(DirectorySeparatorChar.ToString(), s.Skip(1).ToArray());
            }

            return "";
        }

        public static string GetFileName(string fullpath)
        {
            fullpath = NormalizePath(fullpath);
            // Takes the last piece after splitting; a path with no separator is returned whole.
            return fullpath.Split(DIRECTORY_SEPARATORS).Last();
        }

        public static string GetFileNameWithoutExtension(string fullpath)
        {
            var filename = GetFileName(fullpath);
            // Cuts at the last dot: archive.tar.gz gives archive.tar, and a name with no dot is
            // returned unchanged.
            int exti = filename.LastIndexOf(".");
            if (exti >= 0)
            {
                return filename.Substring(0, exti);
            }
            return filename;
        }

        public static string GetExtension(string fullpath)
        {
            // Delegates to System.IO.Path, so the result keeps its leading dot and the path is not
            // normalized.
            return System.IO.Path.GetExtension(fullpath);
        }

        public static bool HasExtension(string path)
        {
            // Characters rejected by GetInvalidPathChars give false before
            // System.IO.Path.HasExtension sees them, and a null path reaches the catch and also
            // gives false.
            try
            {
                var invalidChars = System.IO.Path.GetInvalidPathChars();
                // No invalid char
                if (path.ToCharArray().All(c => !invalidChars.Contains(c)))
                {
                    return System.IO.Path.HasExtension(path);
                }
                return false;
            }
            catch { return false; }
        }

        public static bool IsSubDirectory(string baseDirectory, string subDirectory)
        {
            var subpath = SplitPath(subDirectory);

            // True only for a direct child: the segments of subDirectory minus the last must
            // recombine to the normalized base, so base a matches a/b but not a/b/c.
            return subpath.Count() > 0
                && Combine(subpath.Take(subpath.Count() - 1).ToArray()) == NormalizePath(baseDirectory);
        }

        public static bool IsParentDirectory(string parentPath, string baseDirectory)
        {
            var baseFragment = SplitPath(baseDirectory).ToList();
            var parentFragment = SplitPath(parentPath).ToList();

            // A parent cannot have more segments than the path it contains.
            if (parentFragment.Count > baseFragment.Count)
            {
                return false;
            }

            var isParent = true;
            // Whole segments are compared with case-sensitive equality, so a/b is a parent of
            // a/b/c and of itself, but not of a/bc.
            for (int i = 0; i < parentFragment.Count(); i++)
            {
                if (baseFragment[i] != parentFragment[i])
                {
                    isParent = false;
                    break;
                }
            }

            return isParent;
        }

        public static string Combine(params string[] paths)
        {
            return NormalizePath(string.Join(DirectorySeparatorChar.ToString(), paths));
        }

        public static string GetDirectoryName(string path)
        {
            return System.IO.Path.GetDirectoryName(path);
        }

        public static string GetContentTypeFromExtension(string extension)
        {
            if (extension != null)
            {
                // Matching expects a leading dot and ignores case and surrounding whitespace; null
                // or an unknown extension gives null. Several extensions share one type, e.g.
                // .docx maps to application/msword.
                extension = extension.ToLower().Trim();
                switch (extension)
                {
                    case ".jpeg":
                    case ".jpg":
                        return "image/jpeg";

                    case ".gif":
                        return "image/gif";

                    case ".bmp":
                        return "image/bmp";

                    case ".png":
                        return "image/png";

                    case ".doc":
                    case ".docx":
                        return "application/msword";

                    case ".rtf":
                        return "application/rtf";

                    case ".txt":
                        return "text/plain";

                    case ".htm":
                    case ".html":
                    case ".shtml":
                        return "text/html";

                    case ".csv":
                        return "text/csv";

                    case ".xls":
                    case ".xlsx":
                        return "application/vnd.ms-excel";

                    case ".ppt":
                    case ".pptx":
                    case ".pps":
                        return "application/vnd.ms-powerpoint";

                    case ".pdf":
                        return "application/pdf";

                    default: return null;
                }
            }
            return null;
        }

        public static string[] GetExtensionsFromContentType(string contentType)
        {
            // contentType must not be null; an unknown type gives null. Each array lists every
            // extension that GetContentTypeFromExtension maps to that type.
            switch (contentType.ToLower().Trim())
            {
                case "image/jpeg":
                    return new[] { ".jpeg", ".jpg" };

                case "image/gif":
                    return new[] { ".gif" };

                case "image/bmp":
                    return new[] { ".bmp" };

                case "image/png":
                    return new[] { ".png" };

                case "application/msword":
                    return new[] { ".docx", ".doc" };

                case "application/rtf":
                    return new[] { ".rtf" };

                case "text/plain":
                    return new[] { ".txt" };

                case "text/html":
                    return new[] { ".html", ".htm", ".shtml" };

                case "text/csv":
                    return new[] { ".csv" };

                case "application/vnd.ms-excel":
                    return new[] { ".xlsx", ".xls" };

                case "application/vnd.ms-powerpoint":
                    return new[] { ".pptx", ".ppt", ".pps" };

                case "application/pdf":
                    return new[] { ".pdf" };

                default: return null;
            }
        }

        /// <summary>
        /// Every separator accepted on input; DirectorySeparatorChar picks the one that is written.
        /// </summary>
        private static char[] DIRECTORY_SEPARATORS = new[] { '/', '\\', '|' };
    }
}

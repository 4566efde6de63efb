/*
 * Rewrites file paths as plain strings. It strips content-root and data-folder prefixes, swaps the
 * alternate separator for the platform one, expands a PLATFORM token into a platform folder and
 * prefixes the content manager root. GetContentManagerRelativePath chains GetFilename, GetFolder
 * and the two Remove methods; the other methods are standalone helpers with no shared state.
 */
using System;
using System.Linq;
using System.IO;
using CalteRia.Context;
using System.Collections.Generic;
using CalteRia;

namespace Paris.System.Helper
{
    public static class PathManager
    {
        /// <summary>
        /// Drops the extension, cuts the folder up to the last "Content" plus separator, then up to
        /// the last separator-"Data"-separator. With '\' as separator,
        /// "C:\Game\Content\Sprites\hero.png" becomes "Sprites\" + "hero". The folder is not
        /// normalized first.
        /// </summary>
        public static string GetContentManagerRelativePath(string path)
        {
            string filename = GetFilename(path, true);
            string folder = GetFolder(path);

            folder = RemoveContentManagerPath(folder);

            folder = RemoveWorkFilesPath(folder);

            return folder + filename;
        }

        public static string GetActorRelativePath(string path)
        {
            // The prefix uses a literal backslash, so it matches only paths written that way,
            // whatever the platform separator.
            return path.StartsWith("2d\\Actor2d") ? path.Substring("2d\\Actor2d".Length) : path;
        }

        public static string GetPlatformFilename(string filename)
        {
            // Every occurrence of PLATFORM gains a separator and Constants.PlatformName after it;
            // separators are normalized afterwards.
            return NormalizePath(filename.Replace("PLATFORM", "PLATFORM" + Path.DirectorySeparatorChar + global::Paris.Constants.PlatformName));
        }

        public static string GetFilename(string path, bool removeExtension)
        {
            if (removeExtension)
                return Path.GetFileNameWithoutExtension(path);
            else
                return Path.GetFileName(path);
        }

        /// <summary>
        /// Same as GetFolder after normalizing: the folder keeps its trailing separator, and a path
        /// with no separator is returned whole.
        /// </summary>
        public static string GetFolderSafe(string path)
        {
            path = NormalizePath(path);

            int index = path.LastIndexOf(Path.DirectorySeparatorChar);
            if (index != -1)
            {
                return path.Substring(0, index + 1);
            }
            else
                return path;
        }

        public static string GetFolder(string path)
        {
            int index = path.LastIndexOf(Path.DirectorySeparatorChar);
            if (index != -1)
            {
                return path.Substring(0, index + 1);
            }
            else
                return path;
        }

        public static string RemoveFileExtension(string path)
        {
            int index;
            // Searches the whole string, so a dot in a folder name is used when the file name has
            // none.
            index = path.LastIndexOf(".");
            if (index != -1)
                return path.Substring(0, index);
            else
                return path;
        }

        public static string RemoveWorkFilesPath(string path)
        {
            string root = path, contentStr;
            int index;
            contentStr = Path.DirectorySeparatorChar + "Data" + Path.DirectorySeparatorChar;
            index = root.LastIndexOf(contentStr);
            if (index != -1)
                root = root.Remove(0, index + contentStr.Length);

            return root;
        }

        public static string RemoveContentManagerPath(string path)
        {
            string root = path, contentStr;
            int index;
            contentStr = "Content" + Path.DirectorySeparatorChar;
            index = root.LastIndexOf(contentStr);
            if (index != -1)
                root = root.Remove(0, index + contentStr.Length);

            return root;
        }

        /// <summary>
        /// This adds the path to the content manager to the string.
        /// </summary>
        /// <param name="path">This is the path to add the content manager path to before.</param>
        public static string AddContentManagerPath(string path)
        {
            // Without a ContextManager singleton the path is returned unchanged.
            if (ContextManager.Singleton != null)
            return ContextManager.Singleton.GlobalContentManager.RootDirectory + Path.DirectorySeparatorChar + path;
            else
            {
                return path;
            }
        }

        public static string NormalizePath(string path)
        {
            return path.Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar);
        }

        public static string RemoveInvalidCharacters(string filename)
        {
            // Each invalid file name character is removed in turn, starting from the original
            // filename.
            return Path.GetInvalidFileNameChars().Aggregate(filename, (current, c) => current.Replace(c.ToString(), string.Empty));
        }
    }
}

/*
 * Builds a text listing of one folder that callers can navigate by index or by mouse position.
 * SetPath refills the entry list: a "..." entry first when depth is above zero, then the visible
 * subdirectories, then the visible files. It then filters the list and measures the row height and
 * the widest name through Renderer, and GetSelection and Render use these to lay out one row per
 * entry from a given position. MoveTo changes depth before it calls SetPath, so the "..." entry
 * appears only below the starting folder. Every index passed to the query methods refers to this
 * list, "..." included.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using CalteRia.Graphics;
using CalteRia.System.Input;
using Paris.System.Helper;
using Paris.System.Input;
using Paris.System.Utilities;

namespace CalteRia.System.Helper
{
    public class DirectoryStructure
    {
        /// <summary>
        /// Stored exactly as it was given; the parent path and child paths are cut from or appended
        /// to this string, not to the normalized form.
        /// </summary>
        protected string currentPath;

        //directories and folders
        public struct DirInfo
        {
            public bool IsDirectory;
            public string Filename;
            public DirInfo(string filename, bool isDirectory)
            {
                Filename = filename;

                IsDirectory = isDirectory;
            }
        }
        List<DirInfo> directoryList = new List<DirInfo>();


        /// <summary>
        /// Counts steps below the folder given to the constructor; it starts at 0, so the first
        /// listing has no "..." entry.
        /// </summary>
        private int depth = 0;
        public int Depth
        {
            get { return depth; }
        }

        //maximum string width
        int maxWidth = 0;

        //filtering for file extensions
        private string filter = "";
        public string Filter
        {
            get { return filter; }
            set { filter = value; }
        }

        //int height of a string
        int stringHeight = 0;
        /// <summary>
        /// Row pitch, set by SetPath from the scaled height of "1"; hit-testing and drawing both
        /// step down by it.
        /// </summary>
        public int SelectionOffset
        {
            get { return stringHeight; }
        }

        /// <summary>
        /// Render draws with the current Scale, but the row height and maxWidth only pick up a
        /// change on the next SetPath.
        /// </summary>
        float scale = 1;
        public float Scale
        {
            get { return scale; }
            set { scale = value; }
        } 

        public int Count 
        { 
            get { return directoryList.Count; } 
        }

        public string CurrentPath
        {
            get { return this.currentPath; }
        }

        public DirectoryStructure(string path)
        {
            SetPath(path);
        }

        private void ApplyFilter()
        {
            if(Filter != "")
            {
                for (int i = Count - 1; i > 0; i--)
                {
                    int isOk = directoryList[i].Filename.LastIndexOf(Filter);
                    if (!directoryList[i].IsDirectory && isOk != -1 && isOk == (directoryList[i].Filename.Length - Filter.Length))
                        directoryList.RemoveAt(i);
                }
            }
        }

        public void SetPath(string path)
        {
            directoryList.Clear();

            DirectoryInfo pathInfo = new DirectoryInfo(PathManager.NormalizePath(path));

            currentPath = path;
            
            // Whenever depth is above 0 the "..." entry sits at index 0, and MoveTo treats that
            // index as going to the parent.
            if(depth > 0)
            {
                directoryList.Add(new DirInfo("...", true));
            }

            if (pathInfo.Exists)
            {
                // Entries are added in the reverse of the order GetDirectories and GetFiles return
                // them, directories before files, and hidden items are skipped.
                for (int i = 0; i < pathInfo.GetDirectories().Length; i++)
                {
                    if ((pathInfo.GetDirectories()[pathInfo.GetDirectories().Length - i - 1].Attributes & FileAttributes.Hidden) != FileAttributes.Hidden)
                        directoryList.Add(new DirInfo(pathInfo.GetDirectories()[pathInfo.GetDirectories().Length - i - 1].Name, true));
                }
                for (int i = 0; i < pathInfo.GetFiles().Length; i++)
                {
                    if ((pathInfo.GetFiles()[pathInfo.GetFiles().Length - i - 1].Attributes & FileAttributes.Hidden) != FileAttributes.Hidden)
                        directoryList.Add(new DirInfo(pathInfo.GetFiles()[pathInfo.GetFiles().Length - i - 1].Name, false));
                }
            }

            ApplyFilter();

            stringHeight = (int)(Renderer.Singleton.MeasureString(0, "1").Y * Scale);
            
            //setup maximum width
            maxWidth = 0;
            // maxWidth is the widest scaled name, and GetSelection uses it as the width of each
            // hit rectangle.
            for (int i = 0; i < Count; i++)
            {
                int width = (int)(Renderer.Singleton.MeasureString(0, directoryList[i].Filename).X * Scale);
                if (maxWidth < width)
                {
                    maxWidth = width;
                }
            }
        }

        public void MoveTo(int folderIndex)
        {
            // At depth above 0, index 0 is the "..." entry and moves to the parent; any other
            // index moves only into a listed directory, and files or out-of-range indices do
            // nothing.
            if(depth > 0 && folderIndex == 0)
            {
                //back to parent
                depth--;
                SetPath(GetParentDirectory());
            }
            else
            if(folderIndex >= 0 && folderIndex < Count && IsDirectory(folderIndex))
            {
                //sub folder
                depth++;
                SetPath(GetSelectionDirPath(folderIndex));
            }
        }

        public int GetSelection(Vector2 pos)
        {
            // Tests the mouse against one rectangle per entry, maxWidth wide and one row tall,
            // stacked down from pos; returns the matching index, or -1 when the pointer is outside
            // every row. pos must be the same origin that is passed to Render.
            Rectangle rect = new Rectangle((int)pos.X, (int)pos.Y, maxWidth, SelectionOffset);

            int selectedIndex = -1;

            Point p = new Point((int)InputManagerBase.Singleton.GetMousePosition().X, (int)InputManagerBase.Singleton.GetMousePosition().Y);
            for (int i = 0; i < Count; i++)
            {
                if (rect.Contains(p))
                    selectedIndex = i;

                rect.Y += SelectionOffset;
            }

            return selectedIndex;
        }

        public string GetFilename(int fileIndex)
        {
            return directoryList[fileIndex].Filename;
        }

        public string GetFullPath(int fileIndex)
        {
            Assert.Throw(fileIndex >= 0 && fileIndex < Count, "Invalid selection");

            return CurrentPath + Path.DirectorySeparatorChar + directoryList[fileIndex].Filename;
        }

        public bool IsDirectory(int fileIndex)
        {
            return fileIndex >= 0 && fileIndex < Count && directoryList[fileIndex].IsDirectory;
        }

        private string GetSelectionDirPath(int fileIndex)
        {
            Assert.Throw(fileIndex >= 0 && fileIndex < Count, "Invalid directory selection");

            return currentPath + Path.DirectorySeparatorChar + directoryList[fileIndex].Filename;
        }

        private string GetParentDirectory()
        {
            // Drops everything from the last separator on: "a/b/c" gives "a/b". It is only reached
            // at depth above 0, after a descent has appended a separator.
            return currentPath.Substring(0, currentPath.LastIndexOf(Path.DirectorySeparatorChar));
        }

        public Vector2 GetSize()
        {
            var renderer = Renderer.Singleton;
            // Sums the unscaled MeasureString heights and keeps the widest unscaled width,
            // independent of Scale and SelectionOffset.
            var size = Vector2.Zero;

            for (int i = 0; i < Count; i++)
            {
                var textSize = renderer.MeasureString(0, directoryList[i].Filename);

                size.Y += textSize.Y;

                if (textSize.X > size.X)
                {
                    size.X = textSize.X;
                }
            }

            return size;
        }

        public void Render(int selectionIndex, Vector2 pos)
        {
            for (int i = 0; i < Count; i++)
            {
                // The selected row is red, other directories (including "...") are light blue, and
                // files are gray.
                Color c = Color.Gray;
                if (i == selectionIndex)
                {
                    c = Color.Red;
                }
                else if (IsDirectory(i))
                {
                    c = Color.LightBlue;
                }

                Renderer.Singleton.DrawText(0, pos, directoryList[i].Filename, c, Color.Black, Scale, 0f);

                pos.Y += SelectionOffset;
            }
        }
    }
}

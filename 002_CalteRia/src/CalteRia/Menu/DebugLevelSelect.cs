/*
 * Shows a full-screen overlay that lists level entries, with directories drawn in brackets. It
 * adds a scroll bar when the list is longer than the screen, and a heading that shows the current
 * directory path. One instance is kept in a static field set by Create<T>, and the nested item
 * class reads its font from that instance, so Create<T> and Init must run before any item renders.
 * Init lays out the selection list and sizes it to the screen, and AddLevel fills it. Tick and
 * Render do nothing unless Visible is true.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;
using CalteRia.Controller;
using CalteRia.Data;
using CalteRia.Graphics;
using CalteRia.Messaging;
using CalteRia.System;

namespace CalteRia.Menu
{
    public class DebugLevelSelect : GameMenu
    {
        protected const string CONTENT_FOLDER = "Content";
        protected const string LEVEL_PATH = "2d\\Level\\Scene2d\\";
        protected string _rootPath;

        #region Singleton
        private static DebugLevelSelect singleton;
        /// <summary>
        /// Generic so that a derived menu type can be installed as the shared instance; each call
        /// replaces the previous instance.
        /// </summary>
        public static void Create<T>() where T : DebugLevelSelect, new()
        {
            singleton = new T();
        }

        public static DebugLevelSelect Singleton { get { return singleton; } }
        #endregion

        #region Properties
        public int HeadingFont { get; set; }
        public int MainFont { get; set; }
        /// <summary>
        /// Side effects run only on a change from false to true: the selection is reset and input
        /// is bound to the local host's controller, or to MenuController.DefaultController when
        /// there is no local host. Setting true while already visible changes nothing.
        /// </summary>
        public bool Visible
        {
            get { return _visible; }
            protected set
            {
                bool oldVisible = _visible;
                _visible = value;
                if (_visible && _visible != oldVisible)
                {
                    _selection.ResetSelection();                    
                    PlayerInfo local = PlayerManager.Singleton.GetLocalHost();
                    Controller = local == null ? MenuController.DefaultController : local.Controller;
                }
            }
        }
        #endregion

        #region Member Variables
        protected bool _visible = false;
        protected Control.SelectionMenuControl _selection = new Control.SelectionMenuControl();

        /// <summary>
        /// Directory names entered so far, with the newest on top; UpdateCurrentDirString turns the
        /// stack into the path shown under the heading.
        /// </summary>
        protected Stack<string> _currentDirStack = new Stack<string>();
        protected string _currentDirString = "";
        #endregion

        #region Sub-classes
        /// <summary>
        /// One row in the selection list; IsDirectory only changes how the name is displayed.
        /// </summary>
        protected class LevelSelectionItem : Control.SelectionItem
        {
            public string Name
            {
                get;
                private set;
            }
            public bool IsDirectory
            {
                get;
                private set;
            }

            #region Constructors
            public LevelSelectionItem(string name, bool isDirectory)
            {
                Name = name;
                IsDirectory = isDirectory;
            }
            #endregion

            #region Public
            public override void Render(Vector2 pos, bool selected, bool centered, float renderPriority)
            {
                base.Render(pos, selected, centered, renderPriority);
                Renderer renderer = Renderer.Singleton;

                // A selected row uses the highlight colour and is shifted 4 pixels to the left.
                Color color = selected ? new Color(216, 109, 125) : new Color(206, 203, 191);
                Vector2 drawPos = selected ? pos - Vector2.UnitX * 4f : pos;

                string displayName = Name;
                if (IsDirectory)
                {
                    displayName = "[" + Name + "]";
                }

                // A black copy is drawn 1 pixel lower under the coloured text to give a drop
                // shadow. The font comes from the shared singleton, so it must exist when a row
                // renders.
                renderer.DrawTextAligned(DebugLevelSelect.Singleton.MainFont, Position2D + drawPos + Vector2.UnitY, displayName, Color.Black, Color.Transparent, Renderer.Alignment.Left, 1f, renderPriority, false, 0f);
                renderer.DrawTextAligned(DebugLevelSelect.Singleton.MainFont, Position2D + drawPos, displayName, color, Color.Transparent, Renderer.Alignment.Left, 1f, renderPriority, false, 0f);
            }
            #endregion
        }
        #endregion

        #region Public
        public override void Init()
        {
            HeadingFont = Renderer.Singleton.DebugFontID;
            MainFont = Renderer.Singleton.DebugFontID;
            
            Focus = _selection;
            _selection.Position2D = new Vector2(18f, 50f);
            _selection.Offset = new Vector2(0f, 12f);
            // Counts how many 12-pixel rows fit below the list's top edge, rounded up: adding
            // Offset.Y - 1 before the integer division turns it into a ceiling. For a resolution
            // 270 pixels high, (270 - 50 + 11) / 12 = 19 rows.
            _selection.MaxShownItems = ((int)EngineSettings.Singleton.GameResolution.Y - (int)_selection.Position2D.Y + (int)_selection.Offset.Y - 1) / (int)_selection.Offset.Y;

            Add(_selection, -1);

            base.Init();
        }

        /// <summary>
        /// Appends a row and reruns positioning after every add, so adding many entries repositions
        /// the list once per entry.
        /// </summary>
        public void AddLevel(string i_name, bool isDirectory)
        {
            _selection.Items.Add(new LevelSelectionItem(i_name, isDirectory));

            _selection.RefreshPositioning();
        }

        /// <summary>
        /// Child controls are not updated while hidden, so menu input has no effect until Visible
        /// is set.
        /// </summary>
        public override void Tick(float deltaTime)
        {
            if (Visible)
            {
                base.Tick(deltaTime);
            }
        }

        public override void Render()
        {
            if (Visible)
            {
                // Background
                Renderer.Singleton.DrawBox(new Rectangle(0, 0, (int)EngineSettings.Singleton.GameResolution.X, (int)EngineSettings.Singleton.GameResolution.Y), new Color(0, 0, 0, 192), 0f);

                // Scroll Bar
                if (_selection.Items.Count > 0 && _selection.Items.Count > _selection.MaxShownItems)
                {
                    // The bar is drawn only when there are more items than MaxShownItems rows. The
                    // track is MaxShownItems rows tall. The thumb's height is scaled by the share
                    // of items shown, and its offset by the index of the first shown item. With 19
                    // rows of 12 pixels (228) and 38 items, the thumb is 19 * 228 / 38 = 114
                    // pixels tall, and at BasePosition 19 it starts 114 pixels down the track.
                    int totaldisplayheight = _selection.MaxShownItems * (int)_selection.Offset.Y;
                    // The track starts 11 pixels above the list's Position.Y.
                    int barCenterY = ((int)_selection.Position.Y - 11);
                    int barSize = (_selection.MaxShownItems * totaldisplayheight / _selection.Items.Count);
                    int barY = barCenterY + (_selection.BasePosition * totaldisplayheight / _selection.Items.Count);
                    Renderer.Singleton.DrawRectangle(new Rectangle((int)EngineSettings.Singleton.GameResolution.X - 12, barCenterY + 1, 6, totaldisplayheight), Color.Black, 0);
                    Renderer.Singleton.DrawBox(new Rectangle((int)EngineSettings.Singleton.GameResolution.X - 12, barY, 6, barSize), new Color(216, 109, 125), 0);
                    Renderer.Singleton.DrawRectangle(new Rectangle((int)EngineSettings.Singleton.GameResolution.X - 12, barY, 6, barSize + 1), new Color(255, 199, 215), 0);
                    Renderer.Singleton.DrawRectangle(new Rectangle((int)EngineSettings.Singleton.GameResolution.X - 12, barCenterY, 6, totaldisplayheight), new Color(255, 199, 215), 0);
                }

                // Heading
                Renderer.Singleton.DrawText(HeadingFont, new Vector2(18f, 22f), "Level Select Menu", Color.Black, Color.Transparent);
                // Each heading line is drawn twice, first in black 2 pixels lower as a shadow. The
                // second line shows the path from _currentDirString.
                Renderer.Singleton.DrawText(HeadingFont, new Vector2(18f, 20f), "Level Select Menu", new Color(240, 209, 136), Color.Transparent);
                Renderer.Singleton.DrawText(HeadingFont, new Vector2(18f, 37f), _currentDirString, Color.Black, Color.Transparent);
                Renderer.Singleton.DrawText(HeadingFont, new Vector2(18f, 35f), _currentDirString, new Color(240, 209, 136), Color.Transparent);

                base.Render();
            }
        }
        #endregion

        #region Callbacks
        protected override void Accept()
        {
            base.Accept();
        }

        protected override void Cancel()
        {
            base.Cancel();
        }
        #endregion

        #region Private

        private string _nextContext = null;

        /// <summary>
        /// Empties the list and moves the cursor to index 0 before refreshing the control.
        /// </summary>
        private void BuildTree()
        {
            _selection.Items.Clear();
            _selection.Selection = 0; 
            _selection.Refresh();
        }

        /// <summary>
        /// Stack.ToArray returns the most recently pushed entry first, so walking the array
        /// backwards builds the path starting from the oldest directory. After pushing "A" and then
        /// "B", the array is [B, A] and the result is "ROOT", a separator, "A", a separator, "B",
        /// using the platform's directory separator.
        /// </summary>
        private void UpdateCurrentDirString()
        {
            _currentDirString = "ROOT";
            string[] temp = _currentDirStack.ToArray();
            for (int i = temp.Length - 1; i >= 0; --i)
            {
                _currentDirString += Path.DirectorySeparatorChar + temp[i];
            }
        }

        #endregion
    }
}

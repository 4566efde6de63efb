/*
 * Gives cheat-debug builds an overlay that lists every stat in the local host's save and lets the
 * player step each value with left and right. F6 toggles the overlay and rebuilds the list from
 * the host's PlayerSave. Cancel opens a "save and exit" prompt; Accept on that prompt flags the
 * save to be written and closes the overlay on the next tick. Any other way of closing sets
 * RequestLoad on the save so edited values are reloaded. Stat rows read their font through the
 * static Singleton, so Create must have run before any row is rendered.
 */
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Paris;
using CalteRia.Data;
using CalteRia.System;
using Paris.System.Input;
using CalteRia.Graphics;
using Microsoft.Xna.Framework;
using CalteRia.Menu.Control;

namespace CalteRia.Menu
{
    public class DebugSaveGameEditor : GameMenu
    {
        /// <summary>
        /// A selectable row showing a name on the left and a value string right-aligned near the
        /// right edge of the screen.
        /// </summary>
        protected class SaveGameItem : Control.SelectionItem
        {
            public string Name { get; private set; }
            public string Value { get; protected set; }

            public SaveGameItem(string name, string value)
            {
                this.Name = name;
                this.Value = value;
            }

            /// <summary>
            /// Each string is drawn twice: first in black one pixel lower as a drop shadow, then in
            /// the row colour on top.
            /// </summary>
            public override void Render(Vector2 pos, bool selected, bool centered, float renderPriority)
            {
                base.Render(pos, selected, centered, renderPriority);

                Renderer renderer = Renderer.Singleton;
                Color color = selected ? new Color(216, 109, 125) : new Color(206, 203, 191);
                // The selected row moves 4 pixels to the left and switches from the pale colour to
                // the pink one.
                Vector2 usepos = selected ? (pos - Vector2.UnitX*4f) : pos;

                renderer.DrawTextAligned(DebugSaveGameEditor.Singleton.MainFont, Position2D + usepos + Vector2.UnitY*1f, Name, Color.Black, Color.Transparent, Renderer.Alignment.Left, 1f, renderPriority);
                renderer.DrawTextAligned(DebugSaveGameEditor.Singleton.MainFont, Position2D + usepos, Name, color, Color.Transparent, Renderer.Alignment.Left, 1f, renderPriority);

                // The value's right edge is 36 pixels short of the screen width, measured from the
                // row's own position, so it lines up with the scrollbar drawn by the editor's
                // Render.
                renderer.DrawTextAligned(DebugSaveGameEditor.Singleton.MainFont, Position2D + usepos + Vector2.UnitX*((float)EngineSettings.Singleton.GameResolution.X-36f) + Vector2.UnitY*1f, Value, Color.Black, Color.Transparent, Renderer.Alignment.Right, 1f, renderPriority);
                renderer.DrawTextAligned(DebugSaveGameEditor.Singleton.MainFont, Position2D + usepos + Vector2.UnitX*((float)EngineSettings.Singleton.GameResolution.X-36f), Value, color, Color.Transparent, Renderer.Alignment.Right, 1f, renderPriority);
            }
        }

        /// <summary>
        /// Row bound to one save Stat; left and right change the Stat itself, so edits go straight
        /// into the live save data.
        /// </summary>
        protected class SaveGameItemStat : SaveGameItem
        {
            private Stat _stat;

            /// <summary>
            /// The base gets an empty value because the value text has to come from the stat's
            /// type, which UpdateValue works out.
            /// </summary>
            public SaveGameItemStat(Stat stat) : base(stat.ID, "")
            {
                this._stat = stat;
                UpdateValue();
            }

            /// <summary>
            /// Integer stats show their plain number; any other type shows two decimals with "N2",
            /// so 1.5 appears as "1.50".
            /// </summary>
            private void UpdateValue()
            {
                Value = _stat.StatType == StatType.Int ? _stat.GetValue().ToString() : _stat.GetValue().ToString("N2");
            }

            /// <summary>
            /// Integer stats step by 1 and others by 0.1; the value text is rebuilt after each
            /// change so the row never shows a stale number.
            /// </summary>
            public override void PressedLeft()
            {
                if (_stat.StatType == StatType.Int) _stat.Decrement(1);
                else _stat.Decrement(0.1f);

                UpdateValue();
            }

            public override void PressedRight()
            {
                if (_stat.StatType == StatType.Int) _stat.Increment(1);
                else _stat.Increment(0.1f);

                UpdateValue();
            }
        }

        /// <summary>
        /// Lets a subclass be installed as the shared instance; the rows use Singleton.MainFont, so
        /// this must run before they render.
        /// </summary>
        public static void Create<T>() where T : DebugSaveGameEditor, new()
        {
            singleton = new T();
        }

        protected bool _visible = false;
        /// <summary>
        /// True while the "Save changes and exit?" prompt is open; it also tells the Visible setter
        /// whether closing should keep the edits.
        /// </summary>
        private bool _isAskingToSave = false;
        /// <summary>
        /// Set by Accept on the prompt so the overlay closes at the start of the next Tick instead
        /// of inside input handling.
        /// </summary>
        private bool _wantsToExit = false;
        protected string _saveFilename = "";
        protected SelectionMenuControl _selection = new SelectionMenuControl();

        private static DebugSaveGameEditor singleton = null;
        public static DebugSaveGameEditor Singleton => singleton;

        public int HeadingFont { get; set; }
        public int MainFont { get; set; }
        /// <summary>
        /// Only an actual change of value does anything. Opening resets the selection and takes the
        /// local host's controller, or the default menu controller when there is no host.
        /// </summary>
        public bool Visible
        {
            get { return _visible; }
            protected set
            {
                bool prev = _visible;

                _visible = value;

                if (_visible != prev)
                {
                    if (_visible)
                    {
                        _selection.ResetSelection();

                        PlayerInfo host = PlayerManager.Singleton.GetLocalHost();
                        Controller = host == null ? global::CalteRia.Controller.MenuController.DefaultController : host.Controller;
                    }
                    else
                    {
                        // Closing while the prompt is not open (for example with F6) asks the save
                        // to reload, which throws away unsaved edits. After Accept the prompt flag
                        // is still true at this point, so the edits are kept.
                        if (!_isAskingToSave) if (CurrentSave != null) CurrentSave.RequestLoad = true; // save editor was exited without accepting changes? revert those changes
                    }

                    // Cleared on every open or close so the overlay always reopens on the list and
                    // not on the prompt.
                    _isAskingToSave = false;
                }
            }
        }
        /// <summary>
        /// The save being edited. It is set only when F6 opens the overlay and is nulled on each F6
        /// press.
        /// </summary>
        public global::CalteRia.Save.PlayerSave CurrentSave { get; private set; } = null;

        public override void Init()
        {
            HeadingFont = global::CalteRia.Graphics.Renderer.Singleton.DebugFontID;
            MainFont = global::CalteRia.Graphics.Renderer.Singleton.DebugFontID;

            Focus = _selection;

            _selection.Position2D = new Vector2(18f, 50f);
            _selection.Offset = new Vector2(0f, 18f);
            // The number of 18-pixel rows that fit between y = 50 and the bottom of the screen,
            // rounded up. At a height of 360 this is (360 - 50 + 18 - 1) / 18 = 18.
            _selection.MaxShownItems = ((int)EngineSettings.Singleton.GameResolution.Y - (int)_selection.Position2D.Y + (int)_selection.Offset.Y - 1) / (int)_selection.Offset.Y;

            Add(_selection);

            base.Init();
        }

        public override void Tick(float deltaTime)
        {
            // Handles the deferred exit from Accept before anything else, so the menu's Tick does
            // not run on the frame it closes.
            if (_wantsToExit)
            {
                _wantsToExit = false;

                if (Visible) Visible = false;
            }

            if (Visible)
            {
                base.Tick(deltaTime);
            }

            // F6 opens save game editor
            if (CheatManager.Singleton.IsCheatDebugEnabled())
                if (InputManagerBase.Singleton.IsKeyJustPressed(Keys.F6))
                {
                    // The prompt flag is cleared before Visible is toggled, so an F6 close always
                    // goes down the revert path in the setter.
                    _isAskingToSave = false;
                    Visible = !Visible;

                    // CurrentSave is cleared only after the setter has already used it to request
                    // the reload, and it is refilled below only when opening.
                    CurrentSave = null;
                    if (Visible)
                    {
                        PlayerInfo host = PlayerManager.Singleton.LocalHostPlayer;
                        // A missing host fails the assert; the null check that follows keeps the
                        // list from being built without a save.
                        Paris.System.Utilities.Assert.Throw(host != null, "No host player for GameDebugSaveGameEditor.");
                        if (host != null)
                        {
                            CurrentSave = host.Save;
                            BuildTree();
                            _selection.Refresh();
                        }
                    }
                }
        }

        public override void Render()
        {
            if (Visible)
            {
                // A semi-transparent black box (alpha 192) darkens the whole game view behind the
                // editor.
                Rectangle backdropRect = new Rectangle(0, 0, (int)EngineSettings.Singleton.GameResolution.X, (int)EngineSettings.Singleton.GameResolution.Y);
                Renderer.Singleton.DrawBox(backdropRect, new Color(0, 0, 0, 192));

                if (_isAskingToSave)
                {
                    Renderer.Singleton.DrawTextAligned(HeadingFont, new Vector2((float)((int)EngineSettings.Singleton.GameResolution.X/2), 102f), "Save changes and exit?", Color.Black, Color.Transparent, Renderer.Alignment.Centered);
                    Renderer.Singleton.DrawTextAligned(HeadingFont, new Vector2((float)((int)EngineSettings.Singleton.GameResolution.X/2), 100f), "Save changes and exit?", new Color(240, 209, 136), Color.Transparent, Renderer.Alignment.Centered);

                    Renderer.Singleton.DrawTextAligned(HeadingFont, new Vector2((float)((int)EngineSettings.Singleton.GameResolution.X/2), 124f), "[action=MenuAccept] Accept" + "   " + "[action=MenuCancel] Back" , Color.Black, Color.Transparent, Renderer.Alignment.Centered);
                    Renderer.Singleton.DrawTextAligned(HeadingFont, new Vector2((float)((int)EngineSettings.Singleton.GameResolution.X/2), 122f), "[action=MenuAccept] Accept" + "   " + "[action=MenuCancel] Back" , new Color(240, 209, 136), Color.Transparent, Renderer.Alignment.Centered);
                }
                else
                {
                    // The scrollbar appears only when there are more rows than fit on screen. This
                    // also keeps the divisions by Items.Count below away from zero.
                    if ((_selection.Items.Count > 0) && (_selection.Items.Count > _selection.MaxShownItems))
                    {
                        int barHeight = _selection.MaxShownItems*(int)_selection.Offset.Y;
                        int barTop = (int)_selection.Position.Y-11;

                        // The thumb's size and position are in proportion to the list. With 18
                        // rows shown and 36 items, barHeight is 324, the thumb is 162 tall, and a
                        // BasePosition of 18 puts its top 162 pixels below barTop.
                        int scrollbarHeight = (_selection.MaxShownItems*barHeight)/_selection.Items.Count;
                        int scrollbarTop = barTop + (_selection.BasePosition*barHeight)/_selection.Items.Count;

                        Renderer.Singleton.DrawRectangle(new Rectangle((int)EngineSettings.Singleton.GameResolution.X-12, barTop+1, 6, barHeight), Color.Black, 0f);

                        Renderer.Singleton.DrawBox(new Rectangle((int)EngineSettings.Singleton.GameResolution.X-12, scrollbarTop, 6, scrollbarHeight), new Color(216, 109, 125));
                        Renderer.Singleton.DrawRectangle(new Rectangle((int)EngineSettings.Singleton.GameResolution.X-12, scrollbarTop, 6, scrollbarHeight+1), new Color(255, 199, 215));
                        Renderer.Singleton.DrawRectangle(new Rectangle((int)EngineSettings.Singleton.GameResolution.X-12, barTop, 6, barHeight), new Color(255, 199, 215));
                    }
                }

                Renderer.Singleton.DrawText(HeadingFont, new Vector2(18f, 22f), "SaveGame Editor" + "   " + "[action=MenuCancel] Exit & save prompt" + "   " + "F6: Close without saving" + "   " + "[action=MenuMoveLeft] [action=MenuMoveRight] Change values", Color.Black, Color.Transparent);
                Renderer.Singleton.DrawText(HeadingFont, new Vector2(18f, 20f), "SaveGame Editor" + "   " + "[action=MenuCancel] Exit & save prompt" + "   " + "F6: Close without saving" + "   " + "[action=MenuMoveLeft] [action=MenuMoveRight] Change values", new Color(240, 209, 136), Color.Transparent);

                Renderer.Singleton.DrawText(HeadingFont, new Vector2(18f, 37f), _saveFilename, Color.Black, Color.Transparent);
                Renderer.Singleton.DrawText(HeadingFont, new Vector2(18f, 35f), _saveFilename, new Color(240, 209, 136), Color.Transparent);

                if (!_isAskingToSave) base.Render();
            }
        }

        /// <summary>
        /// While the prompt is open the menu's own Accept is skipped. Accept then saves and marks
        /// the overlay to close on the next Tick.
        /// </summary>
        protected override void Accept()
        {
            if (!_isAskingToSave) base.Accept();

            if (CheatManager.Singleton.IsCheatDebugEnabled())
            {
                if (_isAskingToSave)
                {
                    Save();
                    _wantsToExit = true;
                }
            }
        }

        /// <summary>
        /// Cancel from the list opens the prompt, and Cancel on the prompt closes it again. The
        /// menu's own Cancel runs only from the list.
        /// </summary>
        protected override void Cancel()
        {
            if (!_isAskingToSave) base.Cancel();

            if (CheatManager.Singleton.IsCheatDebugEnabled())
            {
                if (_isAskingToSave) _isAskingToSave = false;
                else _isAskingToSave = true;
            }
        }

        protected override void PressedLeft()
        {
            base.PressedLeft();
        }

        protected override void PressedRight()
        {
            base.PressedRight();
        }

        /// <summary>
        /// Only re-enables saving and raises RequestSave on the current save; no file is written
        /// here.
        /// </summary>
        protected virtual void Save()
        {
            CurrentSave.SaveDisabled = false;
            CurrentSave.RequestSave = true;
        }

        /// <summary>
        /// Rebuilds the list from CurrentSave. Without the debug cheat the list stays empty and the
        /// filename keeps its previous text.
        /// </summary>
        protected virtual void BuildTree()
        {
            _selection.Items.Clear();
            // The selection goes back to 0 before the list is refilled, so an index left over from
            // a longer list never points past the new items.
            _selection.Selection = 0; // clear selection to prevent OOB

            if (CheatManager.Singleton.IsCheatDebugEnabled())
            {
                if (CurrentSave != null)
                {
                    _saveFilename = CurrentSave.Filename;

                    foreach (Stat stat in CurrentSave.Stats)
                    {
                        _selection.Items.Add(new SaveGameItemStat(stat));
                        // Row positions are recomputed after each added stat.
                        _selection.RefreshPositioning();
                    }
                }
                else
                {
                    _saveFilename = "No savegame";
                }
            }
        }
    }
}

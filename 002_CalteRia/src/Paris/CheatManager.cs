using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using CalteRia;
using CalteRia.Controller;
using CalteRia.Data;
using CalteRia.Game.Data;
using CalteRia.Graphics;
using CalteRia.Menu.Control;
using CalteRia.System;
using Paris.System.Input;
using Syriren;

namespace Paris
{
    /// <summary>
    /// Debug cheat menu: one entry per cheat of Syriren.Cheats, in that order, so a cheat's id is
    /// its entry's index. F1 shows or hides it where cheats are enabled; an entry's value is
    /// the index of its chosen option (0 is off).
    /// </summary>
    public class CheatManager : GameMenu
    {
        private static CheatManager _singleton;
        public static CheatManager Singleton
        {
            get
            {
                if (_singleton == null)
                {
                    _singleton = new CheatManager();
                }
                return _singleton;
            }
        }

        private bool _visible = false;
        private readonly SelectionMenuControl _selection = new SelectionMenuControl();
        private readonly List<CheatSelectionItem> _cheats = new List<CheatSelectionItem>();

        public int CheatMenuHeadingFont { get; set; }
        public int CheatMenuMainFont { get; set; }

        public bool Visible
        {
            get { return _visible; }
            protected set
            {
                bool oldVisible = _visible;
                _visible = value;
                // Showing the menu starts at the top and takes the local host's controller.
                if (_visible && !oldVisible)
                {
                    _selection.ResetSelection();
                    PlayerInfo local = PlayerManager.Singleton.GetLocalHost();
                    Controller = local == null ? MenuController.DefaultController : local.Controller;
                }
            }
        }

        /// <summary>
        /// Cheats exist in debug builds only.
        /// </summary>
        public bool IsCheatDebugEnabled()
        {
#if DEBUG
            return true;
#else
            return false;
#endif
        }

        public override void Init()
        {
            CheatMenuHeadingFont = Renderer.Singleton.DebugFontID;
            CheatMenuMainFont = Renderer.Singleton.DebugFontID;

            Focus = _selection;
            _selection.Position2D = new Vector2(18f, 50f);
            _selection.Offset = new Vector2(0f, 12f);
            _selection.MaxShownItems = ((int)EngineSettings.Singleton.GameResolution.Y - (int)_selection.Position2D.Y + (int)_selection.Offset.Y - 1) / (int)_selection.Offset.Y;

            _cheats.Clear();
            _selection.Items.Clear();
            for (int id = 0; id < (int)Cheats.Count; id++)
            {
                Cheats cheat = (Cheats)id;
                CheatSelectionItem item = new CheatSelectionItem(id, cheat.ToString(), cheat.ToString(), GetOptions(cheat), null);
                _cheats.Add(item);
                _selection.Items.Add(item);
            }
            _selection.RefreshPositioning();

            Add(_selection, -1);

            base.Init();
        }

        /// <summary>
        /// A cheat with values lists them; an on/off cheat has OFF and ON; an action has none and
        /// fires when selected.
        /// </summary>
        private static string[] GetOptions(Cheats cheat)
        {
            switch (cheat)
            {
                case Cheats.ShowDebugInfo: return Enum.GetNames(typeof(DebugInfoValues));
                case Cheats.Camera: return Enum.GetNames(typeof(CameraCheatValues));
                case Cheats.HideUI: return Enum.GetNames(typeof(HideUICheatValues));
                case Cheats.GameSpeed: return Enum.GetNames(typeof(GameSpeedCheatValues));
                case Cheats.FreezeMultiplier: return Enum.GetNames(typeof(FreezeMultiplierCheatValues));
                case Cheats.SetDifficulty: return Enum.GetNames(typeof(Difficulty));
                case Cheats.ResetAchievements:
                case Cheats.LogDump:
                case Cheats.ClearCloudSave:
                case Cheats.GCAchievements:
                case Cheats.GCLeaderboards:
                case Cheats.UnlockAchievementClassicCouch:
                    return null;
                default: return CheatSelectionItem.OFF_ON;
            }
        }

        /// <summary>
        /// Adds a game cheat after the engine's (ParisCheats.Init). Its id must be the next free
        /// index, as ids are positions in the menu.
        /// </summary>
        public void AddCheat(int id, string name, string[] options)
        {
            if (id != _cheats.Count)
            {
                return;
            }
            CheatSelectionItem item = new CheatSelectionItem(id, name, name, options, null);
            _cheats.Add(item);
            _selection.Items.Add(item);
            _selection.RefreshPositioning();
        }

        private CheatSelectionItem GetCheat(int id)
        {
            return id >= 0 && id < _cheats.Count ? _cheats[id] : null;
        }

        /// <summary>
        /// Index of the chosen option; 0 for an unknown cheat.
        /// </summary>
        public int GetValue(int id)
        {
            CheatSelectionItem cheat = GetCheat(id);
            return cheat != null ? cheat.Value : 0;
        }

        public int GetValue(Cheats cheat)
        {
            return GetValue((int)cheat);
        }

        public bool IsActive(int id)
        {
            CheatSelectionItem cheat = GetCheat(id);
            return cheat != null && cheat.Active;
        }

        public bool IsActive(Cheats cheat)
        {
            return IsActive((int)cheat);
        }

        /// <summary>
        /// Sends the cheat's activation with its current value, as selecting it would.
        /// </summary>
        public void DoAction(int id)
        {
            GetCheat(id)?.DoAction();
        }

        public override void Tick(float deltaTime)
        {
            if (!IsCheatDebugEnabled())
            {
                if (Visible) Visible = false;
                return;
            }

            if (InputManagerBase.Singleton.IsKeyJustPressed(Keys.F1))
            {
                Visible = !Visible;
            }

            if (Visible)
            {
                base.Tick(deltaTime);
            }
            else
            {
                // Shortcuts work with the menu hidden.
                foreach (CheatSelectionItem cheat in _cheats)
                {
                    cheat.Tick(false, false, deltaTime);
                }
            }
        }

        public override void Render()
        {
            if (Visible)
            {
                Renderer.Singleton.DrawBox(new Rectangle(0, 0, (int)EngineSettings.Singleton.GameResolution.X, (int)EngineSettings.Singleton.GameResolution.Y), new Color(0, 0, 0, 192), 0f);
                // Heading with a black copy 2 pixels lower as its shadow.
                Renderer.Singleton.DrawText(CheatMenuHeadingFont, new Vector2(18f, 22f), "Cheats", Color.Black, Color.Transparent);
                Renderer.Singleton.DrawText(CheatMenuHeadingFont, new Vector2(18f, 20f), "Cheats", new Color(240, 209, 136), Color.Transparent);

                base.Render();
            }
        }
    }
}

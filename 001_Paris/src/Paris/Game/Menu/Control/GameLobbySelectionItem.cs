/*
 * Turns one lobby into a menu row showing the lobby's state, its difficulty or custom-game
 * settings, and a portrait for each member and open slot. UpdateLobbyInfo builds all of this and
 * caches it in fields. Tick and Render only read those fields, so a row shows stale data until the
 * next update. Tick advances the portrait animations. Render lays out the cached text, icons and
 * portraits relative to the item's position.
 */
using Epic.OnlineServices;
using Epic.OnlineServices.CustomInvites;
using Epic.OnlineServices.Lobby;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using CalteRia.Controller;
using CalteRia.Graphics;
using CalteRia.Graphics.Animations;
using CalteRia.Graphics.Font;
using CalteRia.Menu;
using CalteRia.Menu.Control;
using CalteRia.System;
using CalteRia.System.Localisation;
using CalteRia.System.Networking;
using Paris.Game.Data;
using Paris.Game.System;
using Paris.Game.Menu.System;
using Paris.System.Helper;
using Paris.System.Input;
using System;
using System.Buffers.Text;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;

namespace Paris.Game.Menu.Control
{
    public class GameLobbySelectionItem : LobbySelectionItem
    {
        private const string PORTRAIT_UNKNOWN_PATH = "2d\\Animations\\Menu\\LevelComplete\\LevelComplete";
        private const string PORTRAIT_CHARCTER_SPECIFIC_PATH = "2d\\Animations\\Menu\\LevelComplete\\{0}\\{0}";
        /// <summary>
        /// X distance from the presence text to the bracketed part. It also positions the
        /// custom-game icon, which is drawn 12 px left of it.
        /// </summary>
        private float _onlinePercentOffset;
        private CustomGameProfile _customGameProfile;
        private List<AnimatedObject2d> _characters = new List<AnimatedObject2d>();
        private string _onlinePresence = "";
        private string _onlinePercentText = "";
        private LocID _difficulty = new LocID();
        private AnimatedObject2d _customIconAnimator = new AnimatedObject2d();
        public Texture2D LockTexture;
        private static readonly FontID PRESENCE_FONT = new FontID("AverageJoe");

        public GameLobbySelectionItem(LobbyInfo lobby, NetworkUserInfo user, FontID font)
            : base(lobby, user, font, GameColors.TextSelected, GameColors.TextDeselected, GameColors.TextDisabled)
        {
        }

        public CustomGameProfile CustomGameProfile
        {
            get
            {
                return this._customGameProfile;
            }
        }

        public static void PreloadAssets()
        {
            GameContextManager.Singleton.LoadContent<AnimatedObject2dData>(CustomGameConfig.CUSTOM_GAME_ICON_ANIMATION_PATH);
        }

        /// <summary>
        /// Base data is refreshed first. If the lobby or its details are missing, it returns before
        /// clearing, so the previous portraits and text stay on screen.
        /// </summary>
        protected override void UpdateLobbyInfo()
        {
            base.UpdateLobbyInfo();
            if (this.Lobby == null)
            {
                return;
            }
            if (this.Lobby.Details == null)
            {
                return;
            }

            // Portraits are rebuilt from scratch on each update.
            this._characters.Clear();
            // A character index of zero or more selects that entry in CharacterManager's list; any
            // negative index gets the generic "Unknown" portrait.
            List<GameLobbyCharacter> characters = GameLobbyHelper.GetCharacters(this.Lobby);
            for (int i = 0; i < characters.Count; i++)
            {
                AnimatedObject2d animatedObject2d = new AnimatedObject2d();
                this._characters.Add(animatedObject2d);
                if (characters[i].CharacterIndex >= 0)
                {
                    CharacterInfo characterInfo = CharacterManager.Singleton.Characters[characters[i].CharacterIndex];
                    animatedObject2d.AnimationSetPath = string.Format("2d\\Animations\\Menu\\LevelComplete\\{0}\\{0}", characterInfo.InternalName);
                    animatedObject2d.Init();
                    animatedObject2d.CurrentAnimationName = characterInfo.InternalName + "portrait";
                    // The classic-palette setting overrides each member's palette with texture 1.
                    animatedObject2d.CurrentAnimationTextureID = (SettingsSaveGame.StaticForceClassicPalette ? 1 : characters[i].PaletteID);
                }
                else
                {
                    animatedObject2d.AnimationSetPath = "2d\\Animations\\Menu\\LevelComplete\\LevelComplete";
                    animatedObject2d.Init();
                    animatedObject2d.CurrentAnimationName = "Unknown";
                }
            }
            // Pads the row with open-slot portraits up to MaxMembers. Example: 2 members and
            // MaxMembers 4 add 2 open slots. If members already reach the maximum, none are added.
            for (long slot = characters.Count; slot < this.Lobby.MaxMembers; slot++)
            {
                AnimatedObject2d openSlot = new AnimatedObject2d();
                this._characters.Add(openSlot);
                openSlot.AnimationSetPath = "2d\\Animations\\Menu\\LevelComplete\\LevelComplete";
                openSlot.Init();
                openSlot.CurrentAnimationName = "Openslot";
            }
            this.TextOffset = new Vector2(0f, -4f);
            this.PlatformIconOffset = new Vector2(-8f, 12f);
            this._customIconAnimator.AnimationSetPath = CustomGameConfig.CUSTOM_GAME_ICON_ANIMATION_PATH;
            this._customIconAnimator.Init();
            this._customIconAnimator.Reset();
            OnlineGamePresence onlineGamePresence = GameLobbyHelper.GetOnlineGamePresence(this.Lobby);
            this._onlinePresence = GameLobbyHelper.GetOnlineGameState(this.Lobby, onlineGamePresence);
            this._onlinePercentOffset = 0f;
            this._onlinePercentText = "";
            // Splits text shaped like "A (B)" into "A" and "(B)". The substring starts one past
            // the space, so the bracket is kept. A match at index 0 is not split.
            int bracketIndex = this._onlinePresence.IndexOf(" (");
            if (bracketIndex > 0)
            {
                string onlinePresence = this._onlinePresence;
                int startIndex = 0;
                int length = bracketIndex;
                this._onlinePresence = onlinePresence.Substring(startIndex, length);
                // The bracketed part starts 2 px after the measured width of the first part, drawn
                // in the same presence font.
                this._onlinePercentOffset = Renderer.Singleton.MeasureString(GameLobbySelectionItem.PRESENCE_FONT.GetFontIndex(), this._onlinePresence).X + 2f;
                this._onlinePercentText = onlinePresence.Substring(bracketIndex + 1);
            }
            this._customGameProfile = GameLobbyHelper.GetCustomGameProfile(this.Lobby);
            // Custom and survival lobbies get no difficulty line. Their bracketed text shifts 10
            // px right to make room for the small custom icon. Without a bracket the offset is
            // just 10.
            if (this._customGameProfile != null || onlineGamePresence == OnlineGamePresence.Survival)
            {
                this._difficulty.ID = "";
                this._onlinePercentOffset += 10f;
                return;
            }
            // Render draws this line only when the ID resolves to a non-negative Index.
            this._difficulty.ID = "mnu" + GameLobbyHelper.GetDifficulty(this.Lobby).ToString();
        }

        public override void Tick(bool selected, bool hovered, float deltaTime)
        {
            base.Tick(selected, hovered, deltaTime);
            foreach (AnimatedObject2d animatedObject2d in this._characters)
            {
                animatedObject2d.Tick(deltaTime);
            }
        }

        public override void Render(Vector2 pos, bool selected, bool centered, float renderPriority)
        {
            base.Render(pos, selected, centered, renderPriority);
            Color currentColor = this.GetCurrentColor(selected);
            Color currentOutlineColor = this.GetCurrentOutlineColor(selected);
            Vector2 v = pos + this.TextOffset + base.Position2D;
            // The presence line sits 14 px below the item text; the difficulty line sits 14 px
            // below that.
            Vector2 presencePos = v + new Vector2(0f, 14f);
            Renderer.Singleton.DrawText(GameLobbySelectionItem.PRESENCE_FONT.GetFontIndex(), presencePos, this._onlinePresence, currentColor, currentOutlineColor, 1f, renderPriority);
            if (this._customGameProfile != null)
            {
                this._customIconAnimator.CurrentAnimationName = "Customchilpsmall";
                this._customIconAnimator.SetPosition(presencePos + this._onlinePercentOffset * Vector2.UnitX + new Vector2(-12f, 0f));
                this._customIconAnimator.Render(renderPriority);
            }
            Renderer.Singleton.DrawText(GameLobbySelectionItem.PRESENCE_FONT.GetFontIndex(), presencePos + this._onlinePercentOffset * Vector2.UnitX, this._onlinePercentText, currentColor, currentOutlineColor, 1f, renderPriority);
            string difficultyText = this._difficulty.GetString();
            if (this._difficulty.Index >= 0)
            {
                Vector2 difficultyPos = presencePos + new Vector2(0f, 14f);
                Renderer.Singleton.DrawText(GameLobbySelectionItem.PRESENCE_FONT.GetFontIndex(), difficultyPos, difficultyText, currentColor, currentOutlineColor, 1f, renderPriority);
            }
            if (this._customGameProfile != null)
            {
                // One icon per setting, 16 px apart by enum value and 16 px below the presence
                // line. Example: the setting with value 2 goes at x + 32. Inactive settings are
                // drawn at 65% opacity.
                for (CustomGameSetting customGameSetting = CustomGameSetting.Freeplay; customGameSetting < CustomGameSetting.Count; customGameSetting++)
                {
                    Vector2 iconPos = presencePos + new Vector2((float)((int)customGameSetting * 16), 16f);
                    bool settingActive = this._customGameProfile.IsActive(customGameSetting);
                    this._customIconAnimator.AnimColor = ColorHelper.WithAlpha(Color.White, settingActive ? 1f : 0.65f);
                    this._customIconAnimator.CurrentAnimationName = CustomGameConfig.GetSettingIconAnimation(customGameSetting, settingActive);
                    this._customIconAnimator.SetPosition(iconPos);
                    this._customIconAnimator.Render(renderPriority);
                }
                // The same animator draws the small custom icon at the start of the next Render.
                // Resetting the tint keeps it from inheriting the last setting's opacity.
                this._customIconAnimator.AnimColor = Color.White;
            }
            int portraitSpacing = 10;
            // The row ends at x = 178 relative to the text. Example: 4 portraits start at 138 and
            // step by 10 to 168.
            Vector2 portraitPos = pos + this.TextOffset + base.Position2D + new Vector2((float)(178 - portraitSpacing * this._characters.Count), 7f);
            // Reversed, so the first member lands rightmost and the last open slot leftmost.
            foreach (AnimatedObject2d animatedObject2d in this._characters.Reverse<AnimatedObject2d>())
            {
                animatedObject2d.SetPosition(portraitPos);
                animatedObject2d.Render(renderPriority);
                portraitPos.X += (float)portraitSpacing;
            }
        }
    }
}

/*
 * Draws an entry in a network user list with a character portrait, an optional platform icon and a
 * host icon beside the base item's text. Each Tick looks up the player for this network user. When
 * their selected character differs from the cached _currentSelection, it reloads the portrait for
 * that character and palette, or the unknown portrait when the selection is byte.MaxValue. The
 * platform icon is created only on cross-play platforms and becomes visible once the user's
 * platform has a matching animation. Render shifts the base text right by the width the icons
 * take, and draws nothing when the user has no player.
 */
using CalteRia;
using CalteRia.Context;
using CalteRia.Graphics.Animations;
using CalteRia.Graphics.Font;
using CalteRia.Menu.Control;
using CalteRia.System;
using CalteRia.System.Networking;
using Paris.Game.Data;
using Paris.Game.System;
using Microsoft.Xna.Framework;

namespace Paris.Game.Menu
{
    public class CharacterNetworkUserSelectionItem : NetworkUserSelectionItem
    {
        private const string PORTRAIT_UNKNOWN_PATH = "2d\\Animations\\Menu\\LevelComplete\\LevelComplete";
        /// <summary>
        /// Both {0} slots take the character's InternalName, so a name N gives a path ending in
        /// "N\\N".
        /// </summary>
        private const string PORTRAIT_CHARCTER_SPECIFIC_PATH = "2d\\Animations\\Menu\\LevelComplete\\{0}\\{0}";
        private const string HOST_PATH = "2d\\Animations\\Menu\\Common\\Icons\\Icons";

        private AnimatedObject2d _characterIcon;
        private AnimatedObject2d _hostIcon;
        private AnimatedObject2d _platformIcon;
        /// <summary>
        /// byte.MaxValue means no character selected. Starting with it matches the unknown portrait
        /// set in the constructor, so the first Tick only reloads when a character is actually
        /// chosen.
        /// </summary>
        private byte _currentSelection = byte.MaxValue;

        public CharacterNetworkUserSelectionItem(NetworkUserInfo user, FontID font, Color selectedColor, Color unselectedColor, Color disabledColor, bool showIcon = false)
            : base(user, font, selectedColor, unselectedColor, disabledColor, showIcon)
        {
			// The global content manager is switched on while the icons load, then the previous
			// value is put back so the caller's setting is unchanged.
			bool previousValue = ContextManager.Singleton.UseGlobalContentManager;
			ContextManager.Singleton.UseGlobalContentManager = true;
            _characterIcon = new AnimatedObject2d();
            _characterIcon.AnimationSetPath = PORTRAIT_UNKNOWN_PATH;
            _characterIcon.Init();
            _characterIcon.CurrentAnimationName = "Unknown";

            if (PlatformsExtraInfo.CurrentPlatformSupportsCrossPlay)
            {
                _platformIcon = new AnimatedObject2d();
                _platformIcon.AnimationSetPath = "2d\\Animations\\Menu\\Common\\PlatformIcons\\PlatformIcons";
                _platformIcon.Init();
                _platformIcon.Visible = false;
                // The first attempt happens here; Tick retries until the icon becomes visible.
                UpdatePlatform();
            }

            _hostIcon = new AnimatedObject2d();
            _hostIcon.AnimationSetPath = HOST_PATH;
            _hostIcon.Init();
            _hostIcon.CurrentAnimationName = "host";
			ContextManager.Singleton.UseGlobalContentManager = previousValue;
        }

        public override void Tick(bool selected, bool hovered, float deltaTime)
        {
            base.Tick(selected, hovered, deltaTime);

            UpdatePlatform();

            _characterIcon.Tick(deltaTime);
            _hostIcon.Tick(deltaTime);

            // The player is looked up every Tick. The `is` test is false for null as well as for
            // other player types, so either case leaves the portrait unchanged.
            var playerInfo = PlayerManager.Singleton.GetPlayerByNetInfo(User.GetUniqueID());
            if (playerInfo is GamePlayerInfo)
            {
                if (((GamePlayerInfo)playerInfo).SelectedCharacter != _currentSelection)
                {
                    if (((GamePlayerInfo)playerInfo).SelectedCharacter != byte.MaxValue)
                    {
                        // SelectedCharacter indexes the character list directly, and the selected
                        // palette becomes the animation texture ID.
                        CharacterInfo character = CharacterManager.Singleton.Characters[((GamePlayerInfo)playerInfo).SelectedCharacter];

                        _characterIcon.AnimationSetPath = string.Format(PORTRAIT_CHARCTER_SPECIFIC_PATH, character.InternalName);
                        _characterIcon.Init();
                        _characterIcon.CurrentAnimationName = character.InternalName + "portrait";
                        _characterIcon.CurrentAnimationTextureID = ((GamePlayerInfo)playerInfo).SelectedPalette;

                        _currentSelection = ((GamePlayerInfo)playerInfo).SelectedCharacter;
                    }
                    else
                    {
                        _characterIcon.AnimationSetPath = PORTRAIT_UNKNOWN_PATH;
                        _characterIcon.Init();
                        _characterIcon.CurrentAnimationName = "Unknown";
                        // The unknown portrait always uses texture ID 1.
                        _characterIcon.CurrentAnimationTextureID = 1;

                        _currentSelection = byte.MaxValue;
                    }
                }
            }

        }


        /// <summary>
        /// This only runs while the icon exists and is hidden, so once it is shown it is never
        /// updated again. A user with no platform, or with an icon name that has no animation, is
        /// retried on every Tick.
        /// </summary>
        void UpdatePlatform()
        {
            if (_platformIcon != null && !_platformIcon.Visible)
            {
                if (User.Platform != Platforms.None)
                {
                    string icon = User.PlatformIconName;
                    if (_platformIcon.HasAnimationByName(icon))
                    {
                        _platformIcon.Visible = true;
                        _platformIcon.CurrentAnimationName = icon;
                    }
                    else
                    {
                        _platformIcon.Visible = false;
                    }
                }
            }
        }

        public override void Render(Vector2 pos, bool selected, bool centered, float renderPriority)
        {
            var playerInfo = PlayerManager.Singleton.GetPlayerByNetInfo(User.GetUniqueID());
            if (playerInfo == null) return;

            // Horizontal layout: the platform icon sits at -16 and pushes content 18 to the right,
            // then the portrait takes 12 more. For example, the text moves by 30 with cross-play
            // and by 12 without it. The host icon uses a fixed -40 that ignores this offset.
            Vector2 offset = Vector2.Zero;
            if (_platformIcon != null)
            {
                _platformIcon.SetPosition(pos + Position2D + new Vector2(-16, 0));
                _platformIcon.Render();
                offset.X += 18;
            }

            _characterIcon.SetPosition(Position2D + pos + offset + new Vector2(0, -5));
            _characterIcon.Render();
            offset.X += 12;
            // Hosts are matched by unique ID, which needs both the player's NetInfo and the
            // manager's Host to be present.
            if (playerInfo.NetInfo != null && NetworkManagerBase.Singleton.Host != null && playerInfo.NetInfo.GetUniqueID() == NetworkManagerBase.Singleton.Host.GetUniqueID())
            {
                _hostIcon.SetPosition(Position2D + pos + new Vector2(-40, -1));
                _hostIcon.Render();
            }
            base.Render(pos + offset, selected, centered, renderPriority);
        }
    }
}

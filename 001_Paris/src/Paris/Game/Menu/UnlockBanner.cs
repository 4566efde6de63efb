/*
 * Shows one unlock notice as a banner built from a cloned menu group, filling in a character
 * portrait, power level, unlock text and, for palette unlocks, dimension crystals and a palette
 * square. Call Setup or SetupPalette first to fill and lay out the row, then Display to place it,
 * make it fully transparent and start its timers, then Tick once per frame. Tick slides the banner
 * into place, fades it in and out, and hides it when the show time runs out. StartShiftUp can be
 * called at any point to push a visible banner up by one row.
 */
using Microsoft.Xna.Framework;
using CalteRia;
using CalteRia.Graphics;
using CalteRia.Menu.Control;
using CalteRia.System;
using CalteRia.System.Localisation;
using Paris.Game.Data;
using Paris.Game.System;
using Paris.System.Helper;
using System.IO;

namespace Paris.Game.Menu
{
    internal class UnlockBanner
    {
        /// <summary>
        /// Over this many seconds after Display, the banner eases from this Y offset above its
        /// resting position down to zero offset.
        /// </summary>
        private const float UNLOCK_BANNER_MOVE_DURATION = 0.3f;
        private const float UNLOCK_BANNER_MOVE_OFFSET_Y = 8;

        private const float UNLOCK_BANNER_FADE_IN_DURATION = 0.24f;
        private const float UNLOCK_BANNER_FADE_OUT_DURATION = 0.16f;

        /// <summary>
        /// Height of one banner row, and how fast in units per second a pending shift-up is
        /// applied.
        /// </summary>
        public const int UNLOCK_BANNER_SPACING_Y = 23;
        public const int UNLOCK_BANNER_SHIFT_UP_SPEED = 170;

        private AnimatedObjectControl _banner;
        private AnimatedObjectControl _playerIcon;
        private AnimatedObjectControl _levelIcon;
        /// <summary>
        /// Only three crystal slots exist, so SetupPalette shows at most three dimensions.
        /// </summary>
        private AnimatedObjectControl[] _crystalIcons = new AnimatedObjectControl[3];
        private AnimatedObjectControl _paletteSquare;
        private MenuTextControl _levelValue;
        private MenuTextControl _typeText;
        private MenuTextControl _descText;

        public GroupControl Group { get; private set; }
        public bool IsVisible => _banner.Visible;

        // shared banner state
        private float _showTimer;
        /// <summary>
        /// Counts up from Display and drives both the slide-in and the fade-in.
        /// </summary>
        private float _animateTimer;
        /// <summary>
        /// Upward distance still to be applied; each StartShiftUp adds to it and Tick uses it up.
        /// </summary>
        private float _shiftUpDistance;

        /// <summary>
        /// Each named child must be in the cloned group with the control type it is cast to.
        /// </summary>
        public UnlockBanner(GroupControl clonedGroup)
        {
            Group = clonedGroup;

            _banner = (AnimatedObjectControl)clonedGroup.GetChildObject("UnlockBanner");
            _playerIcon = (AnimatedObjectControl)clonedGroup.GetChildObject("UnlockPlayerIcon");
            _levelIcon = (AnimatedObjectControl)clonedGroup.GetChildObject("UnlockPlayerLevelIcon");
            _levelValue = (MenuTextControl)clonedGroup.GetChildObject("UnlockPlayerLevelValue");
            _typeText = (MenuTextControl)clonedGroup.GetChildObject("UnlockType");
            _descText = (MenuTextControl)clonedGroup.GetChildObject("UnlockDesc");
            for (int i = 0; i < _crystalIcons.Length; i++)
            {
                _crystalIcons[i] = (AnimatedObjectControl)clonedGroup.GetChildObject("UnlockCrystal" + i);
            }
            _paletteSquare = (AnimatedObjectControl)clonedGroup.GetChildObject("UnlockedPalette");

            // The banner stays hidden until Display; IsVisible reads this flag.
            _banner.Visible = false;
        }

        /// <summary>
        /// Shared by both setup paths: sets the portrait and level display and hides the crystals
        /// and palette square, so only SetupPalette makes them visible again.
        /// </summary>
        private void SetupInternal(GamePlayerInfo playerInfo, int powerLevel, LocID unlockType, LocID unlockDescription)
        {
            CharacterInfo playerCharacter = CharacterManager.Singleton.Characters[(int)playerInfo.SelectedCharacter];
            if (playerCharacter != null)
            {
                // thanks windows
                _playerIcon.AnimationPath = Path.Combine("2d\\Animations\\Menu\\LevelComplete", playerCharacter.InternalName, playerCharacter.InternalName).Replace("/", "\\").Replace("/", "\\");
                _playerIcon.StartAnim.ID = playerCharacter.InternalName + "portrait";
                // The texture ID picks the player's selected colour variant of the portrait.
                _playerIcon.Animator.CurrentAnimationTextureID = (int)playerInfo.SelectedPalette;
                _playerIcon.Visible = true;
                _levelIcon.Animator.AnimColor = playerCharacter.MenuColor;
            }
            _levelValue.OverrideString = powerLevel.ToString();

            for (int i = 0; i < 3; i++)
            {
                _crystalIcons[i].Visible = false;
            }
            _paletteSquare.Visible = false;
        }

        public void Setup(GamePlayerInfo playerInfo, int powerLevel, LocID unlockType, LocID unlockDescription)
        {
            SetupInternal(playerInfo, powerLevel, unlockType, unlockDescription);

            _typeText.Text = unlockType;
            // The type text is assigned before it is measured, so the width is that of the new
            // string.
            float measuredTypeWidth = Renderer.Singleton.MeasureString(_typeText.TextFont.GetFontIndex(), _typeText.Text.GetString()).X;

            _descText.Text = unlockDescription;
            // The description starts 2 units past the end of the type text, e.g. type at X=10 with
            // width 40 puts the description at X=52.
            _descText.Position = _descText.Position.WithX(_typeText.Position.X + measuredTypeWidth + 2);
        }

        public void SetupPalette(GamePlayerInfo playerInfo, int powerLevel, int palette, global::System.Collections.Generic.List<int> dimensionList, LocID unlockType, LocID unlockDescription)
        {
            SetupInternal(playerInfo, powerLevel, unlockType, unlockDescription);

            _typeText.Text = unlockType;
            float measuredTypeWidth = Renderer.Singleton.MeasureString(_typeText.TextFont.GetFontIndex(), _typeText.Text.GetString()).X;
            // Horizontal cursor that crystals advance, so the description follows the last
            // crystal.
            float currentCrystalX = _typeText.Position.X + measuredTypeWidth + 2;

            if (dimensionList != null)
            {
                for (int i = 0; i < dimensionList.Count; i++)
                {
                    // Entries beyond the third are ignored.
                    if (i < _crystalIcons.Length)
                    {
                        _crystalIcons[i].Visible = true;
                        // List entries are matched one higher against DimensionNumber, so entry 0
                        // finds dimension 1; if nothing matches, an empty name is passed on.
                        SurvivalDimensionInfo info = SurvivalDimensionList.Singleton.Items.Find(x => x.DimensionNumber == dimensionList[i] + 1);
                        int crystalPalette = SurvivalInfo.GetCrystalPalette(info?.Name ?? "");
                        string crystalAnimation = SurvivalInfo.GetCrystalAnimation(info?.Name ?? "");
                        _crystalIcons[i].PlayAnimation(crystalAnimation);
                        _crystalIcons[i].Animator.CurrentAnimationTextureID = crystalPalette;
                        // god i love animation origins
                        float paddingX = _crystalIcons[i].Animator.CurrentFrame.Pos.X;
                        _crystalIcons[i].Position = _crystalIcons[i].Position.WithX(currentCrystalX - paddingX);
                        currentCrystalX += _crystalIcons[i].Animator.CurrentFrame.Rect.Width + 1;
                    }
                }
            }

            _descText.Text = unlockDescription;
            // With no crystals shown this equals the Setup layout: type end plus 2, then plus 2
            // again.
            _descText.Position = _descText.Position.WithX(currentCrystalX + 2);

            CharacterInfo playerCharacter = CharacterManager.Singleton.Characters[(int)playerInfo.SelectedCharacter];
            if (playerCharacter != null)
            {
                _paletteSquare.AnimationPath = Path.Combine("2d\\Animations\\HUD\\PlayerHUD", playerCharacter.InternalName, playerCharacter.InternalName).Replace("/", "\\").Replace("/", "\\");
                _paletteSquare.Animator.CurrentAnimationTextureID = (int)playerInfo.SelectedPalette;
                // Only palettes 1 to 5 map to a survival palette; any other value goes to
                // Fail.Throw.
                switch (palette)
                {
                    case 1:
                        _paletteSquare.Palette = playerCharacter.SurvivalPalette1;
                        break;
                    case 2:
                        _paletteSquare.Palette = playerCharacter.SurvivalPalette2;
                        break;
                    case 3:
                        _paletteSquare.Palette = playerCharacter.SurvivalPalette3;
                        break;
                    case 4:
                        _paletteSquare.Palette = playerCharacter.SurvivalPalette4;
                        break;
                    case 5:
                        _paletteSquare.Palette = playerCharacter.SurvivalPalette5;
                        break;
                    default:
                        global::Paris.System.Utilities.Fail.Throw("Unsupported");
                        break;
                }
                _paletteSquare.Visible = true;
                // Placed relative to the description's right edge, e.g. description at X=80 with
                // width 50 gives 80+50+2-58 = 74.
                _paletteSquare.Position = _paletteSquare.Position.WithX(_descText.Position.X + _descText.GetSize().X + 2 - 58);
            }
        }

        /// <summary>
        /// All alpha values start at zero, so the banner fades in on the following Ticks instead of
        /// showing at once.
        /// </summary>
        public void Display(Vector3 initialPosition)
        {
            _animateTimer = 0.0f;

            _levelValue.TextColor = _levelValue.TextColor.WithAlpha(0.0f);
            _typeText.TextColor = _typeText.TextColor.WithAlpha(0.0f);
            _descText.TextColor = _descText.TextColor.WithAlpha(0.0f);

            _banner.Animator.AnimColor = _banner.Animator.AnimColor.WithAlpha(0.0f);
            _playerIcon.Animator.AnimColor = _playerIcon.Animator.AnimColor.WithAlpha(0.0f);
            _levelIcon.Animator.AnimColor = _levelIcon.Animator.AnimColor.WithAlpha(0.0f);

            for (int i = 0; i < 3; i++)
            {
                _crystalIcons[i].Animator.AnimColor = _crystalIcons[i].Animator.AnimColor.WithAlpha(0.0f);
            }

            // InitialPosition is the resting point that Tick eases toward and moves up during
            // shifts.
            _banner.Position = _banner.InitialPosition = initialPosition;
            _banner.Visible = true;

            // Tick counts this down; the fade-out covers its last 0.16 seconds.
            _showTimer = GameSettings.Singleton.SurvivalUnlockBannerShowDuration;
        }

        public void StartShiftUp()
        {
            // Calls add up, e.g. two calls queue 46 units.
            _shiftUpDistance += UNLOCK_BANNER_SPACING_Y;
        }

        public void Tick(float deltaTime)
        {
            _showTimer -= deltaTime;
            _animateTimer += deltaTime;

            if (_shiftUpDistance > 0)
            {
                // Min stops the shift from going past the queued distance; at deltaTime 0.1 a
                // 23-unit shift moves 17 units, then 6 units on the next frame.
                float shiftUpDistance = global::System.Math.Min(_shiftUpDistance, UNLOCK_BANNER_SHIFT_UP_SPEED * deltaTime);
                _shiftUpDistance -= shiftUpDistance;

                _banner.InitialPosition = _banner.InitialPosition.WithY(_banner.InitialPosition.Y - shiftUpDistance);
            }

            // The eased factor is 1 at _animateTimer 0 (offset 8 on Y) and 0 from 0.3 seconds on,
            // so the banner settles on InitialPosition.
            var offsetToTarget = Easing.Sine.EaseInOut(1 - (_animateTimer / UNLOCK_BANNER_MOVE_DURATION).Clamp()) * Vector3.UnitY * UNLOCK_BANNER_MOVE_OFFSET_Y;
            _banner.Position = _banner.InitialPosition + offsetToTarget;

            float fadeInFactor = (_animateTimer / UNLOCK_BANNER_FADE_IN_DURATION).Clamp();
            float fadeOutFactor = (_showTimer / UNLOCK_BANNER_FADE_OUT_DURATION).Clamp();
            // Multiplying the factors covers fading in and fading out with one value, e.g. 0.12 s
            // after Display gives 0.5 fade-in, and 0.08 s of show time left gives 0.5 fade-out.
            float alpha = fadeInFactor * fadeOutFactor;

            _levelValue.TextColor = _levelValue.TextColor.WithAlpha(alpha);
            _typeText.TextColor = _typeText.TextColor.WithAlpha(alpha);
            _descText.TextColor = _descText.TextColor.WithAlpha(alpha);

            _banner.Animator.AnimColor = _banner.Animator.AnimColor.WithAlpha(alpha);
            _playerIcon.Animator.AnimColor = _playerIcon.Animator.AnimColor.WithAlpha(alpha);
            _levelIcon.Animator.AnimColor = _levelIcon.Animator.AnimColor.WithAlpha(alpha);

            for (int i = 0; i < 3; i++)
            {
                _crystalIcons[i].Animator.AnimColor = _crystalIcons[i].Animator.AnimColor.WithAlpha(alpha);
            }

            // Once hidden, further Ticks still change timers and alpha, but the banner stays
            // hidden until the next Display.
            if (_showTimer <= 0)
            {
                _banner.Visible = false;
            }
        }
    }
}

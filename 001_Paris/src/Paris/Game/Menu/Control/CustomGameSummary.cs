/*
 * Lists the custom game settings of Profile, one line each with a state icon and the setting's
 * name, and reports how much space that list takes so a surrounding container can be sized to it.
 * GetSelectionZone and Render walk the settings with the same filter. A setting is shown when the
 * profile has it active, or always in editor mode, where inactive settings use the disabled
 * colour. ResizeContainer depends on GetSelectionZone, so both must keep the same line count and
 * spacing.
 */
using Microsoft.Xna.Framework;
using CalteRia;
using CalteRia.Graphics;
using CalteRia.Graphics.Animations;
using CalteRia.Graphics.Font;
using CalteRia.Menu.Control;
using Paris.Game.System;
using Paris.System;
using System;

namespace Paris.Game.Menu.Control
{
    //The purpose for this MenuObject is to show a list of all custom features enabled for a custom game
    public class CustomGameSummary : MenuObject
    {
        //Instance Variables
        private AnimatedObject2d _iconAnimator = new AnimatedObject2d();
        //Constant Variables
        private static readonly FontID TEXT_FONT = new FontID("NutshellNewsOutline");
        /// <summary>
        /// Vertical step per shown line. The zone height is this value times the number of shown
        /// lines, whatever the font size.
        /// </summary>
        private const float LINE_SPACING_Y = 16;
        private static readonly Vector2 TEXT_OFFSET = new(20f, 0);
        private static readonly Vector2 ICON_OFFSET = new(0, 0); //Dirt off icon
        private const int CONTAINER_EXTRA_HEIGHT = 32;
        //Properties
        public CustomGameProfile Profile { get; set; }

        //Override Init
        public override void Init()
        {
            base.Init();
            _iconAnimator.AnimationSetPath = CustomGameConfig.CUSTOM_GAME_ICON_ANIMATION_PATH;
            _iconAnimator.Init();
        }
        //Override Reset
        public override void Reset()
        {
            base.Reset();
            _iconAnimator.Reset();
        }

        //Override GetSelectionZone. This is very important, since resizing the background is dependent on this function
        public override Rectangle GetSelectionZone()
        {
            Renderer renderer = Renderer.Singleton;
            Vector2 size = Vector2.Zero;
            float maxHeight = 0;
            // With a null Profile and editor mode off, no line passes the filter, so the zone has
            // zero size.
            for (var i = CustomGameSetting.Freeplay; i < CustomGameSetting.Count; i++)
            {
                bool active = Profile != null && Profile.IsActive(i);
                if (active || GameContextManager.Singleton.EditorMode)
                {
                    Vector2 strSize = Renderer.Singleton.MeasureString(TEXT_FONT.GetFontIndex(), CustomGameConfig.GetSettingName(i));
                    maxHeight = global::System.Math.Max(maxHeight, strSize.Y);
                    size.X = global::System.Math.Max(strSize.X, size.X);
                    size.Y += LINE_SPACING_Y;
                }
            }
            Vector2 pos = Position2D;
            // The rectangle starts at Position2D raised by the tallest measured name, and it is as
            // wide as the widest name.
            return new Rectangle((int)pos.X, (int)pos.Y - (int)maxHeight, (int)size.X, (int)size.Y);
        }

        //Override Render
        public override void Render()
        {
            //Base render method
            base.Render();
            Renderer renderer = Renderer.Singleton;
            Vector2 renderPos = Position2D;
            Vector2 cursorPos = renderPos;
            float layer = this.GetRenderPriority();
            //Loop through all the settings and draw a line for each shown one
            for (var i = CustomGameSetting.Freeplay; i < CustomGameSetting.Count; i++)
            {
                bool active = Profile != null && Profile.IsActive(i);
                if (active || GameContextManager.Singleton.EditorMode)
                {
                    Color color = active ? CustomGameProfile.ENABLED_TEXT_COLOR : CustomGameProfile.DISABLED_TEXT_COLOR;
                    renderer.DrawText(TEXT_FONT.GetFontIndex(), cursorPos + TEXT_OFFSET, CustomGameConfig.GetSettingName(i), color, Color.Black, 1.0f, layer);
                    //Icon
                    _iconAnimator.CurrentAnimationName = CustomGameConfig.GetSettingIconAnimation(i, active);
                    _iconAnimator.SetPosition(cursorPos + ICON_OFFSET);
                    _iconAnimator.Render(layer);
                    cursorPos += LINE_SPACING_Y * Vector2.UnitY;
                }
            }
        }
        //Resize Container
        public void ResizeContainer(NinePatchControl container)
        {
            Rectangle zone = GetSelectionZone();
            Rectangle size = container.Size;
            // Keeps the container's position and width and sets its height to the list height plus
            // 32. For example, three shown lines give 48 + 32 = 80.
            container.Size = new Rectangle(size.X, size.Y, size.Width, CONTAINER_EXTRA_HEIGHT + zone.Height);
        }
    }
}

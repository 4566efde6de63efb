/*
 * A menu text item that draws an animated notification icon just past the end of its text unless
 * the item appears disabled. The constructor loads the animation, Tick advances it each frame, and
 * Render places it from the measured text width.
 */
using Microsoft.Xna.Framework;
using CalteRia;
using CalteRia.Graphics;
using CalteRia.Graphics.Animations;
using CalteRia.Graphics.Shaders;
using CalteRia.Menu.Control;
using CalteRia.System;
using CalteRia.System.Localisation;

namespace Paris.Game.Menu.Control
{
    public class NotificationSelectionItem : TextSelectionItem
    {
        private AnimatedObject2d _notificationIcon = new AnimatedObject2d();

        public NotificationSelectionItem(LocID locID) :
            base(locID,
                MultiplayerDash.MENU_SELECTED_FONT,
                GameColors.TextSelected,
                GameColors.TextDeselected,
                GameColors.TextDisabled, false)
        {
            // The animation path is assigned before Init is called on the icon.
            _notificationIcon.AnimationSetPath = @"2d\Animations\Menu\Common\Notification\Notification";
            _notificationIcon.Init();
        }

        public override void Tick(bool selected, bool hovered, float deltaTime)
        {
            base.Tick(selected, hovered, deltaTime);
            // The icon keeps animating even while it is not drawn.
            _notificationIcon.Tick(deltaTime);
        }

        public override void Render(Vector2 pos, bool selected, bool centered, float renderPriority)
        {
            base.Render(pos, selected, centered, renderPriority);

            if (!AppearDisabled)
            {
                Vector2 size = Renderer.Singleton.MeasureString(GetCurrentFont(selected).GetFontIndex(), this.ToString());
                // Example: text 80 pixels wide at a base of (100, 40) puts the icon at (185, 30),
                // 5 pixels right of the text and 10 up.
                Vector2 notificationPos = pos + Position2D + new Vector2(size.X + 5, -10);
                _notificationIcon.SetPosition(notificationPos);
                _notificationIcon.Render();
            }
        }
    }
}

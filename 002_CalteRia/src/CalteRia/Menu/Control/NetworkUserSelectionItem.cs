/*
 * Menu list entry for one network user, labelled by the user's cropped display name through
 * ToString, with an optional platform icon chosen once in the constructor. When the icon exists,
 * Render draws it at the item's position and shifts the text 22 pixels right to make room.
 */
using Microsoft.Xna.Framework;
using CalteRia.Context;
using CalteRia.Graphics.Animations;
using CalteRia.Graphics.Font;
using CalteRia.System.Networking;

namespace CalteRia.Menu.Control
{
    public class NetworkUserSelectionItem : TextSelectionItem
    {
        NetworkUserInfo _user = null;
        AnimatedObject2d _platformIcon = null;

        public NetworkUserInfo User
        {
            get
            {
                return _user;
            }
        }

        public NetworkUserSelectionItem(NetworkUserInfo user, FontID font, Color selectedColor, Color unselectedColor, Color disabledColor, bool showIcon = false)
            : base("", font, selectedColor, unselectedColor, disabledColor)
        {
            _user = user;

            // The global content manager is switched on only while the icon loads, then restored
            // to its previous setting.
            if (showIcon)
            {
                bool modeBU = ContextManager.Singleton.UseGlobalContentManager;
                ContextManager.Singleton.UseGlobalContentManager = true;
                _platformIcon = new AnimatedObject2d();
                _platformIcon.AnimationSetPath = "2d\\Animations\\Menu\\Common\\PlatformIcons\\PlatformIcons";
                _platformIcon.Init();

                // HACK: Epic animation doesn't work on its own for some reasons...
                if ((user.Platform & Platforms.Epic) != 0)
                {
                    _platformIcon.CurrentAnimationName = "Epic";
                }
                else if (_platformIcon.HasAnimationByName(user.PlatformIconName))
                    _platformIcon.CurrentAnimationName = user.PlatformIconName;
                else
                    _platformIcon.Visible = false;
                ContextManager.Singleton.UseGlobalContentManager = modeBU;
            }
        }

        public override void Render(Vector2 pos, bool selected, bool centered, float renderPriority)
        {
            // The text is always raised 2 pixels; its X shift is 0 without an icon and 22 with
            // one.
            Vector2 offset = new Vector2(0, -2);

            if (_platformIcon != null)
            {
                offset.X = 22;

                _platformIcon.SetPosition(pos + Position2D);
                _platformIcon.Render();
            }

            base.Render(pos + offset, selected, centered, renderPriority);
        }

        /// <summary>
        /// Dereferences _user, as the constructor's icon path also does, so the item expects a
        /// non-null user.
        /// </summary>
        public override string ToString()
        {
            return _user.CroppedDisplayName;
        }
    }
}

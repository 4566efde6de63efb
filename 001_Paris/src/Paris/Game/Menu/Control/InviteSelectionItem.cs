/*
 * Shows one received network invite as a menu row labelled with the sender's display name. When
 * the current platform supports cross-play, a platform icon is placed 22 px left of the text. It
 * shows the Epic icon for Epic users, otherwise the invite's own icon name if that animation
 * exists, and is hidden if neither applies.
 */
using CalteRia;
using CalteRia.Graphics;
using CalteRia.Graphics.Animations;
using CalteRia.Graphics.Font;
using CalteRia.Menu.Control;
using CalteRia.System.Localisation;
using CalteRia.System.Networking;
using Paris.Game.Data;

namespace Paris.Game.Menu.Control
{
    public class InviteSelectionItem : TextSelectionItem
    {
        /// <summary>
        /// Kept so menus can read the invite back through the Invite property.
        /// </summary>
        NetworkInviteInfo _invite;
        AnimatedObject2d _platformIcon;

        public InviteSelectionItem(NetworkInviteInfo invite)
            : base(new LocID(), MultiplayerDash.DISPLAYNAME_SELECTED_FONT, GameColors.TextSelected, GameColors.TextDeselected, GameColors.TextDisabled, false)
        {
            this._invite = invite;

            if (PlatformsExtraInfo.CurrentPlatformSupportsCrossPlay)
            {
                _platformIcon = new AnimatedObject2d();
                _platformIcon.AnimationSetPath = "2d\\Animations\\Menu\\Common\\PlatformIcons\\PlatformIcons";
                _platformIcon.Init();
                if (invite.User.Platform.HasFlag(CalteRia.Platforms.Epic))
                {
                    _platformIcon.CurrentAnimationName = "Epic";
                }
                else if (_platformIcon.HasAnimationByName(invite.PlatformIcon))
                {
                    _platformIcon.CurrentAnimationName = invite.PlatformIcon;
                }
                else
                {
                    _platformIcon.Visible = false;
                }
            }

            UnselectedFont = MultiplayerDash.DISPLAYNAME_UNSELECTED_FONT;
            DisabledFont = MultiplayerDash.DISPLAYNAME_DISABLED_FONT;
            TextOffset = new Microsoft.Xna.Framework.Vector2(0, -2);
        }

        public NetworkInviteInfo Invite { get { return _invite; } }

        public override void Render(Microsoft.Xna.Framework.Vector2 pos, bool selected, bool centered, float renderPriority)
        {
            base.Render(pos, selected, centered, renderPriority);
            // The icon field is null when cross-play is unsupported; a hidden icon still goes
            // through Render here.
            if (_platformIcon != null)
            {
                _platformIcon.SetPosition(pos + Position2D + new Microsoft.Xna.Framework.Vector2(-22, 0));
                _platformIcon.Render();
            }
        }

        /// <summary>
        /// Supplies the sender's display name as the item's string, instead of the empty
        /// localisation ID passed to the base.
        /// </summary>
        public override string ToString()
        {
            return _invite.User.DisplayName;
        }
    }
}

/*
 * Menu list entry tied to a lobby and, optionally, a network user. It passes an empty label to
 * TextSelectionItem and adds a platform icon drawn to the left of the item. The lobby can be given
 * at construction, or it is pulled lazily from the user's Lobby the first time the Lobby property
 * is read, which Render does on every call. SetLobby then builds the player count string and, on
 * platforms that support cross-play, the icon. ToString supplies the name shown, preferring the
 * user over the lobby owner.
 */
using Microsoft.Xna.Framework;
using CalteRia.Graphics.Animations;
using CalteRia.Graphics.Font;
using CalteRia.System.Networking;

namespace CalteRia.Menu.Control
{
    public class LobbySelectionItem : TextSelectionItem
    {
        NetworkUserInfo _user = null;
        LobbyInfo _lobby = null;

        public Vector2 PlatformIconOffset { get; set; } = Vector2.Zero;
        AnimatedObject2d _platformIcon = null;

        public LobbySelectionItem(LobbyInfo lobby, NetworkUserInfo user) : this(lobby, user, new FontID(), Color.Yellow, Color.White, Color.Gray) { }
        public LobbySelectionItem(LobbyInfo lobby, NetworkUserInfo user, FontID font, Color selected, Color deselected, Color disabled)
            : base("", font, selected, deselected, disabled) 
        {
            _user = user;
            
            SetLobby(lobby);
        }

        /// <summary>
        /// Ignores a null lobby and leaves _lobby null, so the Lobby getter tries again on a later
        /// read. A non-null lobby is stored before UpdateLobbyInfo runs because that method reads
        /// _lobby.
        /// </summary>
        void SetLobby(LobbyInfo lobby)
        {
            if (lobby != null)
            {
                _lobby = lobby;
                UpdateLobbyInfo();

                if (PlatformsExtraInfo.CurrentPlatformSupportsCrossPlay)
                {
                    _platformIcon = new AnimatedObject2d();
                    _platformIcon.AnimationSetPath = "2d\\Animations\\Menu\\Common\\PlatformIcons\\PlatformIcons";
                    _platformIcon.Init();

                    // When a user is given, the user's platform overrides the lobby's, so an item
                    // built from a user shows that user's own platform icon.
                    string animName = PlatformsExtraInfo.GetPlatformIcon(_lobby.Platform);
                    if (_user != null)
                        animName = PlatformsExtraInfo.GetPlatformIcon(_user.Platform);

                    // An unknown animation name hides the icon instead of leaving it without a
                    // valid animation; Render checks Visible before drawing.
                    if (_platformIcon.HasAnimationByName(animName))
                        _platformIcon.CurrentAnimationName = animName;
                    else
                        _platformIcon.Visible = false;
                }
            }
        }
        static readonly FontID PLAYERCOUNT_FONT = new FontID("AverageJoe");
        string _playerCount = "";
        /// <summary>
        /// Virtual hook run from SetLobby once _lobby is set. The result is the icon markup
        /// followed by the count, so a lobby of 3 players gives the markup then "3".
        /// </summary>
        protected virtual void UpdateLobbyInfo()
        {
            _playerCount = $"{"[icon=Menu/Icons/Player]"}" + _lobby.PlayerCount.ToString();
        }


        public LobbyInfo Lobby
        {
            get 
            {
                if (_lobby != null)
                {
                    return _lobby;
                }
                else
                {
                    if (_user != null)
                    {
                        SetLobby(_user.Lobby);
                    }

                    return _lobby;
                } 
            }
        }

        public override void Render(Vector2 pos, bool selected, bool centered, float renderPriority)
        {
            base.Render(pos, selected, centered, renderPriority);

            // Reading Lobby here, not _lobby, can resolve the lobby from the user and create the
            // icon during this call.
            if (Lobby != null)
            {
                if (_platformIcon != null && _platformIcon.Visible)
                {
                    // The fixed (-24, 2) shift places the icon 24 pixels left of the item's
                    // position plus PlatformIconOffset, and 2 pixels lower.
                    _platformIcon.SetPosition(pos + Position2D + PlatformIconOffset + new Vector2(-24, 2));
                    _platformIcon.Render();
                }
            }
        }

        public override string ToString()
        {
            if(_user != null)
                return _user.CroppedDisplayName;

            if (_lobby == null)
                return "";

            return _lobby.Owner.CroppedDisplayName;
        }
    }
}

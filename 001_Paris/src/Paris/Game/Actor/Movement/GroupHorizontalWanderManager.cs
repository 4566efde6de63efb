/*
 * Hands out wander spots at the left or right edge of the camera view, at one of several heights,
 * for actors that wander sideways. The manager keeps a static grid of taken spots and GetToken
 * never returns a spot still marked taken; the user holds the token and heads from its current
 * position toward the spot, and ReleaseToken frees the grid cell again. Spot positions are
 * recomputed from the current camera each time they are asked for, so they move with the view.
 */
using Microsoft.Xna.Framework;
using CalteRia.Scene;
using System.IO;
using CalteRia.Physic;
using Paris.Game.Data;
using CalteRia;

namespace Paris.Game.Actor.Movement
{
    public class GroupHorizontalWanderToken
    {
        public WanderSpotSide Side;
        public WanderSpotHeight Height;

        /// <summary>
        /// Writes side then height as one byte each, matching the read order in ReadPacket.
        /// </summary>
        internal void WritePacker(BinaryWriter packetWriter)
        {
            packetWriter.Write((byte)Side);
            packetWriter.Write((byte)Height);
        }

        internal bool ReadPacket(BinaryReader packetReader)
        {
            Side = (WanderSpotSide)packetReader.ReadByte();
            Height = (WanderSpotHeight)packetReader.ReadByte();

            return true;
        }
    }

    public class GroupHorizontalWanderUser
    {
        public GroupHorizontalWanderToken Token;

        /// <summary>
        /// Set together by Start; HasReachedDestination measures progress from the starting
        /// position.
        /// </summary>
        internal Vector2 StartingPosition;
        internal Vector2 Destination;

        internal GameObject2d Owner;

        public GroupHorizontalWanderUser(GameObject2d owner)
        {
            Owner = owner;
        }

        public void Reset()
        {
            Token = null;
        }

        internal void Start(Vector2 dest)
        {
            // Without an owner or a token, Start does nothing and the previous positions stay.
            if (Owner == null || !IsValid)
                return;

            StartingPosition = Owner.Position2D;
            Destination = dest;
        }

        public Vector2 GetWanderDir()
        {
            if (Owner == null || !IsValid)
                return Vector2.Zero;

            // Unit direction from where the owner is now to the destination, or zero when it is
            // already there.
            Vector2 dir = ParisMath.NormalizedOrZero(Destination - Owner.Position2D);
            return dir;
        }

        public bool HasReachedDestination()
        {
            if (Owner == null || !IsValid)
                return false;

            if (Owner is Actor2d)
            {
                RigidBody body = (Owner as Actor2d).BodyComponent;
                if (body != null)
                {
                    // Hitting the playfield bound on either axis counts as arrival, so a spot the
                    // body cannot reach still ends the wander.
                    if (body.HasCollidedWithPlayfieldOnX
                        || body.HasCollidedWithPlayfieldOnY)
                        return true;
                }
            }

            // Arrival is judged by how far the owner has travelled from the start, using squared
            // distances: start (0,0) and destination (30,40) give 2500, and at (24,45) the value
            // is 576 + 2025 = 2601, so it counts as arrived though not on the spot.
            if (Vector2.DistanceSquared(StartingPosition, Owner.Position2D) >= Vector2.DistanceSquared(StartingPosition, Destination))
                return true;

            return false;
        }

        public void WritePacket(BinaryWriter packetWriter)
        {
            // A presence flag precedes the token so a missing token costs one bool.
            bool valid = Token != null;
            packetWriter.Write(valid);

            if (valid)
                Token.WritePacker(packetWriter);
        }

        public bool ReadPacket(BinaryReader packetReader)
        {
            bool params_valid = packetReader.ReadBoolean();
            if (params_valid)
            {
                // A token read from a packet is a fresh object and is not marked in the manager's
                // grid.
                Token = new GroupHorizontalWanderToken();
                Token.ReadPacket(packetReader);
            }
            else
                Token = null;

            return true;
        }

        public bool IsValid
        {
            get
            {
                return Token != null;
            }
        }
    }

    public class GroupHorizontalWanderManager
    {
        public static float WanderScreenOffsetPositionTop { get; set; } = 0;
        public static float WanderScreenOffsetPositionMiddle { get; set; } = 0;
        public static float WanderScreenOffsetPositionBottom { get; set; } = 0;

        private const float WANDER_SPOT_SCREEN_OFFSET_HORIZONTAL = 32;
        private const float WANDER_SPOT_SCREEN_OFFSET_VERTICAL_TOP_DEFAULT = 184;
        private const float WANDER_SPOT_SCREEN_OFFSET_VERTICAL_MIDDLE_DEFAULT = 208;
        private const float WANDER_SPOT_SCREEN_OFFSET_VERTICAL_BOTTOM_DEFAULT = 232;

        /// <summary>
        /// Indexed [side, height]; true means a token for that spot is out.
        /// </summary>
        public static bool[,] _wanderSpotTokens = new bool[(int)WanderSpotSide.Count, (int)WanderSpotHeight.Count];

        GroupHorizontalWanderToken AcquireToken(WanderSpotSide side, WanderSpotHeight height)
        {
            _wanderSpotTokens[(int)side, (int)height] = true;
            return new GroupHorizontalWanderToken() { Side = side, Height = height };
        }

        public void Start(GroupHorizontalWanderUser user)
        {
            user.Start(GetPosition(user));
        }

        public void ReleaseToken(GroupHorizontalWanderUser user)
        {
            // Only the grid cell is cleared; the user's Token is left as it is.
            if (user?.Token != null)
            {
                _wanderSpotTokens[(int)user.Token.Side, (int)user.Token.Height] = false;
            }
        }

        public GroupHorizontalWanderToken GetToken(WanderSpotSide side, WanderSpotHeight? heightToExclude = null)
        {
            WanderSpotHeight? h = null;

            // Randomly pick whether to search from the top or from the bottom
            if (ParisMath.GetRandom() < 0.5)
            {
                // In both scan orders the first height that is free, not excluded and at a valid
                // position is taken; this order checks the position before the free flag, the
                // other checks the free flag first.
                for (int i = 0; i < (int)WanderSpotHeight.Count; i++)
                {
                    WanderSpotHeight height = (WanderSpotHeight)i;

                    // heightToExclude keeps that one height out of the search.
                    if (heightToExclude != null && heightToExclude.Value == height)
                        continue;

                    if (IsValidPosition(GetPosition(side, height)))
                        if (_wanderSpotTokens[(int)side, (int)i] == false)
                        {
                            h = height;
                            break;
                        }
                }
            }
            else
            {
                // Look for a valid spot starting from the bottom
                for (int i = (int)WanderSpotHeight.Count - 1; i >= 0; i--)
                {
                    if (_wanderSpotTokens[(int)side, i] == false)
                    {
                        WanderSpotHeight height = (WanderSpotHeight)i;

                        if (heightToExclude != null && heightToExclude.Value == height)
                            continue;

                        if (IsValidPosition(GetPosition(side, height)))
                        {
                            h = height;
                            break;
                        }
                    }
                }
            }


            // Return null if no valid token is found
            if (h == null)
                return null;

            // Otherwise acquire it
            return AcquireToken(side, h.Value);

        }

        public Vector2 GetPosition(GroupHorizontalWanderUser user)
        {
            if (user.Owner == null)
                return Vector2.Zero;

            // Without a token the owner's own position comes back; Start does nothing for such a
            // user anyway.
            if (!user.IsValid)
                return user.Owner.Position2D;

            return GetPosition(user.Token.Side, user.Token.Height);
        }

        public Vector2 GetPosition(WanderSpotSide side, WanderSpotHeight height)
        {
            Vector2 cPos = new Vector2();

            switch (side)
            {
                case (WanderSpotSide.Left):
                    // The left spot sits 32 units in from the camera's left edge, the right one 32
                    // in from its right edge: with the camera at X 1000 and 384 wide, right X is
                    // 1000 + 384 - 32 = 1352.
                    cPos.X = Scene2d.Active.CurrentCamera.Position.X + WANDER_SPOT_SCREEN_OFFSET_HORIZONTAL;
                    break;

                case (WanderSpotSide.Right):
                    cPos.X = Scene2d.Active.CurrentCamera.Position.X + Scene2d.Active.CurrentCamera.Size.X - WANDER_SPOT_SCREEN_OFFSET_HORIZONTAL;
                    break;
            }

            switch (height)
            {
                case (WanderSpotHeight.Top):
                    // Each height uses its static override when above 0, otherwise the default
                    // offset from the camera top (184, 208 or 232 for Top, Middle and Bottom);
                    // with the camera at Y 50 and no override, Middle is 50 + 208 = 258.
                    cPos.Y = Scene2d.Active.CurrentCamera.Position.Y + ((WanderScreenOffsetPositionTop > 0 )? WanderScreenOffsetPositionTop: WANDER_SPOT_SCREEN_OFFSET_VERTICAL_TOP_DEFAULT);
                    break;

                case (WanderSpotHeight.Middle):
                    cPos.Y = Scene2d.Active.CurrentCamera.Position.Y + ((WanderScreenOffsetPositionMiddle > 0) ? WanderScreenOffsetPositionMiddle : WANDER_SPOT_SCREEN_OFFSET_VERTICAL_MIDDLE_DEFAULT);
                    break;

                case (WanderSpotHeight.Bottom):
                    cPos.Y = Scene2d.Active.CurrentCamera.Position.Y + ((WanderScreenOffsetPositionBottom > 0) ? WanderScreenOffsetPositionBottom : WANDER_SPOT_SCREEN_OFFSET_VERTICAL_BOTTOM_DEFAULT);

                    break;
            }

            return cPos;
        }

        public bool IsValidPosition(Vector2 position)
        {
            return true;
        }
    }
}

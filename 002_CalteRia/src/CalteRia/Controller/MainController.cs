/*
 * Abstract controller layer that packs a direction vector into a single byte of bit flags and
 * unpacks it again. It also supplies neutral defaults for pause, mouse delta, player index and
 * packet read/write that subclasses override.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using System.IO;
using Paris.System.Input;

namespace CalteRia.Controller
{
    public abstract class MainController : MenuController
    {
        enum ByteDir
        {
            None = 0,

            Left = 1,
            Right = 2,

            Up = 4,
            Down = 8
        }

        /// <summary>
        /// Only the sign of each axis is kept, so magnitude is lost: (-0.3, 0.8) becomes Left|Up =
        /// 1|4 = 5, and (0, 0) gives 0.
        /// </summary>
        protected byte DirToByte(Vector2 value)
        {
            ByteDir dir = ByteDir.None;

            if (value.X < 0)
                dir |= ByteDir.Left;
            else if (value.X > 0)
                dir |= ByteDir.Right;

            // Negative Y maps to Down and positive Y to Up, so ByteToDir restores the same signs.
            if (value.Y < 0)
                dir |= ByteDir.Down;
            else if (value.Y > 0)
                dir |= ByteDir.Up;

            return (byte)dir;
        }

        protected Vector2 ByteToDir(byte value)
        {
            Vector2 dir = Vector2.Zero;

            // Left is tested first, so a byte with both horizontal bits set (3) gives X = -1.
            // Decoding 5 gives (-1, 1): each axis comes back as a unit value.
            if ((value & (int)ByteDir.Left) != 0)
                dir.X = -1;
            else if ((value & (int)ByteDir.Right) != 0)
                dir.X = 1;

            if ((value & (int)ByteDir.Down) != 0)
                dir.Y = -1;
            else if ((value & (int)ByteDir.Up) != 0)
                dir.Y = 1;

            return dir;
        }

        public virtual bool PressedPause()
        {
            return false;
        }

        public virtual Vector2 GetMouseDelta()
        {
            return Vector2.Zero;
        }

        public virtual PlayerIndex GetPlayerIndex()
        {
            return PlayerIndex.One;
        }

        public virtual void ReadPacket(BinaryReader packetReader)
        {
        }

        public virtual void WritePacket(BinaryWriter packetWriter, bool shouldZeroOut)
        {
            // ignore shouldZeroOut in this base implementation
        }

        public override void LogDump()
        {
            base.LogDump();
        }
    }
}

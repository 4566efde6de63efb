/*
 * Stands in for a remote player's controller by replaying state received over the network instead
 * of reading local input. ReadPacket lets the base class read its part, then reads the stick
 * direction as two floats. GetDirection returns that direction for any action and press mode, and
 * writing a packet is refused.
 */
using CalteRia.Controller;
using CalteRia.System;
using Paris.System.Input;
using Paris.System.Utilities;
using System.IO;
using Microsoft.Xna.Framework;

using Paris.Game.System;
using CalteRia.GameObject;

namespace Paris.Game.Controller
{
    public class NetworkController : GamePlayerController
    {
        private Vector2 padDir = Vector2.Zero;

        public override ParisInputType GetControllerType()
        {
            return ParisInputType.Network;
        }

        public override Vector2 GetDirection(InputDirectionActionID inputId, bool justPressed, bool i_bGetMouseDelta)
        {
            return padDir;
        }

        public override void Reset()
        {
            base.Reset();

            // Clears the last received direction so a reused controller starts with no movement.
            padDir = Vector2.Zero;
        }

        // NetworkController should not write anything
        public override void WritePacket(BinaryWriter packetWriter, bool shouldZeroOut)
        {
            // NetworkController should not write anything
            Fail.Throw("This should never be called. NetworkController only reads what a GamePlayerController writes.");
        }

        public override void ReadPacket(BinaryReader i_packetReader)
        {
            base.ReadPacket(i_packetReader);

            // X then Y must follow the base class's data in exactly this order.
            padDir.X = i_packetReader.ReadSingle();
            padDir.Y = i_packetReader.ReadSingle();
        }
    }
}

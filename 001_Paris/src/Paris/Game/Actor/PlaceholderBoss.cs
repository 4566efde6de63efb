/*
 * Boss that never selects or starts an attack and reads nothing from network packets.
 */
using System.IO;

namespace Paris.Game.Actor
{
    public class PlaceholderBoss : Boss
    {
        protected override void SelectAttack()
        {
        }

        protected override bool TryStartAttack(bool isPriorityRequest)
        {
            return false;
        }

        protected override void ReadPacketInternal(BinaryReader packetReader, bool forGameSync)
        {
        }
    }
}

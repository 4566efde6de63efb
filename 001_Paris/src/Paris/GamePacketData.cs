/*
 * One instance of each game-specific network packet type, collected in a single static array.
 */
using CalteRia.System.Networking;
using Paris.Game.System.Network.Packets;

namespace Paris
{
    public static class GamePacketData
    {
        public static readonly PacketBase[] GAMEPACKETS =
        {
            new PacketSwitchToStage(),
            new PacketSwitchToDimension(),
            new PacketUpdatePlayerInfo()
        };
    }
}

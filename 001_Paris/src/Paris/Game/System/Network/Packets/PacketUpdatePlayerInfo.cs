using System.IO;
using CalteRia.System;
using CalteRia.System.Networking;

namespace Paris.Game.System.Network.Packets
{
    /// <summary>
    /// Sends some of a player's counters to the other peers: the player's id, the PlayerInfoToUpdate
    /// flags, then the value of each flagged counter in flag order (enemies defeated, score, combo
    /// points).
    /// </summary>
    public class PacketUpdatePlayerInfo : PacketBase
    {
        /// <summary>
        /// What to send: the player and the counters to update.
        /// </summary>
        public class UpdatePlayerInfo
        {
            public GamePlayerInfo PlayerInfo { get; }
            public PlayerInfoToUpdate ToUpdate { get; }

            public UpdatePlayerInfo(GamePlayerInfo playerInfo, PlayerInfoToUpdate toUpdate)
            {
                PlayerInfo = playerInfo;
                ToUpdate = toUpdate;
            }
        }

        public override void Write(BinaryWriter packetWriter, object data)
        {
            base.Write(packetWriter, data);

            UpdatePlayerInfo update = (UpdatePlayerInfo)data;
            packetWriter.Write(update.PlayerInfo.PlayerID);
            packetWriter.Write((int)update.ToUpdate);
            if ((update.ToUpdate & PlayerInfoToUpdate.EnemiesDefeated) != 0)
            {
                packetWriter.Write(update.PlayerInfo.EnemiesDefeated);
            }
            if ((update.ToUpdate & PlayerInfoToUpdate.Score) != 0)
            {
                packetWriter.Write(update.PlayerInfo.Score);
            }
            if ((update.ToUpdate & PlayerInfoToUpdate.ComboPoints) != 0)
            {
                packetWriter.Write(update.PlayerInfo.ComboPoints);
            }
        }

        /// <summary>
        /// Every flagged value is read even when the player is unknown, so the packet is read in
        /// full.
        /// </summary>
        public override bool Read(BinaryReader packetReader)
        {
            byte playerID = packetReader.ReadByte();
            PlayerInfoToUpdate toUpdate = (PlayerInfoToUpdate)packetReader.ReadInt32();
            GamePlayerInfo playerInfo = PlayerManager.Singleton.GetPlayerByID(playerID) as GamePlayerInfo;

            if ((toUpdate & PlayerInfoToUpdate.EnemiesDefeated) != 0)
            {
                int enemiesDefeated = packetReader.ReadInt32();
                if (playerInfo != null)
                {
                    playerInfo.EnemiesDefeated = enemiesDefeated;
                }
            }
            if ((toUpdate & PlayerInfoToUpdate.Score) != 0)
            {
                int score = packetReader.ReadInt32();
                if (playerInfo != null)
                {
                    playerInfo.Score = score;
                }
            }
            if ((toUpdate & PlayerInfoToUpdate.ComboPoints) != 0)
            {
                int comboPoints = packetReader.ReadInt32();
                if (playerInfo != null)
                {
                    playerInfo.ComboPoints = comboPoints;
                }
            }

            return playerInfo != null;
        }
    }
}

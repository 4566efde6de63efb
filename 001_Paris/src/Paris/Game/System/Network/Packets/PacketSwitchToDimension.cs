using System.IO;
using CalteRia.System.Networking;

namespace Paris.Game.System.Network.Packets
{
    /// <summary>
    /// Sent by the host when survival travels to a dimension, so every client travels there too.
    /// The dimension goes by name.
    /// </summary>
    public class PacketSwitchToDimension : PacketBase
    {
        public override void Write(BinaryWriter packetWriter, object data)
        {
            base.Write(packetWriter, data);

            SurvivalDimensionInfo dimension = (SurvivalDimensionInfo)data;
            packetWriter.Write(dimension?.Name ?? "");
        }

        public override bool Read(BinaryReader packetReader)
        {
            string dimensionName = packetReader.ReadString();
            if (NetworkManagerBase.Singleton.IsHost)
            {
                return false;
            }

            SurvivalDimensionInfo dimension = SurvivalDimensionList.Singleton.GetDimensionByName(dimensionName);
            if (dimension == null)
            {
                return false;
            }

            SurvivalManager.TravelToDimension(dimension);
            return true;
        }
    }
}

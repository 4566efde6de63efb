using System.IO;
using CalteRia.System.Networking;

namespace Paris.Game.System.Network.Packets
{
    /// <summary>
    /// Sent by the host when it starts a stage, so every client switches to the same stage. The
    /// stage goes by name.
    /// </summary>
    public class PacketSwitchToStage : PacketBase
    {
        public override void Write(BinaryWriter packetWriter, object data)
        {
            base.Write(packetWriter, data);

            StageData stage = (StageData)data;
            packetWriter.Write(stage?.Name ?? "");
        }

        public override bool Read(BinaryReader packetReader)
        {
            string stageName = packetReader.ReadString();
            if (NetworkManagerBase.Singleton.IsHost)
            {
                return false;
            }

            StageData stage = StageList.Singleton.GetStageDataByName(stageName);
            if (stage == null)
            {
                return false;
            }

            StageList.Singleton.SwitchToStage(stage);
            return true;
        }
    }
}

using System;
using System.IO;
using System.Xml.Serialization;
using Paris.System.Input;
using Paris.System.Utilities;
using CalteRia.Controller;
using CalteRia.Data;
using CalteRia.System;
using CalteRia.System.Localisation;
using CalteRia.System.Networking;


namespace CalteRia.Save 
{
	//---Save file that holds all the data for one player.
	public class PlayerSave : StatsAchievementsSave 
	{
		//---XML serialized.
		public string PlayerName {
			get;
			set;
		} = "KING";
		//---XML serialized.


		public PlayerSave(int playerIndex) 
		{
			PlayerIndex = playerIndex;
		}
		
		/// <summary>
		/// Stats and achievements apply only with at most one save slot.
		/// </summary>
		public override bool StatsAndAchievementEnabled => EngineSettings.Singleton.SaveSlots <= 1;
		
		//---Some things are updated when we load. ie. Controller class will reset the controller to the subscribed gamepad.
		public override bool RequestLoad {
			get {
				return base.RequestLoad;
			}
			set {
				base.RequestLoad = value;
			}
		}
		//---Some things are updated when we load. ie. Controller class will reset the controller to the subscribed gamepad.


		//---This lets you turn saving off for a specific save. 
		public override bool SaveDisabled {
			get {
				return base.SaveDisabled;
			}
			set {
				base.SaveDisabled = value;
			}
		}
		//---This lets you turn saving off for a specific save. 

		
		public override void Reset() {
			base.Reset();
			// Reset also restores the default name.
			PlayerName = "KING";
		}

		public int SaveSlot {
			get;
			set;
		}

		//---Outputs relevant save data to file.
		public override void Write(BinaryWriter writer) {
			base.Write(writer);

			// Index and slot are written as single bytes, so values above 255 wrap, e.g. 256 is
			// stored as 0.
			writer.Write((byte)PlayerIndex);
			writer.Write((byte)SaveSlot);

		}
		//---Outputs relevant save data to file.


		//---Read in the data that Write() output to file.
		public override bool Read(BinaryReader reader, int version) {
			bool returnVal = base.Read(reader, version);
			if(!returnVal) {
				return false;
			}
			int playerIndex = (int)reader.ReadByte();
            int saveSlot  = (int)reader.ReadByte();
			// A file written for a different player index fails the load.
			return playerIndex == (int)PlayerIndex;
		}
		//---Read in the data that Write() output to file.

		//---Save data reading/writing over the network.
		public override void WritePacket(BinaryWriter writer, PlayerInfo playerInfo) 
		{
			// The version string that follows is compared by the receiving ReadPacket. The marker
			// string skips that check.
			base.WritePacket(writer, playerInfo);
			//---Send Version to other play and confirm it is correct.
			if(NetworkManagerBase.Singleton.SkipVersionCheck)
				writer.Write ("skipversion");
			else
				writer.Write(global::System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString());
			//---Send Version to other play and confirm it is correct.
		}

		public override void ReadPacket(BinaryReader reader) 
		{
			base.ReadPacket(reader);
			string version = reader.ReadString();
			// A version mismatch goes through Assert.Throw unless the sender sent the skip marker.
			if(version != "skipversion")
				Assert.Throw(version == global::System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString(), "Client is not running the same version.");
		}

		//---Save data reading/writing over the network.

		//---Can render information about save data as needed.
		public virtual void RenderDebug() {
		}
		//---Can render information about save data as needed.
	}
}

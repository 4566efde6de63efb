/*
 * Serializes one WaveInfo: difficulty as an Int32, delay to the next wave as a float, enemy
 * threshold as an Int32, the group through BinaryContentManager, and the StartActive flag. It ends
 * with the same group-then-flag pair as EndBlockInfoReadWriter. CameraBlockTriggerReadWriter
 * stores each item of its Waves list through BinaryContentManager.
 */
using CalteRia;
using Paris.Game.Triggers;
using System.Collections.Generic;
using System.IO;
using CalteRia.Scene;
using static Paris.System.Helper.PathManager;

namespace ParisSerializer
{
	public class WaveInfoReadWriter : BinaryReadWriter
	{
		
		public override string LinkedClass()
		{
			return "Paris.Game.Triggers.WaveInfo";
		}
		public override int VERSION => -1902720911;
		
		public override void Read(BinaryReader reader, ref object obj)
		{
			if(obj == null) obj = new Paris.Game.Triggers.WaveInfo();
			
			base.Read(reader, ref obj);
			
			Paris.Game.Triggers.WaveInfo objWeKnow = (Paris.Game.Triggers.WaveInfo)obj;
			objWeKnow.AvailableDifficulty = (WaveDifficulty)reader.ReadInt32();
			objWeKnow.DelayToNextWave = reader.ReadSingle();
			objWeKnow.EnemyThresholdToNextWave = reader.ReadInt32();
			// The group's length depends on GroupID's own serialization, so StartActive can only
			// be read after the group is fully consumed.
			objWeKnow.Group = (GroupID)BinaryContentManager.Singleton.Read(reader);
			objWeKnow.StartActive = reader.ReadBoolean();
		}
		
		public override void Write(BinaryWriter writer, object obj, bool writeType)
		{
			base.Write(writer, obj, writeType);
			
			Paris.Game.Triggers.WaveInfo objWeKnow = (Paris.Game.Triggers.WaveInfo)obj;
			writer.Write((int)objWeKnow.AvailableDifficulty);
			writer.Write(objWeKnow.DelayToNextWave);
			writer.Write(objWeKnow.EnemyThresholdToNextWave);
			BinaryContentManager.Singleton.Save(writer, objWeKnow.Group);
			writer.Write(objWeKnow.StartActive);
		}
		
		public override List<string> GetDependencies(object obj)
		{
			Paris.Game.Triggers.WaveInfo objWeKnow = (Paris.Game.Triggers.WaveInfo)obj;
			List<string> dependencies = base.GetDependencies(obj);
			dependencies.Add(typeof(WaveInfoReadWriter).AssemblyQualifiedName);
			// WaveDifficulty is listed because its Int32 value is stored as the first field.
			dependencies.Add(typeof(Paris.Game.Triggers.WaveDifficulty).AssemblyQualifiedName);
			return dependencies;
		}
	}
}

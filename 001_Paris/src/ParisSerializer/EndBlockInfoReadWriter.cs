/*
 * Reads and writes an end-of-block entry: a group ID passed to BinaryContentManager, then a
 * StartActive flag stored as one byte. CameraBlockTriggerReadWriter stores each EndBlockInfo in
 * EndOfBlockActivation through BinaryContentManager.
 */
using CalteRia;
using Paris.Game.Triggers;
using System.Collections.Generic;
using System.IO;
using CalteRia.Scene;
using static Paris.System.Helper.PathManager;

namespace ParisSerializer
{
	public class EndBlockInfoReadWriter : BinaryReadWriter
	{
		
		public override string LinkedClass()
		{
			return "Paris.Game.Triggers.EndBlockInfo";
		}
		public override int VERSION => 934412613;
		
		public override void Read(BinaryReader reader, ref object obj)
		{
			if(obj == null) obj = new Paris.Game.Triggers.EndBlockInfo();
			
			base.Read(reader, ref obj);
			
			Paris.Game.Triggers.EndBlockInfo objWeKnow = (Paris.Game.Triggers.EndBlockInfo)obj;
			
			// The group uses GroupID's own serialization through the content manager, not a fixed
			// layout, so Read must consume all of it before StartActive.
			objWeKnow.Group = (GroupID)BinaryContentManager.Singleton.Read(reader);
			objWeKnow.StartActive = reader.ReadBoolean();
		}
		
		public override void Write(BinaryWriter writer, object obj, bool writeType)
		{
			base.Write(writer, obj, writeType);
			
			Paris.Game.Triggers.EndBlockInfo objWeKnow = (Paris.Game.Triggers.EndBlockInfo)obj;
			BinaryContentManager.Singleton.Save(writer, objWeKnow.Group);
			writer.Write(objWeKnow.StartActive);
		}
		
		public override List<string> GetDependencies(object obj)
		{
			Paris.Game.Triggers.EndBlockInfo objWeKnow = (Paris.Game.Triggers.EndBlockInfo)obj;
			List<string> dependencies = base.GetDependencies(obj);
			dependencies.Add(typeof(EndBlockInfoReadWriter).AssemblyQualifiedName);
			return dependencies;
		}
	}
}

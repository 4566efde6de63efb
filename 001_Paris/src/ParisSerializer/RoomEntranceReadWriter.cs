/*
 * Read-writer for room entrances that adds no fields beyond GameObject2dReadWriter, so an
 * entrance's stream is exactly its base data. Read only makes sure a RoomEntrance exists for the
 * base to fill.
 */
using CalteRia;
using Paris.Game.Triggers;
using System.Collections.Generic;
using System.IO;
using static Paris.System.Helper.PathManager;

namespace ParisSerializer
{
	public class RoomEntranceReadWriter : GameObject2dReadWriter
	{
		
		public override string LinkedClass()
		{
			return "Paris.Game.Triggers.RoomEntrance";
		}
		public override int VERSION => 699838645;
		
		public override void Read(BinaryReader reader, ref object obj)
		{
			if(obj == null) obj = new Paris.Game.Triggers.RoomEntrance();
			
			base.Read(reader, ref obj);
			
			Paris.Game.Triggers.RoomEntrance objWeKnow = (Paris.Game.Triggers.RoomEntrance)obj;
		}
		
		public override void Write(BinaryWriter writer, object obj, bool writeType)
		{
			base.Write(writer, obj, writeType);
			
			Paris.Game.Triggers.RoomEntrance objWeKnow = (Paris.Game.Triggers.RoomEntrance)obj;
		}
		
		public override List<string> GetDependencies(object obj)
		{
			Paris.Game.Triggers.RoomEntrance objWeKnow = (Paris.Game.Triggers.RoomEntrance)obj;
			List<string> dependencies = base.GetDependencies(obj);
			// The dependency list still gains this read-writer, even though it writes nothing
			// itself.
			dependencies.Add(typeof(RoomEntranceReadWriter).AssemblyQualifiedName);
			return dependencies;
		}
	}
}

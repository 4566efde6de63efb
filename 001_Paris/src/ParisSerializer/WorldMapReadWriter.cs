/*
 * Serializes the WorldMap HUD purely through GameHUDReadWriter, adding no fields. Read creates the
 * object when obj is null and otherwise fills the supplied one. Write defers to the base.
 * GetDependencies appends this writer's assembly-qualified name.
 */
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using Paris;
using CalteRia;

namespace ParisSerializer
{
	public class WorldMapReadWriter : GameHUDReadWriter
	{
		public override string LinkedClass()
		{
			return "Paris.Game.HUD.WorldMap"; 
		}
		
		public override int VERSION
		{
			get { return unchecked((int)745755813); }
		}
		
		public override void Read(BinaryReader reader, ref object obj)
		{
			if(obj == null)
			{
				obj = new Paris.Game.HUD.WorldMap();
			}
			// The base consumes every byte for this type; nothing follows.
			base.Read(reader, ref obj);

			Paris.Game.HUD.WorldMap t = (Paris.Game.HUD.WorldMap)obj;
		}
		
		public override void Write(BinaryWriter writer, object obj, bool writeType)
		{
			base.Write(writer, obj, writeType);
			Paris.Game.HUD.WorldMap t = (Paris.Game.HUD.WorldMap)obj;
		}
		
		public override List<string> GetDependencies(object obj)
		{
			Paris.Game.HUD.WorldMap t = (Paris.Game.HUD.WorldMap)obj;
			List<string> dependencies = base.GetDependencies(obj);
			dependencies.Add(typeof(WorldMapReadWriter).AssemblyQualifiedName);
			return dependencies;
		}
	}
}
